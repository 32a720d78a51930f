/*
 * Runs a boss fight as a state machine built from coroutines. Start sets the boss Health from the
 * difficulty, then waits for an outside Play or UnPause call. It plays a dialog, which v2Mode
 * skips, spawns the two minions and hands control to StatesLoop. StatesLoop lets the minions
 * attack on their own until both reach the phase's join threshold, then fuses them into one body
 * and runs attack states picked by NextState until enough attacks have passed, then splits them
 * again. Health callbacks break into that loop: the fused body dying forces a split, both minions
 * dying opens a Vulnerable window on the boss, and the boss reaching zero moves to the next phase
 * or ends the fight. The _paused flag, _currentState and _loopCoroutine link these coroutines, so
 * each interruption stops the loop before its own sequence and restarts it afterwards.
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
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class UnderseaBossController : MonoBehaviour
{
    /// <summary>
    /// Animator parameter ids are hashed once here, so each SetInteger, SetFloat or SetTrigger call
    /// below avoids a string lookup.
    /// </summary>
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorRoomStatus = Animator.StringToHash("roomstatus");
    private static readonly int AnimatorAIDamage = Animator.StringToHash("aiDamage");
    private static readonly int AnimatorMinion1Status = Animator.StringToHash("Minion1status");
    private static readonly int AnimatorMinion2Status = Animator.StringToHash("Minion2status");
    private static readonly int AnimatorFusionHealth = Animator.StringToHash("FusionHealth");
    private static readonly int AnimatorFusionBreakR = Animator.StringToHash("FusionBreakR");
    private static readonly int AnimatorFusionBreakL = Animator.StringToHash("FusionBreakL");
    private static readonly int AnimatorFusionEndR = Animator.StringToHash("FusionEndR");
    private static readonly int AnimatorFusionEndL = Animator.StringToHash("FusionEndL");
    private static readonly int AnimatorRicoImpact = Animator.StringToHash("RicoImpact");
    private static readonly int AnimatorWaveFire = Animator.StringToHash("WaveFire");
    private static readonly int AnimatorStartDialog = Animator.StringToHash("StartDialog");
    private static readonly int AnimatorSpeed = Animator.StringToHash("speed");

    /// <summary>
    /// Green, Purple and Blue are the only states counted in _attackStates and chosen by NextState.
    /// The rest are entered directly by Start, the minion death handlers or TotalDeath, or forced
    /// through the debug dropdown.
    /// </summary>
    public enum State
    {
        Dialog,
        Spawn,
        Green,
        Purple,
        Blue,
        Vulnerable,
        Pause,
        Death,
        TotalDeath
    }

    /// <summary>
    /// Holds the settings for one boss phase. phasesConfig is indexed by _currentPhaseIndex, and
    /// NextPhase moves that index forward each time the boss Health reaches zero.
    /// </summary>
    [Serializable]
    public class PhaseConfig
    {
        public UnderseaBossBatteryController battery;
        public GreenStateConfig greenStateConfig;
        public PurpleStateConfig purpleStateConfig;
        public BlueStateConfig blueStateConfig;
        public VulnerableStateConfig vulnerableStateConfig;
        public JoinConfig joinConfig;
    }

    /// <summary>
    /// GreenState uses these settings: the fused minions flee the king while an arena spawns
    /// enemies, and when the cast ends the boss heals by an amount scaled by the enemies that
    /// survived.
    /// </summary>
    [Serializable]
    public class GreenStateConfig
    {
        [Header("Settings")] public float timeBeforeHealingCast;

        public float healingCastDuration;
        public float healingCastDurationMythic;
        /// <summary>
        /// GreenState multiplies this by EnemiesSurvivedPercent and caps the sum with the current
        /// health at InitialHealth.
        /// </summary>
        public int healingAmount;
        /// <summary>
        /// Within this distance of the king the flee speed rises linearly toward repulseMaxSpeed;
        /// at or beyond it the speed is zero.
        /// </summary>
        public float repulseMaxDistance;
        public float repulseMaxSpeed;
        /// <summary>
        /// Speed set on the fused body, pointing in the reversed direction, when it touches a
        /// Platforms collider. It is followed by a one-second pause in the flee loop.
        /// </summary>
        public float wallBounceForce;

        [Header("Prefabs")] public UnderseaBossEnemyBeam enemyBeamPrefab;

        [Header("References")] public ArenaSystem arenaSystem;

        public ArenaSystem arenaSystemMythic;
        public Transform minionsPosition;

        [Header("Feedbacks")] public MMFeedbacks startRunAwayFeedbacks;

        public MMFeedbacks stopRunAwayFeedbacks;
        public MMFeedbacks healingCastFeedbacks;
        public MMFeedbacks healingCompleteFeedbacks;

        [Header("Timer")] public TimerPuzzlePichtAudio timerAudio;
    }

    /// <summary>
    /// PurpleState uses these settings: the fused body returns to its starting spot and fires a
    /// series of waves with random rotation and opening.
    /// </summary>
    [Serializable]
    public class PurpleStateConfig
    {
        [Header("Settings")] public float goCenterSpeed;

        public float timeBeforeWaves;
        /// <summary>
        /// Read as a float, so a fractional value rounds up in wave count; for example 2.5 gives
        /// waves for i = 0, 1 and 2.
        /// </summary>
        public float wavesAmount;

        /// <summary>
        /// Range in degrees for the wave's Z rotation; each wave draws a uniform value between x
        /// and y.
        /// </summary>
        [MinMaxSlider(-360, 360)]
        public Vector2 targetAngle;

        [MinMaxSlider(0, 360)]
        public Vector2 openAngle;

        /// <summary>
        /// Total time from spawning a wave to its fire trigger: the loop waits loadDuration minus
        /// 0.4 seconds, then 0.4 more. For example, 2 gives 1.6 plus 0.4.
        /// </summary>
        public float loadDuration;
        public float timeBetweenWaves;

        [Header("Prefabs")] public UnderseaBossWaveController wavePrefab;

        [Header("Feedbacks")] public MMFeedbacks startSpawnFeedbacks;

        public MMFeedbacks hitSpawnFeedbacks;
        public MMFeedbacks spawnWaveFeedbacks;
    }

    /// <summary>
    /// BlueState uses these settings: the fused body ricochets diagonally around the room for a
    /// fixed time and leaves damage trail instances behind it.
    /// </summary>
    [Serializable]
    public class BlueStateConfig
    {
        [Header("Settings")] public float moveSpeed;

        public float duration;
        public float timeBetweenDamageTrail;
        public GameObject blueMythicExplosionJoinedPrefab;
        /// <summary>
        /// Seconds between spawning a Mythic bounce explosion and switching on its collider, which
        /// then stays on for 0.5 seconds.
        /// </summary>
        public float blueMythicExplosionDelay;

        [Header("Feedbacks")] public MMFeedbacks startMoveFeedbacks;

        public MMFeedbacks bounceFeedbacks;
        public MMFeedbacks boundMythicFeedbacks;
    }

    /// <summary>
    /// VulnerableState uses these settings: the boss collider is enabled and invulnerability is
    /// lifted for this many seconds.
    /// </summary>
    [Serializable]
    public class VulnerableStateConfig
    {
        [Header("Settings")] public float duration;

        [Header("Prefabs")] public LaserCentinelController laserCentinelPrefab;
        public Transform laserCentinelSpawnPosition;
    }

    /// <summary>
    /// Sets how many attacks the minions must land before fusing, and how many fused attack states
    /// run before they split.
    /// </summary>
    [Serializable]
    public class JoinConfig
    {
        /// <summary>
        /// Both minions' AttacksCounter must reach this value before StatesLoop joins them.
        /// </summary>
        [Header("Settings")] public int attackToJoin;

        /// <summary>
        /// Number of NextState picks per fusion. Mythic ignores it and always splits after one
        /// attack.
        /// </summary>
        public int attackToDisjoin;

        [Header("Feedbacks")] public MMFeedbacks startJoinFeedbacks;

        public MMFeedbacks startDisjoinFeedbacks;
        public MMFeedbacks damageJoinFeedbacks;
        public MMFeedbacks breakJoinFeedbacks;
    }

    [SerializeField] private PhaseConfig[] phasesConfig;
    /// <summary>
    /// Only one of these is applied in Start: bossRushHealth on Mythic boss difficulty, otherwise
    /// the value matching GameManager._difficulty. Each one becomes the initial, maximum, current
    /// and popup-threshold health of the boss for every phase.
    /// </summary>
    [SerializeField] private int easyHealth;
    [SerializeField] private int normalHealth;
    [SerializeField] private int hardHealth;
    [SerializeField] private int bossRushHealth;

    [Header("Death")]
    [SerializeField] private float timeToDisableAlarmOnDeath;

    [Header("All Phases Prefabs")] [SerializeField]
    private Transform damageTrailPrefab;

    [SerializeField] private LaserCentinelV2 horizontalLaser;
    [SerializeField] private LaserCentinelV2 verticalLaser;
    [SerializeField] private AimShootController aimShoot;

    [Header("All Phases References")] [SerializeField]
    private UnderseaBossMinionController leftMinion;

    [SerializeField] private UnderseaBossMinionController rightMinion;
    [SerializeField] private Rigidbody2D minionsJoined;
    [SerializeField] private Transform lightIKTarget;
    [SerializeField] private Transform[] aimShootSpawnPoints;
    [SerializeField] private GameObject smallCrossHairPrefab;

    [Header("Feedbacks")] [SerializeField] private MMFeedbacks dialogSpawnFeedbacks;

    [SerializeField] private MMFeedbacks spawnFeedbacks;
    [SerializeField] private MMFeedbacks idleToAlertRoomFeedbacks;
    [SerializeField] private MMFeedbacks returnToIdelFeedbacks;
    [SerializeField] private float returnToIdelFeedbacksTime = 1f;
    [SerializeField] private MMFeedbacks alertToIdleRoomFeedbacks;
    [SerializeField] private MMFeedbacks idleToBoostRoomFeedbacks;
    [SerializeField] private MMFeedbacks boostToIdleRoomFeedbacks;
    [SerializeField] private MMFeedbacks totalDeathFeedbacks;

    [Header("Common References")] [SerializeField]
    private Transform roomCenter;

    [SerializeField] private Transform topLeftCorner;
    [SerializeField] private Transform topRightCorner;
    [SerializeField] private Transform botLeftCorner;
    [SerializeField] private Transform botRightCorner;
    [SerializeField] private Transform horzLaserSpawnPosition;
    [SerializeField] private Transform vertLaserSpawnPosition;
    /// <summary>
    /// When set, Start skips the dialog, lasers and an aim-shoot turret are spawned and removed
    /// around the states, and crystal arrows get a crosshair during Purple and Blue.
    /// </summary>
    [SerializeField] private bool v2Mode;

    /// <summary>
    /// Written into GameManager.enemyDamageMultiplier in Start on Mythic and reset to 1 in
    /// OnDestroy.
    /// </summary>
    [SerializeField] private int mythicDamageMultiplier = 2;

    /// <summary>
    /// Debug override: any value that parses as a State makes NextState return it every time and
    /// jump to forcePhase, which must then parse as an int index into phasesConfig.
    /// </summary>
    [Header("Debug")] [SerializeField, DropdownAttribute("StatesValues")]
    private string forceState;

    [SerializeField, DropdownAttribute("PhasesValues"), ShowIf("ValidState")]
    private string forcePhase;

    /// <summary>
    /// Tracks how often each attack has been picked, so NextState can prefer the least-used one.
    /// The counts are never reset, so they balance across all phases.
    /// </summary>
    private readonly Dictionary<State, int> _attackStates = new Dictionary<State, int>
    {
        {State.Green, 0},
        {State.Purple, 0},
        {State.Blue, 0}
    };
    /// <summary>
    /// Single-slot buffer for Rigidbody2D.GetContacts, so at most one contact is read each physics
    /// step and only _contacts[0] matters.
    /// </summary>
    private readonly ContactPoint2D[] _contacts = new ContactPoint2D[1];
    /// <summary>
    /// Maps each arena enemy's Health to the beam drawn from the fused body to it, so OnEnemySpawn
    /// can skip duplicates and OnEnemyDeath can find the beam to remove.
    /// </summary>
    private readonly Dictionary<Health, UnderseaBossEnemyBeam> _enemyBeams = new Dictionary<Health, UnderseaBossEnemyBeam>();
    private AimShootController _aimShoot;
    private bool _aimshootActivated;
    private Animator _animator;
    private int _attacksCounter;
    private Collider2D _collider;
    private bool _crosshairPhase;
    private PhaseConfig _currentPhase;
    private int _currentPhaseIndex;
    private State _currentState;
    private Health _health;
    private bool _hLaserActivated;
    private LaserCentinelV2 _horzLaser;
    private Health _leftMinionHealth;
    private Coroutine _loopCoroutine;
    private Collider2D _minionsCollider;
    private Collider2D _minionsHealthCollider;
    private Vector2 _minionsInitPosition;
    private Health _minionsJoinedHealth;
    private bool _paused;
    private Health _rightMinionHealth;
    private ArenaSystem _selectedArenaSystem;
    private LaserCentinelV2 _vertLaser;
    private bool _vLaserActivated;

    public PhaseConfig CurrentPhase => _currentPhase;
    public State CurrentState => _currentState;

    /// <summary>
    /// Adds the full phases still to come to the health left in the current one. For example, with
    /// InitialHealth 100, phase index 1 and current health 40, (3 - 1) * 100 + 40 = 240.
    /// </summary>
    public int CurrentHealth => (3 - _currentPhaseIndex) * _health.InitialHealth + _health.CurrentHealth;

    /// <summary>
    /// Counts four full health bars of InitialHealth, to go with CurrentHealth above.
    /// </summary>
    public int TotalHealth => 4 * _health.InitialHealth;
    
    bool _kingDiedAlready;
    /// <summary>
    /// Laser sentinel spawned by InstantiateVulnerableLaser. It is switched off and destroyed at
    /// the end of VulnerableState or in TotalDeathState.
    /// </summary>
    private GameObject _vulnerableLaser;

    /// <summary>
    /// Caches components and subscribes to the bow's crystal-arrow event. The minions stay inactive
    /// until SpawnState turns them on after its long intro wait.
    /// </summary>
    private void Awake()
    {
        _collider = GetComponent<Collider2D>();
        _animator = GetComponentInParent<Animator>();
        _health = GetComponent<Health>();
        _minionsCollider = minionsJoined.GetComponent<Collider2D>();
        _minionsJoinedHealth = minionsJoined.GetComponentInChildren<Health>();
        _minionsHealthCollider = _minionsJoinedHealth.GetComponent<Collider2D>();
        _leftMinionHealth = leftMinion.GetComponent<Health>();
        _rightMinionHealth = rightMinion.GetComponent<Health>();
        KingVariables._bowController.OnSpawnCrystalArrow+=OnSpawnCrystalArrow;
        
        leftMinion.gameObject.SetActive(false);
        rightMinion.gameObject.SetActive(false);
        
        // The king's death is reported to BossRushManager only in the boss-rush scene.
        if(LevelManager.Instance.IsBossRushScene) {
            KingVariables._health.OnDeath+=KingDeath;
        }
        
    }

    /// <summary>
    /// Reports how much of the boss is left when the king dies in boss rush. The OnDeath callback
    /// returns early if the king's health is still above zero.
    /// </summary>
    private void KingDeath() {
        if(KingVariables._health.CurrentHealth > 0) return;
        
        // Each finished phase costs 25 and damage inside the current phase costs up to 25 more.
        // For example, phase index 1 with 60 of 100 health gives 100 - 25 - 0.4 * 25 = 65.
        float finalPercent = 100 - (_currentPhaseIndex * 25) - (1 - _health.CurrentHealth / (float)_health.MaximumHealth)*25;

        Debug.Log("BOSS PERCENT: " + finalPercent);
         
        BossRushManager.Instance.KingDefeated((finalPercent));


    }

    /// <summary>
    /// Runs the opening sequence. Health is scaled first; both waits on _paused block until an
    /// outside Play or UnPause call. After SpawnState the boss is paused and StatesLoop takes over.
    /// </summary>
    private IEnumerator Start()
    {
        // get difficuty values
        var difficuty = GameManager.Instance.BossDifficulty;
        // Mythic overrides the regular difficulty entirely. A difficulty value not in the switch
        // leaves the Health component's own values unchanged.
        if (difficuty == BossDifficulty.Mythic)
        {
            GameManager.Instance.enemyDamageMultiplier = mythicDamageMultiplier;
            _health.InitialHealth = bossRushHealth;
            _health.MaximumHealth = bossRushHealth;
            _health.CurrentHealth = bossRushHealth;
            _health.DamagepopupMinimumHealth = bossRushHealth;
            
        }
        else
        {
            switch (GameManager.Instance._difficulty)
            {
                case Difficulty.Easy:
                    _health.InitialHealth = easyHealth;
                    _health.MaximumHealth = easyHealth;
                    _health.CurrentHealth = easyHealth;
                    _health.DamagepopupMinimumHealth = easyHealth;
                    break;
                case Difficulty.Normal:
                    _health.InitialHealth = normalHealth;
                    _health.MaximumHealth = normalHealth;
                    _health.CurrentHealth = normalHealth;
                    _health.DamagepopupMinimumHealth = normalHealth;
                    break;
                case Difficulty.Hard:
                    _health.InitialHealth = hardHealth;
                    _health.MaximumHealth = hardHealth;
                    _health.CurrentHealth = hardHealth;
                    _health.DamagepopupMinimumHealth = hardHealth;
                    break;
            }
        }
        // The boss body and the fused minions start untouchable; VulnerableState and
        // JoinMinionsCoroutine switch their colliders on when they may be hit.
        _collider.enabled = false;
        _health.OnHitDamage+=OnHitDamage;
        _minionsCollider.enabled = false;
        _minionsHealthCollider.enabled = false;
        _minionsJoinedHealth.OnHitDamage+=OnMinionsHitDamage;
        _minionsJoinedHealth.OnDeath+=OnMinionsDeath;
        _leftMinionHealth.OnDeath+=OnLeftMinionDeath;
        _rightMinionHealth.OnDeath+=OnRightMinionDeath;
        // Position the fused body returns to in PurpleState and DisjoinMinionsCoroutine.
        _minionsInitPosition = minionsJoined.position;

        // In v2Mode the animator is held at status 4 until the wait below ends, then reset to 0
        // before the spawn.
        if(v2Mode)
            {
                   _animator.SetInteger(AnimatorStatus, 4);
                    _animator.SetInteger(AnimatorRoomStatus, 4);
            }
        _currentPhase = phasesConfig[_currentPhaseIndex];

        // First gate: nothing continues until Play or UnPause clears the flag.
        _paused = true;
        yield return new WaitWhile(() => _paused);

        if (!v2Mode){
           
            _paused = true;
            _currentState = State.Dialog;

            dialogSpawnFeedbacks?.PlayFeedbacks();
            _animator.SetTrigger(AnimatorStartDialog);
            // In the scene named BossRushIA the dialog runs for a fixed 2 seconds instead of
            // waiting for another unpause.
            if (SceneManager.GetActiveScene().name != "BossRushIA") {
                yield return new WaitWhile(() => _paused);
            }
            else {
                yield return new WaitForSeconds(2);
            }
        }

        else
        {
            _animator.SetInteger(AnimatorStatus, 0);
            _animator.SetInteger(AnimatorRoomStatus, 0);
            yield return new WaitForSeconds(2.5f);
            FreezeKingScript.UnFreezeKingStatic();
        }
        

        _currentState = State.Spawn;
        yield return StartCoroutine(SpawnState());

        // Leaves the boss paused while the minions attack on their own; StatesLoop pauses again
        // and starts the minions itself.
        Pause();
        _currentState = State.Pause;
        StartCoroutine(PauseState());
        PlayMinions();

        _loopCoroutine = StartCoroutine(StatesLoop());
    }
    /// <summary>
    /// Keeps the light IK target on the king at every moment except during the spawn intro.
    /// </summary>
    void Update(){
        if (_currentState != State.Spawn) {
            lightIKTarget.position = KingVariables._theKing.transform.position;
        }
    }
    
    
    /// <summary>
    /// Puts the global enemy damage multiplier that Start raised on Mythic back to 1 when this boss
    /// is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            GameManager.Instance.enemyDamageMultiplier = 1;
        }
    }
    
    /// <summary>
    /// Repeats join, fused attacks and split while this component is active and the boss is alive.
    /// The loop itself is stopped and restarted from the minion death handlers through
    /// _loopCoroutine.
    /// </summary>
    private IEnumerator StatesLoop()
    {
        Pause();
        _currentState = State.Pause;
        while (true)
        {
            var repeatJoint = false;
            PlayMinions();

            // Waits until neither minion is dead or reviving and both have landed at least
            // attackToJoin attacks.
            yield return new WaitUntil(() => leftMinion.CurrentState != UnderseaBossMinionController.State.Death &&
                                             leftMinion.CurrentState != UnderseaBossMinionController.State.Revive &&
                                             rightMinion.CurrentState != UnderseaBossMinionController.State.Death &&
                                             rightMinion.CurrentState != UnderseaBossMinionController.State.Revive &&
                                             leftMinion.AttacksCounter >= _currentPhase.joinConfig.attackToJoin &&
                                             !(rightMinion.AttacksCounter < _currentPhase.joinConfig.attackToJoin));

            PauseMinions();
            // Waits while any minion is still playing, unless both are dead, so the join starts
            // only after their current attacks finish.
            yield return new WaitWhile(() =>
            {
                if (leftMinion.Playing || rightMinion.Playing)
                    if (leftMinion.CurrentState != UnderseaBossMinionController.State.Death ||
                        !(rightMinion.CurrentState == UnderseaBossMinionController.State.Death))
                        return true;

                return false;
            });

            // leftMinion or rightMinion is death so modifier attackCounter to count again
            if (leftMinion.CurrentState == UnderseaBossMinionController.State.Death ||
                rightMinion.CurrentState == UnderseaBossMinionController.State.Death)
            {
                // For example, with attackToJoin 3 both counters drop to 2, so each minion needs
                // one more attack before the join check passes again.
                leftMinion.AttacksCounter = _currentPhase.joinConfig.attackToJoin - 1;
                rightMinion.AttacksCounter = _currentPhase.joinConfig.attackToJoin - 1;
                repeatJoint = true;
            }

            if (!repeatJoint)
            {
                JoinMinions();

                // stop every laser
                if(v2Mode)
                {
                if (_hLaserActivated)
                {
                    _horzLaser.DestroyObject();
                    _hLaserActivated = false;
                }

                if (_vLaserActivated)
                {
                    _vertLaser.DestroyObject();
                    _vLaserActivated = false;
                }
                }
                // The fused attack states start only once both minions report Joined.
                yield return new WaitUntil(() => leftMinion.Joined && rightMinion.Joined);

                _attacksCounter = 0;
                Play();
                // _currentState is assigned before the state runs, so NextState sees the previous
                // state and never picks the same attack twice in a row.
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
                        case State.Vulnerable:
                            yield return VulnerableState();
                            break;
                        case State.Pause:
                            yield return PauseState();
                            break;
                        case State.Death:
                            yield return DeathState();
                            break;
                        case State.TotalDeath:
                            yield return TotalDeathState();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                } while (_attacksCounter <
                         (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic
                             ? 1
                             : _currentPhase.joinConfig.attackToDisjoin));

                Pause();
                _currentState = State.Pause;
                StartCoroutine(PauseState());

                DisjoinMinions();
                yield return new WaitWhile(() => leftMinion.Joined || rightMinion.Joined);

                // Leaves the loop after a split if this component was disabled or the boss health
                // is gone; otherwise the next round of minion attacks begins.
                if (!isActiveAndEnabled || !_health.IsAlive) break;
            }
        }
    }

    /// <summary>
    /// Picks the next attack and counts it toward attackToDisjoin. The forced debug state bypasses
    /// both the count and the pause check.
    /// </summary>
    private State NextState()
    {
        if (Enum.TryParse(forceState, out State forceStateResult))
        {
            _currentPhaseIndex = int.Parse(forcePhase);
            _currentPhase = phasesConfig[_currentPhaseIndex];
            return forceStateResult;
        }

        // A paused boss returns Pause without adding to _attacksCounter, so paused rounds never
        // count toward the split.
        if (_paused) return State.Pause;
        _attacksCounter++;
        _currentPhase = phasesConfig[_currentPhaseIndex];
        State[] minStates;
        // Green heals the boss, so it is only a candidate while the boss is below InitialHealth.
        // For example, with counts Green 1, Purple 0, Blue 1 and the last state Purple, a damaged
        // boss chooses randomly between Green and Blue.
        if (_health.CurrentHealth < _health.InitialHealth)
        {
            var minState = _attackStates.Where(p => p.Key != _currentState).Min(p => p.Value);
            minStates = _attackStates.Where(pair => pair.Key != _currentState && pair.Value == minState)
                .Select(pair => pair.Key).ToArray();
        }
        else
        {
            var minState = _attackStates
                .Where(p => p.Key != _currentState && p.Key != State.Green)
                .Min(p => p.Value);
            minStates = _attackStates
                .Where(pair => pair.Key != _currentState && pair.Key != State.Green && pair.Value == minState)
                .Select(pair => pair.Key).ToArray();
        }

        // Random.Range with int arguments excludes the upper bound, so each of the tied least-used
        // states is equally likely.
        var randomState = minStates[Random.Range(0, minStates.Length)];
        _attackStates[randomState]++;
        return randomState;
    }


    /// <summary>
    /// Marks the level as a boss room, plays the spawn intro, and turns the minions on only after
    /// the 9.5-second wait.
    /// </summary>
    private IEnumerator SpawnState()
    {
        LevelManager.Instance.ReloadLevelOnPlayerDeath = true;
        LevelManager.Instance.DarkPortalAllowed = false;
        spawnFeedbacks?.PlayFeedbacks();
        _animator.SetInteger(AnimatorStatus, 0);
        _animator.SetInteger(AnimatorRoomStatus, 0);
        yield return new WaitForSeconds(9.5f);

        leftMinion.gameObject.SetActive(true);
        rightMinion.gameObject.SetActive(true);
    }

    /// <summary>
    /// Runs the healing attack: the fused body flees the king, the arena spawns enemies linked to
    /// it by beams, and when the cast ends the boss heals in proportion to the enemies still alive.
    /// </summary>
    private IEnumerator GreenState()
    {
        _selectedArenaSystem = GameManager.Instance.BossDifficulty == BossDifficulty.Mythic
            ? _currentPhase.greenStateConfig.arenaSystemMythic
            : _currentPhase.greenStateConfig.arenaSystem;
        // stop shootAim and laser
        if (v2Mode)
        {
            if (_aimShoot != null && _aimshootActivated)
            {
                _aimShoot.DestroyObject();
                _aimshootActivated = false;
            }

            if (_hLaserActivated)
            {
                _horzLaser.DestroyObject();
                _hLaserActivated = false;
            }

            if (_vLaserActivated)
            {
                _vertLaser.DestroyObject();
                _vLaserActivated = false;
            }
        }

        _animator.SetInteger(AnimatorMinion1Status, 1);
        _animator.SetInteger(AnimatorMinion2Status, 1);

        // The tween runs 0.8 seconds but the wait is 0.75 plus one physics step, so velocity
        // control below starts near the end of the move.
        minionsJoined.transform.DOMove(_currentPhase.greenStateConfig.minionsPosition.position, 0.8f)
            .SetEase(Ease.Linear);
        yield return new WaitForSeconds(0.75f);

        yield return new WaitForFixedUpdate();
        _animator.SetInteger(AnimatorMinion1Status, 2);
        _animator.SetInteger(AnimatorMinion2Status, 2);
        _currentPhase.greenStateConfig.startRunAwayFeedbacks?.PlayFeedbacks();
        _enemyBeams.Clear();
        // Removing before adding keeps exactly one subscription per handler, even when Green is
        // entered again on the same arena.
        _selectedArenaSystem.onEnemySpawn -= OnEnemySpawn;
        _selectedArenaSystem.onEnemyDeath -= OnEnemyDeath;
        _selectedArenaSystem.onEnemySpawn += OnEnemySpawn;
        _selectedArenaSystem.onEnemyDeath += OnEnemyDeath;

        yield return new WaitForSeconds(_currentPhase.greenStateConfig.timeBeforeHealingCast);
        _currentPhase.greenStateConfig.healingCastFeedbacks?.PlayFeedbacks();
        // The timer's 0.8 marks are Lerp(0, duration, 0.8); for example, a 10-second cast gives 8
        // seconds.
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            _currentPhase.greenStateConfig.timerAudio?.PlayCustomTimer(null, -1f, Mathf.Lerp(0,
                       _currentPhase.greenStateConfig.healingCastDurationMythic, 0.8f),
                   _currentPhase.greenStateConfig.healingCastDurationMythic, -1f,
                   Mathf.Lerp(0, _currentPhase.greenStateConfig.healingCastDurationMythic,
                       0.8f));
        else
            _currentPhase.greenStateConfig.timerAudio?.PlayCustomTimer(null, -1f,
                Mathf.Lerp(0, _currentPhase.greenStateConfig.healingCastDuration, 0.8f),
                _currentPhase.greenStateConfig.healingCastDuration, -1f,
                Mathf.Lerp(0, _currentPhase.greenStateConfig.healingCastDuration, 0.8f));
        _selectedArenaSystem.StartArena();

        var contactFilter2D = new ContactFilter2D
        {
            useLayerMask = true,
            layerMask = LayerMask.GetMask("Platforms")
        };

        // The first flee direction points away from the king along x.
        var direction = minionsJoined.position.x < KingVariables._rigidbody2D.position.x
            ? Vector2.left
            : Vector2.right;

        // The cast ends at this time, or sooner if the arena reports Ended.
        var endTime = Time.time + (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic
            ? _currentPhase.greenStateConfig.healingCastDurationMythic
            : _currentPhase.greenStateConfig.healingCastDuration);
        while (Time.time < endTime && !_selectedArenaSystem.Ended)
        {
            var count = minionsJoined.GetContacts(contactFilter2D, _contacts);
            // Remaps the clamped distance to the king so that 0 gives repulseMaxSpeed and
            // repulseMaxDistance or more gives 0. For example, max distance 10, max speed 6 and
            // distance 4 give 6 - 0.4 * 6 = 3.6.
            var currentSpeed = MMMaths.Remap(
                Mathf.Clamp(
                    Vector2.Distance(minionsJoined.position,
                        KingVariables._rigidbody2D.position), 0,
                    _currentPhase.greenStateConfig.repulseMaxDistance), 0,
                _currentPhase.greenStateConfig.repulseMaxDistance,
                _currentPhase.greenStateConfig.repulseMaxSpeed, 0);

            // On touching a platform the body reverses, is thrown with wallBounceForce, and keeps
            // that motion for one second before steering again.
            if (count > 0)
            {
                direction *= -1;
                minionsJoined.velocity = direction * _currentPhase.greenStateConfig.wallBounceForce;
                yield return new WaitForSeconds(1f);
            }
            else
            {
                // At zero speed the direction is reset to point away from the king. While moving
                // right with the king on its right, it is turned back to the left.
                if (currentSpeed == 0)
                    direction =  minionsJoined.position.x < KingVariables._rigidbody2D.position.x
                        ? Vector2.left
                        : Vector2.right;
                else if (direction.x > 0 && minionsJoined.position.x < KingVariables._rigidbody2D.position.x){
                        direction = minionsJoined.position.x < KingVariables._rigidbody2D.position.x
                            ? Vector2.left
                            : Vector2.right;
                }
                    

                minionsJoined.velocity = direction * currentSpeed;
                yield return new WaitForFixedUpdate();
            }
        }

        yield return null;
        // Heals only when the cast timed out; an arena that reported Ended gives no healing.
        if (!_selectedArenaSystem.Ended)
        {
            var percent = _selectedArenaSystem.EnemiesSurvivedPercent();
            // For example, healingAmount 200 with a survived value of 0.5 adds 100, capped at
            // InitialHealth.
            _health.CurrentHealth = Mathf.Min(
                _health.CurrentHealth + (int)(_currentPhase.greenStateConfig.healingAmount * percent),
                _health.InitialHealth);
            _currentPhase.greenStateConfig.healingCompleteFeedbacks?.PlayFeedbacks();
        }

        // Cleanup runs on both outcomes, so arena enemies, the timer and flee feedbacks never
        // carry into the next state.
        _selectedArenaSystem.KillEnemies();
        _selectedArenaSystem.RestoreArena();
        _currentPhase.greenStateConfig.healingCastFeedbacks?.StopFeedbacks();
        _currentPhase.greenStateConfig.timerAudio?.StopTimer();
        minionsJoined.velocity = Vector2.zero;

        _animator.SetInteger(AnimatorMinion1Status, 0);
        _animator.SetInteger(AnimatorMinion2Status, 0);
        _currentPhase.greenStateConfig.startRunAwayFeedbacks?.StopFeedbacks();
        _currentPhase.greenStateConfig.stopRunAwayFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.75f);
    }

    /// <summary>
    /// Runs the wave attack: optionally spawns the v2 aim-shoot turret, moves the fused body back
    /// to its start, then fires wavesAmount waves from its position.
    /// </summary>
    private IEnumerator PurpleState()
    {
        // The turret is created only if none is active, so back-to-back Purple and Blue states
        // share one turret until Green or a split destroys it.
        if (v2Mode && !_aimshootActivated)
        {
            _crosshairPhase = true;
            // Spawn position and Initialize target are drawn separately, so they may be the same
            // or different spawn points.
            _aimShoot = Instantiate(aimShoot,
                aimShootSpawnPoints[Random.Range(0, aimShootSpawnPoints.Length)].position,
                Quaternion.identity);
            _aimShoot.Initialize(aimShootSpawnPoints[Random.Range(0, aimShootSpawnPoints.Length)]);
            _aimshootActivated = true;
        }

        // Speed-based tween on the fixed update; the state waits at least 1.5 seconds and then for
        // the tween to finish, whichever is later.
        var tweener = minionsJoined.transform.DOMove(_minionsInitPosition, _currentPhase.purpleStateConfig.goCenterSpeed)
            .SetSpeedBased(true).SetUpdate(UpdateType.Fixed);
        _animator.SetInteger(AnimatorMinion1Status, 3);
        _animator.SetInteger(AnimatorMinion2Status, 3);
        yield return new WaitForSeconds(1.5f);
        yield return tweener.WaitForCompletion();
        _animator.SetInteger(AnimatorMinion1Status, 4);
        _animator.SetInteger(AnimatorMinion2Status, 4);

        yield return new WaitForSeconds(_currentPhase.purpleStateConfig.timeBeforeWaves);
        for (var i = 0; i < _currentPhase.purpleStateConfig.wavesAmount; i++)
        {
            _currentPhase.purpleStateConfig.startSpawnFeedbacks?.PlayFeedbacks();
            // Without a wave prefab the load wait is skipped, but the fire trigger and feedbacks
            // still play.
            if (_currentPhase.purpleStateConfig.wavePrefab != null)
            {
                var rotation = Random.Range(_currentPhase.purpleStateConfig.targetAngle.x,
                    _currentPhase.purpleStateConfig.targetAngle.y);
                Vector3 position = minionsJoined.position;
                // Fixed Z offset for the wave instance relative to the 2D scene.
                position.z = -0.03f;
                var waveInstance =
                    Instantiate(_currentPhase.purpleStateConfig.wavePrefab, position,
                        Quaternion.AngleAxis(rotation, Vector3.forward));
                waveInstance.OpenAngle = Random.Range(_currentPhase.purpleStateConfig.openAngle.x,
                    _currentPhase.purpleStateConfig.openAngle.y);
                waveInstance.LoadDuration = _currentPhase.purpleStateConfig.loadDuration;
                yield return new WaitForSeconds(_currentPhase.purpleStateConfig.loadDuration - 0.4f);
            }

            _currentPhase.purpleStateConfig.hitSpawnFeedbacks?.PlayFeedbacks();
            _animator.SetTrigger(AnimatorWaveFire);
            yield return new WaitForSeconds(0.4f);
            _currentPhase.purpleStateConfig.spawnWaveFeedbacks?.PlayFeedbacks();

            // No gap after the last wave; the closing 0.6 plus 1.5 second waits follow instead.
            if (i < _currentPhase.purpleStateConfig.wavesAmount - 1)
                yield return new WaitForSeconds(_currentPhase.purpleStateConfig.timeBetweenWaves);
        }

        yield return new WaitForSeconds(0.6f);
        _animator.SetInteger(AnimatorMinion1Status, 0);
        _animator.SetInteger(AnimatorMinion2Status, 0);
        _crosshairPhase = false;
        yield return new WaitForSeconds(1.5f);
    }

    /// <summary>
    /// Runs the ricochet attack: after a 1.5-second wind-up the fused body moves at a fixed
    /// diagonal speed for blueStateConfig.duration seconds, reflecting off platforms and dropping
    /// damage trail instances.
    /// </summary>
    private IEnumerator BlueState()
    {
        if (v2Mode && !_aimshootActivated)
        {
            _crosshairPhase = true;
            _aimShoot = Instantiate(aimShoot,
                aimShootSpawnPoints[Random.Range(0, aimShootSpawnPoints.Length)].position,
                Quaternion.identity);
            _aimShoot.Initialize(aimShootSpawnPoints[Random.Range(0, aimShootSpawnPoints.Length)]);
            _aimshootActivated = true;
        }

        _animator.SetInteger(AnimatorMinion1Status, 5);
        _animator.SetInteger(AnimatorMinion2Status, 5);
        yield return new WaitForSeconds(1.5f);
        yield return new WaitForFixedUpdate();
        _animator.SetInteger(AnimatorMinion1Status, 6);
        _animator.SetInteger(AnimatorMinion2Status, 6);
        _currentPhase.blueStateConfig.startMoveFeedbacks?.PlayFeedbacks();
        // DamageTrail also checks _currentState, and it is stopped explicitly when the movement
        // ends.
        var trailCoroutine = StartCoroutine(DamageTrail());
        var contactFilter2D = new ContactFilter2D
        {
            useLayerMask = true,
            layerMask = LayerMask.GetMask("Platforms")
        };

        var reboundDirection = 45f;
        // Picks one of four diagonal bands; int Random.Range excludes the maximum, so case 0
        // yields 40 to 49 degrees, and the other cases are the same band turned by 90, 180 or 270.
        switch (Random.Range(0, 4))
        {
            case 0:
                reboundDirection = Random.Range(40, 50);
                break;
            case 1:
                reboundDirection = Random.Range(130, 140);
                break;
            case 2:
                reboundDirection = Random.Range(220, 230);
                break;
            case 3:
                reboundDirection = Random.Range(310, 320);
                break;
        }

        Vector2 currentVelocity =
            (Quaternion.AngleAxis(reboundDirection, Vector3.forward) * Vector3.right *
             _currentPhase.blueStateConfig.moveSpeed);
        var lastNormal = default(Vector2);
        var startTime = Time.time;
        while (_currentPhase.blueStateConfig.duration > Time.time - startTime)
        {
            var count = minionsJoined.GetContacts(contactFilter2D, _contacts);
            if (count > 0)
            {
                //Avoid multiples collition with same rotion
                if (lastNormal != _contacts[0].normal)
                {
                    lastNormal = _contacts[0].normal;
                    //Check collition angle so not all bounce x/y axis
                    var angle = Vector2.Angle(Vector2.right, _contacts[0].normal);

                    // A normal between 45 and 135 degrees from the right axis is mostly vertical,
                    // like a floor or ceiling, so y is flipped; walls flip x. For example, a floor
                    // normal (0, 1) is 90 degrees.
                    if (angle > 45 && angle < 135)
                        currentVelocity.y *= -1;
                    else
                        currentVelocity.x *= -1;

                    _animator.SetTrigger(AnimatorRicoImpact);
                    // On Mythic every bounce also starts a delayed explosion at the contact
                    // position.
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
                    {
                        _currentPhase.blueStateConfig.boundMythicFeedbacks?.PlayFeedbacks();
                        StartCoroutine(TriggerMythicExplosion());
                    }
                    else
                        _currentPhase.blueStateConfig.bounceFeedbacks?.PlayFeedbacks();
                }
            }

            minionsJoined.velocity = currentVelocity;
            yield return new WaitForFixedUpdate();
        }

        StopCoroutine(trailCoroutine);
        minionsJoined.velocity = Vector2.zero;
        _animator.SetInteger(AnimatorMinion1Status, 0);
        _animator.SetInteger(AnimatorMinion2Status, 0);
        _currentPhase.blueStateConfig.startMoveFeedbacks?.StopFeedbacks();
        _crosshairPhase = false;
        yield return new WaitForSeconds(1.5f);
    }

    /// <summary>
    /// Spawns an explosion at the fused body, switches its collider on after
    /// blueMythicExplosionDelay and off again 0.5 seconds later.
    /// </summary>
    private IEnumerator TriggerMythicExplosion()
    {
        var pos = minionsJoined.transform.position;
        var explosion = Instantiate(_currentPhase.blueStateConfig.blueMythicExplosionJoinedPrefab, pos,
            Quaternion.identity);
        yield return new WaitForSeconds(_currentPhase.blueStateConfig.blueMythicExplosionDelay);
        explosion.GetComponent<Collider2D>().enabled = true;
        yield return new WaitForSeconds(0.5f);
        explosion.GetComponent<Collider2D>().enabled = false;
    }

    /// <summary>
    /// Opens the damage window on the boss, then revives both minions. It is entered from the
    /// minion death handlers or the Vulnerable button rather than picked by NextState.
    /// </summary>
    private IEnumerator VulnerableState()
    {
        // stop every laser
        if (v2Mode)
        {
            if (_hLaserActivated)
            {
                _horzLaser.DestroyObject();
                _hLaserActivated = false;
            }

            if (_vLaserActivated)
            {
                _vertLaser.DestroyObject();
                _vLaserActivated = false;
            }
        }
        idleToAlertRoomFeedbacks?.PlayFeedbacks();
        _animator.SetInteger(AnimatorRoomStatus, 2);
        _animator.SetInteger(AnimatorStatus, 2);
        _health.Invulnerable = false;
        _collider.enabled = true;
        // Started by name so the sentinel appears one second into the window without holding up
        // the timing below.
        StartCoroutine("InstantiateVulnerableLaser");
        // The return-to-idle feedbacks lead the end of the window by returnToIdelFeedbacksTime.
        // For example, duration 5 and time 1 give a 4-second wait, the feedbacks, then 1 more
        // second.
        if (_currentPhase.vulnerableStateConfig.duration > returnToIdelFeedbacksTime)
        {
            yield return new WaitForSeconds(_currentPhase.vulnerableStateConfig.duration -
                                            returnToIdelFeedbacksTime);
            returnToIdelFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(returnToIdelFeedbacksTime);
        }
        else
        {
            yield return new WaitForSeconds(_currentPhase.vulnerableStateConfig.duration);
        }
        
        if (_vulnerableLaser != null)
        {
            _vulnerableLaser.GetComponent<Animator>().SetTrigger("DetectorOff");
            Destroy(_vulnerableLaser,1f);
            _vulnerableLaser = null;
        }

        // The collider and invulnerability are restored before the minions revive, so the boss can
        // only be hurt inside the window.
        _collider.enabled = false;
        _health.Invulnerable = true;
        alertToIdleRoomFeedbacks?.PlayFeedbacks();
        _animator.SetInteger(AnimatorRoomStatus, 0);
        _animator.SetInteger(AnimatorStatus, 0);
        // On Mythic the revived minions start with 10 attacks counted, which meets any
        // attackToJoin of 10 or less at once.
        if(GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            leftMinion.AttacksCounter = 10;
            rightMinion.AttacksCounter = 10;
        }
        leftMinion.Revive();
        rightMinion.Revive();
    }

    private IEnumerator InstantiateVulnerableLaser()
    {
        yield return new WaitForSeconds(1f);
        _vulnerableLaser = Instantiate(_currentPhase.vulnerableStateConfig.laserCentinelPrefab,
            _currentPhase.vulnerableStateConfig.laserCentinelSpawnPosition).gameObject;
    }

    /// <summary>
    /// Used as a placeholder state; it finishes as soon as something clears _paused.
    /// </summary>
    private IEnumerator PauseState()
    {
        yield return new WaitWhile(() => _paused);
    }

    private IEnumerator DeathState()
    {
        yield return null;
    }

    /// <summary>
    /// Ends the fight: records progress outside boss rush, otherwise freezes the king and reports
    /// to BossRushManager, then removes the battery, minions and laser. The level flags set in
    /// SpawnState are restored after 11.6 seconds.
    /// </summary>
    private IEnumerator TotalDeathState()
    {
        if (!LevelManager.Instance.IsBossRushScene)
        {
            if (v2Mode)
            {
                // Passes a different boss id depending on v2Mode.
                ProgressController.Progress.saveBossDefeated(16);
            }
            else
            {
                ProgressController.Progress.saveBossDefeated(9);
            }
        }
        else
        {
            FreezeKingScript.FreezeKingStatic();
            BossRushManager.Instance.BossDefeated(5f);
        }
        _currentPhase.battery.Destroy();
        leftMinion.TotalDeath();
        rightMinion.TotalDeath();
        if (_vulnerableLaser != null)
        {
            _vulnerableLaser.GetComponent<Animator>().SetTrigger("DetectorOff");
            Destroy(_vulnerableLaser,1f);
            _vulnerableLaser = null;
        }
        
        // Waits one frame before setting the death status on the animator.
        yield return null;
        _animator.SetInteger(AnimatorStatus, 3);
        StartCoroutine(DisableAlarmDelayed());    
        yield return new WaitForSeconds(11.6f);
        totalDeathFeedbacks?.PlayFeedbacks();
        LevelManager.Instance.ReloadLevelOnPlayerDeath = false;
        LevelManager.Instance.DarkPortalAllowed = true;
    }

    private IEnumerator DisableAlarmDelayed()
    {
        yield return new WaitForSeconds(timeToDisableAlarmOnDeath);
        _animator.SetInteger(AnimatorRoomStatus, 3);
    }

    /// <summary>
    /// Draws one beam from the fused body to each new arena enemy; a repeated spawn event for the
    /// same Health is ignored.
    /// </summary>
    private void OnEnemySpawn(Health enemy)
    {
        if (_enemyBeams.ContainsKey(enemy))
            return;
        var instance = Instantiate(_currentPhase.greenStateConfig.enemyBeamPrefab, Vector3.zero,
            Quaternion.identity);
        // Parented at local zero so the beam's origin follows the fused body while it flees.
        instance.transform.SetParent(minionsJoined.transform);
        instance.transform.localPosition = Vector3.zero;
        instance.Target = enemy.transform;
        _enemyBeams.Add(enemy, instance);
    }

    private void OnEnemyDeath(Health enemy)
    {
        if (_enemyBeams.TryGetValue(enemy, out var value))
        {
            value.DestroyObject();
            _enemyBeams.Remove(enemy);
        }
    }

    /// <summary>
    /// Spawns a trail piece one physics step into each cycle, rotated by the unsigned angle between
    /// the right axis and the current velocity, then waits timeBetweenDamageTrail.
    /// </summary>
    private IEnumerator DamageTrail()
    {
        while (isActiveAndEnabled && _currentState == State.Blue)
        {
            yield return new WaitForFixedUpdate();
            var angle = Quaternion.AngleAxis(
                Vector2.Angle(Vector2.right,
                    minionsJoined.velocity), Vector3.forward);
            Instantiate(damageTrailPrefab, minionsJoined.position, angle);
            yield return new WaitForSeconds(_currentPhase.blueStateConfig.timeBetweenDamageTrail);
        }
    }

    /// <summary>
    /// Boss health callback: reaching zero destroys the phase battery, then moves to the next phase
    /// if one exists or starts the final death. Any other hit only damages the battery.
    /// </summary>
    private void OnHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration,
        float invincibilityDuration)
    {
        _animator.SetTrigger(AnimatorAIDamage);
        if (_health.CurrentHealth <= 0)
        {
            _currentPhase.battery.Destroy();
            if (_currentPhaseIndex < phasesConfig.Length - 1)
            {
                NextPhase();
            }
            else
            {
                TotalDeath();
            }
        }
        else
        {
            _currentPhase.battery.Damage();
        }
    }

    /// <summary>
    /// Sends the fused body's remaining health as a fraction to the animator; for example, 30 of
    /// 120 gives 0.25.
    /// </summary>
    private void OnMinionsHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration,
        float invincibilityDuration)
    {
        _animator.SetFloat(AnimatorFusionHealth,
            (float)_minionsJoinedHealth.CurrentHealth / _minionsJoinedHealth.InitialHealth);
        _currentPhase.joinConfig.damageJoinFeedbacks?.PlayFeedbacks();
    }

    /// <summary>
    /// Breaking the fused body stops StatesLoop first, so the loop's own split logic cannot run
    /// alongside the forced split in MinionsDeath.
    /// </summary>
    private void OnMinionsDeath()
    {
        if (_loopCoroutine != null)
        {
            StopCoroutine(_loopCoroutine);
            _loopCoroutine = null;
        }

        // When Green is interrupted, its beams, arena enemies and timer are cleared here, because
        // GreenState's cleanup no longer runs after the loop is stopped.
        if (_currentState == State.Green && _selectedArenaSystem != null)
        {
            foreach (var beam in _enemyBeams.Values)
                beam.DestroyObject();
            _enemyBeams.Clear();
            _selectedArenaSystem.KillEnemies();
            _selectedArenaSystem.RestoreArena();
            _currentPhase.greenStateConfig.timerAudio?.StopTimer();
        }

        StartCoroutine(MinionsDeath());
    }

    /// <summary>
    /// Forced split after the fused body dies: stops velocity, pauses the boss if needed, plays
    /// break effects, splits the minions and restarts StatesLoop once they are apart.
    /// </summary>
    private IEnumerator MinionsDeath()
    {
        minionsJoined.velocity = Vector2.zero;
        yield return null;

        if (_currentState != State.Pause)
        {
            Pause();
            _currentState = State.Pause;
            StartCoroutine(PauseState());
        }

        _animator.SetTrigger(AnimatorFusionBreakR);
        _animator.SetTrigger(AnimatorFusionBreakL);
        FeedBackDeath();
        _currentPhase.joinConfig.breakJoinFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(1f);
        DisjoinMinions();
        yield return new WaitWhile(() => leftMinion.Joined || rightMinion.Joined);

        PlayMinions();
        // The null check keeps a single StatesLoop when another handler has already restarted it.
        if (_loopCoroutine == null)
        {
            _loopCoroutine = StartCoroutine(StatesLoop());
        }
    }

    /// <summary>
    /// Acts only when the right minion is already dead, so whichever minion dies second starts the
    /// Vulnerable window.
    /// </summary>
    private void OnLeftMinionDeath()
    {
        if (rightMinion.CurrentState != UnderseaBossMinionController.State.Death)
            return;
        if (_loopCoroutine != null)
        {
            StopCoroutine(_loopCoroutine);
            _loopCoroutine = null;
        }

        StartCoroutine(LeftMinionDeath());
    }

    /// <summary>
    /// Waits a frame, runs the Vulnerable window inline and restarts StatesLoop unless another
    /// handler already did.
    /// </summary>
    private IEnumerator LeftMinionDeath()
    {
        yield return null;
        _currentState = State.Vulnerable;
        yield return VulnerableState();
        if (_loopCoroutine == null)
        {
            _loopCoroutine = StartCoroutine(StatesLoop());
        }
    }

    /// <summary>
    /// Mirror of OnLeftMinionDeath: acts only when the left minion is already dead.
    /// </summary>
    private void OnRightMinionDeath()
    {
        if (leftMinion.CurrentState != UnderseaBossMinionController.State.Death)
            return;
        if (_loopCoroutine != null)
        {
            StopCoroutine(_loopCoroutine);
            _loopCoroutine = null;
        }

        StartCoroutine(RightMinionDeath());
    }

    /// <summary>
    /// Mirror of LeftMinionDeath for the right minion.
    /// </summary>
    private IEnumerator RightMinionDeath()
    {
        yield return null;
        _currentState = State.Vulnerable;
        yield return VulnerableState();
        if (_loopCoroutine == null)
        {
            _loopCoroutine = StartCoroutine(StatesLoop());
        }
    }

    /// <summary>
    /// During the v2 Purple and Blue states each new crystal arrow gets a small crosshair child.
    /// </summary>
    private void OnSpawnCrystalArrow(GameObject arrow)
    {
        if (v2Mode && _crosshairPhase)
            Instantiate(smallCrossHairPrefab, arrow.transform);
    }

    /// <summary>
    /// Stops every phase feedback that a state may leave running when the fused body breaks in the
    /// middle of an attack.
    /// </summary>
    private void FeedBackDeath()
    {
        _currentPhase.greenStateConfig.startRunAwayFeedbacks?.StopFeedbacks();
        _currentPhase.greenStateConfig.stopRunAwayFeedbacks?.StopFeedbacks();
        _currentPhase.greenStateConfig.healingCastFeedbacks?.StopFeedbacks();
        _currentPhase.greenStateConfig.healingCompleteFeedbacks?.StopFeedbacks();
        _currentPhase.purpleStateConfig.startSpawnFeedbacks?.StopFeedbacks();
        _currentPhase.purpleStateConfig.hitSpawnFeedbacks?.StopFeedbacks();
        _currentPhase.purpleStateConfig.spawnWaveFeedbacks?.StopFeedbacks();
        _currentPhase.blueStateConfig.startMoveFeedbacks?.StopFeedbacks();
        _currentPhase.blueStateConfig.bounceFeedbacks?.StopFeedbacks();
        _currentPhase.joinConfig.startJoinFeedbacks?.StopFeedbacks();
    }

    /// <summary>
    /// Clears _paused, which releases the waits in Start, PauseState and the attack loop; UnPause
    /// below does the same.
    /// </summary>
    [Button]
    public void Play()
    {
        _paused = false;
    }

    [Button]
    public void Pause()
    {
        _paused = true;
    }

    public void UnPause()
    {
        _paused = false;
    }

    /// <summary>
    /// Debug button that starts a Vulnerable window directly, outside StatesLoop.
    /// </summary>
    [Button]
    public void Vulnerable()
    {
        PauseMinions();
        StartCoroutine(VulnerableState());
    }

    /// <summary>
    /// Restarts the minions' own attacks. In v2Mode phases 0 and 1 add a horizontal laser if none
    /// is active; phases 2 and 3 add both lasers only when neither is active.
    /// </summary>
    [Button]
    public void PlayMinions()
    {
        if (v2Mode)
        {
            // init lasers only if the ones of prev phase are not active
            if (_currentPhaseIndex == 0 || _currentPhaseIndex == 1)
            {
                if (!_hLaserActivated)
                {
                    _horzLaser = Instantiate(horizontalLaser, horzLaserSpawnPosition);
                    _hLaserActivated = true;
                }
            }

            if (_currentPhaseIndex == 2 || _currentPhaseIndex == 3)
            {
                if (!_hLaserActivated && !_vLaserActivated)
                {
                    _horzLaser = Instantiate(horizontalLaser, horzLaserSpawnPosition);
                    _vertLaser = Instantiate(verticalLaser, vertLaserSpawnPosition);
                    _hLaserActivated = true;
                    _vLaserActivated = true;
                }
            }
        }

        leftMinion.Play();
        rightMinion.Play();
    }

    [Button]
    public void PauseMinions()
    {
        leftMinion.Pause();
        rightMinion.Pause();
    }

    /// <summary>
    /// Pauses the minions and runs the fusion sequence; the fused colliders stay off until both
    /// minions report Joined.
    /// </summary>
    [Button]
    public void JoinMinions()
    {
        PauseMinions();
        StartCoroutine(JoinMinionsCoroutine());
    }

    private IEnumerator JoinMinionsCoroutine()
    {
        idleToBoostRoomFeedbacks?.PlayFeedbacks();
        leftMinion.Join();
        rightMinion.Join();
        _animator.SetInteger(AnimatorRoomStatus, 1);
        _animator.SetInteger(AnimatorStatus, 1);
        // Join feedbacks start 0.666 seconds after both minions reach PreJoined.
        yield return new WaitUntil(() => leftMinion.PreJoined && rightMinion.PreJoined);
        yield return new WaitForSeconds(0.666f);
        _currentPhase.joinConfig.startJoinFeedbacks?.PlayFeedbacks();
        yield return new WaitUntil(() => leftMinion.Joined && rightMinion.Joined);
        _minionsCollider.enabled = true;
        _minionsHealthCollider.enabled = true;
    }

    /// <summary>
    /// Removes the v2 aim-shoot turret before splitting, so a new one can be spawned after the next
    /// join.
    /// </summary>
    [Button]
    public void DisjoinMinions()
    {
        if (v2Mode && _aimshootActivated)
        {
            _aimShoot.DestroyObject();
            _aimshootActivated = false;
        }

        StartCoroutine(DisjoinMinionsCoroutine());
    }

    /// <summary>
    /// Makes the fused body untouchable and refills its health for the next fusion. It stops its
    /// tweens, then after one second splits the minions and moves the body back to its start.
    /// </summary>
    private IEnumerator DisjoinMinionsCoroutine()
    {
        _minionsCollider.enabled = false;
        _minionsHealthCollider.enabled = false;
        _minionsJoinedHealth.CurrentHealth = _minionsJoinedHealth.InitialHealth;
        minionsJoined.transform.DOKill();

        _animator.SetTrigger(AnimatorFusionEndR);
        _animator.SetTrigger(AnimatorFusionEndL);
        _currentPhase.joinConfig.startDisjoinFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(1f);
        leftMinion.Disjoin();
        rightMinion.Disjoin();
        // Minion world positions are saved and written back after the fused body moves, so the
        // minions stay where the split left them.
        var leftMinionPosition = leftMinion.transform.position;
        var rightMinionPosition = rightMinion.transform.position;
        minionsJoined.transform.position = _minionsInitPosition;
        leftMinion.transform.position = leftMinionPosition;
        rightMinion.transform.position = rightMinionPosition;
        boostToIdleRoomFeedbacks?.PlayFeedbacks();
        _animator.SetInteger(AnimatorRoomStatus, 0);
        _animator.SetInteger(AnimatorStatus, 0);
        _animator.SetFloat(AnimatorFusionHealth, 1);
        yield return new WaitWhile(() => leftMinion.Joined || rightMinion.Joined);
    }

    /// <summary>
    /// Refills and revives the boss, then advances to the next phase config and battery.
    /// OnHitDamage calls it only while another phase exists, so the pre-increment stays inside
    /// phasesConfig.
    /// </summary>
    public void NextPhase()
    {
        _health.CurrentHealth = _health.InitialHealth;
        _health.Revive();
        _currentPhase = phasesConfig[++_currentPhaseIndex];
        _currentPhase.battery.Enable();
        leftMinion.NextPhase();
        rightMinion.NextPhase();
    }

    /// <summary>
    /// Dropdown values for forceState; the leading --NONE-- entry fails Enum.TryParse, so choosing
    /// it turns forcing off.
    /// </summary>
    private List<string> StatesValues()
    {
        var list = Enum.GetNames(typeof(State)).ToList();
        list.Insert(0, "--NONE--");
        return list;
    }

    /// <summary>
    /// Dropdown values for forcePhase, one index string per phase config.
    /// </summary>
    private List<string> PhasesValues()
    {
        return phasesConfig.Select((config, i) => i.ToString()).ToList();
    }

    /// <summary>
    /// Shows the forcePhase field only when forceState names a real State.
    /// </summary>
    private bool ValidState()
    {
        return Enum.TryParse(forceState, out State _);
    }

    /// <summary>
    /// StopAllCoroutines ends StatesLoop and any running state or split coroutine before the death
    /// sequence starts, so nothing moves or revives the minions afterwards.
    /// </summary>
    public void TotalDeath()
    {
        StopAllCoroutines();
        _currentState = State.TotalDeath;
        StartCoroutine(TotalDeathState());
    }
}
