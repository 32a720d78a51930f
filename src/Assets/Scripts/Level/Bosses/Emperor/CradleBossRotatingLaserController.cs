/*
 * Runs a timed rotating laser. After startTime it enables DamageOnTouch, sets every child sprite
 * to full alpha, and spins the Rigidbody2D. After rotationTime it disables damage, fades the
 * sprites to half alpha, stops the spin, and destroys the object 0.5 s later.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class CradleBossRotatingLaserController : MonoBehaviour
{
    #region INSPECTOR
    [SerializeField] private float startTime;
    [SerializeField] private float rotationTime;
    [SerializeField] private float rotationSpeed;
    #endregion
    private Rigidbody2D _rigidbody2D;
    private DamageOnTouch _damageOnTouch;
    private SpriteRenderer[] _spriteRenderers;

    private void Awake()
    {
        _rigidbody2D = GetComponent<Rigidbody2D>();
        _damageOnTouch = GetComponent<DamageOnTouch>();
        _spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
    }
    private void Start()
    {
        StartCoroutine(Rotate());
    }
    IEnumerator Rotate()
    {
        yield return new WaitForSeconds(startTime);
        _damageOnTouch.enabled = true;
        foreach (var spriteRenderer in _spriteRenderers)
        {
            var color = spriteRenderer.color;
            color.a = 1;
            spriteRenderer.color = color;
        }
        // In Unity 2D, positive angularVelocity turns counterclockwise, so a laser left of the
        // king spins one way and a laser right of the king (or level with it) spins the other.
        if (transform.position.x < KingVariables._theKing.transform.position.x)
        {
            _rigidbody2D.angularVelocity = rotationSpeed;
        }
        else
        {
            _rigidbody2D.angularVelocity = -rotationSpeed;
        }

        yield return new WaitForSeconds(rotationTime);
        _damageOnTouch.enabled = false;
        foreach (var spriteRenderer in _spriteRenderers)
        {
            var color = spriteRenderer.color;
            color.a = 0.5f;
            spriteRenderer.color = color;
        }
        _rigidbody2D.angularVelocity = 0;
        yield return new WaitForSeconds(0.5f);
        
        Destroy(gameObject);
    }
}
