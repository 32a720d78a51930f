/*
 * Handles a thrown mine that can't damage anything in flight. It arms when its CorgiController
 * first reports a collision, then explodes 4 s later, or at once when a Player-tagged collider
 * enters its trigger after arming.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class AlexanderMineController : MonoBehaviour
{
    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    private Animator _animator;
    private CorgiController _corgiController;
    private DamageOnTouch _damageOnTouch;
    private bool _armed;
    private bool _exploded;
    private LayerMask _backupLayerMask;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _corgiController = GetComponent<CorgiController>();
        _damageOnTouch = GetComponentInChildren<DamageOnTouch>();
    }

    private void Start()
    {
        // Saves the DamageOnTouch target mask and swaps in an empty one, so the mine hurts nothing
        // until Update restores the mask on landing.
        _backupLayerMask = _damageOnTouch.TargetLayerMask;
        _damageOnTouch.TargetLayerMask = LayerMask.GetMask();
    }

    private void Update()
    {
        if (!_armed && _corgiController.State.HasCollisions)
        {
            _armed = true;

            _damageOnTouch.TargetLayerMask = _backupLayerMask;
            _damageOnTouch.enabled = true;

            SetForce(Vector2.zero);

            _animator.SetInteger(AnimatorStatus, 1);

            Invoke(nameof(Explode), 4f);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (_armed && !_exploded && other.CompareTag("Player"))
        {
            // Cancelling the timed call keeps Explode from running a second time 4 s after arming.
            CancelInvoke(nameof(Explode));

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
