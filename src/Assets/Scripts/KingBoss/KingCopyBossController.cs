/*
 * Runs a boss fight as a Unity component. After a spawn sequence, a coroutine loop keeps choosing
 * an attack state and plays each one to completion, inserting a healing phase once every attack
 * state has run equally often. Each state coroutine teleports the boss, drives its Animator, the
 * room Animator, a companion minion and DOTween moves, and spawns hazards described by a nested
 * serialized config class. Health events tie the fight together: a hit on the boss costs one
 * heart, cancels healing and grants brief invulnerability, while a hit on the king (KingVariables)
 * feeds the HUD's healing resource. Death stops every coroutine, undoes the running state's
 * leftovers and plays the death sequence, and GameManager's difficulty settings change starting
 * hearts, damage, healing and extra attacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

public class KingCopyBossController : MonoBehaviour
{

    /// <summary>
    /// In Mythic boss difficulty, Start writes this into GameManager.enemyDamageMultiplier and
    /// OnDestroy sets it back to 1.
    /// </summary>
    [SerializeField] private int mythicDamageMultiplier = 2;
    /// <summary>
    /// Extra hearts added one per frame after each completed healing load in Mythic, stopping early
    /// once health reaches MaximumHealth.
    /// </summary>
    [SerializeField] private int extraHeartsHealed = 4;
    /// <summary>
    /// Seconds between Mythic cast volleys, and also the time over which each volley's projectiles
    /// accelerate from zero to castSpeedMythicAttack.
    /// </summary>
    [SerializeField] private float castShotsTimeBetweenMythicAttack = 1f;
    /// <summary>
    /// Top speed the Mythic cast projectiles reach at the end of their ease-in ramp.
    /// </summary>
    [SerializeField] private float castSpeedMythicAttack = 40f;




    /// <summary>
    /// Health is counted in hearts of HealthPerHeart points: MaximumHealth becomes 20 × 200 = 4000,
    /// and every heal or fixed hit moves health by one heart.
    /// </summary>
    public static readonly int MaxHearts = 20;
    public static readonly int HealthPerHeart = 200;

    /// <summary>
    /// Starting hearts per Difficulty; Start multiplies the chosen one by HealthPerHeart, so 7
    /// hearts start the boss at 1400 of 4000.
    /// </summary>
    [Header("Settings"), SerializeField, Range(1, 20)] private int easyInitialHearts;
    [SerializeField, Range(1, 20)] private int normalInitialHearts;
    [SerializeField, Range(1, 20)] private int hardInitialHearts;
    [SerializeField] private MMFeedbacks startCombatFeedbacks;
    [SerializeField] private MMFeedbacks achievementFeedbacks;
    /// <summary>
    /// Spawned on or at the boss before most reappearances to mark where it will show up;
    /// BossRushMythicState skips it.
    /// </summary>
    public GameObject appearWarning;
    [Header("Boss Rush")]
    [SerializeField] private float timeBetweenDarkWaves;
    /// <summary>
    /// Dark waves spawn at instantiatePositionDarkWave during Mythic and slide 100 units toward
    /// negative x at darkWaveSpeed units per second.
    /// </summary>
    [SerializeField] private float darkWaveSpeed;
    [SerializeField] private Transform instantiatePositionDarkWave;
    [SerializeField] private GameObject darkWavePrefab;


    [SerializeField] private float castTimeMythicAttack;
    /// <summary>
    /// Number of three-projectile volleys fired in one BossRushMythic state.
    /// </summary>
    [SerializeField] private int castShotsMythicAttack;
    [SerializeField] private AbyssIgnisProjectileController castPrefabMythicAttack;
    /// <summary>
    /// Spawn points for the centre, -15° and +15° projectiles of each volley.
    /// </summary>
    [SerializeField] private Transform castPrefabMythicAttackPos1;
    [SerializeField] private Transform castPrefabMythicAttackPos2;
    [SerializeField] private Transform castPrefabMythicAttackPos3;



    /// <summary>
    /// Each state coroutine reads its tuning, prefabs, references and feedbacks from one of these
    /// serialized config objects.
    /// </summary>
    [Header("States"), SerializeField]
    private HealingStateConfig healingConfig;
    [SerializeField] private ScytheStateConfig scytheConfig;
    [SerializeField] private DarkBobStateConfig darkBobConfig;
    [SerializeField] private MeleeStateConfig meleeConfig;
    [SerializeField] private KatanaStateConfig katanaConfig;

    /// <summary>
    /// Transform that is actually moved, flipped and tweened during attacks; the root transform is
    /// used instead for spawning the minion, aiming its arrows and aiming the Mythic volleys.
    /// </summary>
    [Header("References"), SerializeField] private Transform codeTransform;
    [SerializeField] private Transform spriteRoot;
    [SerializeField] private KingCopyBossHUD bossHud;
    [SerializeField] private Transform bossDeath;
    [SerializeField] private ParticleSystem bossDeathParticles;
    /// <summary>
    /// Shown at the king's position during the death sequence while the king's own animator is
    /// hidden.
    /// </summary>
    [SerializeField] private Transform fakeKingDeath;
    /// <summary>
    /// Enabled by Death only when the king is not grounded, and disabled again after the six-second
    /// wait.
    /// </summary>
    [SerializeField] private GameObject fakeFloor;
    [SerializeField] private GameObject shadow;

    /// <summary>
    /// roomCenter splits the room into left and right halves for the repulse and katana side
    /// choice; the corners give the x and the floor and ceiling heights used by spear and katana
    /// waves and trails.
    /// </summary>
    [Header("Room References"), SerializeField] private Transform roomCenter;
    [SerializeField] private Transform topLeftCorner;
    [SerializeField] private Transform topRightCorner;
    [SerializeField] private Transform botLeftCorner;
    [SerializeField] private Transform botRightCorner;
    /// <summary>
    /// Damage hazards tweened in by some attacks; their start positions are stored in Awake so
    /// every state and OnDeath can tween them back.
    /// </summary>
    [SerializeField] private Transform damageFloor;
    [SerializeField] private Transform damageLeftWall;
    [SerializeField] private Transform damageRightWall;
    [SerializeField] private Flowchart _kingFlowchart;


    /// <summary>
    /// A state name chosen here makes NextState return that state every time; --NONE-- fails to
    /// parse and leaves normal selection.
    /// </summary>
    [Header("DEBUG"), SerializeField, Dropdown("DebugStates")]
    private string forceState;
    /// <summary>
    /// Spawn waits until this is true; StartBossMethod sets it.
    /// </summary>
    [HideInInspector]
    public bool startBoss;
    [SerializeField] private GameObject _powerFragment;

    // -------------------------------------------------------------------------------
    // -------------------------------------------------------------------------------

    public Health Health => _health;

    private Animator _animator;
    private BoxCollider2D _boxCollider2D;
    private State _currentState;
    private Animator _darkBobAnimator;
    private KingCopyMinionArrows _darkBobArrows;
    private MMFollowTarget _darkBobFollow;
    private bool _dead;
    private FeedbacksUtils _feedbacksUtils;
    private KingCopyBossBarrier[] _healingBarriers;
    private Health _health;
    /// <summary>
    /// Set by OnHitDamage and cleared in LateUpdate, so it is true only for the rest of the frame
    /// in which a hit arrived; HealingState polls it to cancel healing.
    /// </summary>
    private bool _hitThisFrame;
    private LayerMask _meleeObstacleLayers;
    /// <summary>
    /// Last melee attack chosen; it starts at default 0, which is no MeleeAttack member, so the
    /// first NextMeleeAttack call excludes nothing.
    /// </summary>
    private MeleeAttack _nextMeleeAttack;
    private Animator _roomAnimator;
    /// <summary>
    /// Scythe spawned by the running Scythe state, kept so OnDeath can end it early; cleared when
    /// the state finishes.
    /// </summary>
    private BouncingMissileController _scytheController;

    /// <summary>
    /// Usage counts per melee attack, kept for the whole fight so NextMeleeAttack can favour the
    /// least-used attack.
    /// </summary>
    private readonly Dictionary<MeleeAttack, int> _meleeAttacksCounter =
        new Dictionary<MeleeAttack, int>(Enum.GetValues(typeof(MeleeAttack)).Length);

    /// <summary>
    /// One-slot buffer for the melee box casts, so only the first platform hit is recorded.
    /// </summary>
    private readonly RaycastHit2D[] _meleeObstacleRayHits = new RaycastHit2D[1];
    /// <summary>
    /// Times each attack state has run in the current round; Healing has no entry and is returned
    /// by NextState when all entries are equal and above zero.
    /// </summary>
    private readonly Dictionary<State, int> _statesCounter = new Dictionary<State, int>(Enum.GetValues(typeof(State)).Length);

    /// <summary>
    /// Animator parameters are hashed once here so the many SetBool and SetInteger calls avoid
    /// string lookups.
    /// </summary>
    private static readonly int AnimatorAlive = Animator.StringToHash("Alive");
    private static readonly int AnimatorHealingCasting = Animator.StringToHash("HealingCasting");
    private static readonly int AnimatorHealing = Animator.StringToHash("Healing");
    private static readonly int AnimatorDead = Animator.StringToHash("Dead");
    private static readonly int AnimatorAttack1 = Animator.StringToHash("Attack1");
    private static readonly int AnimatorAttack2 = Animator.StringToHash("Attack2");
    private static readonly int AnimatorAttack3 = Animator.StringToHash("Attack3");
    private static readonly int AnimatorHardAttack = Animator.StringToHash("HardAttack");
    private static readonly int AnimatorScytheAttackThrow = Animator.StringToHash("ScytheAttackThrow");
    private static readonly int AnimatorKatanaAttackStart = Animator.StringToHash("KatanaAttackStart");
    private static readonly int AnimatorKatanaAttack = Animator.StringToHash("KatanaAttack");
    private static readonly int AnimatorSpearAttackStart = Animator.StringToHash("SpearAttackStart");
    private static readonly int AnimatorSpearAttack = Animator.StringToHash("SpearAttack");
    private static readonly int AnimatorTeleport = Animator.StringToHash("Teleport");
    private static readonly int AnimatorTeleportOut = Animator.StringToHash("TeleportOut");
    private static readonly int AnimatorTeleportIn = Animator.StringToHash("TeleportIn");
    private static readonly int AnimatorPowerUpStart = Animator.StringToHash("PowerUpStart");
    private static readonly int AnimatorPowerUp = Animator.StringToHash("PowerUp");
    private static readonly int AnimatorHide = Animator.StringToHash("Hide");
    private static readonly int AnimatorPath = Animator.StringToHash("path");

    /// <summary>
    /// Parameters on the minion's animator.
    /// </summary>
    private static readonly int DarkBobAnimatorStatus = Animator.StringToHash("status");
    private static readonly int DarkBobAnimatorFlying = Animator.StringToHash("flying");
    private static readonly int DarkBobAnimatorHide = Animator.StringToHash("Hide");
    
    /// <summary>
    /// Parameters on the king's animator, used to hide the king during the death sequence.
    /// </summary>
    private static readonly int KingAnimatorKatanaSlashStart = Animator.StringToHash("KatanaSlashStart");
    private static readonly int KingAnimatorKatanaSlash = Animator.StringToHash("KatanaSlash");
    private static readonly int KingAnimatorHide = Animator.StringToHash("Hide");

    /// <summary>
    /// Parameters on the room animator found in Awake.
    /// </summary>
    private static readonly int RoomAnimatorStatus = Animator.StringToHash("status");
    private static readonly int RoomAnimatorRoomStatus = Animator.StringToHash("roomStatus");
    private static readonly int RoomAnimatorHealSuccess = Animator.StringToHash("HealSuccess");
    private static readonly int RoomAnimatorDamage = Animator.StringToHash("Damage");
    private static readonly int RoomAnimatorBeatSpeed = Animator.StringToHash("SoulBeatIdleSpd");

    private static readonly int AnimatorAreaActive = Animator.StringToHash("AreaActive");

    /// <summary>
    /// World positions of the damage hazards at Awake, the targets every state and OnDeath tween
    /// them back to.
    /// </summary>
    private Vector3 damageFloorInitPos;
    private Vector3 damageLeftWallInitPos;
    private Vector3 damageRightWallInitPos;

    /// <summary>
    /// True from the end of the healing repulse until HealingState ends; only then does Update
    /// check the king's distance for shield breaks.
    /// </summary>
    private bool repulse;
    /// <summary>
    /// Each shield-break feedback plays at most once per healing state; HealingState resets these
    /// three flags at its start.
    /// </summary>
    private bool shield1Break;
    private bool shield2Break;
    private bool shield3Break;
    // -------------------------------------------------------------------------------
    // -------------------------------------------------------------------------------
    #region Monobehaviour

    private void Awake()
    {
        _boxCollider2D = GetComponent<BoxCollider2D>();
        _animator = GetComponent<Animator>();
        _health = GetComponent<Health>();
        // GetComponentsInParent includes this object's own Animator at index 0, so index 1 is the
        // nearest one found in a parent, used as the room animator.
        _roomAnimator = GetComponentsInParent<Animator>()[1];
        _feedbacksUtils = GetComponent<FeedbacksUtils>();

        // Captured here, before any tween moves the hazards.
        damageFloorInitPos = damageFloor.position;
        damageLeftWallInitPos = damageLeftWall.position;
        damageRightWallInitPos = damageRightWall.position;

        // Only attack states get counters; BossRushMythic joins them only in Mythic difficulty, so
        // NextState can never choose it otherwise.
        _statesCounter[State.Scythe] = 0;
        _statesCounter[State.Katana] = 0;
        _statesCounter[State.BobDark] = 0;
        _statesCounter[State.Melee] = 0;
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            _statesCounter[State.BossRushMythic] = 0;
        }
        // Every melee attack starts at zero so NextMeleeAttack's minimum covers all three.
        foreach (MeleeAttack attack in Enum.GetValues(typeof(MeleeAttack)))
        {
            _meleeAttacksCounter[attack] = 0;
        }
        // The melee positioning box casts only test against the Platforms layer.
        _meleeObstacleLayers = LayerMask.GetMask("Platforms");

        // In boss rush the king's death is reported to BossRushManager through KingDeath;
        // OnDestroy removes this handler.
        if (LevelManager.Instance.IsBossRushScene)
        {
            KingVariables._health.OnDeath += KingDeath;
        }
    }

    /// <summary>
    /// Ignores death events while the king still has health, then reports the boss's remaining
    /// health as a percentage. With DamagepopupMinimumHealth set, the percentage is taken of a
    /// threshold (DamagepopupMinimumHealth / BaseHealth × MaximumHealth) minus the damage taken.
    /// For example, with 2000, 4000 and 4000 the threshold is 2000, and at CurrentHealth 3000 the
    /// result is (2000 − 1000) / 2000 × 100 = 50. Otherwise it is plain CurrentHealth /
    /// MaximumHealth × 100.
    /// </summary>
    private void KingDeath()
    {
        if (KingVariables._health.CurrentHealth > 0)
        {
            return;
        }

        float realKingPercent;
        if (_health.DamagepopupMinimumHealth > 0)
        {
            realKingPercent = (((float)_health.DamagepopupMinimumHealth / (float)_health.BaseHealth * _health.MaximumHealth) - (_health.MaximumHealth - _health.CurrentHealth)) / ((float)_health.DamagepopupMinimumHealth / (float)_health.BaseHealth * _health.MaximumHealth) * 100;
        }
        else
        {
            realKingPercent = (float)_health.CurrentHealth / (float)_health.MaximumHealth * 100;
        }
        Debug.Log("BOSS PERCENT: " + realKingPercent.ToString());
        BossRushManager.Instance.KingDefeated(realKingPercent);
    }

    /// <summary>
    /// Runs after every Awake. It sets hearts, damage rules and event handlers, then starts
    /// StatesLoop, which drives the whole fight.
    /// </summary>
    private void Start()
    {
        // The multiplier lives on GameManager, so OnDestroy must restore it to 1.
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            GameManager.Instance.enemyDamageMultiplier = mythicDamageMultiplier;
        }
        // Any difficulty outside these three keeps whatever CurrentHealth the Health component
        // already had.
        switch (GameManager.Instance._difficulty)
        {
            case Difficulty.Easy:
                _health.CurrentHealth = easyInitialHearts * HealthPerHeart;
                break;
            case Difficulty.Normal:
                _health.CurrentHealth = normalInitialHearts * HealthPerHeart;
                break;
            case Difficulty.Hard:
                _health.CurrentHealth = hardInitialHearts * HealthPerHeart;
                break;
            default:
                break;
        };

        // The maximum is 20 hearts on every difficulty, leaving room for healing to add hearts up
        // to 4000.
        _health.MaximumHealth = MaxHearts * HealthPerHeart;
        // Each hit is given the fixed amount of one heart, matching OnHitDamage removing exactly
        // one HUD heart.
        _health.FixedDamage = true;
        _health.FixedDamageAmount = HealthPerHeart;
        _health.OnHitDamage += OnHitDamage;
        _health.OnDeath += OnDeath;
        // Hits on the king fill the boss's healing resource through OnHitRealKing.
        KingVariables._health.OnHitDamage += OnHitRealKing;
        StartCoroutine(StatesLoop());
    }

    /// <summary>
    /// While a healing state has pushed the king to a wall, breaks the three shields as the king
    /// walks back: the first under 21 units of horizontal distance to the boss, the second under
    /// 13, and the third under 4.5. A king moving from 25 to 4 units in one frame triggers all
    /// three in that frame, third shield first.
    /// </summary>
    private void Update()
    {
        if (_currentState == State.Healing && repulse)
        {
            if(Math.Abs((KingVariables._theKing.transform.position.x - codeTransform.position.x)) < 4.5f)
            {
                if (!shield3Break)
                {
                    healingConfig.shield3BreakFeedbacks?.PlayFeedbacks();
                    shield3Break = true;
                }
                // Inside 4.5 units the boss loses the invulnerability HealingState gave it, and
                // this is re-applied every frame; this is what lets the king's hits interrupt
                // healing.
                _health.Invulnerable = false;
            }
        }
        if (_currentState == State.Healing && repulse)
        {
            if (Math.Abs((KingVariables._theKing.transform.position.x - codeTransform.position.x)) < 13f)
            {
                if (!shield2Break)
                {
                    healingConfig.shield2BreakFeedbacks?.PlayFeedbacks();
                    shield2Break = true;
                }
            }
        }
        if (_currentState == State.Healing && repulse)
        {
            if (Math.Abs((KingVariables._theKing.transform.position.x - codeTransform.position.x)) < 21f)
            {
                if (!shield1Break)
                {
                    healingConfig.shield1BreakFeedbacks?.PlayFeedbacks();
                    shield1Break = true;
                }
            }
        }
        if (_currentState == State.Healing)
        {
            var theKingPosition = KingVariables._theKing.transform.position;
            var codePosition = codeTransform.position;
        }
    }

    private void LateUpdate()
    {
        // Runs after this frame's coroutines have resumed, so the hit flag lasts exactly until the
        // end of the frame it was raised in.
        _hitThisFrame = false;
    }

    private void OnDestroy()
    {
        // Detaches the boss-rush handler from the king's health and undoes the Mythic damage
        // multiplier.
        if (KingVariables._health != null)
        {
            KingVariables._health.OnDeath -= KingDeath;
        }
        
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            GameManager.Instance.enemyDamageMultiplier = 1;
        }
    }

    private void OnDrawGizmos()
    {
        // Editor gizmos for the three melee offsets, drawn around the king when one exists and
        // around the boss otherwise.
        if (!meleeConfig.drawOffsetGizmos)
        {
            return;
        }

        Gizmos.color = Color.red;
        if (KingVariables._theKing == null)
        {
            Gizmos.DrawSphere((Vector3)((Vector2)codeTransform.position + meleeConfig.topPointOffset), 0.2f);
            Gizmos.DrawSphere((Vector3)((Vector2)codeTransform.position + meleeConfig.leftPointOffset), 0.2f);
            Gizmos.DrawSphere((Vector3)((Vector2)codeTransform.position + meleeConfig.rightPointOffset), 0.2f);
            return;
        }

        Gizmos.DrawSphere((Vector3)((Vector2)KingVariables._theKing.transform.position + meleeConfig.topPointOffset), 0.2f);
        Gizmos.DrawSphere((Vector3)((Vector2)KingVariables._theKing.transform.position + meleeConfig.leftPointOffset), 0.2f);
        Gizmos.DrawSphere((Vector3)((Vector2)KingVariables._theKing.transform.position + meleeConfig.rightPointOffset), 0.2f);
    }

    #endregion

    // -------------------------------------------------------------------------------
    // -------------------------------------------------------------------------------
    #region States

    public void StartBossMethod()
    {
        // Called from outside to begin combat: it sets the room to its combat status and releases
        // Spawn's wait on startBoss.
        _roomAnimator.SetInteger(RoomAnimatorRoomStatus, 1);
        startCombatFeedbacks?.PlayFeedbacks();
        startBoss = true;
    }

    /// <summary>
    /// Runs Spawn once, then picks and runs one state at a time. Each state coroutine is yielded,
    /// so the next state is chosen only after the previous one fully finishes. The loop stops when
    /// the component is disabled or when OnDeath calls StopAllCoroutines.
    /// </summary>
    private IEnumerator StatesLoop()
    {
        yield return Spawn();

        while (isActiveAndEnabled)
        {
            State nextState = NextState();

            // Healing may return at once when no heart can be restored, in which case the loop
            // simply picks another state.
            switch (nextState)
            {
                case State.Healing:
                    yield return HealingState();
                    break;
                case State.Scythe:
                    yield return ScytheState();
                    break;
                case State.BobDark:
                    yield return BobDarkState();
                    break;
                case State.Melee:
                    yield return MeleeState();
                    break;
                case State.Katana:
                    yield return KatanaState();
                    break;
                case State.BossRushMythic:
                    yield return BossRushMythicState();
                    break;
            };
        }
    }

    /// <summary>
    /// Intro sequence: sets the room status to 0, waits 5.05 s, then places and flips the boss. It
    /// creates the minion and wires its follow target back to this controller, shows the HUD, and
    /// then blocks frame by frame until StartBossMethod sets startBoss. Only after that are the
    /// level-wide flags changed and, in Mythic, the dark waves started.
    /// </summary>
    private IEnumerator Spawn()
    {
        _roomAnimator.SetInteger(RoomAnimatorStatus, 0);

        yield return new WaitForSeconds(5.05f);

        codeTransform.localPosition = new Vector3(0, -13.5f, 0);
        codeTransform.localScale = new Vector3(-1, 1, 1);
        _animator.SetBool(AnimatorDead, false);
        _animator.SetBool(AnimatorAlive, true);

        // The minion is created here once and reused by every state; states hide and show it
        // through its Hide bool.
        _darkBobAnimator = Instantiate(darkBobConfig.darkBobPrefab, transform.position, Quaternion.identity);
        // Later states call SetDarkBobFollowTarget and SetDarkBobFollowBow, which dereference
        // _darkBobFollow, so the prefab is expected to carry an MMFollowTarget.
        if (_darkBobAnimator.TryGetComponent(out _darkBobFollow))
        {
            _darkBobFollow.Target = darkBobConfig.darkBobTarget;
            _darkBobFollow.kingCopyBossController = this;
            SetDarkBobFollowTarget();
        }

        _darkBobArrows = _darkBobAnimator.GetComponent<KingCopyMinionArrows>();

        bossHud.transform.parent.gameObject.SetActive(true);
        yield return new WaitForSeconds(1f);
        bossHud.ShowHealthBar();
        bossHud.ShowArrows();

        // Polled once per frame; the state loop cannot begin before this wait ends because
        // StatesLoop yields on Spawn.
        while (!startBoss)
        {
            yield return null;
        }

        // From here a player death reloads the level and the dark portal is blocked; Death
        // reverses both.
        LevelManager.Instance.ReloadLevelOnPlayerDeath = true;
        LevelManager.Instance.DarkPortalAllowed = false;
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            StartCoroutine(DarkWaveCoroutine());
        }
    }

    /// <summary>
    /// Spawns a wave every timeBetweenDarkWaves seconds. Each wave moves 100 units left over 100 /
    /// darkWaveSpeed seconds, so its speed is darkWaveSpeed units per second (speed 20 gives 5 s),
    /// and DestroyWave removes it when that time is up. The _dead check runs after each wait, and
    /// OnDeath's StopAllCoroutines also halts this loop.
    /// </summary>
    private IEnumerator DarkWaveCoroutine()
    {
        do
        {
            GameObject darkWave = Instantiate(darkWavePrefab, instantiatePositionDarkWave.position, Quaternion.identity);
            darkWave.transform.DOMoveX(instantiatePositionDarkWave.position.x - 100, 100 / darkWaveSpeed);
            StartCoroutine(DestroyWave(darkWave));
            yield return new WaitForSeconds(timeBetweenDarkWaves);
        } while (!_dead);
    }

    /// <summary>
    /// Waits the same travel time as the wave's tween before destroying it.
    /// </summary>
    private IEnumerator DestroyWave(GameObject darkWave)
    {
        yield return new WaitForSeconds(100 / darkWaveSpeed);
        Destroy(darkWave);
    }

    /// <summary>
    /// Tuning for HealingState; barriers are read in consecutive pairs, so the barriers array needs
    /// an even length.
    /// </summary>
    [Serializable]
    private class HealingStateConfig
    {
        [Header("Settings")]
        public float castHealDuration;
        public float timeBetweenBarriers;
        public float timeAfterCastHeal;
        /// <summary>
        /// Added to the HUD's healing resource each time the king is hit.
        /// </summary>
        public float bloodPerHit;
        /// <summary>
        /// Only the magnitude of x is used; its sign is replaced according to the side of the room
        /// the king is on.
        /// </summary>
        public Vector2 repulseForce;
        public BarriersConfig[] barriers;
        public float appearWarningDuration;

        [Header("Prefabs")]
        public KingCopyBossBarrier barrierPrefab;

        [Header("References")]
        public Transform bossPosition;

        [Header("Feedbacks")]
        public MMFeedbacks teleportFeedbacks;

        public MMFeedbacks startCastFeedbacks;
        public MMFeedbacks subCastFeedbacks;
        public MMFeedbacks repulseReturnFeedbacks;
        public MMFeedbacks cancelCastFeedbacks;
        public MMFeedbacks completeHealFeedbacks;

        /// <summary>
        /// Played by Update as the king closes to under 4.5, 13 and 21 units respectively.
        /// </summary>
        public MMFeedbacks shield3BreakFeedbacks;
        public MMFeedbacks shield2BreakFeedbacks;
        public MMFeedbacks shield1BreakFeedbacks;
        public MMFeedbacks endHealingFeedbacks;
    }
    /// <summary>
    /// One barrier: its speed and the two points it moves between; its spawn point is a random
    /// interpolation of the two.
    /// </summary>
    [Serializable]
    private class BarriersConfig
    {
        public float speed;
        public Transform topLimit;
        public Transform botLimit;

    }

    /// <summary>
    /// Heals up to min(HUD healing loads, missing hearts), one load at a time, with the boss
    /// invulnerable until the king returns within 4.5 units. The sequence is: teleport to the
    /// healing spot, push the king to the near wall, spawn barriers, cast each load for
    /// castHealDuration, then clean up. A hit on the boss during a cast cancels the remaining loads
    /// and removes the barriers at once.
    /// </summary>
    private IEnumerator HealingState()
    {
        _currentState = State.Healing;
        shield3Break = false;
        shield2Break = false;
        shield1Break = false;
        _health.Invulnerable = true;
        int maxHeals = 1;
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            // Mythic counts missing health in blocks of five hearts, since each Mythic load
            // restores one heart plus extraHeartsHealed (4 by default). Example: MaximumHealth
            // 4000, CurrentHealth 1800 and 3 loads give 2200 / 1000 = 2 by integer division, so 2
            // loads.
            maxHeals = Mathf.Min(bossHud.CurrentHealingLoads, (_health.MaximumHealth - _health.CurrentHealth) / (5 * HealthPerHeart));
        }
        else
        {
            // Normally one load heals one heart: with 2600 of 4000 and 3 loads, min(3, 1400 / 200
            // = 7) = 3.
            maxHeals = Mathf.Min(bossHud.CurrentHealingLoads, (_health.MaximumHealth - _health.CurrentHealth) / HealthPerHeart);
        }
        Debug.Log("MaximumHealth" + _health.MaximumHealth.ToString());
        Debug.Log("CurrentHealth" + _health.CurrentHealth.ToString());
        Debug.Log("MAXHEALS" + maxHeals.ToString());
        // With nothing to heal or no loads, the invulnerability is dropped and the state returns
        // without teleporting, leaving _currentState at Healing until the next state sets its own.
        if (maxHeals <= 0)
        {
            _health.Invulnerable = false;
            yield break;
        }

        // Teleport pattern shared by all states: hide the minion, run TeleportOut through
        // AnimatorUtilities.SetBoolAndWait, move, show the warning, then run TeleportIn.
        _darkBobAnimator.SetBool(DarkBobAnimatorHide, true);
        yield return AnimatorUtilities.SetBoolAndWait(_animator, 0, AnimatorTeleportOut, true);

        codeTransform.position = healingConfig.bossPosition.position;
        
        Instantiate(appearWarning, codeTransform);
        yield return new WaitForSeconds(healingConfig.appearWarningDuration);

        healingConfig.teleportFeedbacks?.PlayFeedbacks();
        _animator.SetBool(AnimatorTeleportOut, false);
        _darkBobAnimator.SetBool(DarkBobAnimatorHide, false);
        yield return AnimatorUtilities.SetBoolAndWait(_animator, 0, AnimatorTeleportIn, true);
        _animator.SetBool(AnimatorTeleportIn, false);

        _animator.SetBool(AnimatorHealingCasting, true);
        _roomAnimator.SetInteger(RoomAnimatorStatus, 1);
        healingConfig.startCastFeedbacks?.PlayFeedbacks();
        // ======= Repulse =======
        Vector2 repulseForce = healingConfig.repulseForce;
        // The king is pushed toward the wall on its own side of roomCenter, frozen and re-pushed
        // every frame until the controller reports contact with that wall.
        if (KingVariables._theKing.transform.position.x > roomCenter.position.x)
        {
            repulseForce.x = Mathf.Abs(repulseForce.x);
            while (!KingVariables._corgiController.State.IsCollidingRight)
            {
                _feedbacksUtils.FreezeKing(1);
                KingVariables._corgiController.SetForce(repulseForce);
                yield return null;
            }
        }
        else
        {
            repulseForce.x = -Mathf.Abs(repulseForce.x);
            while (!KingVariables._corgiController.State.IsCollidingLeft)
            {
                _feedbacksUtils.FreezeKing(1);
                KingVariables._corgiController.SetForce(repulseForce);
                yield return null;
            }
        }
        // Enables Update's distance checks; the king is free to walk back only after this.
        repulse = true;
        _feedbacksUtils.UnFreezeKing();

        // ======= Invoke Barriers =======
        _healingBarriers = new KingCopyBossBarrier[healingConfig.barriers.Length];
        // Barriers are spawned two at a time, the second one frame after the first, with
        // timeBetweenBarriers between pairs; with 4 configs, i takes 0 and 2.
        for (int i = 0; i < healingConfig.barriers.Length; i += 2)
        {
            BarriersConfig config = healingConfig.barriers[i];
            Vector2 topLimit = config.topLimit.position;
            Vector2 botLimit = config.botLimit.position;
            Vector2 initialPosition = Vector2.Lerp(topLimit, botLimit, Random.value);

            KingCopyBossBarrier barrier = Instantiate(healingConfig.barrierPrefab, initialPosition, Quaternion.identity);
            barrier.Speed = config.speed;
            barrier.TopLimit = topLimit;
            barrier.BotLimit = botLimit;
            _healingBarriers[i] = barrier;

            yield return null;

            config = healingConfig.barriers[i + 1];
            topLimit = config.topLimit.position;
            botLimit = config.botLimit.position;
            initialPosition = Vector2.Lerp(topLimit, botLimit, Random.value);

            barrier = Instantiate(healingConfig.barrierPrefab, initialPosition, Quaternion.identity);
            barrier.Speed = config.speed;
            barrier.TopLimit = topLimit;
            barrier.BotLimit = botLimit;
            _healingBarriers[i + 1] = barrier;

            yield return new WaitForSeconds(healingConfig.timeBetweenBarriers);
        }

        healingConfig.repulseReturnFeedbacks?.PlayFeedbacks();
        // ======= Healing Loads =======
        for (int i = 0; i < maxHeals; i++)
        {
            if (i > 0)
            {
                healingConfig.subCastFeedbacks?.PlayFeedbacks();
            }

            float startTime = Time.time;
            while (Time.time - startTime < healingConfig.castHealDuration && !_hitThisFrame)
            {
                // Each load waits castHealDuration while the room's beat speed rises linearly from
                // 0 to 3: with a 2 s cast, 1 s in gives unlerp 0.5 × 3 = 1.5.
                _roomAnimator.SetFloat(RoomAnimatorBeatSpeed, math.unlerp(startTime, startTime + healingConfig.castHealDuration, Time.time) * 3f);
                yield return null;
                // Checked right after resuming, in the same frame the hit arrived, before
                // LateUpdate clears the flag.
                if (_hitThisFrame)
                {
                    break;
                }
            }

            // A hit leaves the flag set, so the check after the loop also takes the cancel path.
            if (_hitThisFrame)
            {
                break;
            }

            // One heart per load is always applied, in Mythic too, before any extra hearts.
            _health.CurrentHealth += HealthPerHeart;
            bossHud.Heal();
            bossHud.GainHeart();
            yield return null;
            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                for (int j = 0; j < extraHeartsHealed; j++)
                {
                    // Each extra heart is added only while health is below MaximumHealth: at 3800
                    // of 4000 after the first heart, one more is added and the remaining passes do
                    // nothing.
                    if (_health.MaximumHealth != _health.CurrentHealth)
                    {
                        _health.CurrentHealth += HealthPerHeart;
                        bossHud.GainHeart();
                        yield return null;
                    }
                }
            }
            _roomAnimator.SetTrigger(RoomAnimatorHealSuccess);
            healingConfig.completeHealFeedbacks?.PlayFeedbacks();
        }

        // Cancel path: resets the room and animator, then removes all barriers at once after
        // TeleportOut.
        if (_hitThisFrame)
        {
            _roomAnimator.SetFloat(RoomAnimatorBeatSpeed, 1f);
            _animator.SetBool(AnimatorHealingCasting, false);
            _roomAnimator.SetInteger(RoomAnimatorStatus, 0);
            healingConfig.cancelCastFeedbacks?.PlayFeedbacks();
            healingConfig.startCastFeedbacks?.StopFeedbacks();
            yield return AnimatorUtilities.SetBoolAndWait(_animator, 0, AnimatorTeleportOut, true);

            // Barriers are removed in pairs from the end: with 4, i = 3 removes 3 and 2, then i =
            // 1 removes 1 and 0.
            for (int i = (_healingBarriers.Length - 1); i > 0; i -= 2)
            {
                _healingBarriers[i].DestroyObject();
                _healingBarriers[i - 1].DestroyObject();
            }
        }
        else
        {
            // Success path: after timeAfterCastHeal, barriers are removed one pair at a time with
            // timeBetweenBarriers between pairs.
            yield return null;
            _roomAnimator.SetFloat(RoomAnimatorBeatSpeed, 1f);
            _animator.SetBool(AnimatorHealingCasting, false);
            _roomAnimator.SetInteger(RoomAnimatorStatus, 0);
            healingConfig.startCastFeedbacks?.StopFeedbacks();
            yield return new WaitForSeconds(healingConfig.timeAfterCastHeal);

            for (int i = (_healingBarriers.Length - 1); i > 0; i -= 2)
            {
                _healingBarriers[i].DestroyObject();
                _healingBarriers[i - 1].DestroyObject();
                yield return new WaitForSeconds(healingConfig.timeBetweenBarriers);
            }
        }



        // Both paths end by turning off the shield checks and the invulnerability.
        healingConfig.endHealingFeedbacks?.PlayFeedbacks();
        repulse = false;
        _health.Invulnerable = false;
    }


    /// <summary>
    /// Tuning for ScytheState; scytheTimeAlive is both the scythe's lifetime and the time the boss
    /// stays powered up after the throw.
    /// </summary>
    [Serializable]
    private class ScytheStateConfig
    {
        [Header("Settings")]
        public float scytheTimeAlive;
        public float timeBeforeScythe;
        public float timeAfterScythe;
        public float appearWarningDuration;

        [Header("Prefabs")] public BouncingMissileController scythePrefab;

        [Header("References")] public Transform bossPosition;

        [Header("Feedbacks")]
        public MMFeedbacks teleportFeedbacks;
        public MMFeedbacks startAttackFeedbacks;
        public MMFeedbacks endAttackFeedbacks;
    }

    /// <summary>
    /// Teleports to a fixed spot, powers up for timeBeforeScythe, then throws a scythe that starts
    /// toward the king's side, while the boss waits out the scythe's lifetime. In Mythic the side
    /// walls close in for the duration, using the melee state's wall positions.
    /// </summary>
    private IEnumerator ScytheState()
    {
        _currentState = State.Scythe;
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            damageLeftWall.DOMoveX(meleeConfig.damageLeftWallPosition.position.x, 1f);
            damageRightWall.DOMoveX(meleeConfig.damageRightWallPosition.position.x, 1f);
        }
        _darkBobAnimator.SetBool(DarkBobAnimatorHide, true);
        yield return AnimatorUtilities.SetBoolAndWait(_animator, 0, AnimatorTeleportOut, true);

        codeTransform.position = scytheConfig.bossPosition.position;

        Instantiate(appearWarning, codeTransform);
        yield return new WaitForSeconds(scytheConfig.appearWarningDuration);

        _animator.SetBool(AnimatorTeleportOut, false);
        scytheConfig.teleportFeedbacks?.PlayFeedbacks();
        _darkBobAnimator.SetBool(DarkBobAnimatorHide, false);
        yield return AnimatorUtilities.SetBoolAndWait(_animator, 0, AnimatorTeleportIn, true);
        _animator.SetBool(AnimatorTeleportIn, false);

        yield return null;
        // PowerUpStart is held true for a single frame before PowerUp takes over.
        _animator.SetBool(AnimatorPowerUpStart, true);
        yield return null;
        _animator.SetBool(AnimatorPowerUpStart, false);
        _animator.SetBool(AnimatorPowerUp, true);
        yield return new WaitForSeconds(scytheConfig.timeBeforeScythe);

        _animator.SetBool(AnimatorPowerUp, false);
        yield return null;
        _animator.SetBool(AnimatorScytheAttackThrow, true);
        scytheConfig.startAttackFeedbacks?.PlayFeedbacks();
        yield return null;
        _animator.SetBool(AnimatorScytheAttackThrow, false);

        // The scythe is given the king as Target and an initial horizontal direction toward the
        // king, with its sprite flipped to match.
        _scytheController = Instantiate(scytheConfig.scythePrefab, codeTransform.position, Quaternion.identity);
        _scytheController.TimeAlive = scytheConfig.scytheTimeAlive;
        _scytheController.Target = KingVariables._theKing.transform;
        if (KingVariables._theKing.transform.position.x > codeTransform.position.x)
        {
            _scytheController.MoveDirection = Vector2.right;
            _scytheController.transform.localScale = new Vector3(1, 1, 1);
        }
        else
        {
            _scytheController.MoveDirection = Vector2.left;
            _scytheController.transform.localScale = new Vector3(-1, 1, 1);
        }

        // The power-up pose resumes 0.417 s into the throw; the second wait subtracts that amount,
        // so the total is scytheTimeAlive (for 3 s: 0.417 + 2.583).
        yield return new WaitForSeconds(0.417f);
        _animator.SetBool(AnimatorPowerUpStart, false);
        _animator.SetBool(AnimatorPowerUp, true);
        yield return new WaitForSeconds(scytheConfig.scytheTimeAlive - 0.417f);

        scytheConfig.endAttackFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(scytheConfig.timeAfterScythe);

        scytheConfig.teleportFeedbacks?.PlayFeedbacks();
        _animator.SetBool(AnimatorPowerUp, false);
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            // The walls return in 0.2 s, faster than the 1 s they took to close.
            damageLeftWall.DOMoveX(damageLeftWallInitPos.x, 0.2f);
            damageRightWall.DOMoveX(damageRightWallInitPos.x, 0.2f);
        }
        yield return new WaitForSeconds(0.17f);
        // Cleared once the state is over, so OnDeath only calls LifeOver on a scythe thrown by the
        // running state.
        _scytheController = null;
    }


    /// <summary>
    /// Tuning for BobDarkState and for the minion itself, which Spawn creates from darkBobPrefab.
    /// </summary>
    [Serializable]
    private class DarkBobStateConfig
    {
        [Header("Settings")]
        public int pathsCount;
        public float aimDuration;
        public int shotAmount;
        public float appearWarningDuration;
        [Header("Prefabs")]
        public Animator darkBobPrefab;
        public MultipleArrowController darkBobArrowPrefab;

        [Header("References")]
        public Transform darkBobTarget;

        [Header("Feedbacks")]
        public MMFeedbacks teleportFeedbacks;
        public MMFeedbacks startPathFeedbacks;
        public MMFeedbacks endPathFeedbacks;
        public MMFeedbacks aimFeedbacks;
        public MMFeedbacks shotFeedbacks;
    }

    /// <summary>
    /// The boss follows one of the animated paths on animator layer 1 for a fixed 15 seconds while
    /// the minion fires shotAmount aimed arrows spread evenly over that time. Afterwards the boss
    /// teleports out and the path is cleared.
    /// </summary>
    private IEnumerator BobDarkState()
    {
        _currentState = State.BobDark;

        _darkBobAnimator.SetBool(DarkBobAnimatorHide, true);
        yield return AnimatorUtilities.SetBoolAndWait(_animator, 0, AnimatorTeleportOut, true);

        // Random.Range with ints excludes the upper bound, hence the +1: pathsCount 3 gives 1, 2
        // or 3.
        int path = Random.Range(1, darkBobConfig.pathsCount + 1);
        _animator.SetInteger(AnimatorPath, path);
        _animator.SetLayerWeight(1, 1);
        yield return null;

        // Speed 0 holds the path animation still during the warning, so the path does not start
        // until the speed is restored.
        _animator.speed = 0;

        // Local position and scale are reset so the path animation starts from the same spot every
        // time.
        codeTransform.localPosition = new Vector3(0, -13.5f, 0);
        codeTransform.localScale = new Vector3(1, 1, 1);

        Instantiate(appearWarning, transform.position, Quaternion.identity);
        yield return new WaitForSeconds(darkBobConfig.appearWarningDuration);


        _darkBobAnimator.SetBool(DarkBobAnimatorHide, false);


        _animator.SetBool(AnimatorTeleportOut, false);
        _animator.speed = 1;
        darkBobConfig.teleportFeedbacks?.PlayFeedbacks();
        yield return AnimatorUtilities.SetBoolAndWait(_animator, 0, AnimatorTeleportIn, true);
        _animator.SetBool(AnimatorTeleportIn, false);

        darkBobConfig.startPathFeedbacks?.PlayFeedbacks();
        float pathDuration = 15f, shotsStartTime = Time.time;
        for (int i = 0; i < darkBobConfig.shotAmount; i++)
        {
            // Each shot spends 15 / shotAmount seconds in total: a wait, aimDuration of tracking,
            // and 0.1 s of slack. With 5 shots and a 1 s aim, that is a 1.9 s wait plus 1 s of
            // aiming, about 2.9 s per shot and 14.5 s overall.
            yield return new WaitForSeconds(pathDuration / darkBobConfig.shotAmount - darkBobConfig.aimDuration - 0.1f);

            SetDarkBobFollowBow();
            darkBobConfig.aimFeedbacks?.PlayFeedbacks();
            float aimStartTime = Time.time;
            while (Time.time - aimStartTime < darkBobConfig.aimDuration)
            {
                // The aim point is measured from the root transform, not codeTransform, and
                // recomputed every frame to follow the king.
                Vector3 direction = (KingVariables._theKing.transform.position - transform.position).normalized;
                darkBobConfig.darkBobTarget.position = transform.position + direction * 3.5f;
                darkBobConfig.darkBobTarget.localRotation =
                    Quaternion.AngleAxis(Vector3.SignedAngle(Vector3.right, direction, Vector3.forward),
                        Vector3.forward);

                yield return null;
            }

            // The arrow's rotation is taken from the target's local position relative to its
            // parent.
            Quaternion targetRotation = Quaternion.AngleAxis(Vector3.SignedAngle(
                Vector3.right, darkBobConfig.darkBobTarget.localPosition - Vector3.zero, Vector3.forward), Vector3.forward);
            Instantiate(darkBobConfig.darkBobArrowPrefab, darkBobConfig.darkBobTarget.position, targetRotation).Target = KingVariables._theKing.transform;
            SetDarkBobFollowTarget();
            // i % 3 cycles through the three arrow slots on the minion and the HUD: shot 4 uses
            // slot 0 again.
            _darkBobArrows.Shot(i % 3);
            bossHud.UseArrow(i % 3);
            darkBobConfig.shotFeedbacks?.PlayFeedbacks();
        }
        // Waits out whatever is left of the 15 s since the first shot (about 0.5 s in the 5-shot
        // example), so the path always lasts the full duration.
        yield return new WaitForSeconds(pathDuration - (Time.time - shotsStartTime));


        _darkBobAnimator.SetBool(DarkBobAnimatorHide, true);
        yield return AnimatorUtilities.SetBoolAndWait(_animator, 0, AnimatorTeleportOut, true);
        _animator.SetInteger(AnimatorPath, 0);
        // Layer 1 is faded out again so the path layer no longer drives the boss.
        _animator.SetLayerWeight(1, 0);

        darkBobConfig.endPathFeedbacks?.PlayFeedbacks();
        yield return null;
    }

    /// <summary>
    /// Tuning for MeleeState; the three offsets are positions relative to the king, used by
    /// GetValidMeleePosition and drawn by OnDrawGizmos.
    /// </summary>
    [Serializable]
    private class MeleeStateConfig
    {
        [Header("Settings")]
        [MinMaxSlider(1, 100)] public Vector2 attacksAmountRange;
        public Vector2 topPointOffset;
        public Vector2 leftPointOffset;
        public Vector2 rightPointOffset;
        public float initialWarningDuration;
        public float timeBetweenAttacks;
        /// <summary>
        /// Speed of the spear dive in units per second, because the tween is speed-based.
        /// </summary>
        public float spearSpeed;
        /// <summary>
        /// Distance covered by each of the three basic swings.
        /// </summary>
        public float basicMovement;
        public float meleeWarningDuration;
        public float spearWarningDuration;
        public float spearTimeBetween;
        public float timeAfterHardAttack;

        [Header("Prefabs")]
        public KingCopyBossSpearWave spearWavePrefab;

        [Header("References")]
        public Transform spearLowerPosition;
        /// <summary>
        /// Where the side walls close to; ScytheState reuses these in Mythic.
        /// </summary>
        public Transform damageLeftWallPosition;
        public Transform damageRightWallPosition;

        [Header("Feedbacks")]
        public MMFeedbacks teleportFeedbacks;
        public MMFeedbacks damageLeftWallWarningFeedbacks;
        public MMFeedbacks damageRightWallWarningFeedbacks;
        public MMFeedbacks basicAttack1Feedbacks;
        public MMFeedbacks basicAttack2Feedbacks;
        public MMFeedbacks basicAttack3Feedbacks;
        public MMFeedbacks hardAttackFeedbacks;
        public MMFeedbacks spearAttackFeedbacks;
        public MMFeedbacks spearAttackEndFeedbacks;
        public MMFeedbacks attackWarningFeedbacks;
        public MMFeedbacks spearWarningFeedbacks;
        public MMFeedbacks backWarningFeedbacks;

        [Header("Debug")]
        public bool drawOffsetGizmos;
    }

    /// <summary>
    /// Runs a random number of melee attacks, each one teleporting next to or above the king.
    /// Before the first attack the side walls are warned and closed in; they stay in for the whole
    /// state and are tweened back at the end.
    /// </summary>
    private IEnumerator MeleeState()
    {
        _currentState = State.Melee;
        // Random.Range on floats can return the maximum, and the cast truncates: a range of 2 to 5
        // almost always gives 2, 3 or 4, and gives 5 only when exactly 5.0 comes up.
        int attacksAmount = (int)Random.Range(meleeConfig.attacksAmountRange.x, meleeConfig.attacksAmountRange.y);

        for (int i = 0; i < attacksAmount; i++)
        {
            _darkBobAnimator.SetBool(DarkBobAnimatorHide, true);
            yield return AnimatorUtilities.SetBoolAndWait(_animator, 0, AnimatorTeleportOut, true);

            if (i == 0)
            {
                meleeConfig.damageLeftWallWarningFeedbacks?.PlayFeedbacks();
                meleeConfig.damageRightWallWarningFeedbacks?.PlayFeedbacks();
                yield return new WaitForSeconds(meleeConfig.initialWarningDuration);
                meleeConfig.spearWarningFeedbacks?.PlayFeedbacks();
                damageLeftWall.DOMoveX(meleeConfig.damageLeftWallPosition.position.x, 1f);
                damageRightWall.DOMoveX(meleeConfig.damageRightWallPosition.position.x, 1f);
            }
            else
            {
                yield return new WaitForSeconds(meleeConfig.timeBetweenAttacks);
            }
            // The attack is chosen before the position, because GetValidMeleePosition places the
            // boss according to the attack type.
            NextMeleeAttack();
            codeTransform.position = GetValidMeleePosition();

            meleeConfig.attackWarningFeedbacks?.PlayFeedbacks();
            // Basic and hard attacks use meleeWarningDuration; the spear uses
            // spearWarningDuration.
            if (_nextMeleeAttack == MeleeAttack.Basic || _nextMeleeAttack == MeleeAttack.HardAttack)
            {
                Instantiate(appearWarning, codeTransform);
                yield return new WaitForSeconds(meleeConfig.meleeWarningDuration);
            }
            else
            {
                Instantiate(appearWarning, codeTransform);
                yield return new WaitForSeconds(meleeConfig.spearWarningDuration);
            }

            // Choose direction
            Vector2 direction;
            // Facing and swing direction are fixed toward the king at reappearance and are not
            // updated during the attack.
            if (KingVariables._theKing.transform.position.x > codeTransform.position.x)
            {
                codeTransform.localScale = new Vector3(1, 1, 1);
                direction = Vector2.right;
            }
            else
            {
                codeTransform.localScale = new Vector3(-1, 1, 1);
                direction = Vector2.left;
            }

            meleeConfig.teleportFeedbacks?.PlayFeedbacks();
            _animator.SetBool(AnimatorTeleportOut, false);
            _darkBobAnimator.SetBool(DarkBobAnimatorHide, false);
            yield return AnimatorUtilities.SetBoolAndWait(_animator, 0, AnimatorTeleportIn, true);
            _animator.SetBool(AnimatorTeleportIn, false);

            // Attack
            if (_nextMeleeAttack == MeleeAttack.Basic)
            {
                // Three swings 0.25 s apart, each dashing basicMovement units over 0.15 s, so the
                // boss ends 3 × basicMovement from where it appeared.
                _animator.SetBool(AnimatorAttack1, true);
                codeTransform.DOMoveX(codeTransform.position.x + direction.x * meleeConfig.basicMovement, 0.15f).SetEase(Ease.Linear);
                meleeConfig.basicAttack1Feedbacks?.PlayFeedbacks();
                yield return new WaitForSeconds(0.25f);
                _animator.SetBool(AnimatorAttack1, false);
                _animator.SetBool(AnimatorAttack2, true);
                codeTransform.DOMoveX(codeTransform.position.x + direction.x * meleeConfig.basicMovement, 0.15f).SetEase(Ease.Linear);
                meleeConfig.basicAttack2Feedbacks?.PlayFeedbacks();
                yield return new WaitForSeconds(0.25f);
                _animator.SetBool(AnimatorAttack2, false);
                _animator.SetBool(AnimatorAttack3, true);
                codeTransform.DOMoveX(codeTransform.position.x + direction.x * meleeConfig.basicMovement, 0.15f).SetEase(Ease.Linear);
                meleeConfig.basicAttack3Feedbacks?.PlayFeedbacks();
                yield return new WaitForSeconds(0.25f);
                _animator.SetBool(AnimatorAttack3, false);
            }
            else if (_nextMeleeAttack == MeleeAttack.HardAttack)
            {
                _animator.SetBool(AnimatorHardAttack, true);
                meleeConfig.hardAttackFeedbacks?.PlayFeedbacks();
                yield return new WaitForSeconds(0.333f);
                _animator.SetBool(AnimatorHardAttack, false);
                yield return new WaitForSeconds(meleeConfig.timeAfterHardAttack);
            }
            else if (_nextMeleeAttack == MeleeAttack.Spear)
            {
                // Integer Random.Range excludes 5, so there are 2 to 4 dives; every dive after the
                // first re-aims above the king.
                int amount = Random.Range(2, 5);
                for (int j = 0; j < amount; j++)
                {
                    if (j != 0)
                    {
                        codeTransform.position = GetValidMeleePosition();
                    }

                    _animator.SetBool(AnimatorSpearAttackStart, true);
                    // Dives to the spear floor height at spearSpeed; InBack makes it rise slightly
                    // before dropping.
                    Tweener spearTween = codeTransform.DOMoveY(meleeConfig.spearLowerPosition.position.y, meleeConfig.spearSpeed).SetSpeedBased().SetEase(Ease.InBack);
                    meleeConfig.spearAttackFeedbacks?.PlayFeedbacks();
                    yield return new WaitForSeconds(0.167f);
                    _animator.SetBool(AnimatorSpearAttackStart, false);
                    _animator.SetBool(AnimatorSpearAttack, true);
                    yield return spearTween.WaitForCompletion();

                    // The wave is spawned at the boss's x on the floor line taken from
                    // botLeftCorner.
                    var position = new Vector3(codeTransform.position.x, botLeftCorner.position.y);
                    Instantiate(meleeConfig.spearWavePrefab, position, Quaternion.identity);

                    _animator.SetBool(AnimatorSpearAttack, false);
                    meleeConfig.spearAttackEndFeedbacks?.PlayFeedbacks();
                    yield return new WaitForSeconds(meleeConfig.spearTimeBetween);
                }
                yield return new WaitForSeconds(0.667f);
            }

            meleeConfig.teleportFeedbacks?.PlayFeedbacks();
            yield return null;
        }

        meleeConfig.backWarningFeedbacks?.PlayFeedbacks();

        // Both walls return in 0.2 s; only the right wall's tween is awaited, since both run for
        // the same time.
        damageLeftWall.DOMoveX(damageLeftWallInitPos.x, 0.2f);
        yield return damageRightWall.DOMoveX(damageRightWallInitPos.x, 0.2f).WaitForCompletion();
    }

    /// <summary>
    /// Tuning for KatanaState; the aim limits define the vertical strip the boss hovers in on each
    /// side, and the attack limits give the x it dashes to.
    /// </summary>
    [Serializable]
    private class KatanaStateConfig
    {
        [Header("Settings")]
        public float warningDuration;
        public int attacksAmount;
        public float aimDuration;
        public float aimSpeed;
        public float timeAfterAim;
        public float attackSpeed;
        public float timeBetweenAttacks;
        public float timeBetweenDamageTrail;
        public float appearWarningDuration;
        public float timeAfterAllAttacks;

        [Header("Prefabs")]
        public KingCopyBossKatanaWave katanaWavePrefab;
        public Transform floorSpikes;

        [Header("References")]
        public KingCopyKatanaTrailController katanaTrail;
        public KingCopyKatanaTrailController katanaTrailUp;
        public KingCopyKatanaTrailController katanaTrailDown;
        public GameObject fakeFloor;
        public Animator damageZone;


        public Transform bossAimTopLeftLimit;
        public Transform bossAimBotLeftLimit;
        public Transform bossAimTopRightLimit;
        public Transform bossAimBotRightLimit;
        public Transform bossAttackLeftLimit;
        public Transform bossAttackRightLimit;
        public Transform damageFloorPosition;

        [Header("Feedbacks")]
        public MMFeedbacks teleportFeedbacks;
        public MMFeedbacks starFloorFeedbacks;
        public MMFeedbacks endFloorFeedbacks;
        public MMFeedbacks warningFloorFeedbacks;
        public MMFeedbacks loadAttackFeedbacks;
        public MMFeedbacks startAttackFeedbacks;
        public MMFeedbacks trailFeedbacks;
        public MMFeedbacks endAttackFeedbacks;
    }

    /// <summary>
    /// For each attack, the boss picks the side opposite the king, appears at that edge level with
    /// the king, and tracks the king's height for aimDuration. It then dashes across at
    /// attackSpeed, leaving a horizontal trail, a wave from the far corner and two vertical trails.
    /// The floor spikes move only once, before the first attack.
    /// </summary>
    private IEnumerator KatanaState()
    {
        _currentState = State.Katana;

        for (int i = 0; i < katanaConfig.attacksAmount; i++)
        {
            _darkBobAnimator.SetBool(DarkBobAnimatorHide, true);
            yield return AnimatorUtilities.SetBoolAndWait(_animator, 0, AnimatorTeleportOut, true);

            if (i == 0)
            {
                katanaConfig.warningFloorFeedbacks?.PlayFeedbacks();
                yield return new WaitForSeconds(katanaConfig.warningDuration);

                // The spike sequence is started but not awaited; the attack flow continues
                // alongside it.
                var floorSequence = DOTween.Sequence();
                floorSequence.Append(katanaConfig.floorSpikes.DOLocalMoveY(-15, 1.5f));
                floorSequence.AppendInterval(1f);
                katanaConfig.starFloorFeedbacks?.PlayFeedbacks();
            }
            else
            {
                yield return new WaitForSeconds(katanaConfig.timeBetweenAttacks);
            }

            float targetX, wavePosX;
            Vector2 topLimit, botLimit;
            Vector3 waveScale;
            // With the king in the left half, the boss appears on the right limits, faces left and
            // dashes to the left attack limit, and the wave starts at the top-left corner's x with
            // a mirrored scale; the other branch is the mirror image.
            if (KingVariables._theKing.transform.position.x < roomCenter.position.x)
            {
                codeTransform.localScale = new Vector3(-1, 1, 1);
                topLimit = katanaConfig.bossAimTopRightLimit.position;
                botLimit = katanaConfig.bossAimBotRightLimit.position;
                targetX = katanaConfig.bossAttackLeftLimit.position.x;
                wavePosX = topLeftCorner.position.x;
                waveScale = new Vector3(-1, 1, 1);
            }
            else
            {
                codeTransform.localScale = new Vector3(1, 1, 1);
                topLimit = katanaConfig.bossAimTopLeftLimit.position;
                botLimit = katanaConfig.bossAimBotLeftLimit.position;
                targetX = katanaConfig.bossAttackRightLimit.position.x;
                wavePosX = topRightCorner.position.x;
                waveScale = new Vector3(1, 1, 1);
            }
            codeTransform.position = GetValidKatanaPosition(topLimit, botLimit);

            Instantiate(appearWarning, codeTransform);
            yield return new WaitForSeconds(katanaConfig.appearWarningDuration);

            katanaConfig.teleportFeedbacks?.PlayFeedbacks();
            katanaConfig.loadAttackFeedbacks?.PlayFeedbacks();
            _animator.SetBool(AnimatorTeleportOut, false);
            _darkBobAnimator.SetBool(DarkBobAnimatorHide, false);
            yield return AnimatorUtilities.SetBoolAndWait(_animator, 0, AnimatorTeleportIn, true);
            _animator.SetBool(AnimatorTeleportIn, false);

            _animator.SetBool(AnimatorKatanaAttackStart, true);
            katanaConfig.fakeFloor.SetActive(true);
            katanaConfig.damageZone.SetBool(AnimatorAreaActive, true);
            float startTime = Time.time;
            // Each frame the boss moves at most aimSpeed × deltaTime toward the clamped point at
            // the king's height, so it lags behind a fast-moving king.
            while (Time.time - startTime < katanaConfig.aimDuration)
            {
                codeTransform.position = Vector3.MoveTowards(codeTransform.position, GetValidKatanaPosition(topLimit, botLimit), katanaConfig.aimSpeed * Time.deltaTime);
                yield return null;
            }

            // Splitting timeAfterAim this way keeps the total pause at timeAfterAim while the
            // damage zone turns off 0.208 s before the fake floor does and the dash begins.
            yield return new WaitForSeconds(katanaConfig.timeAfterAim - 0.208f);

            katanaConfig.damageZone.SetBool(AnimatorAreaActive, false);
            yield return new WaitForSeconds(0.208f);
            katanaConfig.fakeFloor.SetActive(false);

            // The trail is given the same start, end and speed as the dash tween, so it draws
            // along the boss's path.
            katanaConfig.katanaTrail.Work(codeTransform.position,
                new Vector3(targetX, codeTransform.position.y),
                katanaConfig.attackSpeed, 2.8f);

            Tweener katanaTween = codeTransform.DOMoveX(targetX, katanaConfig.attackSpeed)
                .SetSpeedBased().SetEase(Ease.Linear);

            _animator.SetBool(AnimatorKatanaAttackStart, false);
            _animator.SetBool(AnimatorKatanaAttack, true);
            katanaConfig.startAttackFeedbacks?.PlayFeedbacks();
            katanaConfig.trailFeedbacks?.PlayFeedbacks();
            yield return katanaTween.WaitForCompletion();

            Instantiate(katanaConfig.katanaWavePrefab, new Vector3(wavePosX, codeTransform.position.y),
                    Quaternion.identity)
                .transform.localScale = waveScale;

            // The vertical trails run from the dash's end point to the ceiling and floor heights
            // given by the left corners.
            var topPos = new Vector3(codeTransform.position.x, topLeftCorner.position.y, codeTransform.position.z);
            var botPos = new Vector3(codeTransform.position.x, botLeftCorner.position.y, codeTransform.position.z);
            katanaConfig.katanaTrailUp.Work(codeTransform.position, topPos,
                40, 1f);
            katanaConfig.katanaTrailDown.Work(codeTransform.position, botPos,
                40, 1f);

            _animator.SetBool(AnimatorKatanaAttack, false);
            katanaConfig.trailFeedbacks?.StopFeedbacks();
            katanaConfig.endAttackFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(0.604f);
        }

        katanaConfig.endFloorFeedbacks?.PlayFeedbacks();
        // The damage floor is tweened back to its Awake height, and this is awaited before the
        // closing pause.
        yield return damageFloor.DOMoveY(damageFloorInitPos.y, 0.2f).WaitForCompletion();

        yield return new WaitForSeconds(katanaConfig.timeAfterAllAttacks);
    }

    /// <summary>
    /// Mythic-only state: teleports to the scythe spot without a warning marker, powers up, and
    /// fires castShotsMythicAttack volleys, one every castShotsTimeBetweenMythicAttack seconds.
    /// Each volley runs as its own coroutine, so its wait does not delay the next one.
    /// </summary>
    private IEnumerator BossRushMythicState()
    {
        _currentState = State.BossRushMythic;

        _darkBobAnimator.SetBool(DarkBobAnimatorHide, true);
        yield return AnimatorUtilities.SetBoolAndWait(_animator, 0, AnimatorTeleportOut, true);

        codeTransform.position = scytheConfig.bossPosition.position;

        yield return new WaitForSeconds(scytheConfig.appearWarningDuration);

        _animator.SetBool(AnimatorTeleportOut, false);
        scytheConfig.teleportFeedbacks?.PlayFeedbacks();
        _darkBobAnimator.SetBool(DarkBobAnimatorHide, false);
        yield return AnimatorUtilities.SetBoolAndWait(_animator, 0, AnimatorTeleportIn, true);
        _animator.SetBool(AnimatorTeleportIn, false);

        yield return null;
        _animator.SetBool(AnimatorPowerUp, true);
        for (int i = 0; i < castShotsMythicAttack; i++)
        {
            yield return new WaitForSeconds(castShotsTimeBetweenMythicAttack);
            StartCoroutine(ThrowDarkProjectile());
            yield return null;
        }

        yield return new WaitForSeconds(0.17f);
        
        scytheConfig.teleportFeedbacks?.PlayFeedbacks();

        _animator.SetBool(AnimatorPowerUp, false);

        yield return new WaitForSeconds(0.17f);
    }

    /// <summary>
    /// Fires three projectiles from the three cast points: one aimed at the king from the root
    /// transform, and two rotated by -15° and +15°. Each projectile's Speed is tweened from 0 to
    /// castSpeedMythicAttack over castShotsTimeBetweenMythicAttack with InQuad; with 40 and 1 s it
    /// moves at 10 halfway through (0.5² × 40).
    /// </summary>
    private IEnumerator ThrowDarkProjectile()
    {
        float angle = Vector2.SignedAngle(Vector2.right, KingVariables._theKing.transform.position - transform.position);
        var direction = (KingVariables._theKing.transform.position - transform.position).normalized;

        var bullet1 = Instantiate(castPrefabMythicAttack, castPrefabMythicAttackPos1.position, Quaternion.AngleAxis(angle, Vector3.forward));
        DOTween.To(x => bullet1.Speed = Mathf.Lerp(0, castSpeedMythicAttack, x), 0, 1, castShotsTimeBetweenMythicAttack).SetEase(Ease.InQuad);
        bullet1.MoveDirection = direction;

        var bullet2 = Instantiate(castPrefabMythicAttack, castPrefabMythicAttackPos2.position, Quaternion.AngleAxis(angle - 15, Vector3.forward));
        DOTween.To(x => bullet2.Speed = Mathf.Lerp(0, castSpeedMythicAttack, x), 0, 1, castShotsTimeBetweenMythicAttack).SetEase(Ease.InQuad);
        // Rotating the aim vector about z by the same ±15° as the sprite keeps each projectile
        // moving along its facing.
        bullet2.MoveDirection = Quaternion.Euler(0, 0, -15) * direction;

        var bullet3 = Instantiate(castPrefabMythicAttack, castPrefabMythicAttackPos3.position, Quaternion.AngleAxis(angle + 15, Vector3.forward));
        DOTween.To(x => bullet3.Speed = Mathf.Lerp(0, castSpeedMythicAttack, x), 0, 1, castShotsTimeBetweenMythicAttack).SetEase(Ease.InQuad);
        bullet3.MoveDirection = Quaternion.Euler(0, 0, 15) * direction;

        yield return new WaitForSeconds(castShotsTimeBetweenMythicAttack * 3);
    }

    /// <summary>
    /// Death sequence started by OnDeath. It records the defeat outside boss rush, freezes the
    /// king, swaps it for the death figure facing the boss, and plays the boss and room death
    /// animations. After 6 s it restores the king and reveals the power fragment; after 4 more
    /// seconds it runs the After Combat flowchart block, saves the flag and re-allows level
    /// reloading and portals.
    /// </summary>
    private IEnumerator Death()
    {
        if (!LevelManager.Instance.IsBossRushScene)
        {
            ProgressController.Progress.saveBossDefeated(10);
        }
        FreezeKingScript.FreezeKingStatic();
        FreezeKingScript.GravityOffStatic();

        KingVariables._kingAnimator.SetBool(KingAnimatorHide, true);
        fakeKingDeath.transform.position = KingVariables._theKing.transform.position;
        Destroy(_boxCollider2D);
        // The figure is mirrored and the king turned so both face the boss: a boss to the left of
        // the king gives scale -1 and facing Left.
        if (codeTransform.position.x < KingVariables._theKing.transform.position.x)
        {
            fakeKingDeath.transform.localScale = new Vector3(-1, 1, 1);
            KingVariables._Character.Face(Character.FacingDirections.Left);
        }
        else
        {
            fakeKingDeath.transform.localScale = new Vector3(1, 1, 1);
            KingVariables._Character.Face(Character.FacingDirections.Right);
        }

        if (!KingVariables._corgiController.State.IsGrounded)
        {
            fakeFloor.SetActive(true);
        }

        _roomAnimator.SetInteger(RoomAnimatorStatus, 2);

        _darkBobAnimator.SetBool(DarkBobAnimatorHide, true);

        // One frame passes before the death effect is placed at the boss.
        yield return null;

        bossDeath.position = codeTransform.position;
        var deathShape = bossDeathParticles.shape;
        // The particle shape's position is local to the particle system, so the boss's world
        // position is converted to an offset from it.
        deathShape.position = codeTransform.position - bossDeathParticles.transform.position;

        _animator.SetBool(AnimatorHide, true);

        if (LevelManager.Instance.IsBossRushScene)
        {
            // In boss rush, BossRushManager is told of the defeat, passing 5f, before the 6 s
            // wait.
            FreezeKingScript.FreezeKingStatic();
            BossRushManager.Instance.BossDefeated(5f);
        }
        yield return new WaitForSeconds(6f);

        bossHud.HideHUD();

        KingVariables._kingAnimator.SetBool(KingAnimatorHide, false);
        fakeFloor.SetActive(false);

        if (!LevelManager.Instance.IsBossRushScene)
        {
            _powerFragment.SetActive(true);
        }

        FreezeKingScript.GravityOnStatic();

        yield return new WaitForSeconds(4f);
        _kingFlowchart.ExecuteBlock("After Combat");
        ESAsync.Save<bool>("AbyssBossDead", true);
        achievementFeedbacks?.PlayFeedbacks();
        _roomAnimator.SetInteger(RoomAnimatorRoomStatus, 2);
        LevelManager.Instance.ReloadLevelOnPlayerDeath = false;
        LevelManager.Instance.DarkPortalAllowed = true;
    }

    #endregion

    // -------------------------------------------------------------------------------
    // -------------------------------------------------------------------------------
    #region Misc

    private State NextState()
    {
        // A parsable forceState overrides selection and does not touch the counters.
        if (Enum.TryParse(forceState, out State state))
        {
            return state;
        }

        // A round ends when every attack counter is equal and above zero; all counters are reset
        // and Healing is returned. For example, Scythe 1, Katana 1, BobDark 1 and Melee 1 give
        // Healing, and the counts restart at 0.
        int lowerState = _statesCounter.Min(p => p.Value);
        if (lowerState > 0 && _statesCounter.All(pair => pair.Value == lowerState))
        {
            _statesCounter[State.Scythe] = 0;
            _statesCounter[State.Katana] = 0;
            _statesCounter[State.BobDark] = 0;
            _statesCounter[State.Melee] = 0;
            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                _statesCounter[State.BossRushMythic] = 0;
            }
            return State.Healing;
        }

        // Otherwise a random state among those with the lowest count is chosen and counted, so
        // each round runs every attack state once in random order: with Scythe 1, Katana 0,
        // BobDark 1 and Melee 0, the pick is Katana or Melee.
        State[] lowerPairs = _statesCounter.Where(pair => pair.Value == lowerState).Select(pair => pair.Key).ToArray();
        State nextState = lowerPairs[Random.Range(0, lowerPairs.Length)];
        _statesCounter[nextState]++;

        return nextState;
    }

    /// <summary>
    /// Puts the minion back into flying follow mode at speed 3 and recentres the target on its
    /// parent, undoing the aim offset BobDarkState applied.
    /// </summary>
    private void SetDarkBobFollowTarget()
    {
        _darkBobAnimator.SetInteger(DarkBobAnimatorStatus, 2);
        _darkBobAnimator.SetBool(DarkBobAnimatorFlying, true);
        _darkBobFollow.FollowPositionSpeed = 3f;
        _darkBobFollow.FollowRotationSpeed = 3f;
        _darkBobFollow.followingBow = false;
        darkBobConfig.darkBobTarget.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Switches the minion to bow mode: status 1, not flying, zero offset, and faster following at
    /// 15 so it keeps up with the aim point that moves every frame.
    /// </summary>
    private void SetDarkBobFollowBow()
    {
        _darkBobAnimator.SetInteger(DarkBobAnimatorStatus, 1);
        _darkBobAnimator.SetBool(DarkBobAnimatorFlying, false);
        _darkBobFollow.followingBow = true;
        _darkBobFollow.Offset.x = 0;
        _darkBobFollow.Offset.y = 0;
        _darkBobFollow.FollowPositionSpeed = 15f;
        _darkBobFollow.FollowRotationSpeed = 15f;
    }

    /// <summary>
    /// Picks at random among the least-used melee attacks, leaving out the previous one, so the
    /// same attack never runs twice in a row. Because a least-used attack is always picked, the
    /// counts stay within one of each other and the filtered list is never empty. For example, from
    /// Basic 1, HardAttack 1, Spear 0 with Basic last, Spear is picked.
    /// </summary>
    private void NextMeleeAttack()
    {
        int lowerPairs = _meleeAttacksCounter.Min(p => p.Value);
        MeleeAttack[] lowerAttacks = _meleeAttacksCounter
            .Where(pair => pair.Key != _nextMeleeAttack && pair.Value == lowerPairs)
            .Select(pair => pair.Key)
            .ToArray();
        _nextMeleeAttack = lowerAttacks[Random.Range(0, lowerAttacks.Length)];
        _meleeAttacksCounter[_nextMeleeAttack]++;
    }

    /// <summary>
    /// Chooses where the boss appears relative to the king. For basic and hard attacks a random
    /// side is tried first: a box the size of the boss's collider is cast from the king toward that
    /// side's offset against Platforms. If nothing is hit, that side is used; otherwise the other
    /// side is used without a check.
    /// </summary>
    private Vector2 GetValidMeleePosition()
    {
        if (_nextMeleeAttack == MeleeAttack.Basic || _nextMeleeAttack == MeleeAttack.HardAttack)
        {
            if (Random.Range(0, 2) == 0) // Left offset
            {
                if (Physics2D.BoxCastNonAlloc((Vector2)KingVariables._theKing.transform.position - new Vector2(_boxCollider2D.size.x / 2, 0),
                        _boxCollider2D.size, codeTransform.eulerAngles.z, meleeConfig.leftPointOffset.normalized,
                        _meleeObstacleRayHits, meleeConfig.leftPointOffset.magnitude, _meleeObstacleLayers) <= 0)
                {
                    return KingVariables._theKing.transform.position + (Vector3)meleeConfig.leftPointOffset;
                }

                return KingVariables._theKing.transform.position + (Vector3)meleeConfig.rightPointOffset;
            }

            if (Physics2D.BoxCastNonAlloc((Vector2)KingVariables._theKing.transform.position + new Vector2(_boxCollider2D.size.x / 2, 0),
                    _boxCollider2D.size, codeTransform.eulerAngles.z, meleeConfig.rightPointOffset.normalized,
                    _meleeObstacleRayHits, meleeConfig.rightPointOffset.magnitude, _meleeObstacleLayers) <= 0)
            {
                return KingVariables._theKing.transform.position + (Vector3)meleeConfig.rightPointOffset;
            }

            return KingVariables._theKing.transform.position + (Vector3)meleeConfig.leftPointOffset;
        }
        else if (_nextMeleeAttack == MeleeAttack.Spear)
        {
            // Spear: the box is cast upward along topPointOffset, and on a hit the boss is placed
            // at the cast's hit distance above the king instead; an offset of (0, 6) with a
            // platform found 4 units along gives the king's position plus (0, 4).
            if (Physics2D.BoxCastNonAlloc(KingVariables._theKing.transform.position + new Vector3(0, _boxCollider2D.size.y / 2),
                    _boxCollider2D.size, codeTransform.eulerAngles.z, meleeConfig.topPointOffset.normalized,
                    _meleeObstacleRayHits, meleeConfig.topPointOffset.magnitude, _meleeObstacleLayers) > 0)
            {
                return KingVariables._theKing.transform.position + new Vector3(meleeConfig.topPointOffset.x, _meleeObstacleRayHits[0].distance);
            }
            return KingVariables._theKing.transform.position + (Vector3)meleeConfig.topPointOffset;
        }

        // Any other attack value, including the default 0, falls back to the room centre.
        return roomCenter.position;
    }

    /// <summary>
    /// Keeps the side limit's x and clamps the king's height between the limits: top (10, 5),
    /// bottom (10, -3) and the king at y 8 give (10, 5).
    /// </summary>
    private Vector2 GetValidKatanaPosition(Vector2 topLimit, Vector2 botLimit)
    {
        Vector2 validPosition = new Vector2(topLimit.x, Mathf.Clamp(KingVariables._theKing.transform.position.y, botLimit.y, topLimit.y));
        return validPosition;
    }

    /// <summary>
    /// Options for the forceState dropdown: every State name plus --NONE--, which Enum.TryParse
    /// rejects.
    /// </summary>
    private List<string> DebugStates()
    {
        var names = Enum.GetNames(typeof(State)).ToList();
        names.Insert(0, "--NONE--");
        return names;
    }

    private enum State
    {
        Healing,
        Scythe,
        BobDark,
        Melee,
        Katana,
        BossRushMythic
    }

    /// <summary>
    /// Values start at 1, so the default value of _nextMeleeAttack matches no attack.
    /// </summary>
    private enum MeleeAttack
    {
        Basic = 1,
        HardAttack = 2,
        Spear = 3,
    }

    /// <summary>
    /// Facing is the combined flip of codeTransform and spriteRoot: both negative, or both
    /// non-negative, means right. For example, -1 and -1 give true, while -1 and 1 give false.
    /// </summary>
    public bool IsFacingRight()
    {
        if (codeTransform.localScale.x < 0)
        {
            return spriteRoot.localScale.x < 0;
        }

        return spriteRoot.localScale.x >= 0;
    }

    #endregion

    /// <summary>
    /// Each hit on the king adds bloodPerHit to the HUD's healing resource.
    /// </summary>
    private void OnHitRealKing(Health receiver, GameObject instigator, int damage, float flickerDuration,
        float invincibilityDuration)
    {
        bossHud.CurrentHealingResource += healingConfig.bloodPerHit;
    }

    /// <summary>
    /// Every hit on the boss costs one HUD heart, flags the frame for HealingState, fires the
    /// room's Damage trigger and starts a fresh invulnerability window.
    /// </summary>
    private void OnHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration,
        float invincibilityDuration)
    {
        _hitThisFrame = true;

        bossHud.LoseHeart();
        _roomAnimator.SetTrigger(RoomAnimatorDamage);

        StartCoroutine(Invincible());
    }
    /// <summary>
    /// Stops every coroutine on this component, including the state loop, dark waves and
    /// invulnerability windows. It then cleans up after whichever state was running, resets the
    /// animator, hides the shadow and starts Death.
    /// </summary>
    private void OnDeath()
    {
        StopAllCoroutines();
        _dead = true;

        if (_currentState == State.Healing)
        {
            healingConfig.startCastFeedbacks?.StopFeedbacks();
            // Barriers may already be gone, so each one is null-checked and any exception from
            // destroying it is swallowed.
            for (int i = (_healingBarriers.Length - 1); i > 0; i -= 2)
            {
                try
                {
                    _healingBarriers[i]?.DestroyObject();
                    _healingBarriers[i - 1]?.DestroyObject();
                }
                catch (Exception)
                {
                    // Barrier already deleted
                }
            }
        }
        else if (_currentState == State.Scythe)
        {
            if (_scytheController != null)
            {
                _scytheController.LifeOver();
            }
        }
        else if (_currentState == State.Melee)
        {
            damageLeftWall.DOMoveX(damageLeftWallInitPos.x, 0.2f);
            damageRightWall.DOMoveX(damageRightWallInitPos.x, 0.2f);
        }
        else if (_currentState == State.Katana)
        {
            damageFloor.DOMoveY(damageFloorInitPos.y, 0.2f);
            katanaConfig.trailFeedbacks?.StopFeedbacks();
        }
        else if (_currentState == State.BobDark)
        {
            // BobDark cleanup resets the healing and room parameters along with the path layer.
            _animator.SetBool(AnimatorHealingCasting, false);
            _animator.SetInteger(AnimatorPath, 0);
            _animator.SetLayerWeight(1, 0);
            _roomAnimator.SetFloat(RoomAnimatorBeatSpeed, 1f);
            _roomAnimator.SetInteger(RoomAnimatorStatus, 0);
        }

        _animator.Rebind();
        shadow.SetActive(false);

        StartCoroutine(Death());
    }

    /// <summary>
    /// Keeps Invulnerable true every frame for 2 seconds, or 4 in Mythic, then clears it; when
    /// several hits overlap, each window clears it when its own time ends.
    /// </summary>
    private IEnumerator Invincible()
    {
        float endTime = Time.time + (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic ? 4 : 2);
        do
        {
            _health.Invulnerable = true;
            yield return null;
        } while (endTime > Time.time);
        _health.Invulnerable = false;
    }
}
