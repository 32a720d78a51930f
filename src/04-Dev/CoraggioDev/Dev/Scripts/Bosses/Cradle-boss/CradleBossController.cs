/*
 * Runs a boss fight as a chain of coroutines. Start sets health by difficulty and launches Spawn,
 * which ends in Decide, and every attack coroutine ends by calling Decide again. Decide reads the
 * shared _currentState. A finished attack passes through Idle for one frame. From Idle, Decide
 * picks a health-phase bouncing laser (outside Mythic), a Mythic-only antenna element phase, or
 * the least-used of four attacks. A Dead state set by OnHitDamage starts one of two death
 * sequences. Several attacks share one approach routine that turns the boss, flies it to the
 * charge point on its side of the king and lands it before acting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using Random = UnityEngine.Random;

// ReSharper disable Unity.PerformanceCriticalCodeInvocation

public class CradleBossController : IController
{
    /// <summary>
    /// Used in place of the difficulty health when BossDifficulty is Mythic; Start copies it into
    /// the initial, maximum, current and base health values.
    /// </summary>
    [SerializeField]
    private int bossRushHealth = 20000;
    /// <summary>
    /// Written into GameManager.enemyDamageMultiplier in Mythic Start; OnDestroy puts that global
    /// back to 1.
    /// </summary>
    [SerializeField]
    private int mythicDamageMultiplier = 2;
    /// <summary>
    /// How long each antenna element (freeze, lightning, fire) stays active after its 2-second
    /// lead-in.
    /// </summary>
    [SerializeField]
    private float antennaPhasesDuration = 20;
    
    /// <summary>
    /// Selects the V2 fight. Outside Mythic it adds the moving damage objects in Spawn and respawns
    /// the turret in Charge. In every difficulty it makes Decide run DeadV2 instead of Dead.
    /// </summary>
    [SerializeField]
    private bool modeV2;

    /// <summary>
    /// These three values are read only when BossDifficulty is not Mythic; Start picks one by
    /// _difficulty and copies it into every Health value.
    /// </summary>
    [Header("Health Settings")]
    [SerializeField]
    private int easyHealth;
    [SerializeField]
    private int normalHealth;
    [SerializeField]
    private int hardHealth;
    /// <summary>
    /// Percent thresholds tested in array order by Decide. An entry is tested only after the one
    /// before it has fired, and each one that is reached runs one BouncingLaser attack.
    /// </summary>
    [SerializeField]
    private float[] healthPhases;
    
    [Header("Fingers Settings")]
    [SerializeField]
    private int attacksAmount;
    [SerializeField]
    private float fingerBetweenTime;
    [SerializeField]
    private float fingersTimeBeforeShoot;
    [SerializeField]
    private float fingersNextAttackTime;
    [SerializeField]
    private float preFingersTime;
    [SerializeField]
    private float recoverFingersTime;
    /// <summary>
    /// Left and right fingers spawn at these transforms' x values with a random y between them; the
    /// top finger uses the top-right y with a random x between them.
    /// </summary>
    [SerializeField]
    private Transform fingerBottomLeftOrigin;
    [SerializeField]
    private Transform fingerTopRightOrigin;
    /// <summary>
    /// These two corners bound the rectangle from which each wave draws one random aim point,
    /// shared by fingers 1 to 5.
    /// </summary>
    [SerializeField]
    private Transform fingerBottomLeftCut;
    [SerializeField]
    private Transform fingerTopRightCut;
    /// <summary>
    /// One prefab per finger slot, spawned in order 1 to 6 in every wave.
    /// </summary>
    [SerializeField]
    private CradleBossFingerController fingerPrefab1;
    [SerializeField]
    private CradleBossFingerController fingerPrefab2;
    [SerializeField]
    private CradleBossFingerController fingerPrefab3;
    [SerializeField]
    private CradleBossFingerController fingerPrefab4;
    [SerializeField]
    private CradleBossFingerController fingerPrefab5;
    [SerializeField]
    private CradleBossFingerController fingerPrefab6;
    [SerializeField]
    private MMFeedbacks preFingersFeedbacks;
    [SerializeField]
    private MMFeedbacks FingersShootFeedbacks;

    [Header("Charge Settings")]
    [SerializeField]
    private float chargeAmount;
    [SerializeField]
    private float chargeSpeed;
    [SerializeField]
    private float timetoFlip;
    [SerializeField]
    private float chargeGoStartPointSpeed;
    [SerializeField]
    private float timeAfterlastCharge;
    [SerializeField]
    private float preChargeTime;
    [SerializeField]
    private float preChargeWaitingTime;
    [SerializeField]
    private float recoverChargeTime;
    [SerializeField]
    private float timeAfterAllCharges;
    /// <summary>
    /// Prefab instantiated under turretCenterSpawn. In Mythic it is made invulnerable in Spawn; in
    /// V2 outside Mythic, Charge respawns it when missing or dead.
    /// </summary>
    [SerializeField]
    public TurretEnemy turret;
    [SerializeField]
    public Transform turretCenterSpawn;
    [SerializeField]
    public Transform turretLeftSpawn;
    [SerializeField]
    public Transform turretRightSpawn;
    /// <summary>
    /// Horizontal ends of the charge track. Only their x matters, because both targets get the
    /// boss's own y before moving.
    /// </summary>
    [SerializeField]
    private Transform chargeLeftPoint;
    [SerializeField]
    private Transform chargeRightPoint;
    [SerializeField]
    private MMFeedbacks preChargeFeedbacks;
    [SerializeField]
    private MMFeedbacks ChargeLeftFeedbacks;
    [SerializeField]
    private MMFeedbacks ChargeRightFeedbacks;
    [SerializeField]
    private MMFeedbacks preChargev2Feedbacks;

    [Header("Fly Settings")]
    [SerializeField]
    private float takeOffTime;
    [SerializeField]
    private float timeStillAfterTakeOff;
    [SerializeField]
    private float landingTime;
    [SerializeField]
    private float waitTimeBeforeFirstDecide;
    /// <summary>
    /// Arena middle that Hands, RotatingLaser and DeadV2 fly across, and the base position for
    /// PopDestroyingPlat.
    /// </summary>
    [SerializeField]
    private Transform centerPoint;
    [SerializeField]
    private MMFeedbacks takeOffFeedbacks;

    [Header("Hands Settings")]
    [SerializeField]
    private float handsGoCenterPointSpeed;
    [SerializeField]
    private float preArmsTime;
    [SerializeField]
    private float floorDamageSpawnTime;
    [SerializeField]
    private float handsLaserTime;
    [SerializeField]
    private float recoverArmsTime;
    [SerializeField]
    private MMFeedbacks laserRightFeedbacks;
    [SerializeField]
    private MMFeedbacks laserLeftFeedbacks;

    [Header("Rotating Laser Settings")]
    [SerializeField]
    private float preLaserTime;
    [SerializeField]
    private float recoverLaserTime;
    [SerializeField]
    private float laserActive;
    [SerializeField]
    private float waitForCrystal;
    [SerializeField]
    private float rotatingLaserGoCenterPointSpeed;
    /// <summary>
    /// Spawn position for the laser object created in RotatingLaser.
    /// </summary>
    [SerializeField]
    private Transform rotatingLaserPoint;
    /// <summary>
    /// Parents for the two moving damage objects that V2 Spawn creates outside Mythic.
    /// </summary>
    [SerializeField]
    private Transform movingDamageSpawnPositionUp;
    [SerializeField]
    private Transform movingDamageSpawnPositionDown;
    [SerializeField]
    public GameObject movingDamageUp;
    [SerializeField]
    public GameObject movingDamageDown;
    /// <summary>
    /// Laser used outside Mythic; underLaserBossRush replaces it in Mythic.
    /// </summary>
    [SerializeField]
    private UnderLaserController underLaserController;
    [SerializeField]
    private GameObject underLaserBossRush;
    [SerializeField]
    private MMFeedbacks rotatingLaserFeedbacks;

    [Header("Bouncing Laser Settings")]
    [SerializeField]
    private float bouncingLaserBetweenTime;
    [SerializeField]
    private float preLaserShotTime;
    [SerializeField]
    private float recoverLaserShotTime;
    [SerializeField]
    private float chargeLaserShotTime;
    /// <summary>
    /// Prefab for BouncingLaser shots; each instance is added to _lasers.
    /// </summary>
    [SerializeField]
    private CradleBossBouncingLaserController bouncingLaserPrefab;
    [SerializeField]
    private MMFeedbacks bouncingLaserFeedbacks;
    
    [Header("Antenna Settings")]
    [SerializeField]
    private float antennaCooldown;
    /// <summary>
    /// Set by AntennaCooldownCoroutine and cleared by Decide just before it starts Antenna.
    /// </summary>
    private bool _canDoAntenna = false;
    private enum StateAntenna
    {
        Freeze,
        Lightning,
        Fire
    }
    /// <summary>
    /// Element of the latest antenna phase. NextAntennaState excludes it, so the same element never
    /// runs twice in a row, and DeadV2 uses it to choose the cleanup routine. Because it starts at
    /// Freeze, the first phase is Lightning or Fire.
    /// </summary>
    private StateAntenna _currentAntennaState = StateAntenna.Freeze;
    /// <summary>
    /// Handle of the running element coroutine, kept so DeadV2 can stop it.
    /// </summary>
    private Coroutine _antennaCoroutine;
    
    /// <summary>
    /// Shown, mirrored and hidden by the fire element; the freeze element drives iceAnimator's
    /// IceMode bool.
    /// </summary>
    [SerializeField]
    private Animator lavaParentAnimator;
    [SerializeField]
    private Animator iceAnimator;

    /// <summary>
    /// Parameter hash shared by _animator and _cablesAnimator; the room animator is driven by the
    /// same parameter name passed as a string.
    /// </summary>
    private static readonly int Status = Animator.StringToHash("status");

    [Header("Other Settings")]
    [SerializeField]
    private SpriteRenderer body;
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private Animator _cablesAnimator;
    /// <summary>
    /// Extra pause that Fingers, Charge, Hands and both laser attacks add after recovery, before
    /// calling Decide.
    /// </summary>
    [SerializeField]
    private float timeOnIdle;
    /// <summary>
    /// Each turn waits half of turnTime divided by 0.75; for example, 1.5 gives 1 second.
    /// </summary>
    [SerializeField]
    private float turnTime;
    /// <summary>
    /// Side hit objects switched on when a dash arrives and off before the next dash or after the
    /// last one.
    /// </summary>
    [SerializeField]
    private GameObject rightDamage;
    [SerializeField]
    private GameObject leftDamage;
    [SerializeField]
    private GameObject destroyingPlat;
    [SerializeField]
    private GameObject laserShotSpawn;
    [SerializeField]
    private MMFeedbacks FB_KingisDead;
    [SerializeField]
    private MMFeedbacks deathFeedbacks;
    [SerializeField]
    private GameObject flowRight;
    [SerializeField]
    private GameObject flowLeft;
    /// <summary>
    /// Activated by DeadV2 once its 17.3-second wait ends outside boss rush.
    /// </summary>
    [SerializeField]
    private GameObject deathBossV2;
    /// <summary>
    /// Replaced by a scene lookup in Mythic Start, since the element coroutines read its wall and
    /// floor damage objects.
    /// </summary>
    [SerializeField]
    private CradleBossRushRoomReferences cradleBossRushRoomReferences;

    /// <summary>
    /// Index of the next healthPhases entry to test; BouncingLaser also uses it to choose its
    /// branch.
    /// </summary>
    private int _healthPhasesIndex = 0;
    /// <summary>
    /// Bouncing lasers spawned so far; they outlive their attack and are destroyed when the boss
    /// dies.
    /// </summary>
    private readonly List<CradleBossBouncingLaserController> _lasers = new List<CradleBossBouncingLaserController>();

    private enum State
    {
        Spawn,
        Idle,
        Fingers,
        Charge,
        Hands,
        RotatingLaser,
        BouncingLaser,
        Dead
    }

    private State _currentState;

    /// <summary>
    /// Use count per attack id (1 Fingers, 2 Charge, 3 Hands, 4 RotatingLaser) that NextState2
    /// keeps balanced.
    /// </summary>
    private readonly Dictionary<int, int> statesCount = new Dictionary<int, int> ();

    private CradleBossBouncingLaserController _laserFire;
    private int _currentHealthPoints;
    /// <summary>
    /// Last attack id picked; 0 matches no key, so the first pick is unrestricted.
    /// </summary>
    private int _lastState = 0;
    /// <summary>
    /// Health floor. OnHitDamage treats reaching it as death, and Decide measures phase thresholds
    /// relative to it.
    /// </summary>
    private int _initialHealth;
    /// <summary>
    /// Found by name in Start, then driven through its status integer and triggers during attacks
    /// and death.
    /// </summary>
    private Animator _roomAnimator;
    /// <summary>
    /// Moving damage objects created in V2 Spawn outside Mythic and retired in DeadV2.
    /// </summary>
    private GameObject _damageUp, _damageDown;
    /// <summary>
    /// Turret instance from Spawn (Mythic) or Charge (V2); DeadV2 lifts it away and destroys it.
    /// </summary>
    private TurretEnemy _turretEnemy;
    private static readonly int AnimatorSawDestroy = Animator.StringToHash("Destroy");
    private static readonly int DeathV2 = Animator.StringToHash("DeathV2");
    private static readonly int IceMode = Animator.StringToHash("IceMode");
    private static readonly int FireMode = Animator.StringToHash("FireMode");
    private static readonly int ElectroMode = Animator.StringToHash("ElectroMode");
    private static readonly int ResetElement = Animator.StringToHash("ResetElement");

    /// <summary>
    /// Use count per antenna element. It is filled with zeros only in Mythic Start, which is the
    /// only difficulty where Decide starts Antenna.
    /// </summary>
    private readonly Dictionary<StateAntenna, int> _stateAntennaCounter = new Dictionary<StateAntenna, int>();


    /// <summary>
    /// Seeds all four attack counters with zero so NextState2's Min has entries to compare;
    /// Enumerable.Min throws on an empty sequence. In boss rush scenes it also subscribes KingDeath
    /// to the king's death.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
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
    /// Reports to BossRushManager how much boss health remained, as a percent. With a popup
    /// minimum, the bar is measured against that threshold scaled to MaximumHealth. For example,
    /// minimum 2000, base 10000, maximum 10000 and current 9000 give a 2000 pool with 1000 taken,
    /// so (2000 - 1000) / 2000 * 100 = 50. Otherwise it is current over maximum, so 2500 / 10000
    /// gives 25.
    /// </summary>
    private void KingDeath()
    {
        // Nothing is reported unless the king's health is actually zero or below.
        if(KingVariables._health.CurrentHealth > 0)
            return;
        
        var percent = 0f;
        if (health.DamagepopupMinimumHealth > 0)
        {
            percent = (((health.DamagepopupMinimumHealth / (float)health.BaseHealth) * health.MaximumHealth) - (health.MaximumHealth - health.CurrentHealth)) / ((health.DamagepopupMinimumHealth / (float)health.BaseHealth) * health.MaximumHealth) * 100;
        }
        else
        {
            percent = ( (float)health.CurrentHealth / health.MaximumHealth ) * 100;
        }
        Debug.Log("BOSS PERCENT: " + percent);
        BossRushManager.Instance.KingDefeated(percent);
    }
    
    /// <summary>
    /// Sets health by difficulty, then hands control to Spawn. Mythic is tested on BossDifficulty
    /// first and skips the switch on _difficulty entirely. A _difficulty matching none of the three
    /// cases leaves health as configured on the component.
    /// </summary>
    protected override void Start()
    {
        // Needs a scene object named BossRoomAnim carrying an Animator; GameObject.Find returns
        // null otherwise, and the GetComponent call then throws.
        _roomAnimator = GameObject.Find("BossRoomAnim").GetComponent<Animator>();
        _animator.SetInteger(Status, 0);

        if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            cradleBossRushRoomReferences = FindObjectOfType<CradleBossRushRoomReferences>();
            // Every element starts at zero uses, so NextAntennaState's minimum comparison covers
            // all three.
            foreach (var p in ((StateAntenna[]) Enum.GetValues(typeof(StateAntenna))))
            {
                _stateAntennaCounter[p] = 0;
            }

            PersistentSingleton<GameManager>.Instance.enemyDamageMultiplier = mythicDamageMultiplier;
            health.InitialHealth = bossRushHealth;
            health.MaximumHealth = bossRushHealth;
            health.CurrentHealth = bossRushHealth;
            health.BaseHealth = bossRushHealth;
            // Zero sends KingDeath to its plain current-over-maximum percent branch.
            health.DamagepopupMinimumHealth = 0;
        }
        else switch (PersistentSingleton<GameManager>.Instance._difficulty)
        {
            case Difficulty.Easy:
                health.InitialHealth = easyHealth;
                health.MaximumHealth = easyHealth;
                health.CurrentHealth = easyHealth;
                health.BaseHealth = easyHealth;
                health.DamagepopupMinimumHealth = 0;
                break;
            case Difficulty.Normal:
                health.InitialHealth = normalHealth;
                health.MaximumHealth = normalHealth;
                health.CurrentHealth = normalHealth;
                health.BaseHealth = normalHealth;
                health.DamagepopupMinimumHealth = 0;
                break;
            case Difficulty.Hard:
                health.InitialHealth = hardHealth;
                health.MaximumHealth = hardHealth;
                health.CurrentHealth = hardHealth;
                health.BaseHealth = hardHealth;
                health.DamagepopupMinimumHealth = 0;
                break;
        }

        // Assignment replaces any handler already set on the Health component, so OnHitDamage
        // becomes the only one.
        health.OnHitDamage = OnHitDamage;
        KingVariables._health.OnDeath += delegate { AudioManager.Instance.PlayAmbient(); };
        // Spawn waits, sets up mode-specific hazards and then makes the first Decide call.
        StartCoroutine(Spawn());
    }
    
    /// <summary>
    /// Unhooks KingDeath and, in Mythic, resets the shared GameManager damage multiplier to 1,
    /// since Start raised it on that persistent singleton.
    /// </summary>
    private void OnDestroy()
    {
        if (KingVariables._health != null)
        {
            KingVariables._health.OnDeath -= KingDeath;
        }
        
        if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            PersistentSingleton<GameManager>.Instance.enemyDamageMultiplier = 1;
        }
    }

    private IEnumerator Spawn()
    {
        _currentState = State.Spawn;
        // Puts the level in reload-on-death mode for the fight; Dead and DeadV2 release both flags
        // at the end.
        LevelManager.Instance.ReloadLevelOnPlayerDeath = true;
        LevelManager.Instance.DarkPortalAllowed = false;

        if (!LevelManager.Instance.IsBossRushScene)
        {
            // Outside boss rush, stores a health value of 30 per saved heart; for example, 4
            // hearts save 120.
            ESAsync.Save("currentHealth", ESAsync.Load("nHearts", 0) * 30);
        }

        yield return new WaitForSeconds(waitTimeBeforeFirstDecide);
        // V2 outside Mythic adds the two moving damage objects under their spawn parents, with
        // colliders on and speed 30.
        if (modeV2 && PersistentSingleton<GameManager>.Instance.BossDifficulty != BossDifficulty.Mythic)
        {
            _damageUp = Instantiate(movingDamageUp,movingDamageSpawnPositionUp);
            _damageDown = Instantiate(movingDamageDown,movingDamageSpawnPositionDown);
            _damageUp.GetComponent<CircleCollider2D>().enabled = true;
            _damageDown.GetComponent<CircleCollider2D>().enabled = true;
            _damageUp.GetComponent<MovingPlatform>().SetMovementSpeed(30);
            _damageDown.GetComponent<MovingPlatform>().SetMovementSpeed(30);
        }

        // Mythic starts the first antenna cooldown and brings in an invulnerable turret that
        // slides to local y -2.87 over 2 seconds.
        if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            StartCoroutine(AntennaCooldownCoroutine());
            _turretEnemy = Instantiate(turret, turretCenterSpawn);
            _turretEnemy.Health.Invulnerable = true;
            _turretEnemy.Health.IgnoreDamagePopupInvulnerable = true;
            _turretEnemy.transform.DOLocalMoveY(-2.87f, 2);
        }
        Decide();
    }

    /// <summary>
    /// Central dispatcher, called at the end of every attack. Any state other than Idle or Dead
    /// sends control through Idle, which waits a frame and calls back with state Idle. From Idle,
    /// priority goes to a due health phase, then a ready antenna, then NextState2's balanced pick.
    /// Unity runs a started coroutine up to its first yield before StartCoroutine returns, so the
    /// final log shows the state that coroutine has just set.
    /// </summary>
    private void Decide()
    {
        // OnHitDamage sets Dead during an attack; the change takes effect here, when that attack
        // calls Decide.
        if (_currentState == State.Dead)
        {
            // A destroyed Unity object tests false, so entries whose laser is already gone are
            // skipped.
            foreach (var laser in _lasers)
            {
                if (laser)
                {
                    Destroy(laser.gameObject);
                }
            }

            if (modeV2)
                StartCoroutine(DeadV2());
            else
                StartCoroutine(Dead());
        }
        else if (_currentState == State.Idle)
        {
            // Example with _initialHealth 0, InitialHealth 10000 and healthPhases[0] = 75: the
            // phase triggers once CurrentHealth is 7500 or lower. Only one entry is used per call,
            // so a hit that crosses two thresholds produces two bouncing laser attacks on
            // consecutive decisions.
            if (PersistentSingleton<GameManager>.Instance.BossDifficulty != BossDifficulty.Mythic &&
                _healthPhasesIndex < healthPhases.Length &&
                health.CurrentHealth - _initialHealth <= ((health.InitialHealth - _initialHealth) * healthPhases[_healthPhasesIndex] / 100))
            {
                // Advanced before BouncingLaser starts, so that coroutine sees 1 during the first
                // phase.
                _healthPhasesIndex += 1;
                StartCoroutine(BouncingLaser());
            }
            else if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic &&
                     _canDoAntenna)
            {
                // Cleared here; Antenna restarts the cooldown that sets it again.
                _canDoAntenna = false;
                StartCoroutine(Antenna());
            }
            else
            {
                // Ids 1 to 4 match the keys seeded in Awake.
                switch (NextState2())
                {
                    case 1:
                        StartCoroutine(Fingers());
                        break;
                    case 2:
                        StartCoroutine(Charge());
                        break;
                    case 3:
                        StartCoroutine(Hands());
                        break;
                    case 4:
                        StartCoroutine(RotatingLaser());
                        break;
                }
            }
        }
        else
        {
            StartCoroutine(Idle());
        }
        Debug.Log(_currentState);
    }

    /// <summary>
    /// The one-frame yield makes the next Decide run on a later frame rather than nesting inside
    /// the current call chain.
    /// </summary>
    private IEnumerator Idle()
    {
        _currentState = State.Idle;
        yield return null;
        Decide();
    }

    /// <summary>
    /// Runs attacksAmount waves of six fingers. Five are aimed at one random cut point from the
    /// left, right and top edges, and a sixth sits below the king. All six shoot together after
    /// fingersTimeBeforeShoot, and recovery and idle waits follow before Decide.
    /// </summary>
    private IEnumerator Fingers()
    {
        _currentState = State.Fingers;
        // While the animator status is still 0, it first sets 12 and waits landingTime before the
        // wind-up status.
        if (_animator.GetInteger(Status) == 0)
        {
            _animator.SetInteger(Status, 12);
            yield return new WaitForSeconds(landingTime);
        }
        _animator.SetInteger(Status, 2);
        preFingersFeedbacks.Initialization();
        preFingersFeedbacks?.PlayFeedbacks();
        
        for (var i = 0; i < attacksAmount; i++)
        {
            // Each wave waits preFingersTime / 0.75; for example, 1.5 becomes 2 seconds.
            yield return new WaitForSeconds(preFingersTime/0.75f);
            
            List<CradleBossFingerController> fingers = new List<CradleBossFingerController>();
            
            // One random point inside the cut rectangle is the shared aim point for fingers 1 to 5
            // of this wave.
            Vector2 cutPoint = new Vector2(Random.Range(fingerBottomLeftCut.position.x, fingerTopRightCut.position.x), Random.Range(fingerBottomLeftCut.position.y, fingerTopRightCut.position.y));
            Vector2 position = new Vector2(fingerBottomLeftOrigin.position.x, Random.Range(fingerBottomLeftOrigin.position.y, fingerTopRightOrigin.position.y));
            // Rotation is the signed angle from +x to the aim direction; aiming from (0, 0) toward
            // (10, 10) gives 45 degrees about z.
            Quaternion rotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, cutPoint - position), Vector3.forward);
            fingers.Add(Instantiate(fingerPrefab1, position, rotation));
            yield return new WaitForSeconds(fingerBetweenTime);
            // The second finger keeps the first's rotation but sits 10 to 14 units higher, because
            // integer Random.Range excludes its upper bound. It therefore runs parallel to the
            // first instead of through the cut point.
            position = position + Vector2.up * Random.Range(10, 15);
            fingers.Add(Instantiate(fingerPrefab2, position, rotation));
            yield return new WaitForSeconds(fingerBetweenTime);
            
            // Right-edge pair, re-aimed at the same cut point, with the same parallel offset for
            // its second finger.
            position = new Vector2(fingerTopRightOrigin.position.x, Random.Range(fingerBottomLeftOrigin.position.y, fingerTopRightOrigin.position.y));
            rotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, cutPoint - position), Vector3.forward);
            fingers.Add(Instantiate(fingerPrefab3, position, rotation));
            yield return new WaitForSeconds(fingerBetweenTime);
            position = position + Vector2.up * Random.Range(10, 15);
            fingers.Add(Instantiate(fingerPrefab4, position, rotation));
            yield return new WaitForSeconds(fingerBetweenTime);

            // Top-edge finger at a random x between the two origins, aimed at the cut point.
            position = new Vector2(Random.Range(fingerBottomLeftOrigin.position.x, fingerTopRightOrigin.position.x), fingerTopRightOrigin.position.y);
            rotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, cutPoint - position), Vector3.forward);
            fingers.Add(Instantiate(fingerPrefab5, position, rotation));
            yield return new WaitForSeconds(fingerBetweenTime);
            position +=  position.x > KingVariables._theKing.transform.position.x ? Vector2.left * Random.Range(12, 20) : Vector2.right *  Random.Range(12, 20);
            // The sixth finger spawns 30 units below the king's current position at a fixed
            // 90-degree rotation.
            fingers.Add(Instantiate(fingerPrefab6, KingVariables._theKing.transform.position + new Vector3(0, -30, 0), Quaternion.Euler(0, 0, 90)));
            yield return new WaitForSeconds(fingerBetweenTime);
            
            yield return new WaitForSeconds(fingersTimeBeforeShoot);
            // All six fire at once; the list is rebuilt for every wave.
            foreach (var finger in fingers)
            {
                finger.Shoot();
            }
            FingersShootFeedbacks?.PlayFeedbacks();

            // Shoot feedback is stopped after fingersNextAttackTime, before the next wave's
            // wind-up.
            yield return new WaitForSeconds(fingersNextAttackTime);
            FingersShootFeedbacks?.StopFeedbacks();
        }
        yield return new WaitForSeconds(fingersTimeBeforeShoot);
        _animator.SetInteger(Status, 3);
        yield return new WaitForSeconds(recoverFingersTime/0.75f);
        yield return new WaitForSeconds(timeOnIdle);
        Decide();
    }

    /// <summary>
    /// Flies to the charge point on the boss's side of the king, faces along the track, then dashes
    /// chargeAmount times between the two charge points, leaving side damage on each arrival. In V2
    /// outside Mythic it first replaces a missing or dead turret.
    /// </summary>
    private IEnumerator Charge()
    {
        _currentState = State.Charge;
        
        if (PersistentSingleton<GameManager>.Instance.BossDifficulty != BossDifficulty.Mythic && modeV2)
        {
            if (_turretEnemy == null || !_turretEnemy.Health.IsAlive)
            {
                _turretEnemy = Instantiate(turret, turretCenterSpawn);
                // The turret's collider is switched on only when its 2-second slide completes,
                // through the sequence's completion callback.
                DOTween.Sequence().Append(_turretEnemy.transform.DOLocalMoveY(-2.87f, 2)).OnComplete(() =>
                {
                    _turretEnemy.gameObject.GetComponent<Collider2D>().enabled = true;
                });
            }
           
           
        }
        
        var body = transform;
        Vector3 localScale;

        // Approach setup shared with BouncingLaser, Antenna and Dead. With the king on the right
        // and the boss between the points, startPoint is the left point and dontTurn is false, so
        // faceRight is false. The boss faces left to fly there and turns right after landing.
        // Standing at or beyond the left point makes dontTurn and faceRight both true, so no
        // second turn happens.
        var kingOnRight = body.position.x < KingVariables._theKing.transform.position.x;
        var startPoint = kingOnRight ? chargeLeftPoint.position : chargeRightPoint.position;
        var endPoint = kingOnRight ? chargeRightPoint.position : chargeLeftPoint.position;
        var dontTurn = kingOnRight ? body.position.x <= startPoint.x : body.position.x >= startPoint.x;
        var faceRight = dontTurn == kingOnRight;
        localScale = transform.localScale;
        // Flips only when the current scale sign disagrees with faceRight. Abs keeps the scale
        // magnitude while forcing its sign, and the new scale is applied after the half-turn wait.
        if (faceRight ? localScale.x < 0 : localScale.x > 0)
        {
            localScale.x = faceRight ? Mathf.Abs(localScale.x) : -Mathf.Abs(localScale.x);
            _animator.SetInteger(Status, 1);
            yield return new WaitForSeconds(turnTime / 2 / 0.75f);
            _animator.SetInteger(Status, 0);
            transform.localScale = localScale;
        }

        // Flattening both targets to the boss's y keeps movement horizontal and lets the distance
        // checks reach zero.
        startPoint.y = body.position.y;
        endPoint.y = body.position.y;

        // Take-off plays only when there is distance to cover; Mathf.Approximately absorbs float
        // error.
        if (!Mathf.Approximately(Vector3.Distance(body.position, startPoint), 0))
        {
            _animator.SetInteger(Status, 11);
            takeOffFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(takeOffTime);
        }

        // MoveTowards never overshoots, so the loop ends exactly at startPoint; a speed of zero
        // would keep it looping.
        while (!Mathf.Approximately(Vector3.Distance(body.position, startPoint), 0))
        {
            body.position = Vector3.MoveTowards(body.position, startPoint, chargeGoStartPointSpeed * Time.deltaTime);
            yield return null;
        }

        _animator.SetInteger(Status, 12);
        yield return new WaitForSeconds(landingTime);

        // A boss that flew away from the king turns around after landing so it faces along the
        // track.
        if (!dontTurn)
        {
            localScale = transform.localScale;
            localScale.x *= -1;
            _animator.SetInteger(Status, 1);
            yield return new WaitForSeconds(turnTime / 2 / 0.75f);
            _animator.SetInteger(Status, 0);
            transform.localScale = localScale;
        }

        takeOffFeedbacks?.StopFeedbacks();
        _animator.SetInteger(Status, 8);
        preChargeFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(preChargeTime/0.75f);
        preChargev2Feedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(preChargeWaitingTime);

        // Example with chargeAmount 3: i = 0 goes to endPoint, i = 1 back to startPoint, and i = 2
        // to endPoint again, taking the final-pass branch.
        for (var i = 0; i < chargeAmount; i++)
        {
            _animator.SetInteger(Status, 9);
            var turn = i % 2;
            while (!Mathf.Approximately(Vector3.Distance(body.position, turn == 0 ? endPoint : startPoint), 0))
            {
                body.position = Vector3.MoveTowards(body.position, turn == 0 ? endPoint : startPoint, chargeSpeed * Time.deltaTime);
                yield return null;
            }

            // Damage appears on the side the boss faces on arrival; a negative x scale selects the
            // left object.
            if (body.localScale.x < 0)
            {
                leftDamage.SetActive(true);
                ChargeLeftFeedbacks?.PlayFeedbacks();
            }
            else
            {
                rightDamage.SetActive(true);
                ChargeRightFeedbacks?.PlayFeedbacks();
            }

            // The flip is computed now but applied after timetoFlip plus half of turnTime/0.75, so
            // the boss faces back along the track before the next dash.
            localScale = transform.localScale;
            localScale.x *= -1;
            yield return new WaitForSeconds(timetoFlip);
            yield return new WaitForSeconds(turnTime / 2/0.75f);
            transform.localScale = localScale;

            // Only the final pass sets the finishing status and waits timeAfterlastCharge. Other
            // passes replay the pre-charge feedback and wait preChargeWaitingTime. Both branches
            // clear the side damage afterwards.
            if (i == (chargeAmount - 1))
            {
                _animator.SetInteger(Status, 13);
                _animator.SetInteger(Status, 13);
                yield return new WaitForSeconds(timeAfterlastCharge);
                leftDamage.SetActive(false);
                rightDamage.SetActive(false);
            }
            else
            {
                _animator.SetInteger(Status, 10);
                preChargev2Feedbacks?.PlayFeedbacks();
                yield return new WaitForSeconds(preChargeWaitingTime);
                leftDamage.SetActive(false);
                rightDamage.SetActive(false);
            }
        }

        yield return new WaitForSeconds(recoverChargeTime/0.75f);

        yield return new WaitForSeconds(timeAfterAllCharges);
        yield return new WaitForSeconds(timeOnIdle);
        Decide();
    }

    /// <summary>
    /// Crosses to just past the arena centre, then runs the arm sequence through the room animator,
    /// the cables animator and one side's laser feedback. The side is chosen by where the boss ends
    /// up relative to the centre.
    /// </summary>
    private IEnumerator Hands()
    {
        _currentState = State.Hands;
        
        // The target sits 1.15 past the centre on the far side from where the boss starts; a boss
        // left of centre aims at centre + 1.15.
        var animationDistance = transform.position.x < centerPoint.position.x ? 1.15f : -1.15f;
        
        // Moves while the boss faces left and is not yet 1.14 left of centre, or faces right and
        // is not yet 1.14 right of it. The 1.15 target lies beyond that limit, so arriving ends
        // the loop. Starting at centre - 6 facing right, it flies to centre + 1.15; at centre + 3
        // facing right, it stays put.
        if((transform.position.x - centerPoint.position.x > -1.14f && transform.localScale.x < 0) || (transform.position.x - centerPoint.position.x < 1.14f && transform.localScale.x > 0))
        {
            _animator.SetInteger(Status, 11);
            takeOffFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(takeOffTime);
            yield return new WaitForSeconds(timeStillAfterTakeOff);
        }

        while ((transform.position.x - centerPoint.position.x > -1.14f && transform.localScale.x < 0) || (transform.position.x - centerPoint.position.x < 1.14f && transform.localScale.x > 0))
        {
            transform.position = Vector3.MoveTowards(transform.position, centerPoint.position + new Vector3(animationDistance, 0, 0), handsGoCenterPointSpeed * Time.deltaTime);
            yield return null;
        }

        _animator.SetInteger(Status, 12);
        yield return new WaitForSeconds(landingTime);
        _animator.SetInteger(Status, 4);
        takeOffFeedbacks?.StopFeedbacks();
        
        
        // Ending right of centre plays the left laser feedback, otherwise the right one; the room
        // status is 2 either way.
        if (transform.position.x - centerPoint.position.x > 0)
        {
            _roomAnimator.SetInteger("status", 2);
            laserLeftFeedbacks?.PlayFeedbacks();
            
        }
        else
        {
            _roomAnimator.SetInteger("status", 2);

            laserRightFeedbacks?.PlayFeedbacks();
        }
        // The wind-up of preArmsTime / 0.75 is split into two halves around the cables status
        // change; 1.5 gives 1 second each.
        yield return new WaitForSeconds((preArmsTime/0.75f)/2);
        _cablesAnimator.SetInteger(Status, 1);
        yield return new WaitForSeconds((preArmsTime / 0.75f) / 2);
        // floorDamageSpawnTime and handsLaserTime run back to back before the recovery statuses
        // are set and the room status returns to 0.
        yield return new WaitForSeconds(floorDamageSpawnTime);
        yield return new WaitForSeconds(handsLaserTime);
        _animator.SetInteger(Status, 5);
        _cablesAnimator.SetInteger(Status, 2);
        _roomAnimator.SetInteger("status", 0);
        yield return new WaitForSeconds(recoverArmsTime/0.75f);
        yield return new WaitForSeconds(timeOnIdle);
        Decide();
    }

    /// <summary>
    /// Crosses past the centre like Hands but keeps its own height. It then spawns a laser object
    /// at rotatingLaserPoint for laserActive plus an eighth more, and removes it before recovering.
    /// </summary>
    private IEnumerator RotatingLaser()
    {
        _currentState = State.RotatingLaser;
        
        var goTo = centerPoint.position;
        var animationDistance = transform.position.x < centerPoint.position.x ? 1.15f : -1.15f;
        // Keeping the current y means only x changes on the way, unlike Hands, which targets
        // centerPoint's full position.
        goTo.y = transform.position.y;
        
        if((transform.position.x - goTo.x > -1.14f && transform.localScale.x < 0) || (transform.position.x - goTo.x < 1.14f && transform.localScale.x > 0))
        {
            _animator.SetInteger(Status, 11);
            takeOffFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(takeOffTime);
            yield return new WaitForSeconds(timeStillAfterTakeOff);
        }

        while ((transform.position.x - goTo.x > -1.14f && transform.localScale.x < 0) || (transform.position.x - goTo.x < 1.14f && transform.localScale.x > 0))
        {
            transform.position = Vector3.MoveTowards(transform.position,
                goTo + new Vector3(animationDistance, 0, 0),
                rotatingLaserGoCenterPointSpeed * Time.deltaTime);
            yield return null;
        }

        _animator.SetInteger(Status, 12);
        yield return new WaitForSeconds(landingTime);
        _animator.SetInteger(Status, 6);
        _roomAnimator.SetInteger("status", 1);
        takeOffFeedbacks?.StopFeedbacks();
        rotatingLaserFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(preLaserTime/0.75f);
        _cablesAnimator.SetInteger(Status, 3);
        yield return new WaitForSeconds(waitForCrystal);

        UnderLaserController laser = null;
        GameObject laserBossRush = null;
        
        // Mythic uses the boss-rush laser object and other difficulties use the
        // UnderLaserController; the same test below picks which one to destroy.
        if(PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
            laserBossRush = Instantiate(underLaserBossRush, rotatingLaserPoint.position, Quaternion.identity);
        else
            laser = Instantiate(underLaserController, rotatingLaserPoint.position, Quaternion.identity);

        // Example with laserActive 8: 8 seconds at full, then the cables status change, then 1
        // more second before removal.
        yield return new WaitForSeconds(laserActive/1);
        _cablesAnimator.SetInteger(Status, 4);
        yield return new WaitForSeconds(laserActive / 8);

        if(PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
            Destroy(laserBossRush.gameObject);
        else
            Destroy(laser.gameObject);

        yield return new WaitForSeconds(waitForCrystal);
        _roomAnimator.SetInteger("status", 0);

        _animator.SetInteger(Status, 7);
        yield return new WaitForSeconds(recoverLaserTime/0.75f);
        yield return new WaitForSeconds(timeOnIdle);
        Decide();
    }

    /// <summary>
    /// Health-phase attack outside Mythic. It takes the same approach as Charge, then fires one
    /// bouncing laser from laserShotSpawn toward the facing side. Spawned lasers stay alive after
    /// the attack and are kept in _lasers for removal at death.
    /// </summary>
    private IEnumerator BouncingLaser()
    {
        _currentState = State.BouncingLaser;

        var body = transform;
        Vector3 localScale;

        var kingOnRight = body.position.x < KingVariables._theKing.transform.position.x;
        var startPoint = kingOnRight ? chargeLeftPoint.position : chargeRightPoint.position;
        var endPoint = kingOnRight ? chargeRightPoint.position : chargeLeftPoint.position;
        var dontTurn = kingOnRight ? body.position.x <= startPoint.x : body.position.x >= startPoint.x;
        var faceRight = dontTurn == kingOnRight;
        localScale = transform.localScale;
        if (faceRight ? localScale.x < 0 : localScale.x > 0)
        {
            localScale.x = faceRight ? Mathf.Abs(localScale.x) : -Mathf.Abs(localScale.x);
            _animator.SetInteger(Status, 1);
            yield return new WaitForSeconds(turnTime / 2 / 0.75f);
            _animator.SetInteger(Status, 0);
            transform.localScale = localScale;
        }

        startPoint.y = body.position.y;
        endPoint.y = body.position.y;

        if (!Mathf.Approximately(Vector3.Distance(body.position, startPoint), 0))
        {
            _animator.SetInteger(Status, 11);
            takeOffFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(takeOffTime);
        }

        while (!Mathf.Approximately(Vector3.Distance(body.position, startPoint), 0))
        {
            body.position = Vector3.MoveTowards(body.position, startPoint, chargeGoStartPointSpeed * Time.deltaTime);
            yield return null;
        }

        _animator.SetInteger(Status, 12);
        yield return new WaitForSeconds(landingTime);

        if (!dontTurn)
        {
            localScale = transform.localScale;
            localScale.x *= -1;
            _animator.SetInteger(Status, 1);
            yield return new WaitForSeconds(turnTime / 2 / 0.75f);
            _animator.SetInteger(Status, 0);
            transform.localScale = localScale;
        }

        takeOffFeedbacks?.StopFeedbacks();
        _animator.SetInteger(Status, 14);
        bouncingLaserFeedbacks.Initialization();
        bouncingLaserFeedbacks?.PlayFeedbacks();

        yield return new WaitForSeconds(preLaserShotTime/0.75f);

        // Each branch below index 4 waits chargeLaserShotTime and fires one shot; at index 4 or
        // more nothing spawns and recovery follows directly.
        if (_healthPhasesIndex < 2)
        {
            yield return new WaitForSeconds(chargeLaserShotTime);
            if (transform.localScale.x > 0)
            {
                // 45 degrees when facing right (positive x scale) and 135 when facing left, both
                // measured about z from +x.
                _lasers.Add(Instantiate(bouncingLaserPrefab, laserShotSpawn.transform.position, Quaternion.AngleAxis(45, Vector3.forward)));
            }
            else
            {
                _lasers.Add(Instantiate(bouncingLaserPrefab, laserShotSpawn.transform.position, Quaternion.AngleAxis(135, Vector3.forward)));
            }
        }
        else if (_healthPhasesIndex < 3)
        {
            yield return new WaitForSeconds(chargeLaserShotTime);
            if (transform.localScale.x > 0)
            {
                _lasers.Add(Instantiate(bouncingLaserPrefab, laserShotSpawn.transform.position, Quaternion.AngleAxis(45, Vector3.forward)));
            }
            else
            {
                _lasers.Add(Instantiate(bouncingLaserPrefab, laserShotSpawn.transform.position, Quaternion.AngleAxis(135, Vector3.forward)));
            }
        }
        else if (_healthPhasesIndex < 4)
        {
            yield return new WaitForSeconds(chargeLaserShotTime);
            if (transform.localScale.x > 0)
            {
                _lasers.Add(Instantiate(bouncingLaserPrefab, laserShotSpawn.transform.position, Quaternion.AngleAxis(45, Vector3.forward)));
            }
            else
            {
                _lasers.Add(Instantiate(bouncingLaserPrefab, laserShotSpawn.transform.position, Quaternion.AngleAxis(135, Vector3.forward)));
            }
        }
                

        _animator.SetInteger(Status, 15);

        yield return new WaitForSeconds(recoverLaserShotTime/0.75f);

        yield return new WaitForSeconds(timeOnIdle);
        Decide();
    }
    
    /// <summary>
    /// Mythic element attack. It restarts the cooldown, takes the Charge approach and waits
    /// preLaserShotTime, without the 0.75 scaling. It then starts one element coroutine that keeps
    /// running alongside later attacks. After 3 more seconds it calls Decide. Unless OnHitDamage
    /// has set Dead, _currentState is still Idle, so that call picks the next action without the
    /// one-frame Idle pass.
    /// </summary>
    private IEnumerator Antenna()
    {
        // Started first, so the next antenna becomes available antennaCooldown after this one
        // begins, not after it ends.
        StartCoroutine(AntennaCooldownCoroutine());
        var body = transform;
        Vector3 localScale;

        var kingOnRight = body.position.x < KingVariables._theKing.transform.position.x;
        var startPoint = kingOnRight ? chargeLeftPoint.position : chargeRightPoint.position;
        var endPoint = kingOnRight ? chargeRightPoint.position : chargeLeftPoint.position;
        var dontTurn = kingOnRight ? body.position.x <= startPoint.x : body.position.x >= startPoint.x;
        var faceRight = dontTurn == kingOnRight;
        localScale = transform.localScale;
        if (faceRight ? localScale.x < 0 : localScale.x > 0)
        {
            localScale.x = faceRight ? Mathf.Abs(localScale.x) : -Mathf.Abs(localScale.x);
            _animator.SetInteger(Status, 1);
            yield return new WaitForSeconds(turnTime / 2 / 0.75f);
            _animator.SetInteger(Status, 0);
            transform.localScale = localScale;
        }

        startPoint.y = body.position.y;
        endPoint.y = body.position.y;

        if (!Mathf.Approximately(Vector3.Distance(body.position, startPoint), 0))
        {
            _animator.SetInteger(Status, 11);
            takeOffFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(takeOffTime);
        }

        while (!Mathf.Approximately(Vector3.Distance(body.position, startPoint), 0))
        {
            body.position = Vector3.MoveTowards(body.position, startPoint, chargeGoStartPointSpeed * Time.deltaTime);
            yield return null;
        }

        _animator.SetInteger(Status, 12);
        yield return new WaitForSeconds(landingTime);

        if (!dontTurn)
        {
            localScale = transform.localScale;
            localScale.x *= -1;
            _animator.SetInteger(Status, 1);
            yield return new WaitForSeconds(turnTime / 2 / 0.75f);
            _animator.SetInteger(Status, 0);
            transform.localScale = localScale;
        }

        takeOffFeedbacks?.StopFeedbacks();
        
        yield return new WaitForSeconds(preLaserShotTime);
        
        
        // The handle is kept so DeadV2 can stop the element midway.
        switch (NextAntennaState())
        {
            case StateAntenna.Freeze:
                _antennaCoroutine = StartCoroutine(FreezeAntennaCoroutine());
                break;
            case StateAntenna.Lightning:
                _antennaCoroutine = StartCoroutine(LightningAntennaCoroutine());
                break;
            case StateAntenna.Fire:
                _antennaCoroutine = StartCoroutine(FireAntennaCoroutine());
                break;
            default:
                yield return null;
                break;
        }

        yield return new WaitForSeconds(3);

        Decide();
    }

    /// <summary>
    /// Death sequence when modeV2 is off. It disables touch damage, records the win and flies to
    /// the charge point on its side as Charge does, then plays the death status and feedback. After
    /// 19 seconds it frees the level flags and, outside boss rush, saves which side of the king it
    /// died on and shows the matching monologue object.
    /// </summary>
    private IEnumerator Dead()
    {
        foreach (var item in GetComponentsInChildren<DamageOnTouch>())
        {
            item.enabled = false;
        }
        // Outside boss rush, progress is saved with id 7; in boss rush the king is frozen and the
        // defeat is reported instead.
        if(!LevelManager.Instance.IsBossRushScene)
            ProgressController.Progress.saveBossDefeated(7);
        else
        {
            FreezeKingScript.FreezeKingStatic();
            BossRushManager.Instance.BossDefeated(5f);
        }
        
        // Set after the save calls; AntennaCooldownCoroutine checks this state before starting a
        // timer.
        _currentState = State.Dead;

        var body = transform;
        Vector3 localScale;

        var kingOnRight = body.position.x < KingVariables._theKing.transform.position.x;
        var startPoint = kingOnRight ? chargeLeftPoint.position : chargeRightPoint.position;
        var endPoint = kingOnRight ? chargeRightPoint.position : chargeLeftPoint.position;
        var dontTurn = kingOnRight ? body.position.x <= startPoint.x : body.position.x >= startPoint.x;
        var faceRight = dontTurn == kingOnRight;
        localScale = transform.localScale;
        if (faceRight ? localScale.x < 0 : localScale.x > 0)
        {
            localScale.x = faceRight ? Mathf.Abs(localScale.x) : -Mathf.Abs(localScale.x);
            _animator.SetInteger(Status, 1);
            yield return new WaitForSeconds(turnTime / 2 / 0.75f);
            _animator.SetInteger(Status, 0);
            transform.localScale = localScale;
        }

        startPoint.y = body.position.y;
        endPoint.y = body.position.y;

        if (!Mathf.Approximately(Vector3.Distance(body.position, startPoint), 0))
        {
            _animator.SetInteger(Status, 11);
            takeOffFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(takeOffTime);
        }

        while (!Mathf.Approximately(Vector3.Distance(body.position, startPoint), 0))
        {
            body.position = Vector3.MoveTowards(body.position, startPoint, chargeGoStartPointSpeed * Time.deltaTime);
            yield return null;
        }

        _animator.SetInteger(Status, 12);
        yield return new WaitForSeconds(landingTime);

        if (!dontTurn)
        {
            localScale = transform.localScale;
            localScale.x *= -1;
            _animator.SetInteger(Status, 1);
            yield return new WaitForSeconds(turnTime / 2 / 0.75f);
            _animator.SetInteger(Status, 0);
            transform.localScale = localScale;
        }
        
        _animator.SetInteger(Status, -1);
        takeOffFeedbacks?.StopFeedbacks();
        deathFeedbacks?.PlayFeedbacks();
        // Decide destroyed these lasers before starting this coroutine; clearing drops the stale
        // references.
        _lasers.Clear();

        yield return new WaitForSeconds(19f);
        GetComponent<Collider2D>().enabled = false;

        LevelManager.Instance.ReloadLevelOnPlayerDeath = false;
        LevelManager.Instance.DarkPortalAllowed = true;
        
        if (!LevelManager.Instance.IsBossRushScene)
        {
            ESAsync.Save("CradleBossDead", true);
            // A boss left of the king saves the left flag and shows MonologueKingLeft; otherwise
            // the right flag and object are used.
            if (transform.position.x < KingVariables._theKing.transform.position.x)
            {
                ESAsync.Save("CradleBossDiedLeft", true);
                // Passing true includes inactive objects, so a hidden monologue can be found; only
                // the first name match is activated.
                foreach (GameObject go in FindObjectsOfType<GameObject>(true))
                {
                    if (go.name == "MonologueKingLeft")
                    {
                        go.gameObject.SetActive(true);
                        break;
                    }
                }
            }
            else
            {
                ESAsync.Save("CradleBossDiedRight", true);
                foreach (GameObject go in FindObjectsOfType<GameObject>(true))
                {
                    if (go.name == "MonologueKingRight")
                    {
                        go.gameObject.SetActive(true);
                        break;
                    }
                }

            }
        }
    }

    /// <summary>
    /// Death sequence when modeV2 is on. It flies across the centre like Hands only if not already
    /// there, then shuts down the hazards: lasers, saws, turret, missile damage and mines. It
    /// triggers the room's DeathV2 animation and, in boss rush, undoes the running antenna element.
    /// After 17.3 seconds outside boss rush it shows the V2 death object, releases the level flags
    /// and saves progress.
    /// </summary>
    private IEnumerator DeadV2()
    {
        foreach (var item in GetComponentsInChildren<DamageOnTouch>())
        {
            item.enabled = false;
        }
        _currentState = State.Dead;
        var animationDistance = transform.position.x < centerPoint.position.x ? 1.15f : -1.15f;
        if((transform.position.x - centerPoint.position.x > -1.14f && transform.localScale.x < 0) || (transform.position.x - centerPoint.position.x < 1.14f && transform.localScale.x > 0))
        {
            _animator.SetInteger(Status, 11);
            takeOffFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(takeOffTime);

            while ((transform.position.x - centerPoint.position.x > -1.14f && transform.localScale.x < 0) || (transform.position.x - centerPoint.position.x < 1.14f && transform.localScale.x > 0))
            {
                transform.position = Vector3.MoveTowards(transform.position,
                    centerPoint.position + new Vector3(animationDistance,0,0),
                    handsGoCenterPointSpeed * Time.deltaTime);
                yield return null;
            }

            _animator.SetInteger(Status, 12);
            yield return new WaitForSeconds(landingTime);
        }
        _animator.SetInteger(Status, 4);
        takeOffFeedbacks?.StopFeedbacks();
        deathFeedbacks?.PlayFeedbacks();
        foreach (var laser in _lasers)
        {
            if (laser)
            {
                Destroy(laser.gameObject);
            }
        }

        _lasers.Clear();
        if(PersistentSingleton<GameManager>.Instance.BossDifficulty != BossDifficulty.Mythic)
        {
            // The saws exist only when Spawn created them outside Mythic; their destroy trigger
            // plays before the 4-second delayed Destroy below.
            _damageUp.GetComponent<Animator>().SetTrigger(AnimatorSawDestroy);
            _damageDown.GetComponent<Animator>().SetTrigger(AnimatorSawDestroy);
        }
        Destroy(_damageUp, 4f);
        Destroy(_damageDown, 4f);

        // The turret rises 5 local units over 2 seconds while its AI brain is removed and its
        // coroutines are stopped, and the object is destroyed as the slide ends.
        if (_turretEnemy)
        {
            _turretEnemy.transform.DOLocalMoveY(5, 2f);
            Destroy(_turretEnemy.AIBrain);
            _turretEnemy.StopAllCoroutines();
            Destroy(_turretEnemy.gameObject, 2f);
        }
        
        // Missiles in flight lose their DamageOnTouch but remain; mines are destroyed outright.
        foreach (var missile in FindObjectsOfType<MissileController>())
        {
            Destroy(missile.GetComponentInChildren<DamageOnTouch>());
        }
        
        foreach (var missile in FindObjectsOfType<MineEnemyController>())
        {
            Destroy(missile.gameObject);
        }
        
        // One frame passes before the final death status and the room trigger are set.
        yield return null;
        _animator.SetInteger(Status, -2);
        _roomAnimator.SetTrigger(DeathV2);

        if (LevelManager.Instance.IsBossRushScene)
        {
            // StopCoroutine halts the element partway and skips its own closing lines, so the
            // matching Deactivate coroutine resets the freeze flag, wall or floor damage and
            // animators instead.
            if (_antennaCoroutine != null)
                StopCoroutine(_antennaCoroutine);
            switch (_currentAntennaState)
            {
                case StateAntenna.Fire:
                    StartCoroutine(DeactivateFireAntennaCoroutine());
                    break;
                
                case StateAntenna.Freeze:
                    StartCoroutine(DeactivateFreezeAntennaCoroutine());
                    break;
                
                case StateAntenna.Lightning:
                    StartCoroutine(DeactivateLightningAntennaCoroutine());
                    break;
            }
            FreezeKingScript.FreezeKingStatic();
            BossRushManager.Instance.BossDefeated(5f);
        }

        
        yield return new WaitForSeconds(17.3f);

        if(!LevelManager.Instance.IsBossRushScene)
        {
            deathBossV2.SetActive(true);
            GetComponent<Collider2D>().enabled = false;

            LevelManager.Instance.ReloadLevelOnPlayerDeath = false;
            LevelManager.Instance.DarkPortalAllowed = true;

            ESAsync.Save("CradleBossDeadV2", true);

            ProgressController.Progress.saveBossDefeated(15);
            yield return new WaitForSeconds(1.5f);
        }
        
    }

    /// <summary>
    /// Death check on each hit. At or below _initialHealth, the hit's damage is added back to
    /// CurrentHealth and the state becomes Dead; for example, -20 with damage 50 becomes 30. The
    /// running attack still finishes, and its closing Decide call starts the death sequence.
    /// </summary>
    private void OnHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration, float invincibilityDuration)
    {
        if (health.CurrentHealth <= _initialHealth)
        {
            health.CurrentHealth += damage;
            _currentState = State.Dead;
        }
    }

    /// <summary>
    /// Picks among the attacks used the fewest times, breaking ties at random and rerolling any
    /// pick equal to _lastState. With counts {1:2, 2:1, 3:1, 4:2} and last 2, it keeps drawing
    /// until it gets 3. A single least-used attack is returned even when it was the last one. The
    /// reroll loop ends because tied keys are distinct, so at least one differs from _lastState.
    /// </summary>
    private int NextState2()
    {
        var lowerValue = statesCount.Min(x => x.Value);
        var pairList = statesCount.Where(x => x.Value == lowerValue).ToDictionary(x => x.Key, x => x.Value);
        int rnd, nextState;

        if (pairList.Count > 1)
        {
            do
            {
                rnd = Random.Range(0, pairList.Count);
                nextState = pairList.ElementAt(rnd).Key;
            } while (nextState == _lastState);
        }
        else
        {
            nextState = pairList.ElementAt(0).Key;
        }
        
        // The pick is recorded and counted before returning, so every call shifts the balance.
        _lastState = nextState;
        statesCount[nextState] += 1;
        return nextState;
    }
    
    /// <summary>
    /// Spawns a copy of destroyingPlat 4.5 units below centerPoint and 0.06 lower on z, activates
    /// it and destroys it after 4 seconds.
    /// </summary>
    private IEnumerator PopDestroyingPlat()
    {
        var destroingPlat = Instantiate(destroyingPlat, new Vector3(centerPoint.position.x,
            centerPoint.position.y + -4.5f,
            centerPoint.position.z + -0.06f), Quaternion.identity);
        destroingPlat.SetActive(true);
        yield return new WaitForSeconds(4);
        Destroy(destroingPlat);
    }

    /// <summary>
    /// Public entry point that triggers the room's bobPowerUp animation and runs the 8-second
    /// follow switch.
    /// </summary>
    public void ObtainCrystalArrow()
    {
        _roomAnimator.SetTrigger("bobPowerUp");
        StartCoroutine(ChangeFollowForSeconds());
    }

    /// <summary>
    /// Points the minion at the BobReference object for 8 seconds, cancelling its offset and
    /// reissuing the follow. It switches the arrow at the 4-second mark, then restores the captured
    /// target and offset and follows again.
    /// </summary>
    private IEnumerator ChangeFollowForSeconds()
    {
        var kingTarget = KingVariables._bowController.minionTarget;
        KingVariables._bowController.minionTarget = GameObject.Find("BobReference");
        KingVariables._minion.cancelOffset = true;
        StartCoroutine(KingVariables._minion.SetFollowTarget());
        yield return new WaitForSeconds(4);
        KingVariables._bowController.SwitchArrow();
        yield return new WaitForSeconds(4);
        KingVariables._minion.cancelOffset = false;
        KingVariables._bowController.minionTarget = kingTarget;
        StartCoroutine(KingVariables._minion.SetFollowTarget());
    }
    
    /// <summary>
    /// A one-shot timer, not a loop. It does nothing if the boss is dead or an antenna is already
    /// available; otherwise it sets _canDoAntenna after antennaCooldown. The dead check happens
    /// only at the start, so a running timer still sets the flag later.
    /// </summary>
    private IEnumerator AntennaCooldownCoroutine()
    {
        if (_currentState != State.Dead && !_canDoAntenna)
        {
            yield return new WaitForSeconds(antennaCooldown);
            _canDoAntenna = true;
        }
    }
    
    /// <summary>
    /// Chooses at random an element other than the current one whose use count equals the overall
    /// minimum, then counts it. With Freeze 0, Lightning 1, Fire 0 and current Lightning, the
    /// result is Freeze or Fire.
    /// </summary>
    private StateAntenna NextAntennaState()
    {
        var pairList = _stateAntennaCounter.Where(pair => pair.Key != _currentAntennaState && pair.Value == _stateAntennaCounter.Min(p => p.Value)).Select(pair => pair.Key).ToArray();
        var nextState = pairList[UnityEngine.Random.Range(0, pairList.Length)];
        _stateAntennaCounter[nextState] += 1;
        return nextState;
    }
    
    /// <summary>
    /// After a 2-second lead-in with the ice visuals on, sets the king controller's
    /// FreezeCradleBossRush flag for antennaPhasesDuration, then clears it and resets the boss and
    /// ice animators.
    /// </summary>
    private IEnumerator FreezeAntennaCoroutine()
    {
        _currentAntennaState = StateAntenna.Freeze;
        _animator.SetTrigger(IceMode);
        iceAnimator.SetBool(IceMode, true);
        
        yield return new WaitForSeconds(2);
        KingVariables._corgiController.FreezeCradleBossRush = true;
        
        yield return new WaitForSeconds(antennaPhasesDuration);
        KingVariables._corgiController.FreezeCradleBossRush = false;
        _animator.SetTrigger(ResetElement);
        iceAnimator.SetBool(IceMode, false); 
    }
    
    /// <summary>
    /// Same timing as freeze, with both wall damage objects from the room references active during
    /// the phase.
    /// </summary>
    private IEnumerator LightningAntennaCoroutine()
    {
        _currentAntennaState = StateAntenna.Lightning;
        _animator.SetTrigger(ElectroMode);
        yield return new WaitForSeconds(2);
        cradleBossRushRoomReferences.LeftWallDamage.SetActive(true);
        cradleBossRushRoomReferences.RightWallDamage.SetActive(true);
        
        yield return new WaitForSeconds(antennaPhasesDuration);
        cradleBossRushRoomReferences.LeftWallDamage.SetActive(false);
        cradleBossRushRoomReferences.RightWallDamage.SetActive(false);
        _animator.SetTrigger(ResetElement);
    }
    
    /// <summary>
    /// Mirrors the lava parent by the boss's side of turretCenterSpawn, using a negative x scale
    /// when at or left of it, and plays its Appear trigger. After the lead-in it enables floor fire
    /// for antennaPhasesDuration, then vanishes the lava and disables it 2 seconds later.
    /// </summary>
    private IEnumerator FireAntennaCoroutine()
    {
        _currentAntennaState = StateAntenna.Fire;
        
        if (transform.position.x <= turretCenterSpawn.position.x)
        {
            var localScale = lavaParentAnimator.transform.localScale;
            localScale.x = Mathf.Abs(localScale.x) * -1;
            lavaParentAnimator.transform.localScale = localScale;
        } 
        else
        {
            var localScale = lavaParentAnimator.transform.localScale;
            localScale.x = Mathf.Abs(localScale.x);
            lavaParentAnimator.transform.localScale = localScale;
        }
        
        _animator.SetTrigger(FireMode);
        lavaParentAnimator.gameObject.SetActive(true);
        lavaParentAnimator.SetTrigger("Appear");
        yield return new WaitForSeconds(2);
        cradleBossRushRoomReferences.FloorFireDamage.SetActive(true);
        
        yield return new WaitForSeconds(antennaPhasesDuration);
        cradleBossRushRoomReferences.FloorFireDamage.SetActive(false);
        lavaParentAnimator.SetTrigger("Vanish");
        _animator.SetTrigger(ResetElement);
        yield return new WaitForSeconds(2);
        lavaParentAnimator.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Repeats the freeze element's closing steps for DeadV2 after one frame.
    /// </summary>
    private IEnumerator DeactivateFreezeAntennaCoroutine()
    {
        yield return null;
        KingVariables._corgiController.FreezeCradleBossRush = false;
        _animator.SetTrigger(ResetElement);
        iceAnimator.SetBool(IceMode, false); 
    }
    
    /// <summary>
    /// Repeats the lightning element's closing steps for DeadV2 after one frame.
    /// </summary>
    private IEnumerator DeactivateLightningAntennaCoroutine()
    {
        yield return null;
        cradleBossRushRoomReferences.LeftWallDamage.SetActive(false);
        cradleBossRushRoomReferences.RightWallDamage.SetActive(false);
        _animator.SetTrigger(ResetElement);
    }
    
    /// <summary>
    /// Repeats the fire element's closing steps immediately, still leaving 2 seconds for the Vanish
    /// trigger before hiding the lava.
    /// </summary>
    private IEnumerator DeactivateFireAntennaCoroutine()
    {
        cradleBossRushRoomReferences.FloorFireDamage.SetActive(false);
        lavaParentAnimator.SetTrigger("Vanish");
        _animator.SetTrigger(ResetElement);
        yield return new WaitForSeconds(2);
        lavaParentAnimator.gameObject.SetActive(false);
    }
}
