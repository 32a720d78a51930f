/*
 * Controls a flying enemy that chases the King along a swinging path, backs off after collisions,
 * retreats on contact, is knocked back when hit and idles when not acting. Two child objects made
 * in Awake do the steering: the tracker is rotated to point where the enemy should head, and the
 * oscillator, one unit out on the tracker's right axis, swings around it. The fly direction is
 * taken from the enemy toward the oscillator. Action runs the chase each frame, and NoAction spins
 * the tracker while idling. Boolean state flags decide which behavior owns the steering. The
 * Backward, Retreat and Idle coroutines set and clear these flags, and DelayedRevive resets all of
 * them two frames after a revive or reset.
 */
using System.Collections;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using MoreMountains.Feedbacks;
using UnityEngine;

// This script handles the movement and control of this enemy, and handles its animation
// in case it uses an animator (or not)

[RequireComponent(typeof(MoreMountains.Tools.AIBrain))]
[RequireComponent(typeof(MoreMountains.CorgiEngine.Character))]
[RequireComponent(typeof(MoreMountains.CorgiEngine.CharacterFly))]
[RequireComponent(typeof(MoreMountains.CorgiEngine.CorgiController))]
public class FlyingPiranhaController : IController
{
    [Header("Configuration")] 
    [SerializeField] private bool startInIdle;
    /// <summary>
    /// Lets Idle teleport the enemy back to its start position while no renderer is visible.
    /// </summary>
    [SerializeField] private bool goHome;
    [SerializeField] private float goHomeTime = 5;
    
    [Header("Movement")] 
    [SerializeField] private float flySpeed = 4;
    [SerializeField] private float backwardSpeed = 2;
    [SerializeField] private float backwardTime = 1;
    [SerializeField] private float retreatSpeed = 4;
    [SerializeField] private float retreatTime = 2;
    [SerializeField] private float idleTime = 5;
    [SerializeField] private float idleSpeed = 2;
    [SerializeField] private float knockbackMaxSpeed = 1;
    [SerializeField] private float knockbackTime = 1;
    
    [Header("Oscillator")]
    [SerializeField] private float oscillatorSpeed = 90;
    /// <summary>
    /// Total swing in degrees. MoveOscillator reverses at half of it on each side, so 90 gives
    /// about ±45 degrees.
    /// </summary>
    [SerializeField] private float oscillatorAngle = 90;
    [SerializeField] private float oscillatorBackwardSpeed = 80;
    [SerializeField] private float oscillatorBackwardAngle = 180;
    [SerializeField] private float oscillatorIdleSpeed = 90;
    /// <summary>
    /// Sign of the swing, always +1 or -1.
    /// </summary>
    private int _oscillatorDirection = 1;

    [SerializeField] private MMFeedbacks attackFeedBacks;
    
    private AIActionFlyPatrolBatEnemy _batPatrol;
    private MMPath _mmPath;
    private Renderer[] _renderers;

    private GameObject _tracker;
    private GameObject _oscillator;

    // States
    private bool _backwarding;
    private bool _knockbacking;
    private bool _retreating;
    private bool _idling;
    private bool _dead;
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    
    // Coroutines
    Coroutine _idlingCoroutine;
    Coroutine _enableCollisionsCoroutine;
    Coroutine _enableModelFlippingCoroutine;

    private bool _receivingDamage;

    // Knockback
    private Vector3 _knockbackDirection;
    private float _knockbackStartTime;
    private float _knockbackCurrentLerp;

    private Vector3 _initialPosition;
    private bool _returnedToHome;

    private bool _playingAttackAnimation;

    /// <summary>
    /// FlySpeed read in Start, and put back by DelayedRevive.
    /// </summary>
    private float _defaultSpeed;

    protected override void Awake()
    {
        base.Awake();
        _batPatrol = GetComponent<AIActionFlyPatrolBatEnemy>();
        _mmPath = GetComponent<MMPath>();
        _renderers = GetComponentsInChildren<Renderer>();
        
        // Tracker
        _tracker = new GameObject("Tracker");
        // The tracker sits at the enemy's origin, so only its rotation matters for steering.
        _tracker.transform.SetParent(transform);
        _tracker.transform.localPosition = Vector3.zero;
        
        // Oscillator
        _oscillator = new GameObject("Oscillator");
        _oscillator.transform.SetParent(_tracker.transform);
        // Places the oscillator one unit along the tracker's right axis. Its offset from the enemy
        // is then a unit vector turned by the tracker plus the swing.
        _oscillator.transform.localPosition = _tracker.transform.localPosition + Vector3.right;
    }

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
        
