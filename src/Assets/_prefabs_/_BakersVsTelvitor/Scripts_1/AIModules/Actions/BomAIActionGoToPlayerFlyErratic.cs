/*
 * Drives a flying bomb that chases the king on a wavering heading, is knocked away from the king
 * after a hit, and explodes when it touches the player. Hits only raise a flag, and PerformAction
 * turns that flag into a knockback whose speed fades over knockbackTime before the chase resumes.
 * The death handler clears the flags and stops the feedbacks, and the revive handler reattaches
 * the particles.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;
using MoreMountains.Feedbacks;
using NaughtyAttributes;

[RequireComponent(typeof(CharacterFly))]
public class BomAIActionGoToPlayerFlyErratic : AIActionBrarolio
{
    [SerializeField] private float flySpeed;
    [SerializeField] private float maxErraticAngle;
    [SerializeField] private float erraticAngleSpeed;
    
    [SerializeField] private float knockbackMaxSpeed = 1f;
    [SerializeField] private float knockbackTime = 1f;
    
    [SerializeField] private Transform particles;

    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks growFeedbacks;
    [SerializeField] private MMFeedbacks explodeDeathFeedbacks;
    [SerializeField] private MMFeedbacks audioFireFeedBack;
    
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    
    private float _knockbackStartTime;
    private bool _receivingDamage;
    private bool _knockbacking;
    private Vector3 _knockbackDirection;
    private float _knockbackCurrentLerp;

    private float _currentAngle;
    
    /// <summary>
    /// Stored so the particles, which are detached on explosion, can be put back on revive.
    /// </summary>
    private Transform _particlesDefaultParent;

    protected override void Start()
    {
        health.OnDeath += OnDeath;
        health.OnRevive += OnRevive;
        
        
        // The fire sound starts in Start, not on state entry.
        audioFireFeedBack?.PlayFeedbacks();

        _particlesDefaultParent = particles.parent;
    }

    private void OnRevive()
    {
        particles.SetParent(_particlesDefaultParent, true);
        particles.localPosition = new Vector3(0.39f, 1.33f, 0.01f);
        animator.SetInteger(AnimatorStatus, 0);
    }

    public override void OnEnterState()
    {
        base.OnEnterState();
        
        growFeedbacks?.Initialization();
        growFeedbacks?.PlayFeedbacks();
        
        if (health)
        {
            // The hit handler only sets the flag; the knockback begins on the next PerformAction.
            health.OnHit += () =>
            {
                _receivingDamage = true;
            };
        }

        if (explodeDeathFeedbacks)
        {
            // When explode feedbacks are assigned, they replace Health's death feedbacks, with
            // deathFeedbacksBothSides turned off.
            animator.SetInteger(AnimatorStatus, 1);
            
            health.deathFeedbacksBothSides = false;
            health.DeathFeedbacks = explodeDeathFeedbacks;
        }
        
        
        characterFly.FlySpeed = flySpeed;
    }

    public override void PerformAction()
    {
        if (_receivingDamage)
        {
            _receivingDamage = false;
            _knockbacking = true;
            
            _knockbackStartTime = Time.time;
            // Points from the king to the bomb, so the knockback pushes the bomb away.
            _knockbackDirection = (transform.position - KingVariables._theKing.transform.position).normalized;
        }
        
        if (_knockbacking)
        {
            // Fraction of knockbackTime elapsed. With knockbackTime 1, 0.25 s after the hit this
            // is 0.25, and the speed is 0.75 times knockbackMaxSpeed.
            _knockbackCurrentLerp = (Time.time - _knockbackStartTime) / knockbackTime;
            
            characterFly.SetHorizontalMove(_knockbackDirection.x);
            characterFly.SetVerticalMove(_knockbackDirection.y);
            
            characterFly.FlySpeed = Mathf.Lerp(knockbackMaxSpeed, 0, _knockbackCurrentLerp);

            // Returning skips the chase while the bomb is knocked back. Once the fraction reaches
            // 1, the speed is restored and the chase runs in the same frame.
            if (_knockbackCurrentLerp < 1)
            {
                return;
            }

            _knockbacking = false;
            characterFly.FlySpeed = flySpeed;
        }
        
        Vector2 direction = (KingVariables._theKing.transform.position - transform.position).normalized;
        // The gravity angle is subtracted from the erratic offset before the heading is rotated.
        direction = Quaternion.AngleAxis(_currentAngle - characterGravity.GravityAngle, Vector3.forward) * direction;
        
        characterFly.SetHorizontalMove(direction.x);
        characterFly.SetVerticalMove(direction.y);
        
        // Swings between minus and plus half of maxErraticAngle and is used on the next frame.
        _currentAngle = Mathf.PingPong(Time.time * erraticAngleSpeed, maxErraticAngle) - maxErraticAngle / 2f;
    }

    private void OnDeath()
    {
        _receivingDamage = false;
        _knockbacking = false;
        
        growFeedbacks?.StopFeedbacks();
        audioFireFeedBack?.StopFeedbacks();
    }
    
    /// <summary>
    /// Unity runs this message as a coroutine. It sets status 2, waits a frame, detaches the
    /// particles while keeping their world position, then kills the bomb.
    /// </summary>
    private IEnumerator OnCollisionEnter2D(Collision2D other)
    {
        if (other.collider.CompareTag("Player"))
        {
            animator.SetInteger(AnimatorStatus, 2);
            yield return null;
            particles.SetParent(null, true);
            
            health.Kill();
        }
    }

    /// <summary>
    /// Works like the collision path but waits two frames before detaching and killing.
    /// </summary>
    private IEnumerator OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            animator.SetInteger(AnimatorStatus, 2);
            yield return null;
            yield return null;
            particles.SetParent(null, true);
            
            health.Kill();
        }
    }
}
