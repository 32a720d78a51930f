/*
 * Moves a thrown grenade with its CorgiController and explodes it on its first collision or when a
 * Player-tagged collider enters its trigger. Explode zeroes the force, sets animator status 0 and
 * destroys the object 0.625 s later; the _exploded flag makes this happen only once.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class AlexanderGrenadeController : MonoBehaviour
{
    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    private Animator _animator;
    private CorgiController _corgiController;
    private bool _exploded;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _corgiController = GetComponent<CorgiController>();
    }

    private void Update()
    {
        if (!_exploded && _corgiController.State.HasCollisions)
        {
            Explode();
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!_exploded && other.CompareTag("Player"))
        {
            Explode();
        }
    }

    public void SetForce(Vector2 force)
    {
        _corgiController.SetForce(force);
    }

    private void Explode()
    {
        _exploded = true;

        SetForce(Vector2.zero);

        _animator.SetInteger(AnimatorStatus, 0);

        Destroy(gameObject, 0.625f);
    }
}