        // Init
        _initialPosition = transform.position;
        _defaultSpeed = characterFly.FlySpeed;
        
        // The handle is kept so OnControllerEnter can cancel idling when the chase begins.
        if(startInIdle) _idlingCoroutine = StartCoroutine(Idle());
        
        //Animator
        if (_batPatrol.startSleeping) characterAnimator.SetInteger(AnimatorStatus, 0);
        else characterAnimator.SetInteger(AnimatorStatus, 2);

        
        //Stop feedback on death
        if(health)
            health.OnDeath += () =>
            {
                attackFeedBacks?.StopFeedbacks();
            };
    }

    private void MoveTracker(Vector3 lookPoint)
    {
        // Points the tracker's right axis at the look point, which centers the oscillator's swing
        // on the line to it.
        _tracker.transform.right = (lookPoint - transform.position).normalized;
    }

    private void MoveOscillator()
    {
        var angle = _backwarding ? oscillatorBackwardAngle : oscillatorAngle;
        var speed = _backwarding ? oscillatorBackwardSpeed : oscillatorSpeed;

        // RotateAround both moves the oscillator on a circle around the tracker and turns it. That
        // is why its local z euler angle measures the swing.
        _oscillator.transform.RotateAround(_tracker.transform.position, Vector3.forward, _oscillatorDirection * speed * Time.deltaTime);
        
        var localRotationEulerAnglesZ = _oscillator.transform.localRotation.eulerAngles.z;
        // Example with angle 90: moving up, the direction flips to -1 once local z reaches 45
        // (still at most 180). Moving down, z wraps below 360 and flips back to +1 at 315 or
        // lower. With the backward angle of 180, the limits become 90 and 270.
        if (_oscillatorDirection > 0 && localRotationEulerAnglesZ >=angle/2 && localRotationEulerAnglesZ <= 180)
        {
            _oscillatorDirection = -1;
        } else if (_oscillatorDirection < 0 && localRotationEulerAnglesZ <= 360 - angle / 2 && localRotationEulerAnglesZ >= 180)
        {
            _oscillatorDirection = 1;
        }
    }

    private void ResetOscillatorAngle()
    {
        // Puts the oscillator back on the tracker's right axis with no swing.
        _oscillator.transform.localRotation = Quaternion.identity;
        _oscillator.transform.localPosition = _tracker.transform.localPosition + Vector3.right;
    }

    public override void OnControllerEnter()
    {
        if (!isActiveAndEnabled) return;
        
        if (_idlingCoroutine != null)
        {
            StopCoroutine(_idlingCoroutine);
            _idlingCoroutine = null;
            _idling = false;
        }

        if (_enableModelFlippingCoroutine != null)
        {
            StopCoroutine(_enableModelFlippingCoroutine);
            _enableModelFlippingCoroutine = null;
        }
        
        // Model flipping is off while chasing. OnControllerExit turns it back on after one second.
        character.FlipModelOnDirectionChange = false;
        _batPatrol.startSleeping = false;
        
        characterAnimator.SetInteger(AnimatorStatus, 2);
    }

    public override void Action()
    {
        if (!isActiveAndEnabled) return;
        
        LookAtPlayer();
        MoveOscillator();
        
        // The chase steers only when no other behavior owns the tracker.
        if (!_backwarding && !_knockbacking && !_retreating && !_idling)
        {
            // if we detect that we are colliding, we'll do a little backwards sequence to try to recalibrate our position
            if (corgiController.State.IsCollidingAbove || corgiController.State.IsCollidingBelow || corgiController.State.IsCollidingLeft || corgiController.State.IsCollidingRight)
            {
                // Backward sets _backwarding before its first yield, so a wall contact lasting
                // several frames starts it only once.
                StartCoroutine(Backward());
            }
            else
            {
                MoveTracker(KingVariables._theKing.transform.position);
                characterFly.FlySpeed = flySpeed;
            }
        }
        
        // We update our knockingback state if needed
        if (!_knockbacking)
        {
            // The oscillator offset is normalized, so it only gives a direction. FlySpeed sets how
            // fast the enemy moves.
            var oscillatorPositionNormalized = (_oscillator.transform.position - transform.position).normalized;

            characterFly.SetHorizontalMove(oscillatorPositionNormalized.x);
            characterFly.SetVerticalMove(oscillatorPositionNormalized.y);
        }
        
        // We manage the knockback
        if (_receivingDamage)
        {
            _retreating = false;
            _backwarding = false;
            _receivingDamage = false;
            _idling = false;
            _knockbacking = true;
            _knockbackStartTime = Time.time;
            _knockbackDirection = (transform.position - KingVariables._theKing.transform.position).normalized;
        }

        if (_knockbacking)
        {
            // Example: knockbackTime 1 and knockbackMaxSpeed 1. At 0.25 s the lerp is 0.25 and
            // FlySpeed is 0.75. The knockback ends once the lerp reaches 1.
            _knockbackCurrentLerp = (Time.time - _knockbackStartTime) / knockbackTime;
            characterFly.SetHorizontalMove(_knockbackDirection.x);
            characterFly.SetVerticalMove(_knockbackDirection.y);
            characterFly.FlySpeed = Mathf.Lerp(knockbackMaxSpeed, 0,_knockbackCurrentLerp);

            if (_knockbackCurrentLerp >= 1.0f)
            {
                _knockbacking = false;
            }
        }

        // Within 8 units the attack feedbacks and status 3 start once. The flag makes this an edge
        // trigger, and moving out of range reverses it.
        if (Vector3.Distance(transform.position, KingVariables._theKing.transform.position) < 8)
        {
            if (!_playingAttackAnimation)
            {
                attackFeedBacks?.Initialization();
                attackFeedBacks?.PlayFeedbacks();
                characterAnimator.SetInteger(AnimatorStatus, 3);
                _playingAttackAnimation = true;
            }
        }
        else if(_playingAttackAnimation)
        {
            attackFeedBacks?.StopFeedbacks();
            characterAnimator.SetInteger(AnimatorStatus, 2);
            _playingAttackAnimation = false;
        }
    }

    public override void NoAction()
    {
        // When we're not in the action state, we're at rest, just patrolling
        // if we're in the idle state, e.g. doing nothing, we play a small animation
        if (_idling)
        {
            // Turning the tracker each frame carries the oscillator in a circle, so flying toward
            // the oscillator makes the enemy loop in place.
            _tracker.transform.rotation *= Quaternion.AngleAxis(oscillatorIdleSpeed * Time.deltaTime, Vector3.forward);
            FlyToPoint(_oscillator.transform.position);
        }
    }
    
    public override void OnControllerExit()
    {
        // Nothing happens while _dead is set. OnEnemyDeath and OnEnemyReset set it, and
        // DelayedRevive clears it.
        if (!isActiveAndEnabled || _dead)
            return;

        // StopAllCoroutines can end Backward or Retreat midway, before they clear their own flags,
        // so the flags are cleared by hand.
        StopAllCoroutines();
        
        _backwarding = false;
        _knockbacking = false;
        _retreating = false;
        
        _enableCollisionsCoroutine = null;
        _enableModelFlippingCoroutine = StartCoroutine(EnableModelFlipping());

        if (_batPatrol.startSleeping) characterAnimator.SetInteger(AnimatorStatus, 0);
        else
        {
            characterAnimator.SetInteger(AnimatorStatus, 2);
            _idlingCoroutine = StartCoroutine(Idle());
        }
    }

    private void FlyToPoint(Vector3 flyPoint)
    {
        // Only the direction is set here. The enemy moves at the current FlySpeed.
        Vector3 direction = (flyPoint - transform.position).normalized;
        characterFly.SetHorizontalMove(direction.x);
        characterFly.SetVerticalMove(direction.y);
    }

    /// <summary>
    /// Backward heads diagonally away from the surface hit and toward the King's side for
    /// backwardTime. It then faces straight along that side at normal speed and holds before
    /// releasing the chase.
    /// </summary>
    private IEnumerator Backward()
    {
        _backwarding = true;
        characterFly.FlySpeed = backwardSpeed;
        
        ResetOscillatorAngle();

        if (corgiController.State.IsCollidingAbove)
        {
            if (transform.position.x < KingVariables._theKing.transform.position.x)
            {
                // Example: hitting the ceiling with the King to the right, the tracker faces
                // (2,-1) normalized, about (0.894, -0.447), down and right. It then faces right
                // and waits backwardTime + 0.5 seconds.
                _tracker.transform.right = new Vector3(2, -1).normalized;
                _oscillatorDirection = 1;
                yield return new WaitForSeconds(backwardTime);
                _tracker.transform.right = Vector3.right;
                ResetOscillatorAngle();
                characterFly.FlySpeed = flySpeed;
                yield return new WaitForSeconds(backwardTime+0.5f);
            }
            else
            {
                _tracker.transform.right = new Vector3(-2, -1).normalized;
                _oscillatorDirection = -1;
                yield return new WaitForSeconds(backwardTime);
                _tracker.transform.right = Vector3.left;
                ResetOscillatorAngle();
                characterFly.FlySpeed = flySpeed;
                yield return new WaitForSeconds(backwardTime+0.5f);
            }
        } else if (corgiController.State.IsCollidingBelow)
        {
            if (transform.position.x < KingVariables._theKing.transform.position.x)
            {
                _tracker.transform.right = new Vector3(2, 1).normalized;
                _oscillatorDirection = -1;
                yield return new WaitForSeconds(backwardTime);
                _tracker.transform.right = Vector3.right;
                ResetOscillatorAngle();
                characterFly.FlySpeed = flySpeed;
                yield return new WaitForSeconds(backwardTime+0.5f);
            }
            else
            {
                _tracker.transform.right = new Vector3(-2, 1).normalized;
                _oscillatorDirection = 1;
                yield return new WaitForSeconds(backwardTime);
                _tracker.transform.right = Vector3.left;
                ResetOscillatorAngle();
                characterFly.FlySpeed = flySpeed;
                yield return new WaitForSeconds(backwardTime+0.5f);
            }
        } else if (corgiController.State.IsCollidingRight)
        {
            // A wall on the right sends the enemy back left, diagonally toward the King's height,
            // then straight up or down, with only a 0.2 second hold.
            if (transform.position.y < KingVariables._theKing.transform.position.y)
            {
                _tracker.transform.right = new Vector3(-1, 2).normalized;
                _oscillatorDirection = -1;
                yield return new WaitForSeconds(backwardTime);
                _tracker.transform.right = Vector3.up;
                ResetOscillatorAngle();
                characterFly.FlySpeed = flySpeed;
                yield return new WaitForSeconds(0.2f);
            }
            else
            {
                _tracker.transform.right = new Vector3(-1, -2).normalized;
                _oscillatorDirection = 1;
                yield return new WaitForSeconds(backwardTime);
                _tracker.transform.right = Vector3.down;
                ResetOscillatorAngle();
                characterFly.FlySpeed = flySpeed;
                yield return new WaitForSeconds(0.2f);
            }
        } else if (corgiController.State.IsCollidingLeft)
        {
            if (transform.position.y < KingVariables._theKing.transform.position.y)
            {
                _tracker.transform.right = new Vector3(1, 2).normalized;
                _oscillatorDirection = 1;
                yield return new WaitForSeconds(backwardTime);
                _tracker.transform.right = Vector3.up;
                ResetOscillatorAngle();
                characterFly.FlySpeed = flySpeed;
                yield return new WaitForSeconds(0.2f);
            }
            else
            {
                _tracker.transform.right = new Vector3(1, -2).normalized;
                _oscillatorDirection = -1;
                yield return new WaitForSeconds(backwardTime);
                _tracker.transform.right = Vector3.down;
                ResetOscillatorAngle();
                characterFly.FlySpeed = flySpeed;
                yield return new WaitForSeconds(0.2f);
            }
        }
        // Reverses the swing and recenters it, so the chase resumes from a neutral swing.
        _oscillatorDirection *= -1;
        ResetOscillatorAngle();
        _backwarding = false;
    }

    private IEnumerator Retreat()
    {
        _retreating = true;
        // Flies straight away from the King at retreatSpeed for retreatTime. Action skips the
        // chase meanwhile, so the tracker keeps this direction.
        var direction = (transform.position - KingVariables._theKing.transform.position).normalized;
        _tracker.transform.right = direction;
        ResetOscillatorAngle();
        characterFly.FlySpeed = retreatSpeed;

        yield return new WaitForSeconds(retreatTime);
        
        characterFly.FlySpeed = flySpeed;
        ResetOscillatorAngle();
        
        _retreating = false;
    }
    
    private IEnumerator Idle()
    {
        _idling = true;
        characterAnimator.SetInteger(AnimatorStatus, 2);
        characterFly.FlySpeed = idleSpeed;
        ResetOscillatorAngle();
        
        // Loops every idleTime seconds. Only GoToInitialPosition ends the loop, so without goHome
        // the enemy idles until a controller switch or revive stops the coroutine.
        while (!_returnedToHome)
        {
            yield return new WaitForSeconds(idleTime);

            if (!IsVisibleOnCamera() && goHome)
            {
                // Yielding on the nested coroutine pauses the loop until that coroutine finishes.
                yield return StartCoroutine(GoToInitialPosition());
            }
        }

        _returnedToHome = false;
        _idling = false;
    }

    private IEnumerator GoToInitialPosition()
    {
        yield return new WaitForSeconds(goHomeTime);
        // The enemy is teleported only if it is still unseen after goHomeTime. Otherwise the idle
        // loop continues.
        if (!IsVisibleOnCamera())
        {
            transform.position = _initialPosition;
            _returnedToHome = true;
        }
    }

    private bool IsVisibleOnCamera()
    {
        // True if any camera renders at least one of the child renderers.
        return _renderers.Any(renderer1 => renderer1.isVisible);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Contact is matched by the object name "The King". An ongoing retreat is not restarted.
        if (other.name.Equals("The King") && !_retreating)
        {
            StartCoroutine(Retreat());
        }
    }
    
    IEnumerator EnableModelFlipping()
    {
        // This check runs inside StartCoroutine, before the caller stores the new handle, so it
        // sees the previous handle. It continues only if that handle was left null by
        // OnControllerEnter, DelayedRevive or the field's initial value.
        if (_enableModelFlippingCoroutine != null) yield break;

        yield return new WaitForSeconds(1);
        character.FlipModelOnDirectionChange = true;
    }

    protected override void OnEnemyHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration, float invincibilityDuration)
    {
        base.OnEnemyHitDamage(receiver, instigator, damage, flickerDuration, invincibilityDuration);
        // Action reads this flag to start a knockback.
        _receivingDamage = true;
    }
    
    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        StartCoroutine(DelayedRevive());
    }
    
    protected override void OnEnemyReset()
    {
        base.OnEnemyReset();
        // Marking dead keeps OnControllerExit from acting until DelayedRevive finishes.
        _dead = true;
        StopAllCoroutines();
        StartCoroutine(DelayedRevive());
    }

    private IEnumerator DelayedRevive()
    {
        // The reset runs two frames later, and its StopAllCoroutines also ends anything started in
        // between.
        yield return null;
        yield return null;
        
        StopAllCoroutines();
        _oscillatorDirection = 1;
        
        _backwarding = false;
        _knockbacking = false;
        _retreating = false;
        _idling = false;
        _dead = false;
        _receivingDamage = false;
        _playingAttackAnimation = false;
        
        _idlingCoroutine = null;
        _enableCollisionsCoroutine = null;
        _enableModelFlippingCoroutine = null;
        
        character.FlipModelOnDirectionChange = true;
        // Restores the sleeping choice the patrol started with.
        _batPatrol.startSleeping = _batPatrol.InitialStartSleeping;
        _mmPath.InitFalso();
        
        characterFly.SetHorizontalMove(0);
        characterFly.SetVerticalMove(0);
        characterFly.FlySpeed = _defaultSpeed;

        if (startInIdle)
            _idlingCoroutine = StartCoroutine(Idle());

        //Animator
        if (_batPatrol.startSleeping) characterAnimator.SetInteger(AnimatorStatus, 0);
        else characterAnimator.SetInteger(AnimatorStatus, 2);
    }

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
        attackFeedBacks?.StopFeedbacks();
        _dead = true;
    }


    
    private void OnDrawGizmos()
    {
        // The gizmo needs the two child objects, which exist only after Awake. It draws the
        // oscillator as a red sphere.
        if (_tracker && _oscillator)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(_oscillator.transform.position, 0.15f);
        }
    }
}
