/*
 * Runs a phoenix boss fight as a chain of coroutines, each of which ends by calling Decide. Decide
 * alternates an idle pause with one of four attacks, switches to a lava interphase when health
 * drops past the current room's threshold, and starts the ending once health reaches its floor in
 * the last room. Health is set to twice a per-difficulty value, and that value is kept as the
 * floor, so the fight is played over the upper half of the bar. NextState picks attacks so that
 * each is used about equally often, and every attack reads its points, prefabs and timings from
 * the current FenixRoomController. StartBoss must be called to begin the chain, while
 * NextFloorReached, ResumeDemo and DoDeadCoroutine let outside code end the lava phase or continue
 * the ending.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using UnityEngine;
using MoreMountains.Feedbacks;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine.SceneManagement;

public class FenixController : IController
{
    /// <summary>
    /// Decide tests only for Idle: it starts an attack or the lava phase after Idle, and an Idle
    /// after any other state. The other values are only assigned as each coroutine begins.
    /// </summary>
    private enum State
    {
        Spawn,
        Idle,
        Wings,
        Swoop,
        Feathers,
        Projectiles,
        Lava,
        Dead
    }

    /// <summary>
    /// A value of 1 to 4 makes NextState return it without counting it, and Decide then uses it in
    /// place of the pick (1 Wings, 2 Swoop, 3 Feathers, 4 Projectiles). Zero leaves the balanced
    /// random choice in charge.
    /// </summary>
    [SerializeField, BoxGroup("Debug Settings")] private int forceState;

    /// <summary>
    /// Each per-difficulty value is half of the real bar. Start sets the health component to double
    /// the value and keeps the value itself in _initialHealth as the point where the fight ends.
    /// For example, normalHealth 300 gives a 600 bar that ends at 300.
    /// </summary>
    [SerializeField, BoxGroup("Health Settings")]
    private int easyHealth;

    [SerializeField, BoxGroup("Health Settings")]
    private int normalHealth;

    [SerializeField, BoxGroup("Health Settings")]
    private int hardHealth;

    /// <summary>
    /// Used in place of the easy, normal and hard values whenever the boss difficulty is Mythic,
    /// whatever the scene.
    /// </summary>
    [SerializeField, BoxGroup("Health Settings")]
    private int bossRushHealth;

    /// <summary>
    /// Start writes this to the global enemy damage multiplier under Mythic, and OnDestroy sets the
    /// multiplier back to 1.
    /// </summary>
    [SerializeField, BoxGroup("Health Settings")]
    private int mythicDamageMultiplier = 2;

    [SerializeField, BoxGroup("Timings")] private float introTime;
    [SerializeField, BoxGroup("Timings")] private float idleTime;

    [SerializeField, BoxGroup("Timings")] private float enterWavesTime;
    [SerializeField, BoxGroup("Timings")] private float exitWavesTime;
    [SerializeField, BoxGroup("Timings")] private float waitIntroTimeWaves;

    [SerializeField, BoxGroup("Timings")] private float bulletHellEnterTime;

    [SerializeField, BoxGroup("Timings")] private float bulletHellExitTime;
    [SerializeField, BoxGroup("Timings")] private float bulletHellWaitAfterAttackTime;

    //Lava stuff
    [SerializeField, BoxGroup("Timings")] private float phaseChangeTime;
    /// <summary>
    /// Lava interphase pauses, in order: after the phase-change animation before the rock spawner
    /// starts, then before the first flight, then how long the indicator shows before each flight.
    /// </summary>
    [SerializeField, BoxGroup("Timings")] private float timeBetweenAnimationAndFirstRock;
    [SerializeField, BoxGroup("Timings")] private float timeBetweenRocksStartAndFirstPhoenixAttack;
    [SerializeField, BoxGroup("Timings")] private float timeWithIndicatorVisible;

    /// <summary>
    /// Dead moves the king here at the end of the death sequence.
    /// </summary>
    [SerializeField, BoxGroup("Timings")] private Transform deadPoint;
    /// <summary>
    /// Indicator shown for timeWithIndicatorVisible before each lava flight and hidden when the
    /// flight starts.
    /// </summary>
    [SerializeField, BoxGroup("Timings")] private GameObject indicadorInterfase;

    /// <summary>
    /// Spawn creates this homing ball only under Mythic, and ResumeDemoCoroutine destroys it under
    /// the same condition.
    /// </summary>
    [SerializeField, BoxGroup("BossRush")]
    private BouncingMissileController followBallPrefab;

    [SerializeField, BoxGroup("BossRush")] private float followBallSpeed;
    [SerializeField, BoxGroup("BossRush")] private float followBallRotationSpeed;

    /// <summary>
    /// Ordered floors. _currentRoomIndex starts at zero and each lava phase advances it by one. The
    /// last room never triggers lava, because Decide first checks that a further room exists.
    /// </summary>
    [SerializeField, ReorderableList, BoxGroup("Rooms")]
    private FenixRoomController[] rooms;

    /// <summary>
    /// Status and roomStatus hash the same parameter name. Status drives the boss animator,
    /// interfaseAni and the lava animator, while roomStatus is set on roomParticles.
    /// </summary>
    private static readonly int Status = Animator.StringToHash("status");
    private static readonly int BendMultiplier = Animator.StringToHash("BendMultiplier");
    private static readonly int roomStatus = Animator.StringToHash("status");
    /// <summary>
    /// Read from the king's animator. WingsWind applies no wind while this flag is true.
    /// </summary>
    private static readonly int KingAnimatorHurt = Animator.StringToHash("Hurt");
    public bool _bossStart;
    [SerializeField] private MovingPlatform lavaMovingPlatform;
    [SerializeField] private GameObject FloorLavaTrail;
    [SerializeField] private GameObject FloorLavaTrailBossRush;
    [SerializeField] private GameObject FloorLavaTrailSmall;
    [SerializeField] private GameObject FloorLavaDamageCollider;
    [SerializeField] private MMFeedbacks interPhaseFeedbacks;
    [SerializeField] private MMFeedbacks interPhaseFlightFeedbacksRight;
    [SerializeField] private MMFeedbacks interPhaseFlightFeedbacksLeft;
    [SerializeField] private MMFeedbacks firstSwoopLeftFeedbacks;
    [SerializeField] private MMFeedbacks swoopLeftFeedbacks;
    [SerializeField] private MMFeedbacks firstSwoopRightFeedbacks;
    [SerializeField] private MMFeedbacks swoopRightFeedbacks;
    [SerializeField] private MMFeedbacks featherLeftFeedbacks;
    [SerializeField] private MMFeedbacks firstFeatherLeftFeedbacks;
    [SerializeField] private MMFeedbacks featherRightFeedbacks;
    [SerializeField] private MMFeedbacks firstFeatherRightFeedbacks;
    [SerializeField] private MMFeedbacks bulletHellLeftFeedbacks;
    [SerializeField] private MMFeedbacks bulletHellRightFeedbacks;
    [SerializeField] private MMFeedbacks wavesFeedbacks;
    [SerializeField] private MMFeedbacks deathFeedbacks;
    [SerializeField] private MMFeedbacks FB_KingisDead;
    [SerializeField] private MMFeedbacks demoActivateFungusFeedbacks;
    [SerializeField] private MMFeedbacks endBossEventFeedbacks;
    [SerializeField] private Animator projectileParticles;
    [SerializeField] private Animator roomParticles;
    [SerializeField] private Animator interfaseAni;
    [SerializeField] private GameObject bulletHellInstantiatePoint;
    [SerializeField] private float swoopWarningTime;
    [SerializeField] private float featherWarningTime;
    [SerializeField] private float bulletHellwarningTime;
    [SerializeField] private float timeBetweenSwoops;
    [SerializeField] private GameObject interphaseCameraTarget;
    [SerializeField] private string endDemoSceneName;
    [SerializeField] private GameObject _powerfragment;
    /// <summary>
    /// Counts how many times each attack key 1 to 4 has been picked. Awake seeds all four keys with
    /// zero so NextState can take the minimum over them.
    /// </summary>
    private readonly Dictionary<int, int> statesCount = new Dictionary<int, int>();
    private Animator _animator;
    public bool isDemo;
    private BouncingMissileController _ball;
    private int _currentHealth;
    private FenixRoomController _currentRoom;
    private int _currentRoomIndex;
    private State _currentState;
    private Coroutine _currentStateCoroutine;
    private bool _featherLeft;
    private bool _featherRight;
    /// <summary>
    /// The per-difficulty value, half of the bar. Health at or below it in the last room ends the
    /// fight, and the lava thresholds and the health resets after lava are measured from it.
    /// </summary>
    private int _initialHealth;
    /// <summary>
    /// The last attack NextState returned. When several attacks tie for least used, a pick equal to
    /// this one is rerolled.
    /// </summary>
    private int _lastState;
    private Animator _lavaAnimator;
    /// <summary>
    /// Handle of the rock spawner, which Lava stops once the next floor is reached.
    /// </summary>
    private Coroutine _throwRocksCoroutine;
    /// <summary>
    /// NextFloorReached sets this to end Lava's flight loop, and Lava clears it again before moving
    /// to the next room.
    /// </summary>
    private bool _nextFloorReached;
    /// <summary>
    /// Rocks of the current pattern. ThrowRocksCoroutine fills it and may replace it with a larger
    /// array, and Lava destroys whatever is still alive one second after the phase ends.
    /// </summary>
    private GameObject[] _rocks;

    /// <summary>
    /// Caches the boss and lava animators and seeds the attack counters. In boss rush it also
    /// subscribes KingDeath to the king's death event, and OnDestroy removes that handler.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        _animator = GetComponent<Animator>();
        _lavaAnimator = lavaMovingPlatform.GetComponent<Animator>();
        statesCount[1] = 0;
        statesCount[2] = 0;
        statesCount[3] = 0;
        statesCount[4] = 0;

        if (LevelManager.Instance.IsBossRushScene)
        {
            KingVariables._health.OnDeath += KingDeath;
        }
    }

    /// <summary>
    /// In boss rush, tells the manager what share of the phoenix's fightable health was left when
    /// the king died. The guard ignores the event unless the king's health is at zero or below.
    /// </summary>
    private void KingDeath()
    {
        if (KingVariables._health.CurrentHealth > 0) return;
        float percent = 0;
        if (health.DamagepopupMinimumHealth > 0)
        {
            // Scales the damage-popup minimum to the current maximum and measures the remaining
            // share above the floor. With DamagepopupMinimumHealth 300, BaseHealth 600,
            // MaximumHealth 600 and CurrentHealth 450, the scaled floor is 300, damage taken is
            // 150, and the result is (300 - 150) / 300 * 100 = 50. Without a minimum, the result
            // is the plain current-to-maximum ratio.
            percent = ((((float)health.DamagepopupMinimumHealth / (float)health.BaseHealth) * health.MaximumHealth) - (health.MaximumHealth - health.CurrentHealth)) / (((float)health.DamagepopupMinimumHealth / (float)health.BaseHealth) * health.MaximumHealth) * 100;
        }
        else { percent = (float)health.CurrentHealth / (float)health.MaximumHealth * 100; }

        Debug.Log("BOSS PERCENT: " + percent.ToString());
        BossRushManager.Instance.KingDefeated(percent);
    }

    /// <summary>
    /// Applies difficulty before the fight. Mythic raises enemy damage and uses bossRushHealth;
    /// otherwise the difficulty chooses the easy, normal or hard value. A difficulty outside these
    /// three cases changes neither the health component nor _initialHealth.
    /// </summary>
    protected override void Start()
    {
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            GameManager.Instance.enemyDamageMultiplier = mythicDamageMultiplier;
        }
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            health.InitialHealth = bossRushHealth * 2; //We want to double the health it was made in 50% values
            health.MaximumHealth = bossRushHealth * 2; //We want to double the health it was made in 50% values
            health.CurrentHealth = bossRushHealth * 2; //We want to double the health it was made in 50% values
            // BaseHealth and DamagepopupMinimumHealth are the pair that KingDeath uses to express
            // its percentage over the upper half of the bar.
            health.BaseHealth = bossRushHealth * 2;
            health.DamagepopupMinimumHealth = bossRushHealth;
            _initialHealth = bossRushHealth;
        }
        else
            switch (GameManager.Instance._difficulty)
        {

            case Difficulty.Easy:
                health.InitialHealth = easyHealth * 2; //We want to double the health it was made in 50% values
                health.MaximumHealth = easyHealth * 2; //We want to double the health it was made in 50% values
                health.CurrentHealth = easyHealth * 2; //We want to double the health it was made in 50% values
                health.BaseHealth = easyHealth * 2;
                health.DamagepopupMinimumHealth = easyHealth;
                _initialHealth = easyHealth;
                break;
            case Difficulty.Normal:
                health.InitialHealth = normalHealth * 2; //We want to double the health it was made in 50% values
                health.MaximumHealth = normalHealth * 2; //We want to double the health it was made in 50% values
                health.CurrentHealth = normalHealth * 2; //We want to double the health it was made in 50% values
                health.BaseHealth = normalHealth * 2;
                health.DamagepopupMinimumHealth = normalHealth;
                _initialHealth = normalHealth;
                break;
            case Difficulty.Hard:
                health.InitialHealth = hardHealth * 2; //We want to double the health it was made in 50% values
                health.MaximumHealth = hardHealth * 2; //We want to double the health it was made in 50% values
                health.CurrentHealth = hardHealth * 2; //We want to double the health it was made in 50% values
                health.BaseHealth = hardHealth * 2;
                health.DamagepopupMinimumHealth = hardHealth;
                _initialHealth = hardHealth;
                break;
        }

        // The fight starts in the first room, because _currentRoomIndex is still zero at this
        // point.
        _currentRoom = rooms[_currentRoomIndex];

        // ResumeDemoCoroutine saves FenixDone after the story ending. Once that key exists,
        // loading this scene anywhere but the BossRushPhoenix scene plays the end-of-event
        // feedbacks.
        if (ESAsync.KeyExists("FenixDone"))
        {
            if(SceneManager.GetActiveScene().name != "BossRushPhoenix")
                endBossEventFeedbacks.PlayFeedbacks();
        }
    }

    /// <summary>
    /// Checks the king each frame and, while the king is dead with TotalDie set, calls PlayFeedback
    /// on the EventOnKingDie component of FB_KingisDead on each such frame.
    /// </summary>
    protected override void Update()
    {
        if (CharacterStates.CharacterConditions.Dead == KingVariables._Character.ConditionState.CurrentState && KingVariables._Character.TotalDie)
        {
            FB_KingisDead?.GetComponent<EventOnKingDie>().PlayFeedback();
        }
    }

    /// <summary>
    /// Removing a handler that was never added has no effect in C#, so this runs the same way
    /// outside boss rush. The Mythic multiplier set in Start is restored here.
    /// </summary>
    private void OnDestroy()
    {
        if (KingVariables._health != null)
        {
            KingVariables._health.OnDeath -= KingDeath;
        }
        
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            GameManager.Instance.enemyDamageMultiplier = 1;
        }
    }

    /// <summary>
    /// Central step of the coroutine chain: every state coroutine ends by calling this, and it
    /// starts exactly one follow-up coroutine or the ending.
    /// </summary>
    private void Decide()
    {
        _animator.SetInteger(Status, 0);
        // Ending condition: health at or below the floor while in the last room. With a 600 bar
        // and _initialHealth 300, this fires at 300 or less. The boss is made invulnerable so no
        // further damage lands during the ending.
        if (health.CurrentHealth <= _initialHealth && _currentRoomIndex + 1 >= rooms.Length)
        {
            health.Invulnerable = true;
            StartCoroutine(DemoCoroutine());
            return;
        }

        if (_currentState == State.Idle)
        {
            // Lava starts when health above the floor has fallen to the room's percentage of the
            // upper half, using integer arithmetic. With bar 600, floor 300 and a percent of 66,
            // the right side is 300 * 66 / 100 = 198, so lava starts at health 498 or less. A
            // percent of 0 disables the check.
            if (_currentRoomIndex + 1 < rooms.Length &&
                _currentRoom.NextFloorHealthPercent > 0 &&
                (health.CurrentHealth - _initialHealth <= (health.InitialHealth - _initialHealth) *
                    _currentRoom.NextFloorHealthPercent / 100))
            {
                StartCoroutine(Lava());
                return;
            }

            int state = NextState();

            // A positive forceState overrides whatever NextState returned.
            if (forceState > 0) state = forceState;
            switch (state)
            {
                case 1:
                    _currentStateCoroutine = StartCoroutine(Wings());
                    break;
                case 2:
                    _currentStateCoroutine = StartCoroutine(Swoop());
                    break;
                case 3:
                    _currentStateCoroutine = StartCoroutine(Feathers());
                    break;
                case 4:
                    _currentStateCoroutine = StartCoroutine(Projectiles());
                    break;
            }
        }
        else
        {
            // Any state other than Idle, including Spawn and every attack, is followed by an Idle
            // pause.
            _currentStateCoroutine = StartCoroutine(Idle());
        }
    }

    /// <summary>
    /// Entry point of the fight. The flag is set right after the spawn coroutine starts.
    /// </summary>
    public void StartBoss()
    {
        StartCoroutine(Spawn());
        _bossStart = true;
    }

    /// <summary>
    /// Locks the level for the fight (reload on player death, no dark portal) until Dead restores
    /// both flags. After the intro, it hands control to Decide, which begins with Idle.
    /// </summary>
    private IEnumerator Spawn()
    {
        _currentState = State.Spawn;
        LevelManager.Instance.ReloadLevelOnPlayerDeath = true;
        LevelManager.Instance.DarkPortalAllowed = false;
        _animator.SetInteger(Status, 1);
        yield return new WaitForSeconds(introTime);
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            // Under Mythic, a homing ball is spawned 20 units above the boss, aimed at the king's
            // position and given the king as its Target.
            Vector3 pos = new Vector3(transform.position.x, transform.position.y + 20, transform.position.z);
            _ball = Instantiate(followBallPrefab, pos, Quaternion.identity);
            _ball.MoveDirection = KingVariables._theKing.transform.position - pos;
            _ball.Speed = followBallSpeed;
            _ball.RotationSpeed = followBallRotationSpeed;
            _ball.Target = KingVariables._theKing.transform;
        }
        Decide();
    }

    /// <summary>
    /// Waits idleTime in the idle animation. Because the state is now Idle, the following Decide
    /// picks an attack or the lava phase.
    /// </summary>
    private IEnumerator Idle()
    {
        _currentState = State.Idle;
        _animator.SetInteger(Status, 0);
        yield return new WaitForSeconds(idleTime);
        Decide();
    }

    /// <summary>
    /// Wind attack from the room's floor center. Waves and a push away from the boss run together
    /// for as long as the room's wave count takes, and then the exit animation plays.
    /// </summary>
    private IEnumerator Wings()
    {
        _currentState = State.Wings;
        transform.position = _currentRoom.FloorCenter.position;

        _animator.SetInteger(Status, 5);
        wavesFeedbacks?.Initialization();
        wavesFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(enterWavesTime);
        yield return new WaitForSeconds(waitIntroTimeWaves);

        roomParticles.SetInteger(roomStatus, 1);

        // Both helpers run alongside this coroutine and are stopped by handle once the timed wait
        // ends.
        var windCoroutine = StartCoroutine(WingsWind());
        var windInstCoroutine = StartCoroutine(windInstantiate());

        // The attack lasts as long as all waves take to spawn. For example, 4 waves 1.5 seconds
        // apart hold the wind for 6 seconds.
        yield return new WaitForSeconds((_currentRoom.WingsWavesTimeBetween * _currentRoom.WingsWavesAmount));

        StopCoroutine(windInstCoroutine);
        StopCoroutine(windCoroutine);
        // Stopping the coroutine leaves the king's wind state as it was, so it is cleared here
        // explicitly.
        KingVariables._Character.StopWind();

        _animator.SetInteger(Status, 6);

        roomParticles.SetInteger(roomStatus, 0);
        yield return new WaitForSeconds(exitWavesTime);
        Decide();
    }

    /// <summary>
    /// Each step spawns a pair of waves. The left one is rotated 180 degrees about Z so it faces
    /// the opposite way from the right one.
    /// </summary>
    private IEnumerator windInstantiate()
    {
        for (int i = 0; i < _currentRoom.WingsWavesAmount; i++)
        {
            var leftRot = Quaternion.AngleAxis(180, Vector3.forward);
            Instantiate(_currentRoom.WingsWavePrefab, _currentRoom.WingsWaveLeftPoint.position, leftRot);
            Instantiate(_currentRoom.WingsWavePrefab, _currentRoom.WingsWaveRightPoint.position,
                Quaternion.identity);
            yield return new WaitForSeconds(_currentRoom.WingsWavesTimeBetween);
        }

        yield return null;
    }

    /// <summary>
    /// Runs until Wings stops it. Each frame it adds a horizontal force that pushes the king away
    /// from the boss's x position.
    /// </summary>
    private IEnumerator WingsWind()
    {
        while (true)
        {

            // No wind is applied while the king's hurt flag is set, so the push does not stack
            // with a hit.
            if (KingVariables._kingAnimator.GetBool(KingAnimatorHurt))
            {
                yield return null;
                continue;
            }

            // Wind is added only when the king's applied horizontal force is below 10 in size, so
            // a push that is already strong is not increased.
            if (Mathf.Abs(KingVariables._corgiController.ForcesApplied.x) < 10)
            {
                Vector2 wind;
                // A king left of the boss gets a negative x force and a king on the right gets a
                // positive one, in both cases away from the boss.
                if (KingVariables._theKing.transform.position.x < transform.position.x)
                {
                    wind = Vector2.right * (-_currentRoom.WingsWavesWindForce * Time.deltaTime * Time.timeScale);
                }
                else
                {
                    wind = Vector2.right * (_currentRoom.WingsWavesWindForce * Time.deltaTime * Time.timeScale);
                }

                KingVariables._corgiController.AddForce(wind);

                // The king's wind state is kept only while grounded and cleared in the air. The
                // force itself is added either way.
                if (KingVariables._corgiController.State.IsGrounded)
                {
                    KingVariables._Character.ApplyWind(wind.x);
                }
                else
                {
                    KingVariables._Character.StopWind();
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Diving attack made of SwoopAmount passes that alternate sides. Each pass teleports to the
    /// side's start point, flies to the middle point, then levels out while continuing until it
    /// passes the final x.
    /// </summary>
    private IEnumerator Swoop()
    {
        _currentState = State.Swoop;
        // The random value picks only the first side. Each pass then flips direction for the next
        // one.
        int direction = Random.value > 0.5f ? 1 : -1;

        if (direction < 0)
        {
            firstSwoopLeftFeedbacks?.PlayFeedbacks();
        }
        else
        {
            firstSwoopRightFeedbacks?.PlayFeedbacks();
        }

        yield return new WaitForSeconds(swoopWarningTime);

        for (int i = 0; i < _currentRoom.SwoopAmount; i++)
        {
            Vector3 init;
            Vector3 localScale = transform.localScale;
            Vector3 middle;
            Vector3 final;
            // A negative direction starts from the left points and sets direction to 1, so this
            // pass moves right with a positive x scale.
            if (direction < 0)
            {
                init = _currentRoom.SwoopInitLeftPoint.position;
                middle = _currentRoom.SwoopMiddleLeftPoint.position;
                final = _currentRoom.SwoopFinalLeftPoint.position;
                direction = 1;
                localScale.x = Mathf.Abs(transform.localScale.x);
                swoopLeftFeedbacks?.PlayFeedbacks();

            }
            else
            {
                init = _currentRoom.SwoopInitRightPoint.position;
                middle = _currentRoom.SwoopMiddleRightPoint.position;
                final = _currentRoom.SwoopFinalRightPoint.position;
                direction = -1;
                localScale.x = -Mathf.Abs(transform.localScale.x);
                swoopRightFeedbacks?.PlayFeedbacks();
            }

            transform.localScale = localScale;
            transform.position = init;
            // Waits one frame after the teleport before the lava trail is turned on.
            yield return null;

            // Under Mythic, the boss rush trail is used; deactivateLavaTrail and Dead turn off the
            // matching object.
            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                FloorLavaTrailBossRush.SetActive(true);
            }
            else
            {
                FloorLavaTrail.SetActive(true);
            }
            _animator.SetInteger(Status, 11);
            _animator.SetFloat(BendMultiplier, 2);
            // Tilts the boss so its right axis, flipped by direction, points at the middle point.
            transform.rotation = Quaternion.AngleAxis(
                Vector3.SignedAngle(transform.right * direction, middle - transform.position, Vector3.forward),
                Vector3.forward);

            // Moves straight to the middle point at SwoopSpeed until the remaining distance is
            // approximately zero.
            while (!Mathf.Approximately(Vector3.Distance(transform.position, middle), 0f))
            {
                transform.position = Vector3.MoveTowards(transform.position, middle,
                    _currentRoom.SwoopSpeed * Time.deltaTime);
                yield return null;
            }
            
            // SwoopRotation levels the boss out in parallel. The boss keeps moving along its own
            // right axis, so the path bends as the rotation returns to flat.
            StartCoroutine(SwoopRotation());
            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                FloorLavaDamageCollider.SetActive(true);
            }
            // The exit runs until x passes the final point in the direction of travel. Only x is
            // compared, so the final y is not enforced.
            while ((direction > 0 && transform.position.x < final.x) ||
                   (direction < 0 && transform.position.x > final.x))

            {
                transform.position +=
                    transform.right * ((_currentRoom.SwoopSpeed * direction) * Time.deltaTime);
                yield return null;
            }
            // The pause between passes is split three quarters and one quarter around turning off
            // the Mythic damage collider. With timeBetweenSwoops 2, that is 1.5 seconds, then 0.5
            // seconds.
            yield return new WaitForSeconds(3 * timeBetweenSwoops / 4);
            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                FloorLavaDamageCollider.SetActive(false);
            }

            yield return new WaitForSeconds(timeBetweenSwoops / 4);
        }

        _animator.SetInteger(Status, 0);
        // The big trail is turned off one second later, while Decide moves on right away.
        StartCoroutine(deactivateLavaTrail(0));


        Decide();
    }

    /// <summary>
    /// Turns the boss back to no rotation at SwoopRotationSpeed degrees per second, then sets
    /// animation status 2 and snaps to identity.
    /// </summary>
    private IEnumerator SwoopRotation()
    {
        while (transform.rotation != Quaternion.identity)
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.identity,
                _currentRoom.SwoopRotationSpeed * Time.deltaTime);
            yield return null;
        }

        _animator.SetInteger(Status, 2);
        transform.rotation = Unity.Mathematics.quaternion.identity;
    }

    /// <summary>
    /// An argument of 0 turns off the big swoop trail (the Mythic one under Mythic), and any other
    /// value turns off the small feather trail, each after one second.
    /// </summary>
    private IEnumerator deactivateLavaTrail(int i)
    {
        if (i == 0) //BigTrail
        {
            yield return new WaitForSeconds(1);
            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                FloorLavaTrailBossRush.SetActive(false);
            }
            else
            {
                FloorLavaTrail.SetActive(false);
            }
        }
        else //smalltrail
        {
            yield return new WaitForSeconds(1);
            FloorLavaTrailSmall.SetActive(false);
        }
    }

    /// <summary>
    /// Strafing attack: FeathersFlightsAmount passes between the two feather points. Feathers are
    /// dropped while the boss is inside the throw strip, with a warning feedback before each pass
    /// after the first.
    /// </summary>
    private IEnumerator Feathers()
    {
        _currentState = State.Feathers;
        _animator.SetInteger(Status, 7);

        Vector3 init;
        Vector3 final;
        Vector3 localScale = transform.localScale;

        if (Random.value > 0.5f)
        {
            init = _currentRoom.FeathersLeftPoint.position;
            final = _currentRoom.FeathersRightPoint.position;
            localScale.x = Mathf.Abs(transform.localScale.x);
            firstFeatherLeftFeedbacks?.PlayFeedbacks();
            // The flags record which side the upcoming pass starts from, so the later warnings
            // alternate.
            _featherRight = false;
            _featherLeft = true;
        }
        else
        {
            init = _currentRoom.FeathersRightPoint.position;
            final = _currentRoom.FeathersLeftPoint.position;
            localScale.x = -Mathf.Abs(transform.localScale.x);
            firstFeatherRightFeedbacks?.PlayFeedbacks();
            _featherRight = true;
            _featherLeft = false;
        }

        transform.localScale = localScale;
        transform.position = init;
        // Waits one frame after the teleport, then turns on the small trail.
        yield return null;
        FloorLavaTrailSmall.SetActive(true);
        yield return new WaitForSeconds(featherWarningTime);
        for (int i = 0; i < _currentRoom.FeathersFlightsAmount; i++)
        {
            var feathersCoroutine = StartCoroutine(ThrowFeathers());

            // Only x is compared to end the pass, while MoveTowards also moves y toward the
            // endpoint.
            while (!Mathf.Approximately(transform.position.x - final.x, 0f))
            {
                transform.position = Vector3.MoveTowards(transform.position, final,
                    _currentRoom.FeathersSpeed * Time.deltaTime);
                yield return null;
            }

            // The feather spawner is stopped on arrival and restarted for the next pass.
            StopCoroutine(feathersCoroutine);
            
            (init, final) = (final, init);

            yield return new WaitForSeconds(_currentRoom.TimeBetweenFeatherAttacks);

            // Flips the boss to face back the way it came before the next pass.
            localScale = transform.localScale;
            localScale.x = -transform.localScale.x;
            transform.localScale = localScale;
            // No warning is played after the last pass, because none follows.
            if (i != (_currentRoom.FeathersFlightsAmount - 1))
            {
                // If the last pass started on the right, the next one starts on the left, and the
                // other way round.
                if (_featherRight)
                {
                    featherLeftFeedbacks?.PlayFeedbacks();
                    _featherRight = false;
                    _featherLeft = true;
                }
                else
                {
                    featherRightFeedbacks?.PlayFeedbacks();
                    _featherRight = true;
                    _featherLeft = false;
                }
            }
        }

        StartCoroutine(deactivateLavaTrail(1));
        Decide();
    }

    /// <summary>
    /// Waits until the boss enters the strip between the two throw points, then drops a feather at
    /// the boss's position at each interval until it leaves the strip or Feathers stops this
    /// coroutine.
    /// </summary>
    private IEnumerator ThrowFeathers()
    {
        yield return new WaitUntil(() => transform.position.x > _currentRoom.FeathersThrowLeftPoint.position.x &&
                                         transform.position.x <
                                         _currentRoom.FeathersThrowRightPoint.position.x);
        while (transform.position.x > _currentRoom.FeathersThrowLeftPoint.position.x &&
               transform.position.x < _currentRoom.FeathersThrowRightPoint.position.x)
        {
            _ = Instantiate(
                GameManager.Instance.BossDifficulty == BossDifficulty.Mythic
                    ? _currentRoom.FeathersPrefabBossRush
                    : _currentRoom.FeathersPrefab, transform.position, Quaternion.identity);
            // A random 0 to 0.1 second is added to each interval so the feathers do not fall in an
            // even rhythm.
            yield return new WaitForSeconds(_currentRoom.FeathersTimeBetween + Random.Range(0f, 0.1f));
        }
    }

    /// <summary>
    /// Bullet-hell attack from one side: after a warning and the enter animation, it fires
    /// ProjectilesBurstAmount fans of projectiles from the instantiate point, then plays the exit
    /// animation.
    /// </summary>
    private IEnumerator Projectiles()
    {
        _currentState = State.Projectiles;
        Vector3 position;
        Vector3 scale = transform.localScale;
        float angle;
        if (Random.value > 0.5f)
        {
            transform.position = _currentRoom.ProjectilesLeftPoint.position;
            position = _currentRoom.ProjectilesLeftPoint.position;
            scale.x = Mathf.Abs(transform.localScale.x);
            // The left side starts its fan at 225 degrees and the right side at 165. Each fan then
            // spans 150 degrees counter-clockwise from that start.
            angle = 225;
            bulletHellLeftFeedbacks?.Initialization();
            bulletHellLeftFeedbacks?.PlayFeedbacks();
        }
        else
        {
            transform.position = _currentRoom.ProjectilesRightPoint.position;
            position = _currentRoom.ProjectilesRightPoint.position;
            scale.x = -Mathf.Abs(transform.localScale.x);
            angle = 165;
            bulletHellRightFeedbacks?.Initialization();
            bulletHellRightFeedbacks?.PlayFeedbacks();
        }

        transform.localScale = scale;
        yield return new WaitForSeconds(bulletHellwarningTime);
        _animator.SetInteger(Status, 3);

        yield return new WaitForSeconds(bulletHellEnterTime);

        // Spacing inside a fan. With 6 projectiles per burst it is 150 / 5 = 30 degrees, and the
        // Max keeps a burst of one from dividing by zero.
        var angleStep = 150f / Mathf.Max(_currentRoom.ProjectilesAmountPerBurst - 1, 1);

        projectileParticles.gameObject.SetActive(true);

        // Particle loop length is the reciprocal of total burst time plus half a second. For
        // example, 5 bursts 0.4 seconds apart give 1 / 2.5 = 0.4.
        float bulletHellAnimationLenght = 1 / (_currentRoom.ProjectilesBurstAmount * _currentRoom.ProjectilesBurstTimeBetween + 0.5f);
        projectileParticles.SetFloat("loopLength", bulletHellAnimationLenght);

        for (int i = 0; i < _currentRoom.ProjectilesBurstAmount; i++)
        {
            yield return new WaitForSeconds(_currentRoom.ProjectilesBurstTimeBetween);
            // Successive bursts are shifted by a fraction of the spacing and repeat every
            // ProjectilesBurstAngles bursts. With spacing 30 and 3 angles, the shifts are 0, 10,
            // 20, then 0 again.
            var initAngle =
                angle + angleStep / _currentRoom.ProjectilesBurstAngles * (i % _currentRoom.ProjectilesBurstAngles);

            for (int j = 0; j < _currentRoom.ProjectilesAmountPerBurst; j++)
            {
                Instantiate(_currentRoom.ProjectilesPrefab, bulletHellInstantiatePoint.transform.position,
                    Quaternion.AngleAxis(initAngle, Vector3.forward));
                initAngle += angleStep;
            }
        }

        yield return new WaitForSeconds(bulletHellWaitAfterAttackTime);
        projectileParticles.gameObject.SetActive(false);
        _animator.SetInteger(Status, 4);
        yield return new WaitForSeconds(bulletHellExitTime);
        Decide();
    }

    /// <summary>
    /// Interphase between rooms. It moves the camera to a fixed target, throws scripted rocks while
    /// the lava platform rises, and keeps flying warned passes at the king's height until
    /// NextFloorReached is called. It then moves to the next room, restores the camera and resets
    /// health.
    /// </summary>
    private IEnumerator Lava()
    {
        ProCamera2D.Instance.RemoveAllCameraTargets(0);
        ProCamera2D.Instance.AddCameraTarget(interphaseCameraTarget.transform);

        _currentState = State.Lava;
        sbyte direction;
        if (Random.value > 0.5f)
        {
            direction = 1;
        }
        else
        {
            direction = -1;
        }

        _animator.SetInteger(Status, 0);
        // Status 0 is held for one frame before the teleport and the phase-change status 8.
        yield return null;
        transform.position = _currentRoom.FloorCenter.position;

        //boss anim and rock dude particle
        _animator.SetInteger(Status, 8);
        interPhaseFeedbacks?.PlayFeedbacks();
        roomParticles.SetInteger(roomStatus, 2);

        yield return new WaitForSeconds(phaseChangeTime);

        _animator.SetInteger(Status, 0);

        yield return new WaitForSeconds(timeBetweenAnimationAndFirstRock);
        // The room's top camera boundary is dropped so the view is not capped above during the
        // climb.
        _currentRoom.Camera2DTriggerBoundaries.UseTopBoundary = false;
        _currentRoom.Camera2DTriggerBoundaries.SetBoundaries();
        // ThrowRocksCoroutine assigns _rocks before its first yield, and StartCoroutine runs it up
        // to that yield, so the array exists before this coroutine goes on.
        _throwRocksCoroutine = StartCoroutine(ThrowRocksCoroutine());
        yield return new WaitForSeconds(timeBetweenRocksStartAndFirstPhoenixAttack);


        // Loops until NextFloorReached sets the flag. The flag is checked only between passes, so
        // a running pass and its pause always finish first.
        while (!_nextFloorReached)
        {
            

            bool rightFirst = false;
            Vector3 init;
            Vector3 finalPoint = new Vector3();
            Vector3 localScale = transform.localScale;

            // Each pass flies 2 to 3 units above the king's current y, so it follows the king
            // upward as the platform rises.
            var randomUpperPoint = Random.Range(2.0f, 3f);

            if (KingVariables._theKing)
            {
                // A positive direction starts on the left and flies right, then flips direction so
                // the passes alternate.
                if (direction > 0)
                {
                    init = new Vector3(_currentRoom.LavaLeftPoint.position.x,
                        KingVariables._theKing.transform.position.y + randomUpperPoint);
                    finalPoint = new Vector3(_currentRoom.LavaRightPoint.position.x,
                        KingVariables._theKing.transform.position.y + randomUpperPoint);
                    direction = -1;
                    localScale.x = Mathf.Abs(transform.localScale.x);
                    rightFirst = true;
                }
                else
                {
                    init = new Vector3(_currentRoom.LavaRightPoint.position.x,
                        KingVariables._theKing.transform.position.y + randomUpperPoint);
                    finalPoint = new Vector3(_currentRoom.LavaLeftPoint.position.x,
                        KingVariables._theKing.transform.position.y + randomUpperPoint);
                    direction = 1;
                    localScale.x = -Mathf.Abs(transform.localScale.x);
                    rightFirst = false;
                }

                transform.position = init;
                _animator.SetInteger(Status, 10);
                interfaseAni.SetInteger(Status, 1);
                transform.localScale = localScale;
                indicadorInterfase.SetActive(true);
                // A pass that starts on the left plays the left flight feedback, and one that
                // starts on the right plays the right one.
                if (rightFirst)
                {
                    interPhaseFlightFeedbacksLeft?.PlayFeedbacks();
                }
                else
                {
                    interPhaseFlightFeedbacksRight?.PlayFeedbacks();
                }


                yield return new WaitForSeconds(timeWithIndicatorVisible);

                indicadorInterfase.SetActive(false);

                // The pass ends when x reaches the far point. The y target was fixed when the pass
                // began.
                while (!Mathf.Approximately(transform.position.x - finalPoint.x, 0f))
                {
                    transform.position = Vector3.MoveTowards(transform.position, finalPoint,
                        _currentRoom.LavaFlightSpeed * Time.deltaTime);
                    yield return null;
                }

                // Under Mythic, the room's shorter boss rush pause between passes is used.
                if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
                {
                    yield return new
                        WaitForSeconds(_currentRoom
                            .LavaFlightTimeBetweenBossRush); //We want the rocks to go faster in boss rush mythic mode
                }
                else
                {
                    yield return new WaitForSeconds(_currentRoom.LavaFlightTimeBetween);
                }

                _animator.SetInteger(Status, 0);
            }
        }

        StopCoroutine(_throwRocksCoroutine);

        // Rocks still alive are destroyed one second later. Empty slots and rocks already
        // destroyed compare equal to null and are skipped.
        DOVirtual.DelayedCall(1f, () =>
        {
            for (int i = 0; i < _rocks.Length; i++)
            {
                if (_rocks[i] != null)
                {
                    Destroy(_rocks[i]);
                }
            }
        });

        ProCamera2D.Instance.RemoveAllCameraTargets(0);
        ProCamera2D.Instance.AddCameraTarget(KingVariables._Character.CameraTarget.transform);

        roomParticles.SetInteger(roomStatus, 0);

        // The flag is cleared so the next lava phase waits for a new NextFloorReached call.
        _nextFloorReached = false;
        // Advances to the next room before the waits, so the teleport below and the next Decide
        // use the new floor.
        _currentRoom = rooms[++_currentRoomIndex];

        // NextFloorWaitTime is split in half around the teleport to the new floor center.
        yield return new WaitForSeconds(_currentRoom.NextFloorWaitTime / 2);
        _animator.SetInteger(Status, 0);
        yield return null;
        transform.position = _currentRoom.FloorCenter.position;
        yield return new WaitForSeconds(_currentRoom.NextFloorWaitTime / 2);
        interPhaseFeedbacks?.StopFeedbacks();
        interfaseAni.SetInteger(Status, 0);

        // Health is set to a fixed value for the room no matter what happened during the phase.
        // With _initialHealth 300, the second room sets 600 - 100 = 500 and the third sets 600 -
        // 200 = 400. The division by 3 is integer division.
        if (_currentRoomIndex + 1 == 2)
        {
            health.CurrentHealth = ((_initialHealth * 2) - (_initialHealth / 3));
        }
        else if (_currentRoomIndex + 1 == 3)
        {
            health.CurrentHealth = ((_initialHealth * 2) - ((_initialHealth / 3) * 2));
        }

        Decide();
    }

    /// <summary>
    /// Picks one scripted rock pattern at random. Each pattern spawns rocks at the room's five rock
    /// points, one step every LavaRocksTimeBetween, and sends the lava platform toward the next
    /// room's path index after the second step.
    /// </summary>
    private IEnumerator ThrowRocksCoroutine()
    {
        int rand = Random.Range(1, 10);
        // Seven slots hold the single-rock patterns. Patterns that spawn pairs replace the array
        // with eleven slots before their first rock.
        _rocks = new GameObject[7];

        switch (rand)
        {
            case 1:
                _rocks[0] = Instantiate(_currentRoom.Lava10RockPrefab, _currentRoom.Lava1RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[1] = Instantiate(_currentRoom.Lava20RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                // The platform's path index matches the room being moved to, which Lava will also
                // select as _currentRoomIndex + 1.
                lavaMovingPlatform.GoToPathIndex(_currentRoomIndex + 1);
                _rocks[2] = Instantiate(_currentRoom.Lava30RockPrefab, _currentRoom.Lava5RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[3] = Instantiate(_currentRoom.Lava40RockPrefab, _currentRoom.Lava4RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[4] = Instantiate(_currentRoom.Lava50RockPrefab, _currentRoom.Lava2RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[5] = Instantiate(_currentRoom.Lava40RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[6] = Instantiate(_currentRoom.Lava40RockPrefab, _currentRoom.Lava5RockPoint.position,
                    Quaternion.identity);
                break;

            case 2:
                _rocks[0] = Instantiate(_currentRoom.Lava10RockPrefab, _currentRoom.Lava5RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[1] = Instantiate(_currentRoom.Lava20RockPrefab, _currentRoom.Lava4RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);

                lavaMovingPlatform.GoToPathIndex(_currentRoomIndex + 1);
                _rocks[2] = Instantiate(_currentRoom.Lava30RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[3] = Instantiate(_currentRoom.Lava40RockPrefab, _currentRoom.Lava2RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[4] = Instantiate(_currentRoom.Lava50RockPrefab, _currentRoom.Lava1RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[5] = Instantiate(_currentRoom.Lava40RockPrefab, _currentRoom.Lava4RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[6] = Instantiate(_currentRoom.Lava30RockPrefab, _currentRoom.Lava2RockPoint.position,
                    Quaternion.identity);
                break;

            case 3:
                _rocks[0] = Instantiate(_currentRoom.Lava10RockPrefab, _currentRoom.Lava5RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[1] = Instantiate(_currentRoom.Lava20RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);

                lavaMovingPlatform.GoToPathIndex(_currentRoomIndex + 1);
                _rocks[2] = Instantiate(_currentRoom.Lava30RockPrefab, _currentRoom.Lava1RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[3] = Instantiate(_currentRoom.Lava40RockPrefab, _currentRoom.Lava2RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[4] = Instantiate(_currentRoom.Lava50RockPrefab, _currentRoom.Lava4RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[5] = Instantiate(_currentRoom.Lava40RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[6] = Instantiate(_currentRoom.Lava40RockPrefab, _currentRoom.Lava1RockPoint.position,
                    Quaternion.identity);
                break;

            case 4:
                _rocks[0] = Instantiate(_currentRoom.Lava10RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[1] = Instantiate(_currentRoom.Lava20RockPrefab, _currentRoom.Lava5RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);

                lavaMovingPlatform.GoToPathIndex(_currentRoomIndex + 1);
                _rocks[2] = Instantiate(_currentRoom.Lava30RockPrefab, _currentRoom.Lava4RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[3] = Instantiate(_currentRoom.Lava40RockPrefab, _currentRoom.Lava1RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[4] = Instantiate(_currentRoom.Lava40RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[5] = Instantiate(_currentRoom.Lava60RockPrefab, _currentRoom.Lava2RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[6] = Instantiate(_currentRoom.Lava50RockPrefab, _currentRoom.Lava5RockPoint.position,
                    Quaternion.identity);
                break;

            case 5:
                // This pattern spawns rocks in pairs, so it needs eleven slots. Lava's cleanup
                // reads whichever array is current.
                _rocks = new GameObject[11];

                _rocks[0] = Instantiate(_currentRoom.Lava10RockPrefab, _currentRoom.Lava1RockPoint.position,
                    Quaternion.identity);
                _rocks[1] = Instantiate(_currentRoom.Lava10RockPrefab, _currentRoom.Lava5RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[2] = Instantiate(_currentRoom.Lava20RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);

                lavaMovingPlatform.GoToPathIndex(_currentRoomIndex + 1);
                _rocks[3] = Instantiate(_currentRoom.Lava20RockPrefab, _currentRoom.Lava1RockPoint.position,
                    Quaternion.identity);
                _rocks[4] = Instantiate(_currentRoom.Lava20RockPrefab, _currentRoom.Lava5RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[5] = Instantiate(_currentRoom.Lava20RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[6] = Instantiate(_currentRoom.Lava50RockPrefab, _currentRoom.Lava2RockPoint.position,
                    Quaternion.identity);
                _rocks[7] = Instantiate(_currentRoom.Lava50RockPrefab, _currentRoom.Lava4RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[8] = Instantiate(_currentRoom.Lava30RockPrefab, _currentRoom.Lava1RockPoint.position,
                    Quaternion.identity);
                _rocks[9] = Instantiate(_currentRoom.Lava30RockPrefab, _currentRoom.Lava5RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[10] = Instantiate(_currentRoom.Lava30RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                break;
            case 6:
                _rocks[0] = Instantiate(_currentRoom.Lava10RockPrefab, _currentRoom.Lava5RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[1] = Instantiate(_currentRoom.Lava20RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);

                lavaMovingPlatform.GoToPathIndex(_currentRoomIndex + 1);
                _rocks[2] = Instantiate(_currentRoom.Lava30RockPrefab, _currentRoom.Lava2RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[3] = Instantiate(_currentRoom.Lava40RockPrefab, _currentRoom.Lava4RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[4] = Instantiate(_currentRoom.Lava40RockPrefab, _currentRoom.Lava5RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[5] = Instantiate(_currentRoom.Lava40RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[6] = Instantiate(_currentRoom.Lava70RockPrefab, _currentRoom.Lava1RockPoint.position,
                    Quaternion.identity);
                break;
            case 7:
                _rocks[0] = Instantiate(_currentRoom.Lava10RockPrefab, _currentRoom.Lava2RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[1] = Instantiate(_currentRoom.Lava20RockPrefab, _currentRoom.Lava4RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);

                lavaMovingPlatform.GoToPathIndex(_currentRoomIndex + 1);
                _rocks[2] = Instantiate(_currentRoom.Lava30RockPrefab, _currentRoom.Lava1RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[3] = Instantiate(_currentRoom.Lava30RockPrefab, _currentRoom.Lava2RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[4] = Instantiate(_currentRoom.Lava50RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[5] = Instantiate(_currentRoom.Lava40RockPrefab, _currentRoom.Lava4RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[6] = Instantiate(_currentRoom.Lava70RockPrefab, _currentRoom.Lava5RockPoint.position,
                    Quaternion.identity);
                break;

            case 8:
                _rocks[0] = Instantiate(_currentRoom.Lava10RockPrefab, _currentRoom.Lava1RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[1] = Instantiate(_currentRoom.Lava20RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);

                lavaMovingPlatform.GoToPathIndex(_currentRoomIndex + 1);
                _rocks[2] = Instantiate(_currentRoom.Lava30RockPrefab, _currentRoom.Lava4RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[3] = Instantiate(_currentRoom.Lava40RockPrefab, _currentRoom.Lava2RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[4] = Instantiate(_currentRoom.Lava40RockPrefab, _currentRoom.Lava1RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[5] = Instantiate(_currentRoom.Lava40RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[6] = Instantiate(_currentRoom.Lava70RockPrefab, _currentRoom.Lava5RockPoint.position,
                    Quaternion.identity);
                break;
            case 9:
                _rocks[0] = Instantiate(_currentRoom.Lava10RockPrefab, _currentRoom.Lava5RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[1] = Instantiate(_currentRoom.Lava20RockPrefab, _currentRoom.Lava2RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);

                lavaMovingPlatform.GoToPathIndex(_currentRoomIndex + 1);
                _rocks[2] = Instantiate(_currentRoom.Lava30RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[3] = Instantiate(_currentRoom.Lava40RockPrefab, _currentRoom.Lava1RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[4] = Instantiate(_currentRoom.Lava50RockPrefab, _currentRoom.Lava4RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[5] = Instantiate(_currentRoom.Lava50RockPrefab, _currentRoom.Lava5RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[6] = Instantiate(_currentRoom.Lava40RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                break;

            case 10:
                _rocks = new GameObject[11];

                _rocks[0] = Instantiate(_currentRoom.Lava10RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[1] = Instantiate(_currentRoom.Lava20RockPrefab, _currentRoom.Lava1RockPoint.position,
                    Quaternion.identity);
                _rocks[2] = Instantiate(_currentRoom.Lava20RockPrefab, _currentRoom.Lava5RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);

                lavaMovingPlatform.GoToPathIndex(_currentRoomIndex + 1);
                _rocks[3] = Instantiate(_currentRoom.Lava30RockPrefab, _currentRoom.Lava2RockPoint.position,
                    Quaternion.identity);
                _rocks[4] = Instantiate(_currentRoom.Lava30RockPrefab, _currentRoom.Lava4RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[5] = Instantiate(_currentRoom.Lava30RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[6] = Instantiate(_currentRoom.Lava30RockPrefab, _currentRoom.Lava1RockPoint.position,
                    Quaternion.identity);
                _rocks[7] = Instantiate(_currentRoom.Lava30RockPrefab, _currentRoom.Lava5RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[8] = Instantiate(_currentRoom.Lava20RockPrefab, _currentRoom.Lava3RockPoint.position,
                    Quaternion.identity);
                yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
                _rocks[9] = Instantiate(_currentRoom.Lava20RockPrefab, _currentRoom.Lava1RockPoint.position,
                    Quaternion.identity);
                _rocks[10] = Instantiate(_currentRoom.Lava20RockPrefab, _currentRoom.Lava5RockPoint.position,
                    Quaternion.identity);
                break;
        }

        // A final pause after the last rock before the coroutine ends.
        yield return new WaitForSeconds(_currentRoom.LavaRocksTimeBetween);
    }

    /// <summary>
    /// Ending setup after the final health floor is reached. Three seconds later it sets the boss
    /// at the floor center in the waves animation. Outside boss rush it plays the feedbacks meant
    /// for that scene; in boss rush it continues straight to ResumeDemo.
    /// </summary>
    private IEnumerator DemoCoroutine()
    {
        yield return new WaitForSeconds(3);
        _animator.SetInteger(Status, 0);
        transform.position = _currentRoom.FloorCenter.position;

        _animator.SetInteger(Status, 5);

        if (!LevelManager.Instance.IsBossRushScene)
        {
            demoActivateFungusFeedbacks?.PlayFeedbacks();
        }
        else
        {
            ResumeDemo();
        }
    }

    /// <summary>
    /// Public so the ending can be continued from outside after the story-mode feedbacks.
    /// </summary>
    public void ResumeDemo()
    {
        StartCoroutine(ResumeDemoCoroutine());
    }

    /// <summary>
    /// Plays the exit animation, removes the Mythic ball and runs the death sequence. Outside boss
    /// rush it then shows the power fragment and either loads the end scene in demo builds or saves
    /// FenixDone and unfreezes the king.
    /// </summary>
    private IEnumerator ResumeDemoCoroutine()
    {
        _animator.SetInteger(Status, 6);

        // _ball exists here because Spawn creates it under the same Mythic check.
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            _ball.GetComponent<BouncingMissileController>().DestroyObject();

        yield return new WaitForSeconds(exitWavesTime);
        _animator.SetInteger(Status, 0);
        DoDeadCoroutine();

        // In boss rush, reporting and freezing are handled by Dead, so the story reward steps are
        // skipped.
        if (LevelManager.Instance.IsBossRushScene) yield break;

        yield return new WaitForSeconds(7);
        _powerfragment.SetActive(true);
        yield return new WaitForSeconds(7);

        if (GameManager.Instance.isDemoForge)
        {
            LevelManager.Instance.GotoLevel(endDemoSceneName);
        }
        else
        {
            ESAsync.Save("FenixDone", true);
            GetComponent<FreezeKingScript>().UnFreezeKing();
        }
    }

    public void DoDeadCoroutine()
    {
        StartCoroutine(Dead());
    }

    /// <summary>
    /// Records the defeat with id 5 (the progress save in the story, the boss rush manager
    /// otherwise), turns off all lava trails, plays the death feedbacks and the death animation,
    /// moves the king to deadPoint, and restores the level flags that Spawn changed.
    /// </summary>
    private IEnumerator Dead()
    {
        if (!LevelManager.Instance.IsBossRushScene)
        {
            ProgressController.Progress.saveBossDefeated(5);
        }
        else
        {
            FreezeKingScript.FreezeKingStatic();
            BossRushManager.Instance.BossDefeated(5);
        }

        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            FloorLavaTrailBossRush.SetActive(false);
        }
        else
        {
            FloorLavaTrail.SetActive(false);
        }

        FloorLavaTrailSmall.SetActive(false);
        deathFeedbacks?.PlayFeedbacks();
        _animator.SetInteger(Status, 0);
        transform.position = _currentRoom.FloorCenter.position;

        yield return new WaitForSeconds(1f);
        // The state becomes Dead only after the first second, together with the death animation
        // status -1.
        _currentState = State.Dead;

        _animator.SetInteger(Status, -1);
        yield return new WaitForSeconds(1f);

        KingVariables._theKing.transform.position = deadPoint.position;

        LevelManager.Instance.ReloadLevelOnPlayerDeath = false;
        LevelManager.Instance.DarkPortalAllowed = true;
    }

    /// <summary>
    /// Balances the attacks by choosing among those picked the fewest times. For example, counts of
    /// 1, 1, 0, 0 leave attacks 3 and 4 to choose from.
    /// </summary>
    private int NextState()
    {
        if (forceState is >= 1 and <= 4) return forceState;

        int lowerValue = statesCount.Min(x => x.Value);
        Dictionary<int, int> lowerStates = statesCount.Where(x => x.Value == lowerValue).ToDictionary(x => x.Key, x => x.Value);
        int state;

        // With two or more candidates, at most one can equal _lastState, so the reroll ends. A
        // single candidate is returned even if it repeats the last attack; for example, counts of
        // 1, 1, 1, 0 always give 4.
        if (lowerStates.Count > 1)
        {
            do
            {
                int index = Random.Range(0, lowerStates.Count);
                state = lowerStates.ElementAt(index).Key;
            } while (state == _lastState);
        }
        else
        {
            state = lowerStates.ElementAt(0).Key;
        }

        _lastState = state;
        // The chosen attack is counted here, so the next call will prefer the others until the
        // counts even out.
        statesCount[state] += 1;

        return state;
    }

    private void OnHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration,
        float invincibilityDuration)
    {
    }

    /// <summary>
    /// Ends Lava's flight loop after the current pass.
    /// </summary>
    public void NextFloorReached()
    {
        _nextFloorReached = true;
    }

    private void LavaBurst()
    {
        StartCoroutine(LavaBurstCoroutine());
    }

    private IEnumerator LavaBurstCoroutine()
    {
        _lavaAnimator.SetInteger(Status, 1);
        yield return new WaitForSeconds(2);
        _lavaAnimator.SetInteger(Status, 0);
    }
}
