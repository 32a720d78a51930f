/*
 * Drives one of two cooperating minions in the undersea boss fight, running a timed loop of attack
 * states until the minion dies, is paused, or is killed for good. Start sets health by difficulty
 * and hooks Health events, waits out the spawn state, then StatesLoop repeatedly asks NextState
 * for a state and runs that state's coroutine. Each attack picks timings and feedbacks from the
 * current PhaseConfig, and FixedUpdate turns the minion toward its target while
 * _currentLookRotationSpeed is non-zero. Death, Revive, TotalDeath, Join and Disjoin break into
 * the loop from outside by stopping coroutines or moving the transform with DOTween. Both minions
 * share the boss Animator, so every parameter write picks the Minion1 or Minion2 variant from
 * _leftMinion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Each minion holds a reference to its partner in otherMinion and reads the partner's CurrentState
/// to pick its own attacks, shield the partner, or stop shielding when the partner dies.
/// </summary>
public class UnderseaBossMinionController : MonoBehaviour
{
    /// <summary>
    /// Settings for one boss phase; phasesConfig holds one per phase and _currentPhaseIndex selects
    /// which one the states read.
    /// </summary>
    [Serializable]
    private class PhaseConfig
    {
        public GreenStateConfig greenStateConfig;
        public PurpleStateConfig purpleStateConfig;
        public BlueStateConfig blueStateConfig;
        public DeathAndReviveStateConfig deathAndReviveStateConfig;
        public JoinConfig joinConfig;
        public JoinConfig disjoinConfig;
        public MMFeedbacks explosionFeedbacks;
        public MMFeedbacks reviveFeedbacks;
    }

    /// <summary>
    /// Timings for the shield attack. The minion turns toward the other minion, waits
    /// timeBeforeShield, fires the beam, then keeps the shield up for up to duration seconds before
    /// waiting timeAfterShield.
    /// </summary>
    [Serializable]
    private class GreenStateConfig
    {
        [Header("Settings")]
        public float lookRotationSpeed;
        public float timeBeforeShield;
        public float duration;
        public float timeAfterShield;
        
        [Header("Feedbacks")]
        public MMFeedbacks shootShieldFeedbacks;
        public MMFeedbacks stopShootShieldFeedbacks;
        public MMFeedbacks enableShieldFeedbacks;
        public MMFeedbacks disableShieldFeedbacks;
    }
    
    /// <summary>
    /// Timings for the laser attack, used once per shot for numberOfShoot shots. Pointing runs at
    /// the fast rotation speed first and then the low speed. Shooting and disappearing follow, then
    /// a pause before the next shot.
    /// </summary>
    [Serializable]
    private class PurpleStateConfig
    {
        [Header("Settings")]
        public float lookRotationSpeed;

        public LayerMask laserHitLayers;
        public float laserMaxDistance;
        
        public float timeBeforePointing;
        public int numberOfShoot;
        public float laserPointingLowDuration;
        public float laserPointingFastDuration;
        public float pointingRotationLowSpeed;
        public float pointingRotationFastSpeed;
        public float laserShootingDuration;
        public float shootingRotationSpeed;
        public float laserDisappearDuration;
        public float timeAfterDisappear;
        
        [Header("Feedbacks")]
        public MMFeedbacks laserPointingFeedbacks;
        public MMFeedbacks laserShotFeedbacks;
        public MMFeedbacks laserEndShootFeedbacks;
    }
    
    /// <summary>
    /// Timings for the dash attack. The minion aims, stops rotating, casts its collider forward to
    /// find how far it can travel, dashes there while leaving damage trails, then retreats to its
    /// start position. shotSpeed and retreatSpeed are used as speeds, not durations, because the
    /// tweens are speed-based.
    /// </summary>
    [Serializable]
    private class BlueStateConfig
    {
        [Header("Settings")]
        public float lookRotationSpeed;
        
        public float timeBeforeAim;
        public float aimDuration;
        public float aimRotationSpeed;
        public float timeBeforeGhost;
        
        public float timeBeforeShot;
        public LayerMask shotHitLayers;
        public Ease shotMoveCurve;
        public float shotMaxDistance;
        public float shotSpeed;
        public float timeBetweenDamageTrail;
        
        /// <summary>
        /// Only read on Mythic difficulty, where an explosion prefab is spawned at the end of the
        /// dash.
        /// </summary>
        public float timeBeforeMythicExplosion = .5f;
        public GameObject blueMythicExplosionPrefab;

        public float timeBeforeRetreat;
        public Ease retreatMoveCurve;
        public float retreatSpeed;
        public float timeAfterRetreat;

        [Header("Feedbacks")]
        public MMFeedbacks chargeShotFeedbacks;
        public MMFeedbacks shotFeedbacks;
        public MMFeedbacks impactFeedbacks;
    }

    /// <summary>
    /// Wait before reviving and the tween that carries the dead minion back to its start position
    /// and upright rotation.
    /// </summary>
    [Serializable]
    private class DeathAndReviveStateConfig
    {
        [Header("Settings")]
        public float timeBeforeRevive;
        public Ease goInitPosCurve;
        public float goInitPosDuration;
        
        /// <summary>
        /// Mythic difficulty uses this wait instead of timeBeforeRevive.
        /// </summary>
        [Header("Settings")]
        public float timeBeforeReviveMythic = 3;
    }

    /// <summary>
    /// Used for both joining and disjoining. Rotation runs as a separate tween. The vertical and
    /// horizontal moves run in a sequence whose order differs between Join and Disjoin.
    /// </summary>
    [Serializable]
    private class JoinConfig
    {
        [Header("Settings")]
        public Ease rotationCurve;
        public float rotationDelay;
        public float rotationDuration;
        public Ease goVerticalCurve;
        public float goVerticalDelay;
        public float goVerticalDuration;
        public Ease goHorizontalCurve;
        public float goHorizontalDelay;
        public float goHorizontalDuration;
        
        [Header("Feedbacks")]
        public MMFeedbacks startFeedbacks;
        public MMFeedbacks endFeedbacks;
    }

    /// <summary>
    /// Spawn runs only from Start or when forced. Death, Revive and TotalDeath are entered through
    /// Health events or the public methods, while Pause comes from NextState while _paused is set.
    /// </summary>
    public enum State
    {
        Spawn,
        Green,
        Purple,
        Blue,
        Pause,
        Death,
        Revive,
        TotalDeath
    }

    /// <summary>
    /// The three states NextState picks from at random. FixedUpdate also turns the minion toward
    /// its target only while the current state is one of these.
    /// </summary>
    private readonly State[] _attackStates = new []
    {
        State.Green,
        State.Purple,
        State.Blue
    };
    
    /// <summary>
    /// Indexed by _currentPhaseIndex, which only NextPhase increases, so it needs an entry for
    /// every phase the fight reaches.
    /// </summary>
    [SerializeField] private PhaseConfig[] phasesConfig;

    /// <summary>
    /// Health values applied in Start; Mythic uses mythicHealth regardless of the normal difficulty
    /// setting.
    /// </summary>
    [SerializeField] private int easyHealth;
    [SerializeField] private int normalHealth;
    [SerializeField] private int hardHealth;
    [SerializeField] private int mythicHealth;
    
    [Header("All Phases Prefabs")]
    [SerializeField] private Transform damageTrailPrefab;
    
    [Header("All Phases References")]
    [SerializeField] private UnderseaBossController mainBoss;
    [SerializeField] private UnderseaBossMinionController otherMinion;
    /// <summary>
    /// Join lines the minion up with joinParent's height and keeps its current distance to
    /// joinPoint as the horizontal offset from joinParent.
    /// </summary>
    [SerializeField] private Transform joinPoint;
    [SerializeField] private Transform joinParent;
    
    [SerializeField] private MeshRenderer shieldRenderer;
    [SerializeField] private Collider2D shieldCollider;
    
    [SerializeField] private SpriteRenderer laserSprite;
    [SerializeField] private Animator laserAnimator;
    [SerializeField] private BoxCollider2D laserCollider;
    [SerializeField] private Transform laserImpact;
    
    [BoxGroup("Laser Extra 1")]
    [SerializeField] private SpriteRenderer laserSpriteExtra1;
    [BoxGroup("Laser Extra 1")]
    [SerializeField] private Animator laserAnimatorExtra1;
    [BoxGroup("Laser Extra 1")]
    [SerializeField] private BoxCollider2D laserColliderExtra1;
    [BoxGroup("Laser Extra 1")]
    [SerializeField] private Transform laserImpactExtra1;
    
    [BoxGroup("Laser Extra 2")]
    [SerializeField] private SpriteRenderer laserSpriteExtra2;
    [BoxGroup("Laser Extra 2")]
    [SerializeField] private Animator laserAnimatorExtra2;
    [BoxGroup("Laser Extra 2")]
    [SerializeField] private BoxCollider2D laserColliderExtra2;
    [BoxGroup("Laser Extra 2")]
    [SerializeField] private Transform laserImpactExtra2;

    [SerializeField] private Animator shieldRayAnimator;
    [SerializeField] private SpriteRenderer shieldRaySprite;
    [SerializeField] private SpriteRenderer shieldRaySpriteChild;

    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks totalDeathFeedbacks;
    
    [Header("Common References")] 
    [SerializeField] private Transform roomCenter; 
    [SerializeField] private Transform topLeftCorner;
    [SerializeField] private Transform topRightCorner;
    [SerializeField] private Transform botLeftCorner;
    [SerializeField] private Transform botRightCorner;
    
    [SerializeField] private BouncingMissileController shieldProjectilePrefab;
    
    [Header("Debug")]
    [SerializeField, Dropdown("StatesValues")] private string forceState;
    [SerializeField, Dropdown("PhasesValues"), ShowIf("ValidState")] private string forcePhase;
    
    /// <summary>
    /// Hashed once so the Animator calls avoid string lookups; each Minion1/Minion2 pair is chosen
    /// by _leftMinion because both minions write to the same Animator.
    /// </summary>
    private static readonly int AnimatorMinion1Reset = Animator.StringToHash("Minion1Reset");
    private static readonly int AnimatorMinion2Reset = Animator.StringToHash("Minion2Reset");
    private static readonly int AnimatorMinion1Status = Animator.StringToHash("Minion1status");
    private static readonly int AnimatorMinion2Status = Animator.StringToHash("Minion2status");
    private static readonly int AnimatorMinionHealth1 = Animator.StringToHash("MinionHealth1");
    private static readonly int AnimatorMinionHealth2 = Animator.StringToHash("MinionHealth2");
    private static readonly int AnimatorMinion1Explosion = Animator.StringToHash("Minion1Explosion");
    private static readonly int AnimatorMinion2Explosion = Animator.StringToHash("Minion2Explosion");
    private static readonly int AnimatorMinionFChargeSpd = Animator.StringToHash("MinionFChargeSpd");
    private static readonly int AnimatorMinionShield1 = Animator.StringToHash("MinionShield1");
    private static readonly int AnimatorMinionShield2 = Animator.StringToHash("MinionShield2");
    private static readonly int AnimatorShieldRayBeam = Animator.StringToHash("Beam");
    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    /// <summary>
    /// True while StatesLoop is running and not waiting in PauseState. Join and Disjoin refuse to
    /// start while it is set.
    /// </summary>
    public bool Playing { get; private set; }
    /// <summary>
    /// Set when the join sequence reaches its end position, and cleared 1.05 seconds later when
    /// Joined becomes true.
    /// </summary>
    public bool PreJoined { get; private set; }
    public bool Joined { get; private set; }
    /// <summary>
    /// Counts attacks picked by NextState since the last Join, which resets it to zero; forced and
    /// paused cycles do not count.
    /// </summary>
    public int AttacksCounter { get; set; }
    public State CurrentState => _currentState;
    /// <summary>
    /// Read live from the rigidbody each time, unlike _leftMinion, which is fixed once in Start.
    /// </summary>
    public bool InLeftSide => _rigidbody2D.position.x < roomCenter.position.x; 

    private Animator _animator;
    private Collider2D _collider2D;
    private Rigidbody2D _rigidbody2D;

    private Health _health;
    private DamageOnTouch _damageOnTouch;

    /// <summary>
    /// Holds the state being run; the death and total-death coroutines read it before overwriting
    /// it to undo whatever that attack left active.
    /// </summary>
    private State _currentState;
    private PhaseConfig _currentPhase;
    private int _currentPhaseIndex;
    private float _currentLookRotationSpeed;
    /// <summary>
    /// Captured in Start from the rigidbody, so z is zero. Retreat, revive and disjoin all return
    /// here.
    /// </summary>
    private Vector3 _initPosition;

    /// <summary>
    /// Starts true, so after spawning the minion idles in PauseState until Play is called.
    /// </summary>
    private bool _paused = true;
    private float _initMass;
    
    private Sequence _joinSequence;
    /// <summary>
    /// Chooses between the Minion1 and Minion2 animator parameters. Note the mapping: the left
    /// minion uses the "2" parameters.
    /// </summary>
    private bool _leftMinion;
    private bool _laserShooting;
    /// <summary>
    /// Shared by every HandleLaser call. On Mythic the comparison is with whichever laser was
    /// handled just before, not the same laser's previous frame.
    /// </summary>
    private Transform _lastPlatformHit;

    /// <summary>
    /// One-slot buffer reused by the dash's collider cast and the laser raycasts, so only the
    /// nearest hit is kept.
    /// </summary>
    private readonly RaycastHit2D[] _hits2D = new RaycastHit2D[1];
    /// <summary>
    /// The two Extra arrays are only filled on Mythic. Every loop over them is behind the same
    /// Mythic check.
    /// </summary>
    private ParticleSystem[] _laserImpactParticles;
    private ParticleSystem[] _laserImpactParticlesExtra1;
    private ParticleSystem[] _laserImpactParticlesExtra2;
    /// <summary>
    /// Blocks a new projectile burst for half a second after one starts.
    /// </summary>
    private bool _justHitShield;
    
    /// <summary>
    /// The Animator is taken from the main boss's parent rather than this object, which is why
    /// parameter names carry a minion number.
    /// </summary>
    private void Awake()
    {
        _rigidbody2D = GetComponent<Rigidbody2D>();
        _collider2D = GetComponent<Collider2D>();
        _animator = mainBoss.GetComponentInParent<Animator>();
        _health = GetComponent<Health>();
        _damageOnTouch = GetComponent<DamageOnTouch>();

        // Includes inactive children so particles under disabled objects can still be started and
        // stopped later.
        _laserImpactParticles = laserAnimator.GetComponentsInChildren<ParticleSystem>(true);

        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            _laserImpactParticlesExtra1 = laserAnimatorExtra1.GetComponentsInChildren<ParticleSystem>(true);
            _laserImpactParticlesExtra2 = laserAnimatorExtra2.GetComponentsInChildren<ParticleSystem>(true);
        }
    }

    /// <summary>
    /// Runs as a coroutine so the spawn wait finishes before the state loop begins. Health events
    /// are hooked first, so damage during spawn already reaches OnHit and OnDeath.
    /// </summary>
    private IEnumerator Start()
    {
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            _health.InitialHealth = mythicHealth;
            _health.MaximumHealth = mythicHealth;
            _health.CurrentHealth = mythicHealth;
        }
        else
        {
            // Difficulty values other than Easy, Normal and Hard leave the Health component's own
            // values unchanged.
            switch (GameManager.Instance._difficulty)
            {
                case Difficulty.Easy:
                    _health.InitialHealth = easyHealth;
                    _health.MaximumHealth = easyHealth;
                    _health.CurrentHealth = easyHealth;
                    break;
                case Difficulty.Normal:
                    _health.InitialHealth = normalHealth;
                    _health.MaximumHealth = normalHealth;
                    _health.CurrentHealth = normalHealth;
                    break;
                case Difficulty.Hard:
                    _health.InitialHealth = hardHealth;
                    _health.MaximumHealth = hardHealth;
                    _health.CurrentHealth = hardHealth;
                    break;
            }
        }
        
        // Side is decided once from the spawn position and never updated, even after the minion
        // moves.
        _leftMinion = _rigidbody2D.position.x < roomCenter.position.x;

        _health.OnHit += OnHit;
        _health.OnDeath += OnDeath;
        _health.OnHitZeroDamage += OnHitZero;
        
        // Mass is restored in ReviveState after death has switched the body to dynamic.
        _initMass = _rigidbody2D.mass;
        _initPosition = _rigidbody2D.position;
        LaserImpactParticlesEnabled(false);
        
        // _currentPhaseIndex is zero here unless NextPhase was called earlier.
        _currentPhase = phasesConfig[_currentPhaseIndex];
        
        _currentState = State.Spawn;

        yield return SpawnState();

        StartCoroutine(StatesLoop());
    }

    /// <summary>
    /// Updates the lasers only during the purple attack. The shield ray is resized every frame in
    /// any state.
    /// </summary>
    private void Update()
    {
        if (_currentState == State.Purple)
        {
            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                HandleLaser(laserSpriteExtra1, laserAnimatorExtra1, laserImpactExtra1);
                HandleLaser(laserSpriteExtra2, laserAnimatorExtra2, laserImpactExtra2);
            }
            HandleLaser(laserSprite, laserAnimator, laserImpact);
        }

        // The ray sprite's width follows twice the distance to the other minion, and the child
        // sprite gets the negated distance. Example: minions 5 units apart give widths 10 and -5.
        var dist = Vector2.Distance(transform.position, otherMinion.transform.position);
        var size = shieldRaySprite.size;
        size.x = dist * 2;
        shieldRaySprite.size = size;
        size = shieldRaySpriteChild.size;
        size.x = dist * -1;
        shieldRaySpriteChild.size = size;
    }

    /// <summary>
    /// Turns the minion so its local down axis (-transform.up) faces the target, the same axis the
    /// dash and lasers use.
    /// </summary>
    private void FixedUpdate()
    {
        // Speeds at or below 0.01 disable turning; BlueState sets the speed to 0 to lock its aim
        // before the dash.
        if (_currentLookRotationSpeed > .01 && _attackStates.Contains(_currentState))
        {
            var targetPosition = _currentState == State.Green
                ? otherMinion.transform.position
                : KingVariables._theKing.transform.position;
            // SignedAngle from Vector2.down gives the z rotation that points local down at the
            // target. In the shield attack the target is the other minion, and in the other
            // attacks it is KingVariables._theKing.
            var targetRotation = Vector2.SignedAngle(Vector2.down, targetPosition - transform.position);

            var eulerAngles = transform.eulerAngles;
            // Speed is in degrees per second. Example: 180 with a fixedDeltaTime of 0.02 turns at
            // most 3.6 degrees per physics step.
            eulerAngles.z = Mathf.MoveTowardsAngle(eulerAngles.z, targetRotation, _currentLookRotationSpeed * Time.fixedDeltaTime);
            
            transform.eulerAngles = eulerAngles;
        }
    }

    /// <summary>
    /// Main loop that picks and runs states back to back. It is restarted from Start and
    /// ReviveState, and stopped by StopAllCoroutines in OnDeath, Revive and TotalDeath.
    /// </summary>
    private IEnumerator StatesLoop()
    {
        // Returns without running anything when Playing is already set and the current state is
        // Pause.
        if (Playing && _currentState == State.Pause)
        {
            yield break;
        }
        
        Playing = true;
        
        // The loop condition is checked only after a state finishes, so at least one state always
        // runs.
        do
        {
            _currentState = NextState();

            switch (_currentState)
            {
                case State.Spawn:
                    yield return SpawnState();
                    break;
                case State.Green:
                    yield return GreenState();
                    break;
                case State.Purple:
                    yield return PurpleState();
                    break;
                case State.Blue:
                    yield return BlueState();
                    break;
                case State.Pause:
                    yield return PauseState();
                    break;
                case State.Death:
                    yield return DeathState();
                    break;
                case State.Revive:
                    yield return ReviveState();
                    break;
                case State.TotalDeath:
                    yield return TotalDeathState();
                    break;
            }
        } while (isActiveAndEnabled);

        Playing = false;
    }

    /// <summary>
    /// Picks the next state. A forced debug state wins over everything, then Pause wins while
    /// _paused is set, and otherwise a random attack is chosen.
    /// </summary>
    private State NextState()
    {
        // The forced phase is parsed and applied on every call, so forcePhase must hold a valid
        // index into phasesConfig whenever forceState parses.
        if (Enum.TryParse(forceState, out State forceStateAux))
        {
            _currentPhaseIndex = int.Parse(forcePhase);
            _currentPhase = phasesConfig[_currentPhaseIndex];
            return forceStateAux;
        }

        if (_paused)
        {
            return State.Pause;
        }

        // The phase is reloaded here, so a NextPhase call takes effect at the start of the next
        // attack, not mid-attack.
        AttacksCounter++;
        _currentPhase = phasesConfig[_currentPhaseIndex];
        // While the other minion is dead or reviving, Green is excluded because its shield is cast
        // onto the other minion. The minion's own last state is excluded too, so at least one of
        // Purple and Blue remains.
        if (otherMinion.CurrentState == State.Death || otherMinion.CurrentState == State.Revive)
        {
            var states = _attackStates.Where(s => s != State.Green && s != _currentState).ToArray();
            return states[Random.Range(0, states.Length)];
        }
        else
        {
            // Excludes the partner's current state and this minion's last state, so the two never
            // run the same attack at once and the same attack is not repeated. Example: own
            // Purple, partner Green leaves only Blue; with both paused, all three are possible.
            var states = _attackStates.Where(s => s != otherMinion.CurrentState && s != _currentState).ToArray();
            return states[Random.Range(0, states.Length)];
        }
    }

    private IEnumerator SpawnState()
    {
        yield return new WaitForSeconds(1);
    }

    /// <summary>
    /// Shields the other minion. The beam starts, the shield is enabled half a second later, and it
    /// is held until the duration ends or the partner dies.
    /// </summary>
    private IEnumerator GreenState()
    {
        _animator.SetInteger(_leftMinion ? AnimatorMinion2Status : AnimatorMinion1Status, 1);
        
        _currentLookRotationSpeed = _currentPhase.greenStateConfig.lookRotationSpeed;
        
        yield return new WaitForSeconds(_currentPhase.greenStateConfig.timeBeforeShield);
        
        _currentPhase.greenStateConfig.shootShieldFeedbacks?.PlayFeedbacks();
        
        _animator.SetInteger(_leftMinion ? AnimatorMinion2Status : AnimatorMinion1Status, 2);
        
        shieldRayAnimator.SetBool(AnimatorShieldRayBeam, true);
        
        // The half-second gap lets the beam animation play before the partner's shield turns on.
        yield return new WaitForSeconds(.5f);
        
        otherMinion.EnableShield();

        // Stops early if the partner enters Death, so the shield is dropped as soon as it dies.
        var endTime = Time.time + _currentPhase.greenStateConfig.duration;
        yield return new WaitWhile(() => Time.time < endTime && otherMinion.CurrentState != State.Death);

        _currentPhase.greenStateConfig.shootShieldFeedbacks?.StopFeedbacks();
        _currentPhase.greenStateConfig.stopShootShieldFeedbacks?.PlayFeedbacks();
        
        shieldRayAnimator.SetBool(AnimatorShieldRayBeam, false);
        
        otherMinion.DisableShield();
        
        yield return new WaitForSeconds(.5f);
        
        _animator.SetInteger(_leftMinion ? AnimatorMinion2Status : AnimatorMinion1Status, 0);

        yield return new WaitForSeconds(_currentPhase.greenStateConfig.timeAfterShield);
    }

    /// <summary>
    /// Repeats the point-then-fire sequence numberOfShoot times. Zero or a negative count ends the
    /// state immediately.
    /// </summary>
    private IEnumerator PurpleState()
    {
        for (int i = 0; i < _currentPhase.purpleStateConfig.numberOfShoot; i++)
        {
            _currentLookRotationSpeed = _currentPhase.purpleStateConfig.lookRotationSpeed;
            
            yield return new WaitForSeconds(_currentPhase.purpleStateConfig.timeBeforePointing);
            
            _animator.SetInteger(_leftMinion ? AnimatorMinion2Status : AnimatorMinion1Status, 3);
            laserAnimator.SetInteger(AnimatorStatus, 1);
            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                laserAnimatorExtra1.SetInteger(AnimatorStatus, 1);
                laserAnimatorExtra2.SetInteger(AnimatorStatus, 1);
            }

            // Fast tracking first, then slow tracking, so the aim settles before the laser fires.
            _currentLookRotationSpeed = _currentPhase.purpleStateConfig.pointingRotationFastSpeed;
            
            _currentPhase.purpleStateConfig.laserPointingFeedbacks?.PlayFeedbacks();

            yield return new WaitForSeconds(_currentPhase.purpleStateConfig.laserPointingFastDuration);

            _currentLookRotationSpeed = _currentPhase.purpleStateConfig.pointingRotationLowSpeed;
            
            yield return new WaitForSeconds(_currentPhase.purpleStateConfig.laserPointingLowDuration);
            
            _animator.SetInteger(_leftMinion ? AnimatorMinion2Status : AnimatorMinion1Status, 4);

            // _laserShooting lets HandleLaser play the impact particles, and the colliders are
            // enabled only from here until the laser has faded out.
            _laserShooting = true;
            laserCollider.enabled = true;
            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                laserColliderExtra1.enabled = true;
                laserColliderExtra2.enabled = true;
            }
            
            laserAnimator.SetInteger(AnimatorStatus, 2);
            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                laserAnimatorExtra1.SetInteger(AnimatorStatus, 2);
                laserAnimatorExtra2.SetInteger(AnimatorStatus, 2);
            }

            _currentLookRotationSpeed = _currentPhase.purpleStateConfig.shootingRotationSpeed;
            
            _currentPhase.purpleStateConfig.laserPointingFeedbacks?.StopFeedbacks();
            _currentPhase.purpleStateConfig.laserShotFeedbacks?.PlayFeedbacks();

            yield return new WaitForSeconds(_currentPhase.purpleStateConfig.laserShootingDuration);
            
            _currentPhase.purpleStateConfig.laserShotFeedbacks?.StopFeedbacks();
            _currentPhase.purpleStateConfig.laserEndShootFeedbacks?.PlayFeedbacks();
            
            laserAnimator.SetInteger(AnimatorStatus, 3);
            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                laserAnimatorExtra1.SetInteger(AnimatorStatus, 3);
                laserAnimatorExtra2.SetInteger(AnimatorStatus, 3);
            }
            
            yield return new WaitForSeconds(_currentPhase.purpleStateConfig.laserDisappearDuration);
            
            // All impact particles are stopped here, because HandleLaser only stops them on a miss
            // or on a change of hit target.
            _laserShooting = false;
            laserCollider.enabled = false;
            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                laserColliderExtra1.enabled = false;
                laserColliderExtra2.enabled = false;
            }
            LaserImpactParticlesEnabled(false);

            _currentLookRotationSpeed = _currentPhase.purpleStateConfig.lookRotationSpeed;

            _animator.SetInteger(_leftMinion ? AnimatorMinion2Status : AnimatorMinion1Status, 0);

            yield return new WaitForSeconds(_currentPhase.purpleStateConfig.timeAfterDisappear);
        }
    }

    /// <summary>
    /// Dash attack: aim, lock rotation, measure the clear distance, then move along local down
    /// while dropping damage trails, and finally retreat to _initPosition.
    /// </summary>
    private IEnumerator BlueState()
    {
        _currentPhase.blueStateConfig.chargeShotFeedbacks?.PlayFeedbacks();
        
        _animator.SetInteger(_leftMinion ? AnimatorMinion2Status : AnimatorMinion1Status, 5);
        
        _currentLookRotationSpeed = _currentPhase.blueStateConfig.lookRotationSpeed;
        
        yield return new WaitForSeconds(_currentPhase.blueStateConfig.timeBeforeAim);
        
        _currentLookRotationSpeed = _currentPhase.blueStateConfig.aimRotationSpeed;
        
        yield return new WaitForSeconds(_currentPhase.blueStateConfig.aimDuration);
        
        // Turning stops and physics rotation is frozen so the dash direction matches the direction
        // measured below; the freeze is lifted after the retreat or in DeathState/TotalDeathState.
        _currentLookRotationSpeed = 0;
        _rigidbody2D.freezeRotation = true;
        
        yield return new WaitForSeconds(_currentPhase.blueStateConfig.timeBeforeGhost);
        
        // The collider is cast along -transform.up against shotHitLayers. On a hit the dash is
        // shortened to stop at the contact, otherwise it travels the full shotMaxDistance.
        var distance = _currentPhase.blueStateConfig.shotMaxDistance;
        var filter = new ContactFilter2D
            { useLayerMask = true, layerMask = _currentPhase.blueStateConfig.shotHitLayers };
        if (_collider2D.Cast(-transform.up, filter, _hits2D, distance) > 0)
        {
            distance = _hits2D[0].distance;
        }
        
        yield return new WaitForSeconds(_currentPhase.blueStateConfig.timeBeforeShot);
        
        _animator.SetInteger(_leftMinion ? AnimatorMinion2Status : AnimatorMinion1Status, 6);

        _currentPhase.blueStateConfig.shotFeedbacks?.PlayFeedbacks();
        _currentPhase.blueStateConfig.chargeShotFeedbacks?.StopFeedbacks();
        
        // Speed-based tween on the fixed update: shotSpeed is units per second. Example: a 12-unit
        // dash at speed 24 lasts half a second before easing.
        var tween = transform
            .DOMove(_rigidbody2D.position + -(Vector2)transform.up * distance, _currentPhase.blueStateConfig.shotSpeed)
            .SetEase(_currentPhase.blueStateConfig.shotMoveCurve)
            .SetSpeedBased()
            .SetUpdate(UpdateType.Fixed)
            .OnComplete(() =>
            {
                _animator.SetInteger(_leftMinion ? AnimatorMinion2Status : AnimatorMinion1Status, 0);
                _currentPhase.blueStateConfig.impactFeedbacks?.PlayFeedbacks();
                _currentPhase.blueStateConfig.shotFeedbacks?.StopFeedbacks();
            });

        // One trail per iteration at the rigidbody's current position and rotation, spaced by
        // timeBetweenDamageTrail. The loop also ends if the tween is killed, for example by DOKill
        // on death.
        while (tween.active && !tween.IsComplete())
        {
            yield return new WaitForFixedUpdate();
            Instantiate(damageTrailPrefab, _rigidbody2D.position, Quaternion.AngleAxis(_rigidbody2D.rotation, Vector3.forward));
            yield return new WaitForSeconds(_currentPhase.blueStateConfig.timeBetweenDamageTrail);
        }
        
        // MYTHIC ATTACK PHASE
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            // Mythic only: the explosion's collider is switched on after half a second and off
            // half a second later.
            yield return new WaitForSeconds(_currentPhase.blueStateConfig.timeBeforeMythicExplosion);
            var explosion =
                Instantiate(_currentPhase.blueStateConfig.blueMythicExplosionPrefab, transform.position,
                    Quaternion.identity);
            yield return new WaitForSeconds(.5f);
            explosion.GetComponent<Collider2D>().enabled = true;
            yield return new WaitForSeconds(.5f);
            explosion.GetComponent<Collider2D>().enabled = false;
        }
        
        yield return new WaitForSeconds(_currentPhase.blueStateConfig.timeBeforeRetreat);

        // Returns to _initPosition at retreatSpeed units per second; rotation stays frozen until
        // the tween completes.
        tween = transform
            .DOMove(_initPosition, _currentPhase.blueStateConfig.retreatSpeed)
            .SetEase(_currentPhase.blueStateConfig.retreatMoveCurve)
            .SetSpeedBased()
            .SetUpdate(UpdateType.Fixed);

        yield return tween.WaitForCompletion();
        
        _rigidbody2D.freezeRotation = false;
        yield return new WaitForSeconds(_currentPhase.blueStateConfig.timeAfterRetreat);
    }

    /// <summary>
    /// Playing is false while waiting, which lets Join and Disjoin run. Playing is set again when
    /// Play clears _paused.
    /// </summary>
    private IEnumerator PauseState()
    {
        Playing = false;
        yield return new WaitWhile(() => _paused);
        Playing = true;
    }
    
    /// <summary>
    /// Started by OnDeath after every coroutine was stopped, so _currentState still names the
    /// interrupted attack. That attack is cleaned up first, and only then is the state overwritten
    /// with Death.
    /// </summary>
    private IEnumerator DeathState()
    {
        // A Green minion that dies drops the beam and its partner's shield; in Purple the lasers,
        // colliders and particles are shut down.
        if (_currentState == State.Green)
        {
            shieldRayAnimator.SetBool(AnimatorShieldRayBeam, false);
            otherMinion.DisableShield();
        }
        else if (_currentState == State.Purple)
        {
            laserAnimator.SetInteger(AnimatorStatus, 4);
            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                laserAnimatorExtra1.SetInteger(AnimatorStatus, 4);
                laserAnimatorExtra2.SetInteger(AnimatorStatus, 4);
            }
            _laserShooting = false;
            _lastPlatformHit = null;
            laserCollider.enabled = false;
            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                laserColliderExtra1.enabled = false;
                laserColliderExtra2.enabled = false;
            }

            LaserImpactParticlesEnabled(false);
        }
        else if (_currentState == State.Blue)
        {
            _rigidbody2D.freezeRotation = false;
        }
        else if (Joined)
        {
            // Clearing _paused makes the loop restarted after revival pick attacks instead of
            // Pause.
            Joined = false;
            _paused = false;
        }
        
        _currentState = State.Death;
        
        // Kills any transform tweens, such as a running dash, retreat or join move, so they cannot
        // fight the fall.
        transform.DOKill();
        
        _rigidbody2D.velocity = Vector2.zero;
        // The body falls under gravity for one second before exploding.
        _rigidbody2D.bodyType = RigidbodyType2D.Dynamic;
        _rigidbody2D.gravityScale = 1.5f;
        _damageOnTouch.enabled = false;
        
        _animator.SetFloat(_leftMinion ? AnimatorMinionHealth2 : AnimatorMinionHealth1, -1);
        _animator.SetInteger(_leftMinion ? AnimatorMinion2Status : AnimatorMinion1Status, -1);

        // Health parameter is set to -1 during the fall and back to 1 at the explosion.
        yield return new WaitForSeconds(1);
        
        _animator.SetFloat(_leftMinion ? AnimatorMinionHealth2 : AnimatorMinionHealth1, 1);
        _animator.SetTrigger(_leftMinion ? AnimatorMinion2Explosion : AnimatorMinion1Explosion);
        
        FeedBackDeath();
        
        _rigidbody2D.velocity = Vector2.zero;
        // After the explosion the body stops, turns kinematic, and its collider is disabled until
        // ReviveState turns it back on.
        _rigidbody2D.bodyType = RigidbodyType2D.Kinematic;
        _collider2D.enabled = false;

        // Mythic uses timeBeforeReviveMythic, other difficulties timeBeforeRevive.
        yield return new WaitForSeconds(GameManager.Instance.BossDifficulty == BossDifficulty.Mythic ? _currentPhase.deathAndReviveStateConfig.timeBeforeReviveMythic : _currentPhase.deathAndReviveStateConfig.timeBeforeRevive);

        // Revival is held back for as long as the main boss stays in its Vulnerable state.
        yield return new WaitWhile(() => mainBoss.CurrentState == UnderseaBossController.State.Vulnerable);
        
        // Started as a separate coroutine rather than yielded, so ReviveState's own restart of
        // StatesLoop is not tied to this one.
        StartCoroutine(ReviveState());
    }

    /// <summary>
    /// Brings the minion back: restores physics, tweens it home and upright, refills health, then
    /// restarts the state loop. Also reachable directly through Revive.
    /// </summary>
    private IEnumerator ReviveState()
    {
        _currentState = State.Revive;
        
        _currentPhase.reviveFeedbacks?.PlayFeedbacks();

        yield return new WaitForSeconds(1);
        
        // Undoes DeathState's physics changes and restores the mass captured in Start.
        _rigidbody2D.gravityScale = 0;
        _rigidbody2D.mass = _initMass;
        _rigidbody2D.bodyType = RigidbodyType2D.Kinematic;
        _collider2D.enabled = true;
        
        _animator.SetTrigger(_leftMinion ? AnimatorMinion2Reset : AnimatorMinion1Reset);
        _animator.SetInteger(_leftMinion ? AnimatorMinion2Status : AnimatorMinion1Status, 0);
        
        // Position and rotation tweens are joined so both run over goInitPosDuration with the same
        // curve.
        var sequence = DOTween.Sequence();
        sequence.Append(transform
            .DOMove(_initPosition, _currentPhase.deathAndReviveStateConfig.goInitPosDuration)
            .SetEase(_currentPhase.deathAndReviveStateConfig.goInitPosCurve)
            .SetUpdate(UpdateType.Fixed));
        sequence.Join(transform
            .DORotate(Vector3.zero, _currentPhase.deathAndReviveStateConfig.goInitPosDuration)
            .SetEase(_currentPhase.deathAndReviveStateConfig.goInitPosCurve)
            .SetUpdate(UpdateType.Fixed));

        yield return sequence.WaitForCompletion();

        // Rotation and velocities are set exactly after the tween so no leftover drift remains
        // from the fall.
        transform.rotation = Quaternion.identity;
        _rigidbody2D.rotation = 0;
        _rigidbody2D.velocity = Vector2.zero;
        _rigidbody2D.angularVelocity = 0;
        // Health is refilled before Health.Revive is called, and damage on touch is re-enabled
        // after it.
        _health.CurrentHealth = _health.InitialHealth;
        _health.Revive();
        _damageOnTouch.enabled = true;

        StartCoroutine(StatesLoop());
    }

    /// <summary>
    /// Final death with no revive. TotalDeath starts this before writing TotalDeath into
    /// _currentState, so these checks see the attack that was running.
    /// </summary>
    private IEnumerator TotalDeathState()
    {
        // Same cleanup as DeathState; for Purple only the main laser collider is disabled here.
        if (_currentState == State.Green)
        {
            otherMinion.DisableShield();
        }
        else if (_currentState == State.Purple)
        {
            laserAnimator.SetInteger(AnimatorStatus, 3);
            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                laserAnimatorExtra1.SetInteger(AnimatorStatus, 3);
                laserAnimatorExtra2.SetInteger(AnimatorStatus, 3);
            }
            _laserShooting = false;
            laserCollider.enabled = false;
            LaserImpactParticlesEnabled(false);
        }
        else if (_currentState == State.Blue)
        {
            _rigidbody2D.freezeRotation = false;
        }
        else if (Joined)
        {
            Joined = false;
            _paused = false;
        }
        
        // Leaves the body dynamic with gravity so it falls, and never restarts the state loop.
        transform.DOKill();
        
        _rigidbody2D.bodyType = RigidbodyType2D.Dynamic;
        _rigidbody2D.gravityScale = 1.5f;
        
        totalDeathFeedbacks?.PlayFeedbacks();

        yield return null;
    }

    /// <summary>
    /// Plays or stops every impact particle of the main laser, and on Mythic of both extra lasers,
    /// all together.
    /// </summary>
    private void LaserImpactParticlesEnabled(bool particlesEnabled)
    {
        foreach (var particle in _laserImpactParticles)
        {
            if (particlesEnabled)
            {
                particle.Play();
            }
            else
            {
                particle.Stop();
            }
        }
        
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            foreach (var particle in _laserImpactParticlesExtra1)
            {
                if (particlesEnabled)
                {
                    particle.Play();
                }
                else
                {
                    particle.Stop();
                }
            }
            
            foreach (var particle in _laserImpactParticlesExtra2)
            {
                if (particlesEnabled)
                {
                    particle.Play();
                }
                else
                {
                    particle.Stop();
                }
            }
        }
    }
    
    /// <summary>
    /// Sends the health fraction to the Animator. Example: 30 of 60 health gives 0.5.
    /// </summary>
    private void OnHit()
    {
        _animator.SetFloat(_leftMinion ? AnimatorMinionHealth2 : AnimatorMinionHealth1, _health.CurrentHealth / (float)_health.InitialHealth);
    }

    /// <summary>
    /// Stops the state loop and any running attack before starting the death sequence.
    /// </summary>
    private void OnDeath()
    {
        StopAllCoroutines();
        
        StartCoroutine(DeathState());
    }

    /// <summary>
    /// On Mythic, a zero-damage hit while invulnerable triggers the projectile burst, unless the
    /// instigator's layer is 13.
    /// </summary>
    private void OnHitZero(Health receiver, GameObject instigator, int damage, float flickerduration, float invincibilityduration)
    {
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic && _health.Invulnerable &&
            instigator.layer != 13)
        {
            StartCoroutine(ShieldHit());
        }
    }

    /// <summary>
    /// Fires eight bouncing missiles evenly around the minion, then blocks further bursts for half
    /// a second.
    /// </summary>
    private IEnumerator ShieldHit()
    {
        if (_justHitShield)
        {
            yield break;
        }
        _justHitShield = true;
        // A random starting offset in [0, 45) rotates the whole ring. Example: 10 gives angles 10,
        // 55, 100 and so on up to 325.
        var separationBetweenProjectiles = 45f;
        var initAngle = Random.Range(0, separationBetweenProjectiles);
        for (int i = 0; i < 8; i++)
        {
            // Direction is Vector2.right rotated by the angle. Each missile spawns 2 units out
            // along it and faces the same angle.
            var direction = Quaternion.AngleAxis(initAngle, Vector3.forward) * Vector2.right;
            var projectile = Instantiate(shieldProjectilePrefab, transform.position + direction * 2, Quaternion.Euler(new Vector3(0, 0, initAngle)));
            projectile.MoveDirection = direction;
            projectile.Speed = 13;
            
			initAngle += separationBetweenProjectiles;
        }
        
        // _justHitShield is cleared only when this wait finishes.
        yield return new WaitForSeconds(.5f);
        _justHitShield = false;
    }
    
    /// <summary>
    /// Only clears the flag; a minion waiting in PauseState resumes on its next check.
    /// </summary>
    public void Play()
    {
        _paused = false;
    }

    public void Pause()
    {
        _paused = true;
    }

    /// <summary>
    /// The new index is read by the next NextState call, so phasesConfig must have an entry there
    /// by then.
    /// </summary>
    public void NextPhase()
    {
        _currentPhaseIndex++;
    }

    /// <summary>
    /// The Animator flag switches at once, but the shield collider and invulnerability switch on
    /// only after 0.15 seconds.
    /// </summary>
    public void EnableShield()
    {
        var hash = _leftMinion ? AnimatorMinionShield2 : AnimatorMinionShield1;
        _animator.SetBool(hash, true);
        _currentPhase.greenStateConfig.disableShieldFeedbacks?.StopFeedbacks();
        _currentPhase.greenStateConfig.enableShieldFeedbacks?.PlayFeedbacks();
        // The delayed calls of EnableShield and DisableShield share the shield hash as their tween
        // id. Killing it first cancels a pending opposite change, so a quick enable-then-disable
        // cannot end with the shield on.
        DOTween.Kill(hash);
        DOVirtual.DelayedCall(.15f, () =>
        {
            shieldCollider.enabled = true;
            _health.Invulnerable = true;
        }).SetId(hash);
    }

    public void DisableShield()
    {
        var hash = _leftMinion ? AnimatorMinionShield2 : AnimatorMinionShield1;
        _animator.SetBool(hash, false);
        _currentPhase.greenStateConfig.enableShieldFeedbacks?.StopFeedbacks();
        _currentPhase.greenStateConfig.disableShieldFeedbacks?.PlayFeedbacks();
        DOTween.Kill(hash);
        DOVirtual.DelayedCall(.15f, () =>
        {
            shieldCollider.enabled = false;
            _health.Invulnerable = false;
        }).SetId(hash);
    }

    /// <summary>
    /// Moves the minion into its joined pose with the other minion. It refills health, makes the
    /// minion invulnerable, and runs the rotation and a vertical-then-horizontal move before
    /// setting PreJoined and then Joined.
    /// </summary>
    public void Join()
    {
        // Refused while the state loop is active, when already joined, when dead, or while a join
        // or disjoin sequence is still playing.
        if (Playing || Joined || !_health.IsAlive || (_joinSequence != null && _joinSequence.IsPlaying()))
        {
            return;
        }
        
        // The collider is off and health is invulnerable for the whole joined period; Disjoin
        // turns them back on.
        _collider2D.enabled = false;
        _health.CurrentHealth = _health.InitialHealth;
        shieldRenderer.enabled = false;
        _health.Invulnerable = true;
        
        _animator.SetFloat(_leftMinion ? AnimatorMinionHealth2 : AnimatorMinionHealth1, 1);
        _animator.SetInteger(_leftMinion ? AnimatorMinion2Status : AnimatorMinion1Status, 7);
        _animator.SetTrigger(_leftMinion ? AnimatorMinion2Reset : AnimatorMinion1Reset);
        
        _currentPhase.joinConfig.startFeedbacks?.PlayFeedbacks();

        AttacksCounter = 0;
        
        // The current distance to joinPoint becomes the horizontal offset from joinParent.
        // Example: joinParent at x 0, distance 3, on the left side, gives a target x of -3 and a
        // rotation of -90.
        var dist = Vector2.Distance(transform.position, joinPoint.position);
        var verticalTarget = joinParent.position.y;
        float horizontalTarget;
        float desiredRot;
        if (InLeftSide)
        {
            horizontalTarget = joinParent.position.x - dist;
            desiredRot = -90;
        }
        else
        {
            horizontalTarget = joinParent.position.x + dist;
            desiredRot = 90;
        }
        
        // The rotation runs outside the sequence, so it is not checked by the IsPlaying guard.
        transform.DORotate(new Vector3(0, 0, desiredRot), _currentPhase.joinConfig.rotationDuration)
            .SetEase(_currentPhase.joinConfig.rotationCurve)
            .SetDelay(_currentPhase.joinConfig.rotationDelay)
            .SetUpdate(UpdateType.Fixed);
        
        // Kept in _joinSequence so Join and Disjoin can refuse to start while it plays.
        _joinSequence = DOTween.Sequence().SetUpdate(UpdateType.Fixed);
        _joinSequence.AppendInterval(_currentPhase.joinConfig.goVerticalDelay);
        _joinSequence.Append(transform.DOMoveY(verticalTarget, _currentPhase.joinConfig.goVerticalDuration)
                                 .SetEase(_currentPhase.joinConfig.goVerticalCurve));
        _joinSequence.AppendInterval(_currentPhase.joinConfig.goHorizontalDelay);
        _joinSequence.Append(transform.DOMoveX(horizontalTarget, _currentPhase.joinConfig.goHorizontalDuration)
                                 .SetEase(_currentPhase.joinConfig.goHorizontalCurve));
        _joinSequence.AppendCallback(() =>
        {
            _animator.SetInteger(_leftMinion ? AnimatorMinion2Status : AnimatorMinion1Status, 8);
            PreJoined = true;
        });
        // PreJoined lasts 1.05 seconds before Joined is set and the end feedbacks play.
        _joinSequence.AppendInterval(1.05f);
        _joinSequence.AppendCallback(() =>
        {
            _currentPhase.joinConfig.endFeedbacks?.PlayFeedbacks();
            PreJoined = false;
            Joined = true;
        });
    }

    /// <summary>
    /// Reverses Join: it moves horizontally back to the start x first, then vertically to the start
    /// y, and re-enables the collider and clears Joined only at the end.
    /// </summary>
    public void Disjoin()
    {
        if (Playing || !Joined || !_health.IsAlive || (_joinSequence != null && _joinSequence.IsPlaying()))
        {
            return;
        }
        
        _currentPhase.disjoinConfig.startFeedbacks?.PlayFeedbacks();

        _animator.SetTrigger(_leftMinion ? AnimatorMinion2Reset : AnimatorMinion1Reset);
        
        shieldRenderer.enabled = true;
        _health.Invulnerable = false;
        
        // Rotation is snapped to upright at once before the rotation tween runs.
        transform.rotation = Quaternion.identity;
        transform.DORotate(Vector3.zero, _currentPhase.disjoinConfig.rotationDuration)
            .SetEase(_currentPhase.disjoinConfig.rotationCurve)
            .SetDelay(_currentPhase.disjoinConfig.rotationDelay)
            .SetUpdate(UpdateType.Fixed);

        // Replaces _joinSequence so the IsPlaying guard also covers disjoining.
        _joinSequence = DOTween.Sequence().SetUpdate(UpdateType.Fixed);
        _joinSequence.AppendInterval(_currentPhase.disjoinConfig.goHorizontalDelay);
        _joinSequence.Append(transform.DOMoveX(_initPosition.x, _currentPhase.disjoinConfig.goHorizontalDuration)
                                 .SetEase(_currentPhase.disjoinConfig.goHorizontalCurve));
        _joinSequence.AppendInterval(_currentPhase.disjoinConfig.goVerticalDelay);
        _joinSequence.Append(transform.DOMoveY(_initPosition.y, _currentPhase.disjoinConfig.goVerticalDuration)
                                 .SetEase(_currentPhase.disjoinConfig.goVerticalCurve));
        // Joined stays true until the minion is back in place, so the guard blocks a new Join
        // during the move.
        _joinSequence.AppendCallback(() =>
        {
            _collider2D.enabled = true;
            _currentPhase.disjoinConfig.endFeedbacks?.PlayFeedbacks();
            Joined = false;
        });
    }

    /// <summary>
    /// Stops everything, including any death sequence, and revives at once without DeathState's
    /// wait.
    /// </summary>
    public void Revive()
    {
        StopAllCoroutines();
        
        StartCoroutine(ReviveState());
    }
    
    /// <summary>
    /// _currentState is written after StartCoroutine because the coroutine's checks run
    /// immediately, up to its first yield, and must still see the previous state.
    /// </summary>
    public void TotalDeath()
    {
        StopAllCoroutines();

        StartCoroutine(TotalDeathState());
        
        _currentState = State.TotalDeath;
    }
    
    /// <summary>
    /// Resizes one laser sprite to reach its first hit within laserMaxDistance and moves its impact
    /// point there. With no hit, the sprite is set to full length.
    /// </summary>
    private void HandleLaser(SpriteRenderer sprite, Animator animator, Transform laserImpactTransform)
    {
        // The ray runs from the laser's own position along the minion's local down, rotated by the
        // laser's local z angle plus 90 degrees, so the extra lasers can point at other angles.
        if (Physics2D.RaycastNonAlloc(animator.transform.position,
                Quaternion.AngleAxis(
                    animator.transform.localRotation.eulerAngles.z + 90,
                    Vector3.forward) * -transform.up,
                _hits2D,
                _currentPhase.purpleStateConfig.laserMaxDistance,
                _currentPhase.purpleStateConfig.laserHitLayers) > 0)
        {
            // If Match fails, nothing is updated for that frame.
            if (_currentPhase.purpleStateConfig.laserHitLayers.Match(_hits2D[0].transform))
            {
                if (_laserShooting)
                {
                    // While shooting, particles play only when the same transform was hit on the
                    // previous call, so they stop for one call whenever the hit target changes.
                    if (_hits2D[0].transform == _lastPlatformHit)
                    {
                        LaserImpactParticlesEnabled(true);
                    }
                    else
                    {
                        LaserImpactParticlesEnabled(false);
                    }
                }

                _lastPlatformHit = _hits2D[0].transform;
                // Length is converted into sprite units by the laser's world x scale, and the
                // sprite is centred at half that length. Example: a hit at 6 units with scale 2
                // gives a size of 3 and an offset of 1.5.
                var length = _hits2D[0].distance / sprite.transform.lossyScale.x;
                var newSize = sprite.size;
                newSize.x = length;
                sprite.size = newSize;
                sprite.transform.localPosition = Vector3.right * (length / 2f);
                laserImpactTransform.transform.position = _hits2D[0].point;
                return;
            }
        }
        else
        {
            // A miss stops the particles, stretches the sprite to laserMaxDistance, and places the
            // impact along local down from the sprite's position.
            LaserImpactParticlesEnabled(false);
            var newSizeMaxDistance = sprite.size;
            newSizeMaxDistance.x = _currentPhase.purpleStateConfig.laserMaxDistance;
            sprite.size = newSizeMaxDistance;
            sprite.transform.localPosition = Vector3.right * (_currentPhase.purpleStateConfig.laserMaxDistance / 2f);
            laserImpactTransform.transform.position =
                sprite.transform.position + -transform.up * _currentPhase.purpleStateConfig.laserMaxDistance / 2f;
        }
    }

    /// <summary>
    /// Plays the explosion and stops every attack feedback of the current phase. The stop-shield
    /// and disable-shield feedbacks are also stopped, so no attack feedback keeps running through
    /// the death.
    /// </summary>
    private void FeedBackDeath()
    {
        _currentPhase.explosionFeedbacks?.PlayFeedbacks();
        
        _currentPhase.greenStateConfig.shootShieldFeedbacks?.StopFeedbacks();
        _currentPhase.greenStateConfig.stopShootShieldFeedbacks?.StopFeedbacks();
        _currentPhase.greenStateConfig.enableShieldFeedbacks?.StopFeedbacks();
        _currentPhase.greenStateConfig.disableShieldFeedbacks?.StopFeedbacks();

        _currentPhase.blueStateConfig.chargeShotFeedbacks?.StopFeedbacks();
        _currentPhase.blueStateConfig.shotFeedbacks?.StopFeedbacks();

        _currentPhase.purpleStateConfig.laserPointingFeedbacks?.StopFeedbacks();
        _currentPhase.purpleStateConfig.laserShotFeedbacks?.StopFeedbacks();
    }

    #region Editor Methods

    /// <summary>
    /// Options for the forceState dropdown; "--NONE--" comes first and does not parse as a State.
    /// </summary>
    private List<string> StatesValues()
    {
        var values = Enum.GetNames(typeof(State)).ToList();
        values.Insert(0, "--NONE--");
        
        return values;
    }

    /// <summary>
    /// One entry per phasesConfig element, as the index strings "0", "1" and so on, which NextState
    /// parses back.
    /// </summary>
    private List<string> PhasesValues()
    {
        return phasesConfig.Select((config, i) => i.ToString()).ToList();
    }
    
    /// <summary>
    /// Controls whether the forcePhase field is shown, using the same parse NextState uses.
    /// </summary>
    private bool ValidState() => Enum.TryParse(forceState, out State forcedState);

    #endregion
}
