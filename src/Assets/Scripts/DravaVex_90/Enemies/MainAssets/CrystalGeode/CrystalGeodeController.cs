/*
 * Runs a flying enemy in an endless move-and-shoot cycle. Move flies for moveDuration while Rotate
 * turns the body 135 degrees, then Shoot fires four projectiles 90 degrees apart and starts Move
 * again. Without a path, Update reflects the travel direction off walls, floors and ceilings; with
 * a path, it steers toward the path's current point. Action adds an optional knockback after a hit
 * that pushes the enemy away from the King, with speed fading to zero. OnEnable starts the cycle,
 * and OnDisable stops every coroutine and resets the flags they use.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

public class CrystalGeodeController : IController
{
    [Header("Movement Settings")]
    [SerializeField]
    private Vector2 initialDirection = Vector2.one;
    [SerializeField]
    private float moveDuration = 1;
    [SerializeField]
    private float timeBeforeShoot = 0.2f;
    [SerializeField]
    private float timeAfterShoot = 0.2f;
    /// <summary>
    /// Flight speed right after a hit; it fades linearly to zero over knockbackTime seconds.
    /// </summary>
    [SerializeField]
    private float knockbackMaxSpeed = 1;
    [SerializeField]
    private float knockbackTime = 1;
    [Header("Settings")]
    [SerializeField]
    private bool usePath;
    [SerializeField]
    private float speed;
    [SerializeField]
    private bool haveKnockback;

    [Header("References")]
    [SerializeField]
    private SpriteRenderer body;
    [SerializeField]
    private Transform projectilePrefab;

    [Header("Feedbacks")]
    [SerializeField]
    private MMFeedbacks moveFeedbacks;
    [SerializeField]
    private MMFeedbacks bounceFeedbacks;
    [SerializeField]
    private MMFeedbacks shotFeedbacks;

    
    private CorgiController _corgiController;
    private CharacterFly _characterFly;
    private MMPath _mmPath;
    private Health _health;
    private Animator _animator;
    private CharacterSoulContainer _characterSoulContainer;

    /// <summary>
    /// Cleared while a bounce coroutine waits for the wall contact to end, so one contact flips the
    /// direction only once.
    /// </summary>
    private bool _checkHorizontalCollisions = true;
    private bool _checkVerticalCollisions = true;

    private bool _backwarding;

    private bool _knockbacking;

    private bool _retreating;

    private bool _idling;
    /// <summary>
    /// Set by the OnHit handler and consumed by Action, which turns it into a knockback.
    /// </summary>
    private bool _receivingDamage;

    private Vector3 _knockbackDirection;
    private float _knockbackStartTime;
    private float _knockbackCurrentLerp;
    /// <summary>
    /// Travel direction, flipped per axis on bounces and restored after a knockback.
    /// </summary>
    private Vector2 _currentDirection;

    /// <summary>
    /// True only from the start of Shoot until the projectiles are spawned; collision checks are
    /// skipped meanwhile.
    /// </summary>
    private bool shooting;
    
    private static readonly int Status = Animator.StringToHash("status");

    protected override void Awake()
    {
        _corgiController = GetComponent<CorgiController>();
        _health = GetComponent<Health>();
        _characterFly = GetComponent<CharacterFly>();
        _mmPath = GetComponent<MMPath>();
        _animator = GetComponent<Animator>();

        // Looks for the soul container in children, including inactive ones, and then in parents;
        // it is attached to each projectile.
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        if (_characterSoulContainer == null)
        {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }

        moveFeedbacks?.Initialization();
    }

    protected override void Start()
    {
        _currentDirection = initialDirection.normalized;
        _characterFly.SetHorizontalMove(_currentDirection.x);
        _characterFly.SetVerticalMove(_currentDirection.y);

        if (_health)
        {
            _health.OnHit += () =>
            {
                _receivingDamage = true;
            };

            _health.OnDeath += () =>
            {
                if (moveFeedbacks && moveFeedbacks.IsPlaying)
                {
                    moveFeedbacks.StopFeedbacks();
                }
            };
        }
    }

    public override void Action()
    {
        if (haveKnockback)
        {
            if (_receivingDamage)
            {
                _retreating = false;
                _backwarding = false;

                _receivingDamage = false;
                _idling = false;
                _knockbacking = true;
                _knockbackStartTime = Time.time;

                // The knockback points away from the King and is normalized, so its strength does
                // not depend on distance.
                _knockbackDirection = (transform.position - KingVariables._theKing.transform.position).normalized;
            }

            if (_knockbacking)
            {
                // Mathf.Lerp clamps this fraction. With knockbackMaxSpeed 1 and knockbackTime 1,
                // the speed is 0.75 a quarter second after the hit and 0 from one second on.
                _knockbackCurrentLerp = (Time.time - _knockbackStartTime) / knockbackTime;

                _characterFly.SetHorizontalMove(_knockbackDirection.x);
                _characterFly.SetVerticalMove(_knockbackDirection.y);
                _characterFly.FlySpeed = Mathf.Lerp(knockbackMaxSpeed, 0, _knockbackCurrentLerp);

                if (_knockbackCurrentLerp >= 1)
                {
                    _knockbacking = false;
                    // Only the direction is restored; FlySpeed stays at 0 until Move sets it again
                    // at the start of its next cycle.
                    _characterFly.SetHorizontalMove(_currentDirection.x);
                    _characterFly.SetVerticalMove(_currentDirection.y);
                }
            }
        }
    }

    private IEnumerator Move()
    {
        // Each cycle starts after a random delay of up to 0.5 s.
        yield return new WaitForSeconds(Random.Range(0,0.5f));
        _characterFly.FlySpeed = speed;
        StartCoroutine(Rotate());
        moveFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(moveDuration);
        _characterFly.FlySpeed = 0;
        // Shoot ends by starting Move again, so the two coroutines loop until OnDisable stops
        // them.
        StartCoroutine(Shoot());
    }

    private IEnumerator Rotate()
    {
        var currentRotation = body.transform.rotation;
        // i reaches 1 after about moveDuration seconds. The last step may stop short of 1, so the
        // exact 135 degrees is set after the loop.
        for(float i = 0; i <= 1; i+= 1/moveDuration * Time.deltaTime)
        {
            // The rotation is relative to the rotation at the start of this move, so each cycle
            // adds 135 degrees.
            body.transform.rotation = Quaternion.AngleAxis(Mathf.Lerp(0, 135, i), Vector3.forward) * currentRotation;
            yield return null;
        }
        body.transform.rotation = Quaternion.AngleAxis(135, Vector3.forward) * currentRotation;
    }

    private IEnumerator Shoot()
    {
        if (shooting)
            yield break;
        
        shooting = true;
        yield return new WaitForSeconds(timeBeforeShoot);
        _animator.SetInteger(Status, 1);
        var rotation = body.transform.rotation;
        // The four shots are 90 degrees apart relative to the body. If the body starts unrotated,
        // it is at 135 after the first move, giving shots at 180, 270, 0 and 90. After the second
        // move it is at 270, giving 315, 45, 135 and 225, so volleys alternate between
        // axis-aligned and diagonal.
        var projectile = Instantiate(projectilePrefab, transform.position, Quaternion.AngleAxis(45, Vector3.forward) * rotation);
        if (_characterSoulContainer != null)
        {
            projectile.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;
        }
        
        projectile = Instantiate(projectilePrefab, transform.position, Quaternion.AngleAxis(135, Vector3.forward) * rotation);
        if (_characterSoulContainer != null)
        {
            projectile.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;
        }
        
        projectile = Instantiate(projectilePrefab, transform.position, Quaternion.AngleAxis(225, Vector3.forward) * rotation);
        if (_characterSoulContainer != null)
        {
            projectile.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;
        }
        
        projectile = Instantiate(projectilePrefab, transform.position, Quaternion.AngleAxis(315, Vector3.forward) * rotation);
        if (_characterSoulContainer != null)
        {
            projectile.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;
        }
        shotFeedbacks?.PlayFeedbacks();
        // shooting is cleared before the after-shot pause, so bounces are checked again while
        // waiting.
        shooting = false;
        yield return new WaitForSeconds(timeAfterShoot);
        _animator.SetInteger(Status, 0);
        StartCoroutine(Move());
    }

    protected override void Update()
    {
        if (!usePath)
        {
            if (!shooting && _checkHorizontalCollisions)
            {
                // Only contact on the side the geode is heading toward counts.
                if ((_corgiController.State.IsCollidingRight && _currentDirection.x > 0) ||
                    (_corgiController.State.IsCollidingLeft && _currentDirection.x < 0))
                {
                    StartCoroutine(HorizontalCollision());
                }
            }

            if (!shooting && _checkVerticalCollisions)
            {
                if ((_corgiController.State.IsCollidingAbove && _currentDirection.y > 0) ||
                    (_corgiController.State.IsCollidingBelow && _currentDirection.y < 0))
                {
                    StartCoroutine(VerticalCollision());
                    return;
                }
            }
        }
        else
        {
            FollowPath();
        }
    }

    private IEnumerator HorizontalCollision()
    {
        // Flips the horizontal component, then waits until contact on the old side ends before
        // checking again.
        _currentDirection.x *= -1;
        _characterFly.SetHorizontalMove(_currentDirection.x);
        bounceFeedbacks?.PlayFeedbacks();

        _checkHorizontalCollisions = false;
        // After the flip, the old wall lies opposite the new direction; for example, the geode may
        // still touch the right wall while x is negative.
        yield return new WaitWhile(() =>
            (_corgiController.State.IsCollidingRight && _currentDirection.x < 0) ||
            (_corgiController.State.IsCollidingLeft && _currentDirection.x > 0));
        _checkHorizontalCollisions = true;
    }

    private IEnumerator VerticalCollision()
    {
        // Works like HorizontalCollision, for contacts above and below.
        _currentDirection.y *= -1;
        _characterFly.SetVerticalMove(_currentDirection.y);
        bounceFeedbacks?.PlayFeedbacks();

        _checkVerticalCollisions = false;
        yield return new WaitWhile(() =>
            (_corgiController.State.IsCollidingAbove && _currentDirection.y < 0) ||
            (_corgiController.State.IsCollidingBelow && _currentDirection.y > 0));
        _checkVerticalCollisions = true;
    }

    private void FollowPath()
    {
        // Steers straight toward the path's current point, using a normalized direction.
        var direction = (_mmPath.CurrentPoint() - transform.position).normalized;
        _characterFly.SetHorizontalMove(direction.x);
        _characterFly.SetVerticalMove(direction.y);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Reset in case the object was disabled mid-shot; Move then starts a fresh cycle.
        shooting = false;
        StartCoroutine(Move());
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        shooting = false;
        // Stopping the coroutines can leave a bounce check disabled, so both checks are re-enabled
        // here.
        StopAllCoroutines();
        _checkHorizontalCollisions = true;
        _checkVerticalCollisions = true;
    }
}
