/*
 * Turns the parent's CorgiController, its optional Character and its SpriteRenderer on while the
 * object named "The King" is inside this trigger, and off when it leaves. All three are looked up
 * on the parent at Start. This object therefore needs a parent that has a CorgiController and a
 * SpriteRenderer; the Character may be missing.
 */
using UnityEngine;
using MoreMountains.CorgiEngine;

public class OptimizeGameobjectNoParent : MonoBehaviour
{
    private CorgiController _corgiController;
    private Character _character;
    private SpriteRenderer  _renderer;
    void Start()
    {
        _corgiController = transform.parent.GetComponent<CorgiController>();
        if (transform.parent.GetComponent<Character>() !=  null)
        {
            _character = transform.parent.GetComponent<Character>();
        }
        _renderer = transform.parent.GetComponent<SpriteRenderer>();
    }
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.name == "The King")
        {
            _corgiController.enabled = true;
            if (_character !=  null)
            {
                _character.enabled = true;
            }
            _renderer.enabled = true;
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.name != "The King")
        {
            return;
        }
        _corgiController.enabled = false;
        if (_character !=  null)
        {
            _character.enabled = false;
        }

        _renderer.enabled = false;
    }
}
