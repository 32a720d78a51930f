/*
 * Drives a sword boss fight: Start seeds the state counters and launches Spawn, which plays one of
 * three intro sequences and then runs StatesLoop. StatesLoop repeatedly asks NextState for an
 * attack and waits for that attack's coroutine to finish. The attacks are a drop attack, side
 * cuts, a whirlwind pull with lasers, a gem puzzle and floor waves. They share the inherited
 * animator, driven through its "status" integer and layer weights, and _currentState, which
 * NextState and the trap loop read. This code kills the boss only when the last puzzle gem is
 * destroyed. Mythic difficulty swaps in boss-rush cutting and puzzle variants, adds the Waves
 * attack and a parallel trap loop, and raises the global enemy damage multiplier until this object
 * is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using FluffyUnderware.DevTools.Extensions;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

/// <summary>
/// Boss brain built on AIActionBrarolio; relies on the inherited animator and health members, with
/// animator re-fetched from the parent in Awake.
/// </summary>
public class SwordBossController : AIActionBrarolio
{
    /// <summary>
    /// Extra wait after the sword blend in UnsheatheStart, before the level settings are applied
    /// and the state loop begins.
    /// </summary>
    [SerializeField] private float introTime;
    /// <summary>
    /// Time the intro animation plays in Spawn before KingIntroCoroutine turns the king's gravity
    /// back on.
    /// </summary>
    [SerializeField] private float introKingAnimationTime;
    /// <summary>
    /// Used twice: KingIntroCoroutine waits this long before unfreezing the king, and the full
    /// intro in Spawn waits it again before the sword animation.
    /// </summary>
    [SerializeField] private float fallingKingTime;
    [SerializeField] private float introSwordAnimationTime;
    [SerializeField] private Transform kingInitPos;
    [SerializeField] private ProCamera2DTriggerBoundaries boundaries;
    /// <summary>
    /// Replaces the camera trigger's top boundary during the intro; KingIntroCoroutine puts the
    /// saved value back.
    /// </summary>
    [SerializeField] private float introTopBoundaries;
    /// <summary>
    /// Disabled while a puzzle gem is exposed so hits can land only on the gem, then re-enabled
    /// after the grace time.
    /// </summary>
    [SerializeField] private Collider2D healthCollider;
    
    [Header("FeedBacks")]
    [SerializeField] private MMFeedbacks kingIntroFeedbacks;
    [SerializeField] private MMFeedbacks sheatheFeedbacks;
    [SerializeField] private MMFeedbacks unsheatheFeedbacks;
    [SerializeField] private MMFeedbacks unsheatheStartFeedbacks;

    
    
    /// <summary>
    /// Gem in play during the current puzzle state, chosen as the first still-alive entry of the
    /// active list.
    /// </summary>
    private PuzzleGem _currentPuzzle;
    /// <summary>
    /// Last state entered; NextState excludes it from random picks and TrapCoroutine pauses while
    /// it equals Puzzle. It starts as Falling, the enum default, so unless a state is forced the
    /// first random pick skips Falling.
    /// </summary>
    private State _currentState;
    private FreezeKingScript _freezeKingScript;
    
    /// <summary>
    /// Parameter hashes cached once for the boss animator calls; the gem animators still use the
    /// "status" string directly.
    /// </summary>
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorSheathe = Animator.StringToHash("sheathe");
    private static readonly int AnimatorDestroy = Animator.StringToHash("destroy");
    private static readonly int KingAnimatorHurt = Animator.StringToHash("Hurt");
    private static readonly int WavesShoot = Animator.StringToHash("WavesShoot");

    /// <summary>
    /// Set by KingGotHit and cleared at the start of each boss-rush puzzle; a true value ends that
    /// puzzle's wait early.
    /// </summary>
    private bool _kingHit = false;
    
    /// <summary>
    /// Inspector data for one gem puzzle: the gem health that must be depleted, its animator, the
    /// puzzle objects shown around it and how long the puzzle stays open. The teleport point and
    /// the lights are read only by the boss-rush variant.
    /// </summary>
    [Serializable]
    private class PuzzleGem
    {
        public Health healthGem;
        public Animator gemAnimator;
        public GameObject puzzle;
        public float puzzleTime;
        public Transform kingTpPosition;
        public GameObject lightsFather;
    }
    
    /// <summary>
    /// Attack states. Their names feed the forceState dropdown through StatesValues and are parsed
    /// back by Enum.TryParse in NextState, so renaming a member stops a previously chosen
    /// forceState string from parsing.
    /// </summary>
    private enum State
    {
        Falling,
        Cutting,
        Whirlwind,
        Puzzle,
        Waves
    }
    
    /// <summary>
    /// Usage count per randomly picked state. Start adds only Falling, Cutting and Whirlwind, so
    /// Puzzle and Waves, which have their own counters, never come out of the random pick.
    /// </summary>
    private readonly Dictionary<State, int> _stateCounter = new Dictionary<State, int>();

    [SerializeField, BoxGroup("Boss Rush Traps")] private float timeBetweenTraps = 3f;
    /// <summary>
    /// Compared as trapTriggerChance &gt;= Random.value on each tick, so 0.75 spawns a trap on
    /// about three ticks in four, and 1 or more spawns one on every tick.
    /// </summary>
    [SerializeField, BoxGroup("Boss Rush Traps")] private float trapTriggerChance = 0.75f;
    /// <summary>
    /// Written to GameManager.enemyDamageMultiplier in Start on Mythic and set back to 1 in
    /// OnDestroy.
    /// </summary>
    [SerializeField, BoxGroup("Boss Rush Traps")] private int mythicDamageMultiplier = 2;
    [SerializeField, BoxGroup("Boss Rush Traps")] private Animator trapGameObject;
    
    [SerializeField, BoxGroup("Waves State")] private Animator waveAnimator;
    [SerializeField, BoxGroup("Waves State")] private GameObject waveRightToLeftInstantiatePosition;
    [SerializeField, BoxGroup("Waves State")] private GameObject waveLeftToRightInstantiatePosition;
    /// <summary>
    /// The waves attack fires wavePairs * 2 slashes, spaced wavePairDuration / 2 apart: with 4 and
    /// 2 that is 8 slashes, one per second.
    /// </summary>
    [SerializeField, BoxGroup("Waves State")] private int wavePairs = 4;
    [SerializeField, BoxGroup("Waves State")] private float wavePairDuration = 2f;
    /// <summary>
    /// Passed to speed-based tweens, so it is units per second; together with waveTimeAlive it sets
    /// how far a slash travels before its destroy animation.
    /// </summary>
    [SerializeField, BoxGroup("Waves State")] private float waveSpeed = 40f;
    [SerializeField, BoxGroup("Waves State")] private float waveTimeAlive = 3f;
    [SerializeField, BoxGroup("Waves State")] private GameObject destroyingFather;
    [SerializeField, BoxGroup("Waves State")] private GameObject floorLight;
    [SerializeField, BoxGroup("Waves State")] private Transform wavesSwordTransform;
    
    [SerializeField, BoxGroup("Waves State")] private MMFeedbacks startWavesFeedbacks;
    [SerializeField, BoxGroup("Waves State")] private MMFeedbacks endWavesFeedbacks;
    
    /// <summary>
    /// NextState forces Puzzle once this many other states have been picked since the last puzzle:
    /// with 3, every fourth state is a puzzle.
    /// </summary>
    [SerializeField, BoxGroup("States Loop")] private int statesForPuzzle = 3;
    [SerializeField, BoxGroup("States Loop")] private int statesForWaves = 2;
    /// <summary>
    /// When it parses as a State, NextState returns it on every call and leaves the counters
    /// untouched; "NONE" does not parse, so normal selection runs.
    /// </summary>
    [SerializeField, BoxGroup("States Loop"), Dropdown(nameof(StatesValues))] private string forceState;

    [Header("Settings")]
    [SerializeField, BoxGroup("Falling State")] private float fallingCount;
    [Header("Settings")]
    [SerializeField, BoxGroup("Falling State")] private float fallingCountBossRush = 16f;
    [SerializeField, BoxGroup("Falling State")] private float warningDuration;
    [SerializeField, BoxGroup("Falling State")] private float warningDurationBossRush = 0.1f;
    [SerializeField, BoxGroup("Falling State")] private float betweenAttacksDelay;
    [SerializeField, BoxGroup("Falling State")] private float betweenAttacksDelayBossRush;

    [Header("References")]
    [SerializeField, BoxGroup("Falling State")] private GameObject fallingIndicator;
    [SerializeField, BoxGroup("Falling State")] private Transform fallingTopLeftLimit;
    [SerializeField, BoxGroup("Falling State")] private Transform fallingTopRightLimit;

    [Header("Feedbacks")]
    [SerializeField, BoxGroup("Falling State")] private MMFeedbacks fallingWarningFeedbacks;
    [SerializeField, BoxGroup("Falling State")] private MMFeedbacks fallingFeedbacks;

    [Header("Settings")]
    [SerializeField, BoxGroup("Cutting State")] private float cuttingCount;
    [SerializeField, BoxGroup("Cutting State")] private float cuttingWarningDuration;
    [SerializeField, BoxGroup("Cutting State")] private float cuttingDuration;
    [SerializeField, BoxGroup("Cutting State")] private float cuttingRecoverDuration;

    [Header("References")]
    [SerializeField, BoxGroup("Cutting State")] private Transform cuttingLeftPoint;
    [SerializeField, BoxGroup("Cutting State")] private Transform cuttingRightPoint;
    [SerializeField, BoxGroup("Cutting State")] private float cuttingBossRushTimeBetweenAttacks;
    [SerializeField, BoxGroup("Cutting State")] private float cuttingBossRushWarningTime;
    [SerializeField, BoxGroup("Cutting State")] private float cuttingBossRushDamageTime;
    [SerializeField, BoxGroup("Cutting State")] private SwordBossCuttingBossRushController cuttingBossRushPrefab;
    [SerializeField, BoxGroup("Cutting State")] private GameObject cuttingBossRushTop;
    [SerializeField, BoxGroup("Cutting State")] private GameObject cuttingBossRushMid;
    [SerializeField, BoxGroup("Cutting State")] private GameObject cuttingBossRushBottom;
    [SerializeField, BoxGroup("Cutting State")] private GameObject cuttingBossRushCeiling;

    [Header("Feedbacks")]
    [SerializeField, BoxGroup("Cutting State")] private MMFeedbacks cuttingLeftWarningFeedbacks;
    [SerializeField, BoxGroup("Cutting State")] private MMFeedbacks cuttingRightWarningFeedbacks;
    [SerializeField, BoxGroup("Cutting State")] private MMFeedbacks cuttingEnterFeedbacks;
    [SerializeField, BoxGroup("Cutting State")] private MMFeedbacks cuttingExitFeedbacks;
    [SerializeField, BoxGroup("Cutting State")] private MMFeedbacks cuttingFeedbacks;
    [SerializeField, BoxGroup("Cutting State")] private MMFeedbacks cuttingRecoverFeedbacks;

    [Header("Settings")]
    [SerializeField, BoxGroup("Whirlwind State")] private float whirlwindPullForceUngrounded;
    [SerializeField, BoxGroup("Whirlwind State")] private float whirlwindPullForceGrounded;
    [SerializeField, BoxGroup("Whirlwind State")] private float whirlwindPullCounterForceGrounded;
    [SerializeField, BoxGroup("Whirlwind State")] private float whirlwindDuration;
    [SerializeField, BoxGroup("Whirlwind State")] private float whirlwindLaserAmount;
    [SerializeField, BoxGroup("Whirlwind State")] private float timeBetweenLasers;

    [Header("Prefabs")]
    [SerializeField, BoxGroup("Whirlwind State")] private GameObject whirlwindLaserPrefab;

    [Header("References")]
    [SerializeField, BoxGroup("Whirlwind State")] private Transform whirlwindSwordPoint;
    [SerializeField, BoxGroup("Whirlwind State")] private Transform whirlwindLaserLeftLimit;
    [SerializeField, BoxGroup("Whirlwind State")] private Transform whirlwindLaserRightLimit;

    [Header("Feedbacks")]
    [SerializeField, BoxGroup("Whirlwind State")] private MMFeedbacks whirlwindPreFeedbacks;
    [SerializeField, BoxGroup("Whirlwind State")] private MMFeedbacks whirlwindFeedbacks;
    [SerializeField, BoxGroup("Whirlwind State")] private MMFeedbacks whirlwindRecoverFeedbacks;

    [Header("Settings")]
    [SerializeField, BoxGroup("Puzzle State")] private float bossGraceTime;

    [Header("References")]
    [SerializeField, BoxGroup("Puzzle State")] private Transform puzzleSwordPoint;
    /// <summary>
    /// Gems for the normal puzzle, played in list order; Start hides each of these gems at load.
    /// </summary>
    [SerializeField, BoxGroup("Puzzle State"), ReorderableList] private PuzzleGem[] puzzleList;
    /// <summary>
    /// Gems for the boss-rush puzzle; on Mythic, KingDeath counts the survivors here to report
    /// progress.
    /// </summary>
    [SerializeField, BoxGroup("Puzzle State"), ReorderableList] private PuzzleGem[] puzzleListBossRush;
    [SerializeField, BoxGroup("Puzzle State")] private ProCamera2DTriggerBoundaries bossBoundaries;

    [Header("Feedbacks")]
    [SerializeField, BoxGroup("Puzzle State")] private MMFeedbacks puzzleFeedbacks;
    [SerializeField, BoxGroup("Puzzle State")] private MMFeedbacks puzzleHitFeedbacks;
    [SerializeField, BoxGroup("Puzzle State")] private MMFeedbacks puzzleDeathFeedbacks;
    [SerializeField, BoxGroup("Puzzle State")] private MMFeedbacks puzzleOutFeedbacks;



    /// <summary>
    /// Runs base setup, then takes the Animator from the parent hierarchy and the FreezeKingScript
    /// on this object.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        
        animator = GetComponentInParent<Animator>();
        _freezeKingScript = GetComponent<FreezeKingScript>();

        // Only boss-rush scenes listen for the king's death, to report how far the fight got;
        // OnDestroy removes the handler.
        if (LevelManager.Instance.IsBossRushScene)
        {
            KingVariables._health.OnDeath += KingDeath;
        }
    }

    /// <summary>
    /// Handler for the king's OnDeath in boss rush. It ignores the event while the king still has
    /// health. Otherwise it counts gems still alive in the list for the current difficulty and
    /// reports 20 per gem, capped at 100: two live gems report 40, none reports 0.
    /// </summary>
    private void KingDeath()
    {
        if (KingVariables._health.CurrentHealth > 0) return;
        
        var percentValue = (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic ? puzzleListBossRush : puzzleList).Count(p => p.healthGem.IsAlive) switch
        {
            0 => 0,
            1 => 20,
            2 => 40,
            3 => 60,
            4 => 80,
            5 => 100,
            _ => 100
        };
        Debug.Log("BOSS PERCENT: " + percentValue);
        BossRushManager.Instance.KingDefeated(percentValue);
    }

    /// <summary>
    /// Applies the Mythic damage multiplier, hides every normal puzzle gem, seeds the random-pick
    /// counters with zero and starts the intro.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        
        if(GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) 
            GameManager.Instance.enemyDamageMultiplier = mythicDamageMultiplier;
        
        foreach (var p in puzzleList)
        {
            p.healthGem.gameObject.SetActive(false);
        }
        
        // Only the three random-pick states get keys; NextState draws only from these keys.
        foreach (var state in (State[]) Enum.GetValues(typeof(State)))
        {
            if(state is State.Puzzle or State.Waves) continue;
            
            _stateCounter[state] = 0;
        }
        
        StartCoroutine(Spawn());
    }

    /// <summary>
    /// Removes the boss-rush death handler if the king's health still exists, and restores the
    /// damage multiplier on Mythic.
    /// </summary>
    private void OnDestroy()
    {
        if (KingVariables._health != null)
        {
            KingVariables._health.OnDeath -= KingDeath;
        }
        
        if(GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) GameManager.Instance.enemyDamageMultiplier = 1;
    }

    /// <summary>
    /// Intro coroutine with three paths. If the tower boss is recorded as dead and this is not the
    /// boss-rush scene, the boss plays its Portal trigger with layers 1 to 3 zeroed while the king
    /// intro runs, and the coroutine ends without starting any attack. On a first attempt or on
    /// Mythic the full intro plays. On a retry after the boss killed the king, the sword comes out
    /// at once and the king's fall runs alongside it. Both fight paths then sheathe, blend the
    /// sword in and start StatesLoop.
    /// </summary>
    private IEnumerator Spawn()
    {
        if (ESAsync.KeyExists("TowerLightBossDead"))
        {
            if (SceneManager.GetActiveScene().name != "BossRushLightTowerBoss")
            {
                animator.SetLayerWeight(3, 0f);
                animator.SetLayerWeight(2, 0f);
                animator.SetLayerWeight(1, 0f);
                animator.SetTrigger("Portal");
                
                _freezeKingScript.FreezeKing();

                kingIntroFeedbacks?.PlayFeedbacks();

                KingVariables._theKing.transform.position = kingInitPos.position;
                _freezeKingScript.GravityOff();
                
                // Saved here so KingIntroCoroutine can restore the camera's top limit once the
                // king has landed.
                var oldTopBoundaries = boundaries.TopBoundary;
                boundaries.TopBoundary = introTopBoundaries;

                animator.SetInteger(AnimatorStatus, 0);
                yield return new WaitForSeconds(introKingAnimationTime);
                StartCoroutine(KingIntroCoroutine(oldTopBoundaries));
                yield break;
            }
        }
        
        
        // KilledByBoss is set in KingIntroCoroutine and is cleared in this class only when the
        // boss is beaten. After a death and reload it is therefore true, and the shorter retry
        // path below runs, except on Mythic.
        if (!GameManager.Instance.KilledByBoss || GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            _freezeKingScript.FreezeKing();

            kingIntroFeedbacks?.PlayFeedbacks();

            KingVariables._theKing.transform.position = kingInitPos.position;
            _freezeKingScript.GravityOff();
            
            var oldTopBoundaries = boundaries.TopBoundary;
            boundaries.TopBoundary = introTopBoundaries;

            animator.SetInteger(AnimatorStatus, 0);
            yield return new WaitForSeconds(introKingAnimationTime);
            StartCoroutine(KingIntroCoroutine(oldTopBoundaries));
            
            // Full heal on a normal run; boss rush leaves the king's current health as it is.
            if (!LevelManager.Instance.IsBossRushScene)
                KingVariables._health.CurrentHealth = KingVariables._health.MaximumHealth;

            yield return new WaitForSeconds(fallingKingTime);

            unsheatheStartFeedbacks?.Initialization();
            unsheatheStartFeedbacks?.PlayFeedbacks();

            animator.SetInteger(AnimatorStatus, 10);
            yield return new WaitForSeconds(introSwordAnimationTime);
        }
        else
        {
            // Retry path: the unsheathe starts immediately, and KingIntroCoroutine runs alongside
            // the sword animation instead of after a separate wait.
            unsheatheStartFeedbacks?.Initialization();
            unsheatheStartFeedbacks?.PlayFeedbacks();

            animator.SetInteger(AnimatorStatus, 10);
            _freezeKingScript.FreezeKing();
            KingVariables._theKing.transform.position = kingInitPos.position;
            _freezeKingScript.GravityOff();
            
            var oldTopBoundaries = boundaries.TopBoundary;
            boundaries.TopBoundary = introTopBoundaries;
            boundaries.NumericBoundaries.TopBoundary = boundaries.TopBoundary;
            
            StartCoroutine(KingIntroCoroutine(oldTopBoundaries));
            yield return new WaitForSeconds(introSwordAnimationTime);
        }
        
        // Triggers the sheathe animation, then UnsheatheStart blends layers 1 and 2 and waits
        // introTime before the level settings below are applied.
        animator.SetTrigger("triggerSheathe");
        yield return StartCoroutine(UnsheatheStart());

        // From here on a player death reloads the level; the entry point stored is this scene,
        // index 0, facing right.
        LevelManager.Instance.ReloadLevelOnPlayerDeath = true;
        LevelManager.Instance.DarkPortalAllowed = false;
        GameManager.Instance.StorePointsOfEntry(SceneManager.GetActiveScene().name,
            0, Character.FacingDirections.Right);
        
        // Outside boss rush the saved current health becomes thirty per saved heart: 5 hearts
        // store 150.
        if(!LevelManager.Instance.IsBossRushScene)
            ESAsync.Save("currentHealth", ESAsync.Load("nHearts",0) * 30);

        StartCoroutine(StatesLoop());
    }

    /// <summary>
    /// Turns the king's gravity back on and lets him fall for fallingKingTime. It then unfreezes
    /// him and writes the saved top boundary to both the trigger and its numeric boundaries.
    /// </summary>
    IEnumerator KingIntroCoroutine(float boundariesTop)
    {
        _freezeKingScript.GravityOn();
        yield return new WaitForSeconds(fallingKingTime);
        _freezeKingScript.UnFreezeKing();
        boundaries.TopBoundary = boundariesTop;
        boundaries.NumericBoundaries.TopBoundary = boundaries.TopBoundary;
        // Marks that the fight has started, which makes a later Spawn take the retry path.
        GameManager.Instance.KilledByBoss = true;
    }

    /// <summary>
    /// Main loop: each pass picks a state and waits for its coroutine before picking again, so
    /// states never overlap. On Mythic the trap loop runs alongside. The check sits at the bottom,
    /// so at least one state runs, and the loop ends once this component is disabled or the boss's
    /// health is dead.
    /// </summary>
    IEnumerator StatesLoop()
    {
        if(GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            StartCoroutine(TrapCoroutine());
        
        do
        {
            var state = NextState();
            
            switch (state)
            {
                case State.Falling:
                    yield return StartCoroutine(FallingState());
                    break;
                case State.Cutting:
                    if(GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
                        yield return StartCoroutine(CuttingStateBossRush());
                    else
                        yield return StartCoroutine(CuttingState());
                    break;
                case State.Whirlwind:
                    yield return StartCoroutine(WhirlwindState());
                    break;
                case State.Puzzle:
                    if(GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
                        yield return StartCoroutine(PuzzleStateBossRush());
                    else
                        yield return StartCoroutine(PuzzleState());
                    break;
                case State.Waves:
                    yield return StartCoroutine(WavesState());
                    break;
                default:
                    yield return null;
                    break;
            }
        } while (isActiveAndEnabled && health.IsAlive);
    }

    /// <summary>
    /// Drop attack: repeats a warning-then-drop cycle fallingCount times (fallingCountBossRush on
    /// Mythic), then returns the boss to where it started.
    /// </summary>
    IEnumerator FallingState()
    {
        _currentState = State.Falling;

        Vector3 resetPos = transform.position;

        // The float count is compared to the int index, so 3.5 gives four drops.
        for (int i = 0; i < (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic ? fallingCountBossRush : fallingCount); i++)
        {
            Vector3 initPoint = fallingTopLeftLimit.position;
            // Leads the target by adding the king's horizontal speed times a random factor from 0
            // to 1.25. A king at x 10 moving at 8, with factor 0.5, is aimed at x 14; a standing
            // king is aimed at directly. The y comes from the top-left limit.
            initPoint.x = KingVariables._theKing.transform.position.x +
                          (KingVariables._corgiController.Speed.x != 0
                              ? KingVariables._corgiController.Speed.x * Random.Range(0f, 1.25f)
                              : 0);
            // Keeps the drop between the two top limits however far the lead reaches.
            initPoint.x = Mathf.Clamp(initPoint.x, fallingTopLeftLimit.position.x, fallingTopRightLimit.position.x);

            fallingIndicator.SetActive(true);
            var indicatorPos = fallingIndicator.transform.position;
            indicatorPos.x = initPoint.x;

            fallingIndicator.transform.position = indicatorPos;
            
            fallingWarningFeedbacks?.Initialization();
            fallingWarningFeedbacks?.PlayFeedbacks();

            yield return new WaitForSeconds(GameManager.Instance.BossDifficulty == BossDifficulty.Mythic
                ? warningDurationBossRush
                : warningDuration);
            // The animator goes back to status 0 for a frame before the boss is moved and switched
            // to status 1.
            animator.SetInteger(AnimatorStatus, 0);
            yield return null;
            
            fallingIndicator.SetActive(false);
            transform.position = initPoint;
            animator.SetInteger(AnimatorStatus, 1);

            fallingFeedbacks?.Initialization();
            fallingFeedbacks?.PlayFeedbacks();
            
            // One frame so the animator has taken status 1 before its layer 0 state length is
            // read.
            yield return null;
            
            // Waits the drop clip's length minus the warning time: a 2 s clip with a 0.5 s warning
            // waits 1.5 s, then the between-attacks delay follows.
            yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length - (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic
                ? warningDurationBossRush
                : warningDuration));

            yield return new WaitForSeconds(GameManager.Instance.BossDifficulty == BossDifficulty.Mythic ? betweenAttacksDelayBossRush : betweenAttacksDelay);
        }

        yield return new WaitForSeconds(GameManager.Instance.BossDifficulty == BossDifficulty.Mythic
            ? warningDurationBossRush
            : warningDuration);
        animator.SetInteger(AnimatorStatus, 0);
        yield return null;
        
        // Restores the position saved on entry, so later states start from the boss's home spot.
        transform.position = resetPos;
    }

    /// <summary>
    /// Side cut attack. The first cut comes from the side nearer the king; each later cut picks a
    /// side at random. Each cut steps the status through 2 (cut), 3 (recover) and 0.
    /// </summary>
    IEnumerator CuttingState()
    {
        _currentState = State.Cutting;

        cuttingEnterFeedbacks?.Initialization();
        cuttingEnterFeedbacks?.PlayFeedbacks();

        var scale = transform.localScale;

        bool leftSide;

        if (Vector2.Distance(cuttingLeftPoint.position, KingVariables._theKing.transform.position) <
            Vector2.Distance(cuttingRightPoint.position, KingVariables._theKing.transform.position))
        {
            leftSide = true;
        }
        else
        {
            leftSide = false;
        }
        
        for (int i = 0; i < cuttingCount; i++)
        {
            var rand = Random.Range(0, 2);

            if (i > 0)
            {
                if (rand == 0)
                {
                    leftSide = false;
                }
                else
                {
                    leftSide = true;
                }
            }


            cuttingLeftWarningFeedbacks?.Initialization();
            cuttingRightWarningFeedbacks?.Initialization();

            // Left keeps the scale captured on entry and right mirrors it on x; each flip starts
            // from that captured value, and the scale is restored after every cut, so flips cannot
            // accumulate.
            if (leftSide)
            {
                transform.localScale = scale;
            }
            else
            {
                transform.localScale = new Vector3(scale.x * -1, scale.y, scale.z);
            }

            (leftSide ? cuttingLeftWarningFeedbacks : cuttingRightWarningFeedbacks)?.PlayFeedbacks();

            yield return new WaitForSeconds(cuttingWarningDuration);

            animator.SetInteger(AnimatorStatus, 2);

            cuttingFeedbacks?.Initialization();
            cuttingFeedbacks?.PlayFeedbacks();

            yield return new WaitForSeconds(cuttingDuration);
            
            animator.SetInteger(AnimatorStatus, 3);

            cuttingRecoverFeedbacks?.Initialization();
            cuttingRecoverFeedbacks?.PlayFeedbacks();

            yield return new WaitForSeconds(cuttingRecoverDuration);
            
            animator.SetInteger(AnimatorStatus, 0);
            transform.localScale = scale;
            yield return null;
        }

        cuttingEnterFeedbacks?.StopFeedbacks();

        cuttingExitFeedbacks?.Initialization();
        cuttingExitFeedbacks?.PlayFeedbacks();
    }

    /// <summary>
    /// Mythic cut attack: three hazards are spawned at top, middle and bottom in random order, one
    /// at a time, with the ceiling object shown while they run.
    /// </summary>
    IEnumerator CuttingStateBossRush()
    {
        _currentState = State.Cutting;
        
        cuttingEnterFeedbacks?.Initialization();
        cuttingEnterFeedbacks?.PlayFeedbacks();

        cuttingBossRushCeiling.SetActive(true);

        var cuttingPositions = new GameObject[]
        {
            cuttingBossRushTop,
            cuttingBossRushMid,
            cuttingBossRushBottom
        };
        
        // Each pass draws from the rows not yet used, with three, then two, then one choice, so
        // every row is cut exactly once.
        for (var i = 0; i < 3; i++)
        {
            var index = Random.Range(0, cuttingPositions.Length);

            var cutting = Instantiate(cuttingBossRushPrefab, cuttingPositions[index].transform.position,
                Quaternion.identity);

            cutting.warningTime = cuttingBossRushWarningTime;
            cutting.damageTime = cuttingBossRushDamageTime;

            cuttingPositions = cuttingPositions.RemoveAt(index);
            
            // Started on this controller and not awaited, so cuts overlap when their warning and
            // damage times exceed cuttingBossRushTimeBetweenAttacks.
            StartCoroutine(cutting.ActivateCoroutine());
            
            yield return new WaitForSeconds(cuttingBossRushTimeBetweenAttacks);
        }
        
        cuttingBossRushCeiling.SetActive(false);
        
        cuttingEnterFeedbacks?.StopFeedbacks();
        
        // Fixed pause after the last cut before the exit feedbacks play and the state returns.
        yield return new WaitForSeconds(3f);
        
        cuttingExitFeedbacks?.Initialization();
        cuttingExitFeedbacks?.PlayFeedbacks();
    }

    /// <summary>
    /// Whirlwind attack: animates into the spin (status 4), starts the lasers and the pull, and
    /// holds for whirlwindDuration. It then stops the pull, undoes ApplyWind with StopWind and
    /// animates the recovery (status 5).
    /// </summary>
    IEnumerator WhirlwindState()
    {
        _currentState = State.Whirlwind;

        whirlwindPreFeedbacks?.Initialization();
        whirlwindPreFeedbacks?.PlayFeedbacks();

        yield return StartCoroutine(AnimatorUtilities.SetIntAndWait(animator, 0, AnimatorStatus, 4));

        whirlwindFeedbacks?.Initialization();
        whirlwindFeedbacks?.PlayFeedbacks();

        // Laser spawning is not stopped with the pull; it keeps its own count and timing and can
        // outlast this state.
        StartCoroutine(WhirlwindLasers());
        var forceCoroutine = StartCoroutine(WhirlwindForce());

        yield return new WaitForSeconds(whirlwindDuration);

        StopCoroutine(forceCoroutine);
        KingVariables._Character.StopWind();

        whirlwindPreFeedbacks?.StopFeedbacks();
        whirlwindFeedbacks?.StopFeedbacks();

        whirlwindRecoverFeedbacks?.Initialization();
        whirlwindRecoverFeedbacks?.PlayFeedbacks();

        yield return StartCoroutine(AnimatorUtilities.SetIntAndWait(animator, 0, AnimatorStatus, 5));

        animator.SetInteger(AnimatorStatus, 0);
        
        yield return null;
    }

    /// <summary>
    /// Spawns whirlwindLaserAmount lasers at random points between the two limits, one every
    /// timeBetweenLasers.
    /// </summary>
    IEnumerator WhirlwindLasers()
    {
        for (int i = 0; i < whirlwindLaserAmount; i++)
        {
            // A Random.value of 0.25 places a laser a quarter of the way from the left limit to
            // the right.
            var laserPos = Vector3.Lerp(whirlwindLaserLeftLimit.position, whirlwindLaserRightLimit.position, Random.value);

            Instantiate(whirlwindLaserPrefab, laserPos, Quaternion.identity);

            yield return new WaitForSeconds(timeBetweenLasers);
        }
    }

    /// <summary>
    /// Pulls the king toward the boss every frame until WhirlwindState stops it. The force is
    /// positive when the king is left of the boss and negative when he is right of it.
    /// </summary>
    IEnumerator WhirlwindForce()
    {
        do
        {
            // No pull is applied while the king is dashing or his Hurt flag is set; the loop just
            // waits a frame.
            if (KingVariables._Character.MovementState.CurrentState == CharacterStates.MovementStates.Dashing || KingVariables._kingAnimator.GetBool(KingAnimatorHurt))
            {
                yield return null;
                continue;
            }
            
            float finalForce;
            if (KingVariables._corgiController.State.IsGrounded)
            {
                // Grounded and pressing away from the boss (left of it moving left, or right of it
                // moving right) uses the counter force. Grounded otherwise uses the grounded pull,
                // and airborne uses the ungrounded pull.
                if ((KingVariables._theKing.transform.position.x < transform.position.x &&
                     KingVariables._characterHorizontalMovement._horizontalMovement < 0) ||
                    (KingVariables._theKing.transform.position.x >= transform.position.x &&
                     KingVariables._characterHorizontalMovement._horizontalMovement > 0))
                {
                    if (KingVariables._theKing.transform.position.x < transform.position.x)
                    {
                        // Adds only what is missing to reach the target force, clamped to one
                        // direction. A target of 10 with 4 already applied adds 6; with 12 applied
                        // it adds 0, never a push the other way.
                        finalForce = Mathf.Clamp(
                            whirlwindPullCounterForceGrounded - KingVariables._corgiController.ForcesApplied.x, 0,
                            whirlwindPullCounterForceGrounded);
                    }
                    else
                    {
                        finalForce = Mathf.Clamp(
                            -whirlwindPullCounterForceGrounded - KingVariables._corgiController.ForcesApplied.x,
                            -whirlwindPullCounterForceGrounded, 0);
                    }
                }
                else
                {
                    if (KingVariables._theKing.transform.position.x < transform.position.x)
                    {
                        finalForce = Mathf.Clamp(whirlwindPullForceGrounded - KingVariables._corgiController.ForcesApplied.x, 0,
                            whirlwindPullForceGrounded);
                    }
                    else
                    {
                        finalForce = Mathf.Clamp(
                            -whirlwindPullForceGrounded - KingVariables._corgiController.ForcesApplied.x,
                            -whirlwindPullForceGrounded, 0);
                    }  
                }
            }
            else
            {
                if (KingVariables._theKing.transform.position.x < transform.position.x)
                {
                    finalForce = Mathf.Clamp(whirlwindPullForceUngrounded - KingVariables._corgiController.ForcesApplied.x, 0,
                        whirlwindPullForceUngrounded);
                }
                else
                {
                    finalForce = Mathf.Clamp(-whirlwindPullForceUngrounded - KingVariables._corgiController.ForcesApplied.x,
                        -whirlwindPullForceUngrounded, 0);
                }
            }

            // The controller force is scaled by frame time and time scale, while ApplyWind
            // receives the unscaled value.
            KingVariables._corgiController.AddHorizontalForce(finalForce * Time.timeScale * Time.deltaTime);
            KingVariables._Character.ApplyWind(finalForce);
            yield return null;
        } while (isActiveAndEnabled);
    }

    /// <summary>
    /// Normal puzzle: the boss sheathes its sword, lifts the camera's top limit and exposes the
    /// next live gem until it is destroyed or puzzleTime runs out. Destroying the last gem kills
    /// the boss; otherwise the boss unsheathes and the loop continues.
    /// </summary>
    IEnumerator PuzzleState()
    {
        _currentState = State.Puzzle;
        
        yield return StartCoroutine(AnimatorUtilities.SetIntAndWait(animator, 0, AnimatorStatus, 6));
        yield return StartCoroutine(Sheathe());

        bossBoundaries.UseTopBoundary = false;
        bossBoundaries.NumericBoundaries.UseTopBoundary =
            false;

        // Gems are used in list order; a gem that survives its puzzle is offered again the next
        // time.
        _currentPuzzle = puzzleList.FirstOrDefault(p => p.healthGem.IsAlive);

        // With no live gem left, the state ends here.
        if (_currentPuzzle == null) yield break;

        healthCollider.enabled = false;
        _currentPuzzle.healthGem.gameObject.SetActive(true);
        _currentPuzzle.puzzle.SetActive(true);

        _currentPuzzle.gemAnimator.SetInteger("status", 0);
        // The loop variable shadows the animator field only inside the loop; these are the
        // puzzle's child animators.
        foreach (var animator in _currentPuzzle.puzzle.GetComponentsInChildren<Animator>())
        {
            animator.SetInteger(AnimatorStatus, 2);
        }
        
        foreach (var feedback in _currentPuzzle.puzzle.GetComponentsInChildren<MMFeedbacks>())
        {
            feedback?.Initialization();
            feedback?.PlayFeedbacks();
        }
        
        var startTime = Time.time;

        puzzleFeedbacks?.Initialization();
        puzzleFeedbacks?.PlayFeedbacks();

        // Ends at whichever comes first: puzzleTime seconds elapsed or the gem's health dead.
        yield return new WaitWhile(() =>
            (Time.time - startTime) < _currentPuzzle.puzzleTime && _currentPuzzle.healthGem.IsAlive);

        foreach (var animator in _currentPuzzle.puzzle.GetComponentsInChildren<Animator>())
        {
            animator.SetInteger(AnimatorStatus, 0);
        }
        
        // Grace period after the puzzle closes, before the gem hides and the boss's own collider
        // returns.
        yield return new WaitForSeconds(bossGraceTime);
        _currentPuzzle.gemAnimator.SetInteger("status", -1);
        _currentPuzzle.healthGem.gameObject.SetActive(false);
        healthCollider.enabled = true;

        if (!_currentPuzzle.healthGem.IsAlive)
        {
            puzzleDeathFeedbacks?.Initialization();
            puzzleDeathFeedbacks?.PlayFeedbacks();
            
            if (_currentPuzzle.healthGem.TryGetComponent<Animator>(out var animatorD))
            {
                animatorD.SetBool(AnimatorDestroy, true);
            }
            
            // If other gems remain, the boss plays the hit reaction (status 7) and carries on to
            // the unsheathe below.
            if (puzzleList.Any(p => p.healthGem.IsAlive))
            {
                puzzleHitFeedbacks?.Initialization();
                puzzleHitFeedbacks?.PlayFeedbacks();
                yield return StartCoroutine(AnimatorUtilities.SetIntAndWait(animator, 0, AnimatorStatus, 7));
            }
            else
            {
                if (LevelManager.Instance.IsBossRushScene)
                {
                    FreezeKingScript.FreezeKingStatic();
                    BossRushManager.Instance.BossDefeated(12.5f);
                }
                
                // Final gem: layer 4 is weighted in and status 8 is set without waiting, and
                // layers 1 to 3 are zeroed. A second AnimatorUtilities call with 4 is then awaited
                // before the puzzle hides and the boss is killed.
                animator.SetLayerWeight(4, 1f);
                StartCoroutine(AnimatorUtilities.SetIntAndWait(animator, 0, AnimatorStatus, 8));
                animator.SetLayerWeight(3, 0f);
                animator.SetLayerWeight(2, 0f);
                animator.SetLayerWeight(1, 0f);
                yield return StartCoroutine(AnimatorUtilities.SetIntAndWait(animator, 4, AnimatorStatus, 8));
                
                _currentPuzzle.puzzle.SetActive(false);
                health.Kill();
                
                // Progress is saved only off Mythic: boss 3 is marked defeated and KilledByBoss is
                // cleared. The tower key is also stored, so a later Spawn outside boss rush takes
                // the portal path.
                if (GameManager.Instance.BossDifficulty != BossDifficulty.Mythic)
                {
                    GameManager.Instance.KilledByBoss = false;
                    ProgressController.Progress.saveBossDefeated(3);
                    ESAsync.Save("TowerLightBossDead", true);
                }
                // Skips the unsheathe and the boundary restore, since the fight is over.
                yield break;
            }
        }
        else
        {
            puzzleOutFeedbacks?.Initialization();
            puzzleOutFeedbacks?.PlayFeedbacks();
        }

        // The sword comes back, the puzzle hides and the top boundary returns before the next
        // state.
        yield return StartCoroutine(Unsheathe());
        _currentPuzzle.puzzle.SetActive(false);

        bossBoundaries.UseTopBoundary = true;
        bossBoundaries.NumericBoundaries.UseTopBoundary = true;
        
        animator.SetInteger(AnimatorStatus, 0);
        
        yield return null;
    }
    
    /// <summary>
    /// Boss-rush puzzle. Unlike PuzzleState, it blocks the blood arrow and the scythe on Mythic,
    /// freezes the king and clears crystal arrows. It then teleports him to the gem's
    /// kingTpPosition and shows its lights before unfreezing him. The wait also ends when
    /// KingGotHit is called, and victory reports 5 instead of 12.5 to the boss-rush manager.
    /// </summary>
    IEnumerator PuzzleStateBossRush()
    {
        _currentState = State.Puzzle;

        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            KingVariables._bowController.bloodArrowPermitted = false;
            KingVariables._skillController.throwScytheAllowed = false;
        }
        
        yield return StartCoroutine(AnimatorUtilities.SetIntAndWait(animator, 0, AnimatorStatus, 6));
        yield return StartCoroutine(Sheathe());

        bossBoundaries.UseTopBoundary = false;
        bossBoundaries.NumericBoundaries.UseTopBoundary =
            false;

        _currentPuzzle = puzzleListBossRush.FirstOrDefault(p => p.healthGem.IsAlive);

        if (_currentPuzzle == null) yield break;
        
        FreezeKingScript.FreezeKingStatic();
        NewCrystalArrowController.DestroyAllCrystalArrows();
        yield return new WaitForSeconds(2f);


        // Cleared before the gem is shown, so a hit from an earlier state cannot end this puzzle.
        _kingHit = false;
        
        healthCollider.enabled = false;
        _currentPuzzle.healthGem.gameObject.SetActive(true);
        _currentPuzzle.puzzle.SetActive(true);

        _currentPuzzle.gemAnimator.SetInteger("status", 0);
        foreach (var animator in _currentPuzzle.puzzle.GetComponentsInChildren<Animator>())
        {
            animator.SetInteger(AnimatorStatus, 2);
        }

        yield return new WaitForSeconds(1f); 
        
        // The teleport happens while the king is frozen, followed by a frame before the lights
        // appear.
        KingVariables._theKing.transform.position = _currentPuzzle.kingTpPosition.position;
        yield return null;

        _currentPuzzle.lightsFather.SetActive(true);
        
        yield return new WaitForSeconds(0.25f);
        
        FreezeKingScript.UnFreezeKingStatic();
        
        foreach (var feedback in _currentPuzzle.puzzle.GetComponentsInChildren<MMFeedbacks>())
        {
            feedback?.Initialization();
            feedback?.PlayFeedbacks();
        }
        
        var startTime = Time.time;

        puzzleFeedbacks?.Initialization();
        puzzleFeedbacks?.PlayFeedbacks();

        // Never ends while the king's controller is disabled or he is totally invulnerable, even
        // past puzzleTime. Otherwise it ends on a hit, on timeout or when the gem dies.
        yield return new WaitWhile(() =>
            !KingVariables._corgiController.enabled || KingVariables._health.TotalInvulnerable || (!_kingHit && (Time.time - startTime) < _currentPuzzle.puzzleTime && _currentPuzzle.healthGem.IsAlive));

        foreach (var animator in _currentPuzzle.puzzle.GetComponentsInChildren<Animator>())
        {
            animator.SetInteger(AnimatorStatus, 0);
        }

        yield return new WaitForSeconds(bossGraceTime);
        _currentPuzzle.gemAnimator.SetInteger("status", -1);
        _currentPuzzle.healthGem.gameObject.SetActive(false);
        healthCollider.enabled = true;

        if (!_currentPuzzle.healthGem.IsAlive)
        {
            puzzleDeathFeedbacks?.Initialization();
            puzzleDeathFeedbacks?.PlayFeedbacks();
            
            if (_currentPuzzle.healthGem.TryGetComponent<Animator>(out var animatorD))
            {
                animatorD.SetBool(AnimatorDestroy, true);
            }
            
            _currentPuzzle.lightsFather.SetActive(false);
            if (puzzleListBossRush.Any(p => p.healthGem.IsAlive))
            {
                puzzleHitFeedbacks?.Initialization();
                puzzleHitFeedbacks?.PlayFeedbacks();
                yield return StartCoroutine(AnimatorUtilities.SetIntAndWait(animator, 0, AnimatorStatus, 7));
            }
            else
            {
                if (LevelManager.Instance.IsBossRushScene)
                {
                    FreezeKingScript.FreezeKingStatic();
                    BossRushManager.Instance.BossDefeated(5f);
                }
                
                animator.SetLayerWeight(4, 1f);
                StartCoroutine(AnimatorUtilities.SetIntAndWait(animator, 0, AnimatorStatus, 8));
                animator.SetLayerWeight(3, 0f);
                animator.SetLayerWeight(2, 0f);
                animator.SetLayerWeight(1, 0f);
                yield return StartCoroutine(AnimatorUtilities.SetIntAndWait(animator, 4, AnimatorStatus, 8));
                
                _currentPuzzle.puzzle.SetActive(false);
                health.Kill();
                
                if (GameManager.Instance.BossDifficulty != BossDifficulty.Mythic)
                {
                    GameManager.Instance.KilledByBoss = false;
                    ProgressController.Progress.saveBossDefeated(3);
                    ESAsync.Save("TowerLightBossDead", true);
                }
                yield break;
            }
        }
        else
        {
            puzzleOutFeedbacks?.Initialization();
            puzzleOutFeedbacks?.PlayFeedbacks();

            // Waits for the king's controller to be enabled again before hiding the lights.
            yield return new WaitWhile(() => !KingVariables._corgiController.enabled);
            
            _currentPuzzle.lightsFather.SetActive(false);
        }

        yield return StartCoroutine(Unsheathe());
        _currentPuzzle.puzzle.SetActive(false);

        bossBoundaries.UseTopBoundary = true;
        bossBoundaries.NumericBoundaries.UseTopBoundary = true;
        
        animator.SetInteger(AnimatorStatus, 0);
        
        yield return null;
    }

    /// <summary>
    /// Public entry that ends the current boss-rush puzzle's wait; nothing in this class calls it.
    /// </summary>
    public void KingGotHit()
    {
        _kingHit = true;
    }

    /// <summary>
    /// Mythic waves attack: picks a direction, points the sword and activates the falling-platform
    /// group and the floor light. It then fires the slashes and deactivates both two seconds after
    /// the last one.
    /// </summary>
    IEnumerator WavesState()
    {
        _currentState = State.Waves;

        var scale = transform.localScale;
        
        
        // A Random.value above 0.5 picks right-to-left, about half the time.
        var rightToLeft = Random.value > 0.5f;

        if (rightToLeft)
        {
            // Positive x scale for right-to-left and negative for left-to-right; taking the
            // absolute value first makes the result independent of the previous sign.
            var scaleS = wavesSwordTransform.localScale;
            scaleS.x = Mathf.Abs(scaleS.x);
            wavesSwordTransform.localScale = scaleS;
        }
        else
        {
            var scaleS = wavesSwordTransform.localScale;
            scaleS.x = Mathf.Abs(scaleS.x) * -1;
            wavesSwordTransform.localScale = scaleS;
        }
        
        yield return new WaitForSeconds(1f);

        startWavesFeedbacks.Play(true);
        
        destroyingFather.SetActive(true);

        // Each platform is set up manually once its parent has been activated.
        foreach (var f in destroyingFather.GetComponentsInChildren<CustomFallingPlatform>())
        {
            f.ManualInit();
        }
        
        yield return new WaitForSeconds(1f);
        
        floorLight.SetActive(true);
        
        animator.SetInteger(AnimatorStatus, 12);

        yield return new WaitForSeconds(0.75f);
        
        // Slashes run as independent coroutines, so several are on screen at once while this loop
        // only paces the shots.
        for (int i = 0; i < wavePairs * 2; i++)
        {
            animator.SetTrigger(WavesShoot);
            StartCoroutine(InstantiateSlashWave(rightToLeft));
            yield return new WaitForSeconds(wavePairDuration/2f);
        }

        animator.SetInteger(AnimatorStatus, 0);
        
        yield return new WaitForSeconds(2f);
        
        floorLight.SetActive(false);

        destroyingFather.SetActive(false);

        endWavesFeedbacks.Play(true);
    }

    /// <summary>
    /// Moves one slash across the arena with two speed-based DOTween moves. It goes first to the
    /// end point, where its Destroy trigger fires, then a further stretch while that animation
    /// plays, and then it is destroyed.
    /// </summary>
    IEnumerator InstantiateSlashWave(bool rightToLeft)
    {
        var position = rightToLeft
            ? waveRightToLeftInstantiatePosition.transform.position
            : waveLeftToRightInstantiatePosition.transform.position;
        
        var rotation = rightToLeft
            ? Quaternion.AngleAxis(180f, Vector3.forward)
            : Quaternion.identity;
        
        var wave = Instantiate(waveAnimator, position, rotation);

        // Left to right from x -20 with speed 40 and alive time 3 ends at x 100; for right to left
        // the start x is negated and the distance subtracted.
        var endXPosition = (rightToLeft ? -waveRightToLeftInstantiatePosition.transform.position.x : waveLeftToRightInstantiatePosition.transform.position.x) + (rightToLeft ? -1 : 1) * waveSpeed * waveTimeAlive;
        // Overrun past the end point equal to 0.34 s at waveSpeed: 13.6 units at speed 40.
        var endDestinationX = endXPosition + (rightToLeft ? -1 : 1) * waveSpeed * 0.34f;
        
        // SetSpeedBased makes the second argument a speed, so travel time depends on the distance.
        yield return wave.transform.DOMoveX(endXPosition, waveSpeed).SetEase(Ease.Linear).SetSpeedBased().WaitForCompletion();
        
        wave.SetTrigger("Destroy");
        
        yield return wave.transform.DOMoveX(endDestinationX, waveSpeed).SetEase(Ease.Linear).SetSpeedBased().WaitForCompletion();

        yield return new WaitForSeconds(1f); //tiempo para q desaparezca la animacion

        Destroy(wave.gameObject);
    }

    /// <summary>
    /// Puts the sword away: sets the sheathe bool and waits a frame so layer 3 reflects it. Over
    /// two half-length tweens it fades layer 1 out, then fades layers 1 and 2 in together. A 1.2 s
    /// layer 3 state gives two 0.6 s tweens.
    /// </summary>
    IEnumerator Sheathe()
    {
        animator.SetBool(AnimatorSheathe, true);

        yield return null;
        
        sheatheFeedbacks?.Initialization();
        sheatheFeedbacks?.PlayFeedbacks();

        var waitTime = animator.GetCurrentAnimatorStateInfo(3).length / 2f;
        
        yield return DOTween.To((value) =>
            {
                animator.SetLayerWeight(1, value);
            }, 1f, 0f, waitTime)
            .WaitForCompletion();
        
        yield return DOTween.To((value) =>
            {
                animator.SetLayerWeight(1, value);
                animator.SetLayerWeight(2, value);
            }, 0f, 1f, waitTime)
            .WaitForCompletion();
    }
    /// <summary>
    /// Reverse of Sheathe: clears the bool, fades layers 1 and 2 out, plays the unsheathe feedback,
    /// then fades layer 1 back in, leaving layer 2 at 0.
    /// </summary>
    IEnumerator Unsheathe()
    {
        animator.SetBool(AnimatorSheathe, false);

        yield return null;

        var waitTime = animator.GetCurrentAnimatorStateInfo(3).length / 2f;
        
        yield return DOTween.To((value) =>
            {
                animator.SetLayerWeight(1, value);
                animator.SetLayerWeight(2, value);
            }, 1f, 0f, waitTime)
            .WaitForCompletion();
        
        unsheatheFeedbacks?.Initialization();
        unsheatheFeedbacks?.PlayFeedbacks();
        
        yield return DOTween.To((value) =>
            {
                animator.SetLayerWeight(1, value);
            }, 0f, 1f, waitTime)
            .WaitForCompletion();
    }
    /// <summary>
    /// Intro form of Unsheathe: it times its tweens from layer 0's current state instead of layer
    /// 3, sets no bool, and then waits introTime.
    /// </summary>
    IEnumerator UnsheatheStart()
    {
        yield return null;

        var waitTime = animator.GetCurrentAnimatorStateInfo(0).length / 2f;
        
        yield return DOTween.To((value) =>
            {
                animator.SetLayerWeight(1, value);
                animator.SetLayerWeight(2, value);
            }, 1f, 0f, waitTime)
            .WaitForCompletion();
        
        yield return DOTween.To((value) =>
            {
                animator.SetLayerWeight(1, value);
            }, 0f, 1f, waitTime)
            .WaitForCompletion();

        yield return new WaitForSeconds(introTime);
    }

    /// <summary>
    /// Mythic trap loop: after 3 s, each tick may spawn a trap at the king's current position,
    /// which is removed 1.5 s later.
    /// </summary>
    IEnumerator TrapCoroutine()
    {
        yield return new WaitForSeconds(3f);
        
        do
        {
            if (trapTriggerChance >= Random.value)
            {
                var trapAnim = Instantiate(trapGameObject, KingVariables._theKing.transform.position, Quaternion.identity);
                trapAnim.SetInteger(AnimatorStatus, 1);
                DOVirtual.DelayedCall(1.5f, () => Destroy(trapAnim.gameObject));
            }
            
            yield return new WaitForSeconds(timeBetweenTraps);
            // Blocks while a puzzle is the current state; _currentState stays Puzzle until the
            // next state starts, so traps resume only then.
            yield return new WaitUntil(() => _currentState != State.Puzzle);
        } while (isActiveAndEnabled && health.IsAlive);
    }
    
    /// <summary>
    /// Chooses the next state. A parsed forceState wins. Otherwise Puzzle comes after
    /// statesForPuzzle other picks, and on Mythic Waves comes after statesForWaves further picks.
    /// Any other call makes a random pick among the least-used states.
    /// </summary>
    State NextState()
    {
        if (Enum.TryParse(forceState, out State finalState)) return finalState;
        
        if (_statesForPuzzleCounter >= statesForPuzzle)
        {
            _statesForPuzzleCounter = 0;
            return State.Puzzle;
        }

        _statesForPuzzleCounter++;
        
        // The waves counter advances only on calls that did not return Puzzle. With 3 and 2 on
        // Mythic the order runs random, random, Waves, Puzzle, then repeats.
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            if (_statesForWavesCounter >= statesForWaves)
            {
                _statesForWavesCounter = 0;
                return State.Waves;
            }

            _statesForWavesCounter++;
        }

        // Candidates are the states other than the last one whose count equals the lowest count.
        // Counts of Falling 2, Cutting 1 and Whirlwind 1, with Cutting last, leave only Whirlwind.
        var states = _stateCounter.Where(pair => pair.Key != _currentState && pair.Value ==
                                                 _stateCounter.Min(p => p.Value))
            .Select(pair => pair.Key).ToArray();

        var state = states[Random.Range(0, states.Length)];
        
        // Incrementing the chosen count keeps the three attacks rotating evenly.
        _stateCounter[state]++;
        
        return state;
    }

    /// <summary>
    /// Counters for the scheduled states; both start at zero and are reset when their state is
    /// returned.
    /// </summary>
    private int _statesForPuzzleCounter;
    private int _statesForWavesCounter;

    /// <summary>
    /// Dropdown source for forceState: "NONE" followed by every State name.
    /// </summary>
    List<string> StatesValues()
    {
        var list = Enum.GetNames(typeof(State)).ToList();
        list.Insert(0, "NONE");
        return list;
    }
    
}
