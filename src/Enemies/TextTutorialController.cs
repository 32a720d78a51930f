/*
 * Shows a tutorial panel through the animator's status parameter while the object named "The King"
 * is in the trigger, and hides it after he leaves. On exit, HideTutorial waits 0.2 s and sets
 * status 2 only if entered is still false, so a quick re-entry keeps the panel shown.
 */
using System.Collections;
using UnityEngine;

public class TextTutorialController : MonoBehaviour
{
    private Animator _animator;
    private bool entered;
    private bool justOpened, blockMap;

    private void Start()
    {
        _animator = GetComponent<Animator>();
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.name == "The King")
        {
            entered = true;
            _animator.SetInteger("status", 1);
        }
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if (other.gameObject.name == "The King" && _animator.GetInteger("status") == 0)
        {
            entered = true;
            _animator.SetInteger("status", 1);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.name == "The King")
        {
            entered = false;
            StartCoroutine(HideTutorial());
        }
    }

    IEnumerator HideTutorial()
    {
        yield return new WaitForSeconds(0.2f);
        if (!entered)
        {
            _animator.SetInteger("status", 2);
        }
    }
}
