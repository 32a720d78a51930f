/*
 * Runs a boss fight as a loop of attack states. Start records which states are enabled. Spawn sets
 * the boss health from the difficulty and side, and StatesLoop then keeps asking NextState for the
 * least-picked state other than the current one and awaits its coroutine until the boss dies. Each
 * state coroutine first calls BossMovePath, which walks the boss along floor, wall and ceiling
 * paths through MoveAlongPath, and then sets _currentState, which both the next move and the next
 * pick read. Under Mythic difficulty several states use harder variants, extra damage zones and
 * corner shots, while the hardMode and west flags change the state set, wave shapes and health.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;

/// <summary>
/// Needs a Rigidbody2D on the same GameObject, because Awake caches it and every path move drives
/// that body. The health component used throughout is inherited rather than declared here.
/// </summary>
public class WastelandBossController : AIActionBrarolio {
    /// <summary>
    /// Holds how many times each enabled state has been picked. Only states in the active mask
    /// become keys in Start, so NextState can never choose a state outside that mask.
    /// </summary>
    private readonly Dictionary<State, int> _stateCounter = new();
    /// <summary>
    /// Buoys spawned by the Mythic laser state, in spawn-point order. It is cleared and refilled
    /// each time that state runs, and EyeHit reaches into it through _eyeOrder.
    /// </summary>
    private readonly List<Health> _buoys = new();
    /// <summary>
    /// Corner the boss last walked through, written by the four wall, floor and ceiling path
    /// methods and read by BossRushCornerShot to choose the spawn point and angles.
    /// </summary>
    private StateCorner _currentCorner = StateCorner.LeftDown;
    /// <summary>
    /// Starts as Lasers, so the first path move treats the boss as already in the ceiling group of
    /// states, and the first NextState call leaves Lasers out of the choice.
    /// </summary>
    private State _currentState = State.Lasers;
    /// <summary>
    /// Order in which the Mythic laser buoys are lit, shuffled in place at the start of each run.
    /// Because its values index _buoys and EyeHit stops at the list count, that state works with
    /// exactly five buoys.
    /// </summary>
    private readonly int[] _eyeOrder = { 0, 1, 2, 3, 4 };
    //para el feedback
    private int result = 7;
    
    /// <summary>
    /// Health given to the boss instead of the per-side values whenever the boss difficulty is
    /// Mythic.
    /// </summary>
    [SerializeField] private int bossRushHealth = 20000;

    /// <summary>
    /// Written to GameManager.enemyDamageMultiplier in Start under Mythic difficulty and set back
    /// to 1 in OnDestroy, so the global multiplier holds this value only while this boss exists.
    /// </summary>
    [SerializeField] private int mythicDamageMultiplier=2;

    [Header("Speed")]
    [SerializeField, BoxGroup("Boss speedMovement")] private float speedMovement = 30;

    #region Inspector x Variables
    
    /// <summary>
    /// Chooses the west health values and changes several waves: absorb souls come in two half-size
    /// rounds, side-soul spawners are shuffled and their souls sped up, and the platform state adds
    /// left and right damage zones.
    /// </summary>
    [SerializeField] private bool west;
    #region Healths
    /// <summary>
    /// Health per side and difficulty, picked in Spawn from GameManager._difficulty unless the boss
    /// difficulty is Mythic.
    /// </summary>
    [SerializeField]
    private int eastEasyHealth;
    [SerializeField]
    private int eastNormalHealth;
    [SerializeField]
    private int eastHardHealth;
    [SerializeField]
    private int westEasyHealth;
    [SerializeField]
    private int westNormalHealth;
    [SerializeField]
    private int westHardHealth;
    #endregion
    #region Variables Jefe

    /// <summary>
    /// The path methods set the sign of this transform's x scale to face the walking direction and
    /// keep its magnitude.
    /// </summary>
    [SerializeField]
    private SpriteRenderer spriteRenderer;
    /// <summary>
    /// Driven through the integer parameter cached in AnimatorStatus, both directly and through
    /// SetIntAndWait.
    /// </summary>
    [SerializeField]
    private Animator anim;
    
    #endregion

    #region Feedbacks

    [SerializeField, BoxGroup("Boss Feedbacks")]
    private MMFeedbacks deathFeedbacks;
    [SerializeField, BoxGroup("Boss Feedbacks")]
    private MMFeedbacks walkingToIdleFeedBack;
    [SerializeField, BoxGroup("Boss Feedbacks")]
    private MMFeedbacks idleToWalkingFeedBack;
    [SerializeField, BoxGroup("Boss Feedbacks")]
    private MMFeedbacks attackToIdleFeedBack;
    [SerializeField, BoxGroup("Boss Feedbacks")]
    private MMFeedbacks idleToAttackFeedBack;
    
    /// <summary>
    /// The right and left particle feedbacks play on the side away from the boss in both side-soul
    /// states. With the boss left of the room centre, the right one plays.
    /// </summary>
    [SerializeField, BoxGroup("Boss Feedbacks")]
    private MMFeedbacks particleFeedBackSideSoulsRight;
    [SerializeField, BoxGroup("Boss Feedbacks")]
    private MMFeedbacks particleFeedBackSideSoulsLeft;
    [SerializeField, BoxGroup("Boss Feedbacks")]
    private MMFeedbacks particleFeedBackPlatforms;
    /// <summary>
    /// Played at each path corner in MoveAlongPath, in the same step that fires the Mythic corner
    /// shots.
    /// </summary>
    [SerializeField, BoxGroup("Boss Feedbacks")]
    private MMFeedbacks cornerFeedbacks;
    [SerializeField, BoxGroup("Boss Feedbacks")]
    private MMFeedbacks patrolFeedBack;
    [SerializeField, BoxGroup("Boss Feedbacks")]
    private MMFeedbacks spawnFeedBack;

    #endregion

    #region Paths

    /// <summary>
    /// Each path transform needs at least three children. MoveAlongPath walks to child 0, snaps to
    /// child 1 after the corner, then walks to child 2.
    /// </summary>
    [SerializeField, BoxGroup("Boss Paths")]
    private Transform fromFloorToLeftWall;
    [SerializeField, BoxGroup("Boss Paths")]
    private Transform fromFloorToRightWall;
    [SerializeField, BoxGroup("Boss Paths")]
    private Transform fromLeftWallToCeil;
    [SerializeField, BoxGroup("Boss Paths")]
    private Transform fromRightWallToCeil;
    [SerializeField, BoxGroup("Boss Paths")]
    private Transform fromCeilToLeftWall;
    [SerializeField, BoxGroup("Boss Paths")]
    private Transform fromCeilToRightWall;
    [SerializeField, BoxGroup("Boss Paths")]
    private Transform fromLeftWallToFloor;
    [SerializeField, BoxGroup("Boss Paths")]
    private Transform fromRightWallToFloor;

    #endregion

    #endregion
    #region Variables

    /// <summary>
    /// Position in _eyeOrder of the buoy that is lit now. It is reset to 0 when the Mythic laser
    /// state starts and advanced by EyeHit.
    /// </summary>
    private int _currentEyeIndex;

    /// <summary>
    /// Set by EyeHit once the last buoy in the order has been hit. It ends the back-and-forth
    /// sweeping in LasersBossRushState.
    /// </summary>
    private bool _lasersDone;

    /// <summary>
    /// Hashed once so that every SetInteger and SetIntAndWait call uses the integer id instead of
    /// the parameter name.
    /// </summary>
    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    private Rigidbody2D _rigidbody2D;

    /// <summary>
    /// Count of souls on screen, shared by the absorb and side-soul states. Each spawn raises it,
    /// and a finished tween or the soul's Health death lowers it. Each state waits for it to reach
    /// zero before winding down and then resets it.
    /// </summary>
    private int _soulsAlive;

    /// <summary>
    /// Holds the draw being tested in the shuffle loop until it passes the repeat check and is
    /// copied into result.
    /// </summary>
    private int _random; //Para el shuffle feedback

    #endregion
    #region Enums

    /// <summary>
    /// Values are powers of two, so several states can be combined in the normalStates and
    /// hardModeStates masks. Start tests each value against the mask with a bitwise and.
    /// </summary>
    [System.Flags]
    private enum State
    {
        AbsorbSouls = 1,
        SideSouls = 2,
        SoulProjectiles = 4,
        Platforms = 8,
        Lasers = 16,
    }


    /// <summary>
    /// Also powers of two, although the code assigns only one corner at a time.
    /// </summary>
    [System.Flags] 
    private enum StateCorner
    {
        LeftUp = 1,
        LeftDown = 2,
        RightUp = 4,
        RightDown = 8,
    }

    #endregion
    #region Unity Callbacks

    /// <summary>
    /// Mask of states used when hardMode is off; hardModeStates replaces it when hardMode is on.
    /// Only states in the active mask get a counter in Start.
    /// </summary>
    [Header("Settings")]
    [SerializeField, BoxGroup("Boss Settings"), EnumFlags] private State normalStates;

    /// <summary>
    /// Besides picking the state mask, this flag is passed to every platform spawner as HardMode,
    /// adds the ceiling damage zone in PlatformsState and routes death through DeathHardMode.
    /// </summary>
    [Header("Hard Mode")]
    [SerializeField, BoxGroup("Boss Settings")] private bool hardMode;
    [SerializeField, BoxGroup("Boss Settings"), EnumFlags] private State hardModeStates;

    /// <summary>
    /// Any value that parses as a State makes NextState return that state every time and skip the
    /// counters. The NONE entry added by StatesValues is not a State name, so it leaves the normal
    /// choice in place.
    /// </summary>
    [Header("Debug")] 
    [SerializeField, BoxGroup("Boss Settings"), Dropdown("StatesValues")] private string forceState;

    /// <summary>
    /// Its x position splits the room into halves. States and path methods compare the boss or the
    /// king against it to choose a side, wall or sweep direction.
    /// </summary>
    [Header("References")] 
    [SerializeField, BoxGroup("Boss Settings")]
    private Transform roomCenter;

    #region CornerShot
    /// <summary>
    /// Spawn points for BossRushCornerShot, one for each StateCorner value.
    /// </summary>
    [Header("CornerShotRef")]
    [SerializeField,  BoxGroup("Corner Shot Ref.")]
    private Transform leftUp;
    [SerializeField,  BoxGroup("Corner Shot Ref.")]
    private Transform leftDown;
    [SerializeField,  BoxGroup("Corner Shot Ref.")]
    private Transform rightUp;
    [SerializeField,  BoxGroup("Corner Shot Ref.")]
    private Transform rightDown;

    #endregion


    //NORMAL STATE VARIABLES SETTINGS
    #region Absorb Souls State

    [Header("Settings")] 
    [SerializeField, Label("Spawner Rotate Speed"), BoxGroup("Absorb Souls State")]
    private float absorbSoulsSpawnerRotateSpeed;

    /// <summary>
    /// Seconds between consecutive souls in one wave. The first soul of each wave spawns without
    /// waiting.
    /// </summary>
    [SerializeField, Label("Spawn Time Between"), BoxGroup("Absorb Souls State")]
    private float absorbSoulsSpawnTimeBetween;

    /// <summary>
    /// Souls per wave. In west it is halved with integer division into two waves, so 7 gives two
    /// waves of 3 and six souls in all.
    /// </summary>
    [SerializeField, Label("Souls Spawn Amount"), BoxGroup("Absorb Souls State")]
    private int absorbSoulsSpawnAmount;

    [SerializeField, Label("Souls Rotate Speed"), BoxGroup("Absorb Souls State")]
    private float absorbSoulsRotateSpeed;

    /// <summary>
    /// Units per second of each soul's tween toward the pivot. The same number minus one is also
    /// the seconds before that tween is sped up fivefold.
    /// </summary>
    [SerializeField, Label("Souls To Mouth Speed"), BoxGroup("Absorb Souls State")]
    private float absorbSoulsToMouthSpeed;

    /// <summary>
    /// Seconds the first west wave spins before the spins are restarted from a second reading of
    /// the king's position and the second wave spawns.
    /// </summary>
    [SerializeField, Label("Time Absorbing in West"), BoxGroup("Absorb Souls State")]
    private float absorbSoulsTimeInWest;

    [Header("Prefabs")]
    [SerializeField, Label("Soft Soul Prefab"), BoxGroup("Absorb Souls State")]
    private GameObject absorbSoulsSoftSoulPrefab;
    [SerializeField, Label("Hard Soul Prefab"), BoxGroup("Absorb Souls State")]
    private GameObject absorbSoulsHardSoulPrefab;

    [Header("References")]
    [SerializeField, Label("Boss Position"), BoxGroup("Absorb Souls State")]
    private Transform absorbSoulsBossPosition;
    [SerializeField, Label("Souls Spawner"), BoxGroup("Absorb Souls State")]
    private Transform absorbSoulsSpawner;
    /// <summary>
    /// The spawner's parent spins one way and this pivot spins the other way. Souls start at the
    /// spawner and are then reparented here, so they ride this spin while moving toward its centre.
    /// </summary>
    [SerializeField, Label("Souls Pivot"), BoxGroup("Absorb Souls State")]
    private Transform absorbSoulsPivot;
    [SerializeField, Label("Black Mass Rotation"), BoxGroup("Absorb Souls State")]
    private GameObject blackMassRotationPrefab;

    [Header("Feedbacks")]
    [SerializeField, Label("Spawn Soul Feedbacks"),BoxGroup("Absorb Souls State")]
    private MMFeedbacks absorbSoulsSpawnFeedbacks;

    #endregion

    #region Side Souls State

    [Header("Settings")]
    [SerializeField, Label("Time Before Spawning"), BoxGroup("Side Souls State")] private float sideSoulsTimeBeforeSpawning;
    
    /// <summary>
    /// This wall and the left one are slid 3 units out on the side away from the boss during side
    /// souls and Mythic soul projectiles. They slide back before being hidden.
    /// </summary>
    [SerializeField, BoxGroup("Side Souls State")] private Transform lasersDamageSideR;

    [SerializeField, BoxGroup("Side Souls State")] private Transform lasersDamageSideL;
    [SerializeField, Label("Spawning Duration"), BoxGroup("Side Souls State")] private float sideSoulsSpawningDuration;
    /// <summary>
    /// Time-scale factor applied to west side-soul tweens 2.5 seconds after each soul spawns.
    /// </summary>
    [SerializeField, Label("Souls Speed Hard Mode"), BoxGroup("Side Souls State")] private float speedMultiplier;

    [Header("Prefabs")]
    [SerializeField, Label("Soft Soul Prefab"), BoxGroup("Side Souls State")]
    private GameObject sideSoulsSoftSoulPrefab;
    [SerializeField, Label("Hard Soul Prefab"), BoxGroup("Side Souls State")]
    private GameObject sideSoulsHardSoulPrefab;

    [Header("References")]
    [SerializeField, Label("Right Boss Path"), BoxGroup("Side Souls State")]
    private Transform sideSoulsRightBossPath;
    /// <summary>
    /// Each root's children need WastelandBossSoulSpawnerConfig to spawn souls. For the west
    /// shuffle a root also needs at least 12 children, because RandomizeSideSouls indexes children
    /// 0 to 11.
    /// </summary>
    [SerializeField, Label("Left Souls Spawners Root"), BoxGroup("Side Souls State")]
    private Transform sideSoulsLeftSpawners;
    [SerializeField, Label("Right Souls Spawners Root"), BoxGroup("Side Souls State")]
    private Transform sideSoulsRightSpawners;

    [Header("Feedbacks")]
    [SerializeField, Label("Spawn Soul Feedbacks"), BoxGroup("Side Souls State")]
    private MMFeedbacks sideSoulsSpawnFeedbacks;

    #endregion

    #region Soul Projectiles State

    [Header("Settings")]
    [SerializeField, Label("Time Before First Shot"), BoxGroup("Soul Projectiles State")]
    private float soulProjectilesTimeFirstShot;
    [SerializeField, Label("Time Between Shots"), BoxGroup("Soul Projectiles State")]
    private float soulProjectilesTimeBetweenShots;
    /// <summary>
    /// A float compared against an integer counter, so 3 fires three shots and 3.5 fires four (i
    /// from 0 to 3).
    /// </summary>
    [SerializeField, Label("Shot Amount"), BoxGroup("Soul Projectiles State")]
    private float soulProjectilesShotAmount;

    [Header("Prefabs")]
    [SerializeField, Label("Projectile Prefab"), BoxGroup("Soul Projectiles State")]
    private GameObject soulProjectilesPrefab;

    [Header("Prefabs")]
    [SerializeField, Label("BlackMassCharge Prefab"), BoxGroup("Soul Projectiles State")]
    private GameObject blackMassChargePrefab;

    [Header("References")]
    [SerializeField, Label("Boss Position"), BoxGroup("Soul Projectiles State")]
    private Transform soulProjectilesBossPosition; //Esto para que tira los patitos
    [SerializeField, Label("Spawner Shot Spawner"), BoxGroup("Soul Projectiles State")]
    private Transform soulProjectilesShotSpawner; //Esto es lo que dispara

    [Header("Feedbacks")]
    [SerializeField, Label("Shot Feedbacks"),BoxGroup("Soul Projectiles State")]
    private MMFeedbacks soulProjectilesShotFeedbacks;

    #endregion

    #region Platform State

    [Header("Settings")]
    [SerializeField, Label("Spawning Duration"), BoxGroup("Platform State")]
    private float platformSpawningDuration;
    /// <summary>
    /// Delay before the floor, ceiling and side damage zones start moving 1.5 units into the room
    /// in PlatformsState and the Mythic projectile state.
    /// </summary>
    [SerializeField, Label("Wait Before Damage Floor"), BoxGroup("Platform State")]
    private float platformWaitBeforeDamageFloor;

    [Header("References")]
    [SerializeField, Label("Boss Position"), BoxGroup("Platform State")]
    private Transform platformBossPosition;
    [SerializeField, Label("Damage Floor"), BoxGroup("Platform State")]
    private Transform platformDamageFloor;
    [SerializeField, Label("Damage Ceil"), BoxGroup("Platform State")]
    private Transform platformDamageCeil;
    [SerializeField, Label("Damage Left"), BoxGroup("Platform State")]
    private Transform platformDamageLeft;
    [SerializeField, Label("Damage Right"), BoxGroup("Platform State")]
    private Transform platformDamageRight;
    /// <summary>
    /// Spawners started by PlatformsState; the Mythic root replaces it under Mythic difficulty.
    /// They are collected with GetComponentsInChildren, so nested spawners count too.
    /// </summary>
    [SerializeField, Label("Spawners Root"), BoxGroup("Platform State")]
    private Transform platformSpawners;
    [SerializeField, Label("Spawners Root Mythic"), BoxGroup("Platform State")]
    private Transform platformSpawnersMythic;
    /// <summary>
    /// Used only by SoulProjectilesStateBossRush. The root named from the right runs when the boss
    /// is left of centre, and this one runs otherwise.
    /// </summary>
    [SerializeField, Label("Spawners Root Horizontal From Left"), BoxGroup("Platform State")]
    private Transform platformSpawnersHorizontalFromLeft;
    [SerializeField, Label("Spawners Root Horizontal From Right"), BoxGroup("Platform State")]
    private Transform platformSpawnersHorizontalFromRight;
    
    

    [Header("Feedbacks")]
    [SerializeField, Label("Spawn Platform"), BoxGroup("Platform State")]
    private MMFeedbacks platformSpawnFeedbacks;

    #endregion

    #region Lasers State

    /// <summary>
    /// Number of moving-laser sweeps in LasersState. The Mythic variant ignores it and sweeps until
    /// every buoy has been hit.
    /// </summary>
    [Header("Settings")]
    [SerializeField, Label("Cycles Amount"), BoxGroup("Lasers State")]
    private int lasersCyclesAmount;

    [SerializeField, Label("Time Between Cycles"), BoxGroup("Lasers State")]
    private float lasersTimeBetweenCycles;

    /// <summary>
    /// Seconds between spawning the buoys and lowering the moving laser in each LasersState cycle.
    /// </summary>
    [SerializeField, Label("Time Before Laser Active"), BoxGroup("Lasers State")]
    private float lasersTimeBeforeActive;
    /// <summary>
    /// Delay set on each sweep tween, so the lowered laser holds still this long before it moves.
    /// </summary>
    [SerializeField, Label("Time Before Laser Move"), BoxGroup("Lasers State")]
    private float laserTimeBeforeMove;

    /// <summary>
    /// Units per second of the moving laser. The Mythic variant doubles it.
    /// </summary>
    [SerializeField, Label("Laser Move Speed"), BoxGroup("Lasers State")]
    private float lasersMoveSpeed;

    /// <summary>
    /// The buoy is a Health so that its OnHit event can switch lasers off or advance the Mythic
    /// buoy sequence.
    /// </summary>
    [Header("Prefabs")]
    [SerializeField, Label("Buoy Prefab"), BoxGroup("Lasers State")]
    private Health lasersBuoyPrefab;

    [Header("References")]
    [SerializeField, Label("Left Laser"), BoxGroup("Lasers State")]
    private Transform lasersBossPosition;
    [SerializeField, Label("lasersLeft"), BoxGroup("Lasers State")]
    private WastelandBossLaserController lasersLeft; //Left es la entrada al fondo , Right la salida
    [SerializeField, Label("lasersLeftAnim"), BoxGroup("Lasers State")]
    private Animator lasersLeftAnim;

    [SerializeField, Label("lasersRight"), BoxGroup("Lasers State")]
    private WastelandBossLaserController lasersRight;

    [SerializeField, Label("lasersRightAnim"), BoxGroup("Lasers State")]
    private Animator lasersRightAnim;
    [SerializeField, Label("Moving Laser"), BoxGroup("Lasers State")]
    private WastelandBossLaserController lasersMoving;

    /// <summary>
    /// A sweep places the laser at one limit, lowers it 4.5 units over half a second, and then
    /// tweens it along x to the other limit's x.
    /// </summary>
    [SerializeField, Label("Moving Laser Left Limit"), BoxGroup("Lasers State")]
    private Transform lasersMovingLeftLimit;

    [SerializeField, Label("Moving Laser Right Limit"), BoxGroup("Lasers State")]
    private Transform lasersMovingRightLimit;

    /// <summary>
    /// One buoy is placed at each child. LasersState wires hit handlers to the first three buoys
    /// only, and the Mythic state needs exactly five children to match _eyeOrder.
    /// </summary>
    [SerializeField, Label("Buoys Spawners Root"), BoxGroup("Lasers State")]
    private Transform lasersBuoysSpawnersRoot;

    [SerializeField, Label("Damage Floor"), BoxGroup("Lasers State")]
    private Transform lasersDamageFloor;

    [SerializeField, Label("Damage Ceil"), BoxGroup("Lasers State")]
    private Transform lasersDamageCeil;

    [Header("Feedbacks")]
    [SerializeField, Label("Spawn Laser"), BoxGroup("Lasers State")]
    private MMFeedbacks laserSpawnFeedbacks;

    #endregion

    #endregion

    #region Unity Callbacks

    /// <summary>
    /// In boss rush scenes this subscribes KingDeath to the king's death so the run can be scored.
    /// OnDestroy removes the handler again.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        _rigidbody2D = GetComponent<Rigidbody2D>();

        if (LevelManager.Instance.IsBossRushScene) {
            KingVariables._health.OnDeath += KingDeath;
        }
    }


    //SET THE INITIAL PARAMATERS ACCORDING TO THE BOSS DIFFICULTY AND KING HIT POINTS
    protected override void Start() {
        base.Start();
        
        
        // The raised multiplier stays in GameManager for the whole fight and is reset to 1 only in
        // OnDestroy.
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) {
            GameManager.Instance.enemyDamageMultiplier = mythicDamageMultiplier;
        }
        
        // Each State value is kept only if it shares a bit with the active mask. For example,
        // normalStates = SideSouls | Platforms (10) keeps SideSouls (2 & 10 = 2) and drops
        // AbsorbSouls (1 & 10 = 0).
        foreach (var state in System.Enum.GetValues(typeof(State))) {
            if (hardMode && (((State) state) & hardModeStates) != 0) {
                _stateCounter[(State) state] = 0;
            } else if (!hardMode && (((State) state) & normalStates) != 0) {
                _stateCounter[(State) state] = 0;
            }
        }

        // Spawn runs the intro and then starts StatesLoop itself, so Start does not wait for it.
        StartCoroutine(Spawn());
    }
    
    /// <summary>
    /// Returns unless the king's health is at or below zero when the event fires. It then reports
    /// to BossRushManager how much of the boss's health was left, as a percentage.
    /// </summary>
    private void KingDeath()
    {
        if (KingVariables._health.CurrentHealth > 0)
            return;

        float percent;

        // With a DamagepopupMinimumHealth set, the percentage is measured against that share of
        // maximum health. For minimum 1000, base 2000, maximum 4000 and current 3500, the share is
        // 2000 and the damage taken is 500, giving (2000 - 500) / 2000 * 100 = 75.
        if (health.DamagepopupMinimumHealth > 0)
        {
            percent = (float)((float)health.DamagepopupMinimumHealth / (float)health.BaseHealth * (float)health.MaximumHealth - (float)(health.MaximumHealth - health.CurrentHealth)) / (float)((float)health.DamagepopupMinimumHealth / (float)health.BaseHealth * (float)health.MaximumHealth) * 100;
        }
        else
        {
            // Otherwise this is plain remaining health: 3000 of 4000 gives 75.
            percent = (float)health.CurrentHealth / (float)health.MaximumHealth * 100f;
        }

        Debug.Log("BOSS PERCENT: " + percent.ToString());
        BossRushManager.Instance.KingDefeated(percent);
    }

    /// <summary>
    /// Unsubscribes so that the king's death event no longer calls a destroyed boss, and restores
    /// the damage multiplier raised in Start.
    /// </summary>
    private void OnDestroy() {
        if (KingVariables._health != null) {
            KingVariables._health.OnDeath -= KingDeath;
        }
        
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) {
            GameManager.Instance.enemyDamageMultiplier = 1;
        }
    }

    #endregion

    #region Main States Coroutines

    /// <summary>
    /// Plays the intro feedbacks and stores the scene as an entry point. It sets the level to
    /// reload on player death and forbids the dark portal until a death routine reverses both. It
    /// then sets boss health before a fixed 9.25-second wait that precedes the first attack.
    /// </summary>
    private IEnumerator Spawn() {
        spawnFeedBack?.PlayFeedbacks();
        patrolFeedBack?.PlayFeedbacks();
        LevelManager.Instance.ReloadLevelOnPlayerDeath = true;
        LevelManager.Instance.DarkPortalAllowed = false;
        GameManager.Instance.StorePointsOfEntry(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, 3, Character.FacingDirections.Right);
        
        //SETS THE KING`S CURRENT HEALTH TO THAT ONE AT THE START OF THE LEVEL


        if (!LevelManager.Instance.IsBossRushScene)
        {
            
            // Outside boss rush, the player's saved current health is reset to full at 30 per
            // heart, so 4 hearts saves 120.
            int playerMaximumHealth = ESAsync.Load("nHearts", 0) * 30;
            ESAsync.Save("currentHealth", playerMaximumHealth);
        }

        // Mythic ignores side and difficulty. Otherwise the west or east value for the difficulty
        // is used. Initial, maximum and current health are always set together so that the boss
        // starts full; a difficulty outside the three cases leaves the health as configured.
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) {
            health.InitialHealth = bossRushHealth;
            health.MaximumHealth = bossRushHealth;
            health.CurrentHealth = bossRushHealth;
        } else {
            //BOSS HEALTH FOR WEST AND EAST SIDE
            switch (GameManager.Instance._difficulty) {
                case Difficulty.Easy:
                    if (west) {
                        health.InitialHealth = westEasyHealth;
                        health.MaximumHealth = westEasyHealth;
                        health.CurrentHealth = westEasyHealth;
                    } else {
                        health.InitialHealth = eastEasyHealth;
                        health.MaximumHealth = eastEasyHealth;
                        health.CurrentHealth = eastEasyHealth;
                    }

                    break;
                case Difficulty.Normal:
                    if (west) {
                        health.InitialHealth = westNormalHealth;
                        health.MaximumHealth = westNormalHealth;
                        health.CurrentHealth = westNormalHealth;
                    } else {
                        health.InitialHealth = eastNormalHealth;
                        health.MaximumHealth = eastNormalHealth;
                        health.CurrentHealth = eastNormalHealth;
                    }

                    break;
                case Difficulty.Hard:
                    if (west) {
                        health.InitialHealth = westHardHealth;
                        health.MaximumHealth = westHardHealth;
                        health.CurrentHealth = westHardHealth;
                    } else {
                        health.InitialHealth = eastHardHealth;
                        health.MaximumHealth = eastHardHealth;
                        health.CurrentHealth = eastHardHealth;
                    }

                    break;
            }
        }
        
        yield return new WaitForSeconds(9.25f);
        StartCoroutine(StatesLoop());
    }

    /// <summary>
    /// Each state coroutine is awaited to completion, so death is noticed only between states and
    /// the boss finishes its current attack first. If the component is disabled the loop also
    /// stops, and then no death sequence runs.
    /// </summary>
    private IEnumerator StatesLoop() {
        do {
            switch (NextState()) {
                case State.AbsorbSouls:
                    yield return StartCoroutine(AbsorbSoulsState());
                    break;
                case State.SideSouls:
                    yield return StartCoroutine(SideSoulsState());
                    break;
                // Only projectiles and lasers have separate Mythic coroutines; the other states
                // branch on difficulty inside themselves.
                case State.SoulProjectiles: {
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) {
                        yield return StartCoroutine(SoulProjectilesStateBossRush());
                    } else {
                        yield return StartCoroutine(SoulProjectilesState());
                    }
                    break;
                }
                case State.Platforms:
                    yield return StartCoroutine(PlatformsState());
                    break;
                case State.Lasers: {
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) {
                        yield return StartCoroutine(LasersBossRushState());
                    } else {
                        yield return StartCoroutine(LasersState());
                    }
                    break;
                }

                default:
                    // Waits one frame, so a value that matches no case cannot spin the loop
                    // without yielding.
                    yield return null;
                    break;
            }
        } while (isActiveAndEnabled && health.IsAlive);

        // With hardMode the boss dies in place through DeathHardMode, without the walk that Death
        // makes first.
        if (isActiveAndEnabled && !health.IsAlive) {
            if (hardMode) {
                yield return DeathHardMode();
            } else {
                yield return Death();
            }
        }
    }

    #endregion

    #region Individual States Coroutines

    /// <summary>
    /// Walks to the floor and spins a spawner and a pivot in opposite directions. It spawns souls
    /// that home in on the pivot and waits until every soul has been absorbed or killed.
    /// </summary>
    private IEnumerator AbsorbSoulsState() {
        yield return BossMovePath(State.AbsorbSouls);
        _currentState = State.AbsorbSouls;
        idleToAttackFeedBack?.PlayFeedbacks();

        // Under Mythic a floor damage zone also rises 1.5 units over 2 seconds after a 2-second
        // delay, and it is lowered and hidden at the end of the state.
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) {
            platformSpawnFeedbacks?.PlayFeedbacks();
            
            platformDamageFloor.gameObject.SetActive(true);
            platformDamageFloor.DOMoveY(platformDamageFloor.position.y + 1.5f, 2f)
                .SetDelay(2f);
        }

        yield return StartCoroutine(
            anim.SetIntAndWait(0, AnimatorStatus, 3));

        var blackMass = Instantiate(blackMassRotationPrefab, absorbSoulsPivot.position, Quaternion.identity);
        // True when the king is left of the boss. It sets the black mass's facing and both spin
        // directions: with the king on the left, the spawner parent turns -360 and the pivot +360,
        // endlessly.
        var kingSideLeft = KingVariables._theKing.transform.position.x < transform.position.x;
        blackMass.GetComponent<Animator>().SetBool("IsRight", !kingSideLeft);

        // Both rotations are reset to identity so every run starts its linear, endlessly looping
        // spins (SetLoops(-1)) from the same angle.
        absorbSoulsSpawner.parent.rotation = Quaternion.identity;
        absorbSoulsPivot.rotation = Quaternion.identity;
        var soulsSpawnerTweener = absorbSoulsSpawner.parent
            .DORotate(new Vector3(0, 0, kingSideLeft ? -360 : 360), absorbSoulsSpawnerRotateSpeed, RotateMode.FastBeyond360)
            .SetEase(Ease.Linear)
            .SetSpeedBased()
            .SetLoops(-1);
        var soulsPivotTweener = absorbSoulsPivot
            .DORotate(new Vector3(0, 0, kingSideLeft ? 360 : -360), absorbSoulsRotateSpeed, RotateMode.FastBeyond360)
            .SetEase(Ease.Linear)
            .SetSpeedBased()
            .SetLoops(-1);

        absorbSoulsSpawnFeedbacks?.PlayFeedbacks();
        // In west only half the souls spawn here, for example 3 of 7, and the rest come in the
        // second wave.
        for (var i = 0; i < (west ? absorbSoulsSpawnAmount / 2 : absorbSoulsSpawnAmount); i++) {
            if (i > 0) {
                yield return new WaitForSeconds(absorbSoulsSpawnTimeBetween);
            }

            // The soul is created under the spawner to take its position, flipped 180 degrees when
            // the king is on the left, and then moved under the pivot, so it follows the pivot's
            // spin while DOLocalMove pulls its local position to zero.
            var soul = Instantiate(absorbSoulsSoftSoulPrefab, absorbSoulsSpawner.position, Quaternion.identity, absorbSoulsSpawner).transform;
            soul.localRotation = kingSideLeft ? Quaternion.AngleAxis(180, Vector3.forward) : Quaternion.identity;
            soul.parent = absorbSoulsPivot;
            var soulTweener = soul.DOLocalMove(Vector3.zero, absorbSoulsToMouthSpeed, false)
                .SetSpeedBased();
            // On arrival the soul plays its own feedback, is destroyed and lowers the live count.
            soulTweener.onComplete += () => {
                soul.GetComponentInChildren<MMFeedbacks>().PlayFeedbacks();
                Destroy(soul.gameObject);
                _soulsAlive--;
            };

            // After absorbSoulsToMouthSpeed - 1 seconds the tween runs five times faster; with a
            // speed of 4 that happens 3 seconds after spawning.
            StartCoroutine(AccelerateAlma(soulTweener, absorbSoulsToMouthSpeed - 1, 5));

            // A soul with Health also lowers the count when killed, so the wait below can end
            // before every tween finishes.
            if (soul.TryGetComponent<Health>(out var soulHealth)) {
                soulHealth.OnDeath += () => { _soulsAlive--; };
            }

            _soulsAlive++;
        }

        // Declared outside the west block so the cleanup below can kill the second-wave spins.
        Tweener soulsSpawnerTweenerWest = null, soulsPivotTweenerWest = null;
        
        if (west)
        {
            // In west the first spins are killed after absorbSoulsTimeInWest, both rotations are
            // reset, and new spins start with directions chosen from the king's new position in
            // the same way as the first wave.
            yield return new WaitForSeconds(absorbSoulsTimeInWest);
            soulsSpawnerTweener.Kill(false);
            soulsPivotTweener.Kill(false);
            var kingSideLeftWest = KingVariables._theKing.transform.position.x > transform.position.x;
            if (kingSideLeft != kingSideLeftWest) {
                blackMass.GetComponent<Animator>().SetTrigger("ChangeDir");
            }
            
            absorbSoulsSpawner.parent.rotation = Quaternion.identity;
            absorbSoulsPivot.rotation = Quaternion.identity;
            soulsSpawnerTweenerWest = absorbSoulsSpawner.parent
                .DORotate(new Vector3(0, 0, kingSideLeftWest ? -360 : 360), absorbSoulsSpawnerRotateSpeed, RotateMode.FastBeyond360)
                .SetEase(Ease.Linear)
                .SetSpeedBased()
                .SetLoops(-1);
            soulsPivotTweenerWest = absorbSoulsPivot
                .DORotate(new Vector3(0, 0, kingSideLeftWest ? 360 : -360), absorbSoulsRotateSpeed, RotateMode.FastBeyond360)
                .SetEase(Ease.Linear)
                .SetSpeedBased()
                .SetLoops(-1);
            
            absorbSoulsSpawnFeedbacks?.PlayFeedbacks();
            for (var i = 0; i < absorbSoulsSpawnAmount / 2; i++) {
                if (i > 0) {
                    yield return new WaitForSeconds(absorbSoulsSpawnTimeBetween);
                }

                var soul = Instantiate(absorbSoulsSoftSoulPrefab, absorbSoulsSpawner.position, Quaternion.identity, absorbSoulsSpawner).transform;
                soul.localRotation = kingSideLeftWest ? Quaternion.AngleAxis(180, Vector3.forward) : Quaternion.identity;
                soul.parent = absorbSoulsPivot;
                var soulTweener = soul.DOLocalMove(Vector3.zero, absorbSoulsToMouthSpeed, false)
                    .SetSpeedBased();
                soulTweener.onComplete += () => {
                    soul.GetComponentInChildren<MMFeedbacks>().PlayFeedbacks();
                    Destroy(soul.gameObject);
                    _soulsAlive--;
                };
                
                StartCoroutine(AccelerateAlma(soulTweener, absorbSoulsToMouthSpeed - 1, 5));

                if (soul.TryGetComponent<Health>(out var soulHealth)) {
                    soulHealth.OnDeath += () => { _soulsAlive--; };
                }

                _soulsAlive++;
            }
        }
        
        // All spawning is over by this point, so the wait now tracks only absorption and kills.
        yield return new WaitWhile(() => _soulsAlive > 0);

        absorbSoulsSpawnFeedbacks?.StopFeedbacks();
        // Reset so the next state counts from zero, whatever value this one ended on.
        _soulsAlive = 0;
        blackMass.GetComponent<Animator>().SetTrigger("Destroy");
        // Only the spins still running are killed; in west the first pair was already killed
        // before the second wave.
        if(west) {
            soulsSpawnerTweenerWest.Kill(false);
            soulsPivotTweenerWest.Kill(false);
        }
        else {
            soulsSpawnerTweener.Kill(false);
            soulsPivotTweener.Kill(false);
        }
        
        
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) {
            platformSpawnFeedbacks?.PlayFeedbacks();
            
            platformDamageFloor.DOMoveY(platformDamageFloor.position.y - 1.5f, 1f)
                .OnComplete(() => platformDamageFloor.gameObject.SetActive(false));
        }
        
        idleToAttackFeedBack?.StopFeedbacks();
        attackToIdleFeedBack?.PlayFeedbacks();

        // The attack ends only after the animator has taken status 0.
        yield return StartCoroutine(
            anim.SetIntAndWait(0, AnimatorStatus, 0));
    }

    /// <summary>
    /// Waits the given number of seconds, then multiplies the tween's timeScale. With multiplier 5,
    /// a time scale of 1 becomes 5.
    /// </summary>
    private IEnumerator AccelerateAlma(Tweener alma, float absorbSoulsToMouthSpeed, float multiplicador) {
        yield return new WaitForSeconds(absorbSoulsToMouthSpeed);
        alma.timeScale *= multiplicador;
    }

    /// <summary>
    /// Walks to a wall and fires soul streams across the room from the spawner root on the side
    /// away from the boss. It waits for every soul to finish or die, then slides the damage wall
    /// back.
    /// </summary>
    private IEnumerator SideSoulsState() {
        yield return BossMovePath(State.SideSouls);
        _currentState = State.SideSouls;
        idleToAttackFeedBack?.PlayFeedbacks();
        anim.SetInteger(AnimatorStatus, 3);
        sideSoulsSpawnFeedbacks?.PlayFeedbacks();
        // With the boss left of centre, the right particles, right damage wall and right spawners
        // are used and their souls travel left; the other case mirrors this.
        if (transform.position.x < roomCenter.position.x) { 
            particleFeedBackSideSoulsRight?.PlayFeedbacks();

            lasersDamageSideR.gameObject.SetActive(true);
            lasersDamageSideR.DOMoveX(lasersDamageSideR.position.x + 3f, 2f).SetDelay(0.5f);
        } else {
            particleFeedBackSideSoulsLeft?.PlayFeedbacks();
   
            lasersDamageSideL.gameObject.SetActive(true);
            lasersDamageSideL.DOMoveX(lasersDamageSideL.position.x - 3f, 2f).SetDelay(0.5f);
        }
        yield return new WaitForSeconds(sideSoulsTimeBeforeSpawning);
     
        // The handles are kept so each spawner loop can be stopped after the spawning duration,
        // because StartSideSpawner ends by itself only when this component is disabled.
        var spawnerCoroutines = new List<Coroutine>();
        if (transform.position.x < roomCenter.position.x) {
                // In west the shuffle coroutine runs alongside the spawners. Its first shuffle
                // happens synchronously inside StartCoroutine, before any spawner starts.
                if(west)
                {
                    StartCoroutine(DeactivateSideSouls(sideSoulsRightSpawners));
                    yield return new WaitForSeconds(0.1f);
                }
                // Only children that carry a spawner config start a loop. Passing toRight false
                // sends souls leftwards from the right-hand root.
                foreach (Transform o in sideSoulsRightSpawners) {
                    if (o.TryGetComponent<WastelandBossSoulSpawnerConfig>(out var spawner)) {
                        spawnerCoroutines.Add(StartCoroutine(StartSideSpawner(spawner, false)));
                    }
                }
            
        }else {
                if(west)
                {
                    StartCoroutine(DeactivateSideSouls(sideSoulsLeftSpawners));
                    yield return null;
                }
                foreach (Transform o in sideSoulsLeftSpawners) {
                    if (o.TryGetComponent<WastelandBossSoulSpawnerConfig>(out var spawner)) {
                        spawnerCoroutines.Add(StartCoroutine(StartSideSpawner(spawner, true)));
                    }
                }
            
        }

        yield return new WaitForSeconds(sideSoulsSpawningDuration);
        
        foreach (var spawnerCoroutine in spawnerCoroutines) {
            StopCoroutine(spawnerCoroutine);
        }
        // Souls already in flight are allowed to finish before the state winds down.
        yield return new WaitWhile(() => _soulsAlive > 0);

        _soulsAlive = 0;
        sideSoulsSpawnFeedbacks?.StopFeedbacks();
        sideSoulsSpawnFeedbacks?.PlayFeedbacks();
        
        if (transform.position.x < roomCenter.position.x) { 
            
            lasersDamageSideR.DOMoveX(lasersDamageSideR.position.x - 3f, 2f).SetDelay(0.5f).onComplete +=()=>
                lasersDamageSideR.gameObject.SetActive(false);
        } else {
            lasersDamageSideL.DOMoveX(lasersDamageSideL.position.x + 3f, 2f).SetDelay(0.5f).onComplete += ()=>
                lasersDamageSideL.gameObject.SetActive(false);
        }
        
        sideSoulsSpawnFeedbacks?.StopFeedbacks();
        particleFeedBackSideSoulsLeft?.StopFeedbacks();
        particleFeedBackSideSoulsRight?.StopFeedbacks();
        
        idleToAttackFeedBack?.StopFeedbacks();
        attackToIdleFeedBack?.PlayFeedbacks();

        // This is not awaited; the fixed 2-second wait below ends the state instead.
        StartCoroutine(
            anim.SetIntAndWait(0, AnimatorStatus, 0));
        yield return new WaitForSeconds(2f);
    }

    //METODO PARA DESACTIVAR AL  AZAR 5 NUBES
    private IEnumerator DeactivateSideSouls(Transform side)
    {
       
                // Runs five shuffles two seconds apart, the first at once, so the pattern changes
                // at 0, 2, 4, 6 and 8 seconds and the coroutine ends at 10.
                for (var i = 0; i < 5; i++)
                {
                    RandomizeSideSouls(side);
                    yield return new WaitForSeconds(2);
                }
               
            
        
    }

    /// <summary>
    /// Chooses one of five three-spawner gaps and applies it to the first 12 children of the root.
    /// Outside Mythic the gap spawners are deactivated and every other child is reactivated. Under
    /// Mythic all children stay as they are and the gap spawners are made damageable instead.
    /// </summary>
    private void RandomizeSideSouls(Transform side)
    {
        // shuffle
       
            do
            {
                // Redraws until the pick differs from the previous one and, under Mythic, is not
                // 1, so the same gap never appears twice in a row.
                _random = Random.Range(0, 5);
                
            } while (_random == result | (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic && _random == 1)); //Shuffle del feedback con restriccion del mythic

            result = _random;

        // Pick 0 opens children 0 to 2, 1 opens 2 to 4, 2 opens 3 to 5, 3 opens 4 to 6, and 4, in
        // the final else, opens 7 to 9. Each other child up to 11 is put back to its normal state,
        // which undoes the previous pick.
        if (result == 0)
        {
            for (var i = 0; i < 12; i++)
            {
                if (i == 0 || i == 1 || i == 2) //Siempre que siga asi evitaria la cantidad de elementos del side
                {
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
                    {
                       side.GetChild(i).GetComponent<WastelandBossSoulSpawnerConfig>().IsDamageable = true;
                    }
                    else
                    {
                        side.GetChild(i).gameObject.SetActive(false);
                    }
                   
                }
                else
                {
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
                    {
                        side.GetChild(i).GetComponent<WastelandBossSoulSpawnerConfig>().IsDamageable = false;
                    }
                    else
                    {
                        side.GetChild(i).gameObject.SetActive(true);
                    }
                }
                  

            }
        }else if (result == 1)
        {
            for (var i = 0; i < 12; i++)
            {
                if (i == 2 || i == 3 || i == 4) {
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) {
                        side.GetChild(i).GetComponent<WastelandBossSoulSpawnerConfig>().IsDamageable = true;
                    } else {
                        side.GetChild(i).gameObject.SetActive(false);
                    }
                } else {
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) {
                        side.GetChild(i).GetComponent<WastelandBossSoulSpawnerConfig>().IsDamageable = false;
                    } else {
                        side.GetChild(i).gameObject.SetActive(true);
                    }
                }
            }
        }else if (result == 2)
        {
            for (var i = 0; i < 12; i++)
            {
                if (i == 3 || i == 4 || i == 5) {
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) {
                        side.GetChild(i).GetComponent<WastelandBossSoulSpawnerConfig>().IsDamageable = true;
                    } else {
                        side.GetChild(i).gameObject.SetActive(false);
                    }
                } else {
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) {
                        side.GetChild(i).GetComponent<WastelandBossSoulSpawnerConfig>().IsDamageable = false;
                    } else {
                        side.GetChild(i).gameObject.SetActive(true);
                    }
                }
            }
        }else if (result == 3)
        { 
            for (var i = 0; i < 12; i++)
            {
                if (i == 4 || i == 5 || i == 6) {
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) {
                        side.GetChild(i).GetComponent<WastelandBossSoulSpawnerConfig>().IsDamageable = true;
                    } else {
                        side.GetChild(i).gameObject.SetActive(false);
                    }
                } else {
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) {
                        side.GetChild(i).GetComponent<WastelandBossSoulSpawnerConfig>().IsDamageable = false;
                    } else {
                        side.GetChild(i).gameObject.SetActive(true);
                    }
                }
            }
        }
        else
        {
            for (var i = 0; i < 12; i++)
            {
                if (i == 7 || i == 8 || i == 9) {
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) {
                        side.GetChild(i).GetComponent<WastelandBossSoulSpawnerConfig>().IsDamageable = true;
                    } else {
                        side.GetChild(i).gameObject.SetActive(false);
                    }
                } else {
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) {
                        side.GetChild(i).GetComponent<WastelandBossSoulSpawnerConfig>().IsDamageable = false;
                    } else {
                        side.GetChild(i).gameObject.SetActive(true);
                    }
                }
            }
            
        }
    }

    /// <summary>
    /// Spawn loop for one spawner, stopped by SideSoulsState through StopCoroutine. In west an
    /// inactive spawner skips spawning but keeps its random timing, so it resumes when a later
    /// shuffle reactivates it.
    /// </summary>
    private IEnumerator StartSideSpawner(WastelandBossSoulSpawnerConfig soulSpawner, bool toRight) {
        do {
            if (!west || soulSpawner.gameObject.activeSelf) 
            {
            
                var soul = Instantiate(sideSoulsSoftSoulPrefab, soulSpawner.transform.position, Quaternion.identity)
                    .transform;

                // Damageable spawners switch the soul from its first child to its second and clear
                // its Health's Invulnerable flag.
                if (soulSpawner.IsDamageable) {
                    soul.GetChild(0).gameObject.SetActive(false);
                    soul.GetChild(1).gameObject.SetActive(true);
                    soul.GetComponent<Health>().Invulnerable = false;
                }
                // Souls that travel left are mirrored on x.
                if (!toRight) {
                    soul.localScale = new Vector3(soul.localScale.x * -1, soul.localScale.y, soul.localScale.z);
                }

                // The target x is the spawner's distance away in the travel direction; a spawner
                // at x = 10 with distance 30 moving left ends at -20.
                var finalPosition = toRight
                    ? soul.position.x + soulSpawner.distance
                    : soul.position.x - soulSpawner.distance;
                // A random speed within the spawner's range, in units per second, because the
                // tween is speed based.
                var speed = Random.Range(soulSpawner.soulSpeedRange.x, soulSpawner.soulSpeedRange.y);
                var tween = soul.DOMoveX(finalPosition, (speed), false)
                    .SetEase(Ease.Linear)
                    .SetSpeedBased();
                tween.onComplete += () => {
                    Destroy(soul.gameObject);
                    _soulsAlive--;
                };
                if (soul.TryGetComponent<Health>(out var soulHealth)) {
                    soulHealth.OnDeath += () => { _soulsAlive--; };
                }

                if (west) {
                    // speed - (speed - 2.5f) equals 2.5 for any speed, so each west soul speeds up
                    // by speedMultiplier 2.5 seconds after it spawns.
                    StartCoroutine(AccelerateAlma(tween, speed-(speed-2.5f),speedMultiplier));
                }

                _soulsAlive++;
                
            }
            

            // The next spawn comes after a random interval from the spawner's range, checked
            // against isActiveAndEnabled each time.
            yield return new WaitForSeconds(
                Random.Range(soulSpawner.spawnFrequencyRange.x, soulSpawner.spawnFrequencyRange.y));
        } while (isActiveAndEnabled);
    }
    

    /// <summary>
    /// Charges a black mass at the shot spawner, fires aimed projectiles one per interval, then
    /// destroys the charge and returns to idle.
    /// </summary>
    private IEnumerator SoulProjectilesState() {
        yield return BossMovePath(State.SoulProjectiles);
        _currentState = State.SoulProjectiles;
        idleToAttackFeedBack?.PlayFeedbacks();

        yield return StartCoroutine(
            anim.SetIntAndWait(0, AnimatorStatus, 3));

        var blackMass = Instantiate(blackMassChargePrefab, soulProjectilesShotSpawner.position, Quaternion.identity);

        yield return new WaitForSeconds(soulProjectilesTimeFirstShot);

        for (var i = 0; i < soulProjectilesShotAmount; i++) {
            // Angle from +x to the king, measured around z and re-read before each shot: a king
            // straight above the spawner gives 90, and one straight to the left gives 180.
            var angle = Vector3.SignedAngle(Vector3.right, (KingVariables._theKing.transform.position - soulProjectilesShotSpawner.position), Vector3.forward);
            Instantiate(soulProjectilesPrefab, soulProjectilesShotSpawner.position, Quaternion.AngleAxis(angle, Vector3.forward));
            soulProjectilesShotFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(soulProjectilesTimeBetweenShots);
        }

        blackMass.GetComponent<Animator>().SetTrigger("Destroy");

        idleToAttackFeedBack?.StopFeedbacks();
        attackToIdleFeedBack?.PlayFeedbacks();

        yield return StartCoroutine(
            anim.SetIntAndWait(0, AnimatorStatus, 0));
    }

    /// <summary>
    /// Mythic variant with no black mass. It raises floor and ceiling damage, slides both damage
    /// walls on the side away from the boss, and runs the horizontal platform spawners from that
    /// side for platformSpawningDuration.
    /// </summary>
    private IEnumerator SoulProjectilesStateBossRush() {
        yield return BossMovePath(State.SoulProjectiles);
        _currentState = State.SoulProjectiles;
        anim.SetInteger(AnimatorStatus, 3);

        platformDamageFloor.gameObject.SetActive(true);
        platformDamageFloor.DOMoveY(platformDamageFloor.position.y + 1.5f, 2f)
            .SetDelay(platformWaitBeforeDamageFloor);

        platformDamageCeil.gameObject.SetActive(true);
        platformDamageCeil.DOMoveY(platformDamageCeil.position.y - 1.5f, 2f)
            .SetDelay(platformWaitBeforeDamageFloor);

        if (transform.position.x < roomCenter.position.x) {
            particleFeedBackSideSoulsRight?.PlayFeedbacks();

            lasersDamageSideR.gameObject.SetActive(true);
            lasersDamageSideR.DOMoveX(lasersDamageSideR.position.x + 3f, 2f).SetDelay(0.5f);

            platformDamageRight.gameObject.SetActive(true);
            platformDamageRight.DOMoveX(platformDamageRight.position.x - 1.5f, 2f)
                .SetDelay(platformWaitBeforeDamageFloor);
        } else {
            particleFeedBackSideSoulsLeft?.PlayFeedbacks();

            lasersDamageSideL.gameObject.SetActive(true);
            lasersDamageSideL.DOMoveX(lasersDamageSideL.position.x - 3f, 2f).SetDelay(0.5f);

            platformDamageLeft.gameObject.SetActive(true);
            platformDamageLeft.DOMoveX(platformDamageLeft.position.x + 1.5f, 2f)
                .SetDelay(platformWaitBeforeDamageFloor);
        }

        // The spawners come from the side away from the boss: from the right when the boss is left
        // of centre.
        WastelandBossPlatformSpawnerConfig[] spawners;
        if (transform.position.x < roomCenter.position.x) {
            spawners = platformSpawnersHorizontalFromRight.GetComponentsInChildren<WastelandBossPlatformSpawnerConfig>();
        } else {
            spawners = platformSpawnersHorizontalFromLeft.GetComponentsInChildren<WastelandBossPlatformSpawnerConfig>();
        }

        // HardMode is set before DoWork so each spawner starts with the current mode.
        foreach (var spawner in spawners) {
            spawner.HardMode = hardMode;
            spawner.DoWork();
        }

        yield return new WaitForSeconds(platformSpawningDuration);

        foreach (var spawner in spawners) {
            spawner.StopWork();
        }

        // This variant retracts every zone without waiting for the spawners to stop working.
        platformDamageFloor.DOMoveY(platformDamageFloor.position.y - 1.5f, 1f).SetDelay(0.5f)
            .onComplete += () => platformDamageFloor.gameObject.SetActive(false);
        platformDamageCeil.DOMoveY(platformDamageCeil.position.y + 1.5f, 2f).SetDelay(0.5f)
            .onComplete += () => platformDamageCeil.gameObject.SetActive(false);

        if (transform.position.x < roomCenter.position.x) {
            lasersDamageSideR.DOMoveX(lasersDamageSideR.position.x - 3f, 2f).SetDelay(0.5f).onComplete +=()=>
                lasersDamageSideR.gameObject.SetActive(false);
            platformDamageRight.DOMoveX(platformDamageRight.position.x + 1.5f, 1f).SetDelay(0.5f).onComplete +=()=>
                platformDamageRight.gameObject.SetActive(false);
        } else {
            lasersDamageSideL.DOMoveX(lasersDamageSideL.position.x + 3f, 2f).SetDelay(0.5f).onComplete +=()=>
                lasersDamageSideL.gameObject.SetActive(false);
            platformDamageLeft.DOMoveX(platformDamageLeft.position.x - 1.5f, 1f).SetDelay(0.5f).onComplete +=()=>
                platformDamageLeft.gameObject.SetActive(false);
        }

        yield return StartCoroutine(
            anim.SetIntAndWait(0, AnimatorStatus, 0));
    }

    /// <summary>
    /// Raises damage zones around the room and runs the platform spawners for a fixed duration. It
    /// then retracts the zones and waits until every spawner reports it has stopped.
    /// </summary>
    private IEnumerator PlatformsState() {
        yield return BossMovePath(State.Platforms);
        _currentState = State.Platforms;
        idleToAttackFeedBack?.PlayFeedbacks();
        particleFeedBackPlatforms?.PlayFeedbacks();
        anim.SetInteger(AnimatorStatus, 3);

        platformSpawnFeedbacks?.PlayFeedbacks();

        platformDamageFloor.gameObject.SetActive(true);
        platformDamageFloor.DOMoveY(platformDamageFloor.position.y + 1.5f, 2f)
            .SetDelay(platformWaitBeforeDamageFloor);

        // Hard mode adds a ceiling zone moving down 1.5 units, and west adds left and right zones
        // moving inwards by the same amount.
        if (hardMode) {
            platformDamageCeil.gameObject.SetActive(true);
            platformDamageCeil.DOMoveY(platformDamageCeil.position.y - 1.5f, 2f)
                .SetDelay(platformWaitBeforeDamageFloor);
        }

        if (west) {
            platformDamageLeft.gameObject.SetActive(true);
            platformDamageLeft.DOMoveX(platformDamageLeft.position.x + 1.5f, 2f)
                .SetDelay(platformWaitBeforeDamageFloor);
            platformDamageRight.gameObject.SetActive(true);
            platformDamageRight.DOMoveX(platformDamageRight.position.x - 1.5f, 2f)
                .SetDelay(platformWaitBeforeDamageFloor);
        }

        var spawners = GameManager.Instance.BossDifficulty == BossDifficulty.Mythic ? platformSpawnersMythic.GetComponentsInChildren<WastelandBossPlatformSpawnerConfig>() : platformSpawners.GetComponentsInChildren<WastelandBossPlatformSpawnerConfig>();
        foreach (var spawner in spawners) {
            spawner.HardMode = hardMode;
            spawner.DoWork();
        }

        yield return new WaitForSeconds(platformSpawningDuration);

        foreach (var spawner in spawners) {
            spawner.StopWork();
        }

        platformSpawnFeedbacks?.PlayFeedbacks();
        platformDamageFloor.DOMoveY(platformDamageFloor.position.y - 1.5f, 1f).SetDelay(0.5f)
            .onComplete += () => platformDamageFloor.gameObject.SetActive(false);
        if (hardMode) {
            // The ceiling waits 4.5 seconds before retracting, against 0.5 for the floor.
            platformDamageCeil.DOMoveY(platformDamageCeil.position.y + 1.5f, 2f).SetDelay(4.5f)
                .onComplete += () => platformDamageCeil.gameObject.SetActive(false);
        }

        if (west) {
            platformDamageLeft.DOMoveX(platformDamageLeft.position.x - 1.5f, 1f).SetDelay(0.5f).onComplete +=()=>
                platformDamageLeft.gameObject.SetActive(false);
            platformDamageRight.DOMoveX(platformDamageRight.position.x + 1.5f, 1f).SetDelay(0.5f).onComplete +=()=>
                platformDamageRight.gameObject.SetActive(false);
        }


        // Checked one spawner at a time, which in total waits until none of them is working.
        foreach (var spawner in spawners) {
            yield return new WaitWhile(() => spawner.Working);
        }

        idleToAttackFeedBack?.StopFeedbacks();
        particleFeedBackPlatforms?.StopFeedbacks();
        attackToIdleFeedBack?.PlayFeedbacks();

        yield return StartCoroutine(
            anim.SetIntAndWait(0, AnimatorStatus, 0));
    }

    /// <summary>
    /// Raises floor and ceiling laser damage, then runs lasersCyclesAmount cycles. Each cycle turns
    /// the side lasers on, respawns missing buoys and sweeps the moving laser until it has passed
    /// the king or he is pressed against a wall.
    /// </summary>
    private IEnumerator LasersState() {
        yield return BossMovePath(State.Lasers);
        _currentState = State.Lasers;
        idleToAttackFeedBack?.PlayFeedbacks();

        yield return StartCoroutine(
            anim.SetIntAndWait(0, AnimatorStatus, 3));

        laserSpawnFeedbacks?.PlayFeedbacks();

        lasersDamageFloor.gameObject.SetActive(true);
        lasersDamageFloor.DOMoveY(lasersDamageFloor.position.y + 4f, 3f)
            .SetDelay(2);
        lasersDamageCeil.gameObject.SetActive(true);
        lasersDamageCeil.DOMoveY(lasersDamageCeil.position.y - 5f, 3f)
            .SetDelay(2);
        
        yield return new WaitForSeconds(4);

        // Keyed by spawn point so that a buoy survives between cycles and only destroyed ones are
        // replaced; Unity's == null is true for destroyed objects.
        var buoys = new Dictionary<Transform, Health>();
        
        for (var i = 0; i < lasersCyclesAmount; i++) {
            lasersLeft.TurnOn();
            lasersRight.TurnOn();
            
            foreach (Transform buoyParent in lasersBuoysSpawnersRoot) {
                if (!buoys.ContainsKey(buoyParent)) {
                    buoys.Add(buoyParent, Instantiate(lasersBuoyPrefab, buoyParent.position, Quaternion.identity));
                } else if (buoys[buoyParent] == null) {
                    buoys[buoyParent] = Instantiate(lasersBuoyPrefab, buoyParent.position, Quaternion.identity);
                }
            }

            // Handlers depend on enumeration position: the first buoy switches off the left laser,
            // the second switches off both, the third the right, and any later buoy gets none.
            var j = 0;
            foreach (var buoy in buoys.Values) // Left high, Left low, Right low, Right high
            {
                System.Delegate.RemoveAll(buoy.OnHit, buoy.OnHit);
                switch (j++) {
                    case 0:
                        buoy.OnHit += () => lasersLeft.TurnOff();
                        break;
                    case 1:
                        buoy.OnHit += () => lasersLeft.TurnOff();
                        buoy.OnHit += ()=> lasersRight.TurnOff();
                        break;
                    case 2:
                        buoy.OnHit += () => lasersRight.TurnOff();
                        break;
                }
                
            }

            yield return new WaitForSeconds(lasersTimeBeforeActive);
            bool startLeft;
            Tweener laserTweener;
            // The sweep starts on the king's side: with the king left of centre, the laser is
            // placed at the left limit, lowered over 0.5 seconds, and tweened toward the right
            // limit.
            if (KingVariables._theKing.transform.position.x < roomCenter.position.x) {
                startLeft = true;
                lasersMoving.transform.position = lasersMovingLeftLimit.position;
                lasersMoving.transform.DOMoveY(lasersMoving.transform.position.y - 4.5f, 0.5f);
                yield return new WaitForSeconds(0.5f);
                laserTweener = lasersMoving.transform.DOMoveX(lasersMovingRightLimit.position.x, lasersMoveSpeed);
            } else {
                startLeft = false;
                lasersMoving.transform.position = lasersMovingRightLimit.position;
                lasersMoving.transform.DOMoveY(lasersMoving.transform.position.y - 4.5f, 0.5f);
                yield return new WaitForSeconds(0.5f);
                laserTweener = lasersMoving.transform.DOMoveX(lasersMovingLeftLimit.position.x, lasersMoveSpeed);
            }
            // DOTween lets the ease, delay and speed-based mode be set right after creation,
            // before the tween starts, which makes lasersMoveSpeed units per second.
            laserTweener.SetEase(Ease.InSine).SetDelay(laserTimeBeforeMove).SetSpeedBased();
            lasersMoving.TurnOn();
            // The cycle ends when the laser has passed the king by 2 units or the king touches the
            // wall the laser moves toward. Sweeping right with the king at x = 5, it ends once the
            // laser is beyond x = 7.
            yield return new WaitUntil(() => !startLeft
                ? KingVariables._corgiController.State.IsCollidingLeft ||
                  KingVariables._theKing.transform.position.x - 2f > lasersMoving.transform.position.x
                : KingVariables._corgiController.State.IsCollidingRight ||
                  KingVariables._theKing.transform.position.x + 2f < lasersMoving.transform.position.x);
            
            // A sweep still running is stopped where it is.
            if (laserTweener != null && laserTweener.IsPlaying()) {
                laserTweener.Kill();
            }
            lasersMoving.TurnOff();
            yield return new WaitForSeconds(1);
            
            lasersMoving.transform.DOMoveY(lasersMoving.transform.position.y + 4.5f, 0.5f);
            yield return new WaitForSeconds(0.5f);

            yield return new WaitForSeconds(lasersTimeBetweenCycles);
        }

        // Only buoys still alive are killed; destroyed ones compare equal to null.
        foreach (Transform buoyParent in lasersBuoysSpawnersRoot) {
            if(buoys.TryGetValue(buoyParent, out var buoy) && buoy != null) {
                buoy.Kill();
            }
        }
        lasersLeft.TurnOff();
        lasersRight.TurnOff();
        lasersLeftAnim.GetComponent<Animator>().SetInteger(AnimatorStatus, 0);
        lasersRightAnim.GetComponent<Animator>().SetInteger(AnimatorStatus, 0);
        
        yield return new WaitForSeconds(1.5f);
        
        laserSpawnFeedbacks?.StopFeedbacks();
        
        lasersDamageFloor.DOMoveY(lasersDamageFloor.position.y - 4f, 2f).onComplete +=()=>
            lasersDamageFloor.gameObject.SetActive(false);
        lasersDamageCeil.DOMoveY(lasersDamageCeil.position.y + 5f, 2f).onComplete +=()=>
            lasersDamageCeil.gameObject.SetActive(false);
        
        yield return new WaitForSeconds(4);

        idleToAttackFeedBack?.StopFeedbacks();
        attackToIdleFeedBack?.PlayFeedbacks();

        yield return StartCoroutine(
            anim.SetIntAndWait(0, AnimatorStatus, 0));
    }
    
    
    /// <summary>
    /// Mythic variant. Five invulnerable buoys are spawned and lit one at a time in shuffled order,
    /// while the moving laser sweeps back and forth at double speed until the last buoy has been
    /// hit.
    /// </summary>
    private IEnumerator LasersBossRushState() {
        yield return BossMovePath(State.Lasers);
        _currentState = State.Lasers;
        _lasersDone = false;
        _currentEyeIndex = 0;
        idleToAttackFeedBack?.PlayFeedbacks();

        yield return StartCoroutine(
            anim.SetIntAndWait(0, AnimatorStatus, 3));

        laserSpawnFeedbacks?.PlayFeedbacks();

        lasersDamageFloor.gameObject.SetActive(true);
        lasersDamageFloor.DOMoveY(lasersDamageFloor.position.y + 4f, 3f)
            .SetDelay(2);
        lasersDamageCeil.gameObject.SetActive(true);
        lasersDamageCeil.DOMoveY(lasersDamageCeil.position.y - 5f, 3f)
            .SetDelay(2);
        
        yield return new WaitForSeconds(4);

        _buoys.Clear();
        // Shuffled before the buoys exist, so each run lights the spawn points in a new order.
        MMLists.Shuffle(_eyeOrder);
        foreach (Transform buoyParent in lasersBuoysSpawnersRoot) {
            var buoy = Instantiate(lasersBuoyPrefab, buoyParent.position, Quaternion.identity);
            buoy.Invulnerable = true;
            _buoys.Add(buoy);
        }
        
        var i = 0;
        // EyeHit ignores the index it receives; each call simply moves to the next entry of
        // _eyeOrder.
        foreach (var buoy in _buoys) {
            System.Delegate.RemoveAll(buoy.OnHit, buoy.OnHit);
            switch (i++) {
                case 0:
                    buoy.OnHit += () => EyeHit(0);
                    break;
                case 1:
                    buoy.OnHit += () => EyeHit(1);
                    break;
                case 2:
                    buoy.OnHit += () => EyeHit(2);
                    break;
                case 3:
                    buoy.OnHit += () => EyeHit(3);
                    break;
                case 4:
                    buoy.OnHit += () => EyeHit(4);
                    break;
            }
        }

        // Lights the first buoy in the shuffled order: child 0 is shown, child 1 hidden, the
        // buoy's own sprite hidden, and damage allowed. If _eyeOrder starts 3, 0, …, the buoy from
        // the fourth spawn point is lit first.
        _buoys[_eyeOrder[_currentEyeIndex]].transform.GetChild(0).gameObject.SetActive(true);
        _buoys[_eyeOrder[_currentEyeIndex]].transform.GetChild(1).gameObject.SetActive(false);
        _buoys[_eyeOrder[_currentEyeIndex]].GetComponent<SpriteRenderer>().enabled = false;
        _buoys[_eyeOrder[_currentEyeIndex]].Invulnerable = false;

        // The first sweep starts at the left limit when the king is right of centre, on the side
        // away from him; the direction then flips after every sweep.
        var left = KingVariables._theKing.transform.position.x > roomCenter.position.x;
        do {
            Tweener laserTweener;
            if (left) {
                lasersMoving.transform.position = lasersMovingLeftLimit.position;
                lasersMoving.transform.DOMoveY(lasersMoving.transform.position.y - 4.5f, 0.5f);
                yield return new WaitForSeconds(0.5f);
                laserTweener = lasersMoving.transform.DOMoveX(lasersMovingRightLimit.position.x, lasersMoveSpeed*2);
            } else {
                lasersMoving.transform.position = lasersMovingRightLimit.position;
                lasersMoving.transform.DOMoveY(lasersMoving.transform.position.y - 4.5f, 0.5f);
                yield return new WaitForSeconds(0.5f);
                laserTweener = lasersMoving.transform.DOMoveX(lasersMovingLeftLimit.position.x, lasersMoveSpeed*2);
            }

            laserTweener.SetEase(Ease.InSine).SetDelay(laserTimeBeforeMove).SetSpeedBased();
            lasersMoving.TurnOn();

            // A sweep ends at the far limit or as soon as the last buoy is hit, which stops the
            // laser where it is.
            var tweenComplete = false;
            laserTweener.onComplete += () => { tweenComplete = true; };
            yield return new WaitUntil(() => tweenComplete || _lasersDone);

            laserTweener.Kill();
            lasersMoving.TurnOff();
            left = !left;

            // Waits one frame between sweeps before _lasersDone is checked again.
            yield return null;
        } while (!_lasersDone);

        yield return new WaitForSeconds(1.5f);

        laserSpawnFeedbacks?.StopFeedbacks();

        lasersDamageFloor.DOMoveY(lasersDamageFloor.position.y - 4f, 2f).onComplete +=()=>
            lasersDamageFloor.gameObject.SetActive(false);
        lasersDamageCeil.DOMoveY(lasersDamageCeil.position.y + 5f, 2f).onComplete +=()=>
            lasersDamageCeil.gameObject.SetActive(false);
        
        yield return new WaitForSeconds(4);

        idleToAttackFeedBack?.StopFeedbacks();
        attackToIdleFeedBack?.PlayFeedbacks();

        yield return StartCoroutine(
            anim.SetIntAndWait(0, AnimatorStatus, 0));
    }

    /// <summary>
    /// Moves to the next buoy in the shuffled order, lights it the same way as the first, and plays
    /// its DeathFeedbacks. After the fifth hit the index equals the list count, and _lasersDone
    /// ends the sweeping.
    /// </summary>
    private void EyeHit(int index) {
        _currentEyeIndex++;
        if (_currentEyeIndex == _buoys.Count) {
            _lasersDone = true;
        } else {
            _buoys[_eyeOrder[_currentEyeIndex]].transform.GetChild(0).gameObject.SetActive(true);
            _buoys[_eyeOrder[_currentEyeIndex]].transform.GetChild(1).gameObject.SetActive(false);
            _buoys[_eyeOrder[_currentEyeIndex]].GetComponent<SpriteRenderer>().enabled = false;
            _buoys[_eyeOrder[_currentEyeIndex]].Invulnerable = false;
            MMFeedbacksExtensions.Play(_buoys[_eyeOrder[_currentEyeIndex]].DeathFeedbacks, true);
        }
    }

    #endregion

    #region About-to-Die Coroutines

    /// <summary>
    /// Walks to the ceiling as for the Lasers state, plays the death feedback and animation, and
    /// clears the level flags Spawn set. Outside boss rush it saves the defeat, then destroys the
    /// boss three seconds later.
    /// </summary>
    private IEnumerator Death() {
        yield return BossMovePath(State.Lasers);
        deathFeedbacks?.PlayFeedbacks();
        yield return AnimatorUtilities.SetIntAndWait(anim, 0, AnimatorStatus, 5);
        LevelManager.Instance.ReloadLevelOnPlayerDeath = false;
        LevelManager.Instance.DarkPortalAllowed = true;
        if(!LevelManager.Instance.IsBossRushScene) 
        {
            ProgressController.Progress.saveBossDefeated(0);
        }
        yield return new WaitForSeconds(3);
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Makes no walk. In boss rush it freezes the king and reports the defeat at once, before the
    /// death animation finishes.
    /// </summary>
    private IEnumerator DeathHardMode() {
        deathFeedbacks?.PlayFeedbacks();
        if (LevelManager.Instance.IsBossRushScene)
        {
            FreezeKingScript.FreezeKingStatic();
            BossRushManager.Instance.BossDefeated(5f);
        }
        yield return AnimatorUtilities.SetIntAndWait(anim, 0, AnimatorStatus, 5);
        LevelManager.Instance.ReloadLevelOnPlayerDeath = false;
        LevelManager.Instance.DarkPortalAllowed = true;
        if(!LevelManager.Instance.IsBossRushScene) 
        {
            ProgressController.Progress.saveBossDefeated(0);
        }
        yield return new WaitForSeconds(3);
        Destroy(this.gameObject);
    }

    #endregion

    #region Path Movement

    /// <summary>
    /// Moves the boss between three positions: AbsorbSouls on the floor, SideSouls on a wall, and
    /// the other states on the ceiling, except that under Mythic SoulProjectiles is also a wall
    /// state. Returns at once when the boss is already in the target state.
    /// </summary>
    private IEnumerator BossMovePath(State toState) {
        if (_currentState == toState) {
            yield break;
        }
        
        // Under Mythic the moves into and out of SoulProjectiles are handled here, and SideSouls
        // to SoulProjectiles needs no move because both are on a wall.
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) {
            if (toState == State.SoulProjectiles) {
                switch (_currentState) {
                    case State.Lasers:
                    case State.Platforms:
                        yield return FromCeilToWall(true, true);
                        break;
                    case State.AbsorbSouls:
                        yield return FromFloorToWall(true, true);
                        break;
                }

                //salirse de turno
                yield break;
            }

            if (_currentState == State.SoulProjectiles) {
                if (toState == State.Lasers || toState == State.Platforms) {
                    yield return FromWallToCeil(true, true);
                } else if (toState == State.AbsorbSouls) {
                    yield return FromWallToFloor(true, true);
                }

                yield break;
            }
        }
        
        // From the floor, SideSouls takes one leg to a wall and any other state takes two legs to
        // the ceiling. The first leg keeps walking (stopWalk false) and the second skips the
        // start-walk step, so the move plays as one walk.
        if (_currentState == State.AbsorbSouls) {
            if (toState == State.SideSouls) {
                yield return FromFloorToWall(true, true);
            } else {
                yield return FromFloorToWall(true, false);
                yield return FromWallToCeil(false, true);
            }

            yield break;
        }

        if (_currentState == State.SideSouls) {
            if (toState == State.AbsorbSouls) {
                yield return FromWallToFloor(true, true);
            } else {
                yield return FromWallToCeil(true, true);
            }

            yield break;
        } //Si no es ninguno de los anteriores estado deberia ser el 4, sino hubiese puesto un else if

        // Reaching here means the boss is on the ceiling, so moving between two ceiling states
        // needs no walk.
        if (toState == State.SideSouls) {
            yield return FromCeilToWall(true, true);
        } else if (toState == State.AbsorbSouls) {
            yield return FromCeilToWall(true, false);
            yield return FromWallToFloor(false, true);
        }

    }

    /// <summary>
    /// Resets the body to upright and heads for the wall away from the king: with the king right of
    /// centre it takes the left-wall path, faces it with positive x scale, and turns to -90 at the
    /// corner.
    /// </summary>
    private IEnumerator FromFloorToWall(bool startWalk, bool stopWalk) {
        yield return new WaitForFixedUpdate();
        _rigidbody2D.rotation = 0;
        if (KingVariables._theKing.transform.position.x > roomCenter.position.x) {
            var scale = spriteRenderer.transform.localScale;
            scale.x = Mathf.Abs(scale.x);
            _currentCorner = StateCorner.LeftDown;
            yield return MoveAlongPath(fromFloorToLeftWall, scale, -90, startWalk, stopWalk);
        } else {
            var scale = spriteRenderer.transform.localScale;
            scale.x = -Mathf.Abs(scale.x);
            _currentCorner = StateCorner.RightDown;
            yield return MoveAlongPath(fromFloorToRightWall, scale, 90, startWalk, stopWalk);
        }
    }

    /// <summary>
    /// Starts upside down at 180 and heads for the wall away from the king, turning to -90 on the
    /// left wall or 90 on the right.
    /// </summary>
    private IEnumerator FromCeilToWall(bool startWalk, bool stopWalk) {
        yield return new WaitForFixedUpdate();
        _rigidbody2D.rotation = 180;
        if (KingVariables._theKing.transform.position.x > roomCenter.position.x) {
            var scale = spriteRenderer.transform.localScale;
            scale.x = -Mathf.Abs(scale.x);
            _currentCorner = StateCorner.LeftUp;
            yield return MoveAlongPath(fromCeilToLeftWall, scale, -90, startWalk, stopWalk);
        } else {
            var scale = spriteRenderer.transform.localScale;
            scale.x = Mathf.Abs(scale.x);
            _currentCorner = StateCorner.RightUp;
            yield return MoveAlongPath(fromCeilToRightWall, scale, 90, startWalk, stopWalk);
        }
    }

    /// <summary>
    /// Unlike the floor and ceiling moves, the side is chosen from the boss's own position, because
    /// it is already on one wall; the body ends upright at the corner.
    /// </summary>
    private IEnumerator FromWallToFloor(bool startWalk, bool stopWalk) {
        yield return new WaitForFixedUpdate();
        if (_rigidbody2D.position.x < roomCenter.position.x) {
            _rigidbody2D.rotation = -90;
            var scale = spriteRenderer.transform.localScale;
            scale.x = -Mathf.Abs(scale.x);
            _currentCorner = StateCorner.LeftDown;
            yield return MoveAlongPath(fromLeftWallToFloor, scale, 0, startWalk, stopWalk);
        } else {
            _rigidbody2D.rotation = 90;
            var scale = spriteRenderer.transform.localScale;
            scale.x = Mathf.Abs(scale.x);
            _currentCorner = StateCorner.RightDown;
            yield return MoveAlongPath(fromRightWallToFloor, scale, 0, startWalk, stopWalk);
        }
    }

    /// <summary>
    /// Chooses the path from the wall the boss is on and turns the body to 180 at the corner, so it
    /// hangs from the ceiling afterwards.
    /// </summary>
    private IEnumerator FromWallToCeil(bool startWalk, bool stopWalk) {
        yield return new WaitForFixedUpdate();
        if (_rigidbody2D.position.x < roomCenter.position.x) {
            _rigidbody2D.rotation = -90;
            var scale = spriteRenderer.transform.localScale;
            scale.x = Mathf.Abs(scale.x);
            _currentCorner = StateCorner.LeftUp;
            yield return MoveAlongPath(fromLeftWallToCeil, scale, 180, startWalk, stopWalk);
        } else {
            _rigidbody2D.rotation = 90;
            var scale = spriteRenderer.transform.localScale;
            scale.x = -Mathf.Abs(scale.x);
            _currentCorner = StateCorner.RightUp;
            yield return MoveAlongPath(fromRightWallToCeil, scale, 180, startWalk, stopWalk);
        }
    }

    /// <summary>
    /// Walks to child 0 of the path, plays the corner, snaps rotation and position to child 1, then
    /// walks to child 2. Both walks are speed-based rigidbody tweens in fixed update, so
    /// speedMovement sets units per second.
    /// </summary>
    private IEnumerator MoveAlongPath(Transform path, Vector3 scale, float rotation, bool startWalk, bool stopWalk) {
        // Skipped on a continuing leg so the walk animation does not restart; the sprite flip
        // happens only here.
        if (startWalk) {
            idleToWalkingFeedBack?.PlayFeedbacks();
            anim.SetInteger(AnimatorStatus, 1);
            yield return new WaitForSeconds(0.542f);
            spriteRenderer.transform.localScale = scale;

            yield return new WaitForSeconds(1.271f);
        }

        var t = _rigidbody2D.DOMove(path.GetChild(0).position, speedMovement)
            .SetEase(Ease.Linear)
            .SetSpeedBased()
            .SetUpdate(UpdateType.Fixed);
        yield return t.WaitForCompletion();
        cornerFeedbacks?.PlayFeedbacks();
        anim.SetInteger(AnimatorStatus, 2);

        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) {
            BossRushCornerShot();
        }
        yield return new WaitForSeconds(0.875f);
        // The corner turn is a snap, with no tween: the rotation is set straight to the angle for
        // the new surface and the position jumps to child 1.
        transform.rotation = Quaternion.AngleAxis(rotation, Vector3.forward);
        transform.position = path.GetChild(1).position;

        anim.SetInteger(AnimatorStatus, 4);
        t = _rigidbody2D.DOMove(path.GetChild(2).position, speedMovement)
            .SetEase(Ease.Linear)
            .SetSpeedBased()
            .SetUpdate(UpdateType.Fixed);
        yield return t.WaitForCompletion();
        if (stopWalk) {
            walkingToIdleFeedBack?.PlayFeedbacks();
            // Ends on status 7 instead of 6 when the boss is already dead, as happens on the walk
            // that Death makes.
            if (isActiveAndEnabled && !health.IsAlive) {
                yield return StartCoroutine(
                    anim.SetIntAndWait(0, AnimatorStatus, 7));
            } else {
                yield return StartCoroutine(
                    anim.SetIntAndWait(0, AnimatorStatus, 6));
            }
        }
    }

    /// <summary>
    /// Fires two projectiles from the current corner into the room at random angles, measured from
    /// +x as in SoulProjectilesState. Lower left aims between 20 and 40 and between 50 and 70
    /// degrees, up and right; upper right aims between -110 and -130 and between -140 and -160,
    /// down and left.
    /// </summary>
    private void BossRushCornerShot() { //Esto para el corner shot de los patitos
        switch (_currentCorner) {
            case StateCorner.LeftUp:
                Instantiate(soulProjectilesPrefab, leftUp.transform.position, Quaternion.AngleAxis((-Random.Range(20f, 40f)), Vector3.forward));
                Instantiate(soulProjectilesPrefab, leftUp.transform.position, Quaternion.AngleAxis((-Random.Range(50f, 70f)), Vector3.forward));
                break;
            case StateCorner.LeftDown:
                Instantiate(soulProjectilesPrefab, leftDown.transform.position, Quaternion.AngleAxis((Random.Range(20f, 40f)), Vector3.forward));
                Instantiate(soulProjectilesPrefab, leftDown.transform.position, Quaternion.AngleAxis((Random.Range(50f, 70f)), Vector3.forward));
                break;
            case StateCorner.RightUp:
                Instantiate(soulProjectilesPrefab, rightUp.transform.position, Quaternion.AngleAxis((-Random.Range(110f, 130f)), Vector3.forward));
                Instantiate(soulProjectilesPrefab, rightUp.transform.position, Quaternion.AngleAxis((-Random.Range(140f, 160f)), Vector3.forward));
                break;
            case StateCorner.RightDown:
                Instantiate(soulProjectilesPrefab, rightDown.transform.position, Quaternion.AngleAxis((Random.Range(110f, 130f)), Vector3.forward));
                Instantiate(soulProjectilesPrefab, rightDown.transform.position, Quaternion.AngleAxis((Random.Range(140f, 160f)), Vector3.forward));
                break;
        }
    }

    #endregion

    #region States Utils

    /// <summary>
    /// Picks uniformly among the enabled states, other than the current one, whose pick count
    /// equals the lowest count, then increments that count. With counts AbsorbSouls 2, SideSouls 1,
    /// Platforms 1 and Lasers 1, and SideSouls current, the pick is Platforms or Lasers.
    /// </summary>
    private State NextState() {

        if (System.Enum.TryParse<State>(forceState, out var state)) {
            return state;
        }

        // The minimum is taken over every state, the current one included, so the current state
        // can set the bar while being left out of the choice.
        State[] minimumStates = _stateCounter.Where(pair => pair.Key != _currentState && pair.Value == _stateCounter.Min(p => p.Value))
                                     .Select(pair => pair.Key).ToArray();
        var selectedState = minimumStates[Random.Range(0, minimumStates.Length)];
        _stateCounter[selectedState]++;
        return selectedState;
    }
    
    /// <summary>
    /// Supplies the forceState dropdown, with NONE as the first entry.
    /// </summary>
    private List<string> StatesValues() {
        var enumConvert = System.Enum.GetNames(typeof(State)).ToList();
        enumConvert.Insert(0, "NONE");
        return enumConvert;
    }

    #endregion
}
