/*
 * Runs a boss fight as a chain of coroutines. Start sets health by difficulty and launches Spawn,
 * which plays the intro and then starts StatesLoop. StatesLoop keeps asking NextState for the
 * least-used attack and runs that attack coroutine to completion. Once health is gone it runs
 * HardBulletHellState and the AfterCombat block, waits for Death(), and finishes with DeathState.
 * The attack coroutines share the boss transform, the animator and the _inLeftSide and _damaged
 * flags; the hit callbacks set _damaged and LateUpdate clears it each frame. Bullet-hell
 * projectiles come from two prewarmed ObjectPools whose get callbacks read a spawn position that
 * the caller must store just before each Get.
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
using UnityEngine.Pool;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

/// <summary>
/// Attack logic lives in one coroutine per state; the nested config classes hold the inspector
/// settings for each attack.
/// </summary>
public class QueenGeneralBossController : IController
{
    /// <summary>
    /// Starting health for the non-Mythic difficulties, chosen in Start from GameManager's
    /// _difficulty and copied to InitialHealth, MaximumHealth and CurrentHealth together.
    /// </summary>
    [SerializeField] private int easyHealth;
    [SerializeField] private int normalHealth;
    [SerializeField] private int hardHealth;
    /// <summary>
    /// Used instead of the three fields above whenever BossDifficulty is Mythic, whatever
    /// _difficulty holds.
    /// </summary>
    [SerializeField] private int bossRushHealth;
    
    /// <summary>
    /// Written into GameManager.enemyDamageMultiplier in Start for Mythic fights and set back to 1
    /// in OnDestroy, so the change lasts as long as this boss exists.
    /// </summary>
    [SerializeField] private int mythicDamageMultiplier = 2;
    
    [Header("States Settings")]
    [SerializeField] private SpawnConfig spawnConfig = new();
    [SerializeField] private GenkidamaConfig genkidamaConfig = new();
    [SerializeField] private GenkidamaConfig genkidamaConfigMythic = new();
    [SerializeField] private GuidedShotConfig guidedShotConfig = new();
    [SerializeField] private MultiShotConfig multiShotConfig = new();
    [SerializeField] private BulletHellConfig bulletHellConfig = new();
    [SerializeField] private BulletHellConfig bulletHellConfigMythic = new();
    [SerializeField] private SealsConfig sealsConfig = new();
    [SerializeField] private ReboundConfig reboundConfig = new();
    [SerializeField] private ReboundConfig reboundConfigMythic = new();
    [SerializeField] private HardBulletHellConfig hardBulletHellConfig = new();
    
    [Header("Common References")]
    [SerializeField] private Fungus.Flowchart _flowchart;
    /// <summary>
    /// Physics body that MoveStump places where the boss stood and spins whenever the boss
    /// teleports away during Genkidama.
    /// </summary>
    [SerializeField] private Rigidbody2D stump;
    /// <summary>
    /// Hazards shown only during ReboundState, tweened between the enabled and disabled marker
    /// positions of the active ReboundConfig.
    /// </summary>
    [SerializeField] private Transform damageFloor;
    [SerializeField] private Transform damageWallR;
    [SerializeField] private Transform damageWallL;
    /// <summary>
    /// Moved onto the king in every Update, so it tracks the king's position continuously.
    /// </summary>
    [SerializeField] private Transform armIK;
    /// <summary>
    /// Activated in Start and deactivated at the end of DeathState. Outside boss rush the default
    /// boundaries are entered again afterwards.
    /// </summary>
    [SerializeField] private Com.LuisPedroFonseca.ProCamera2D.ProCamera2DTriggerBoundaries boosCameraBoundaries;
    [SerializeField] private Com.LuisPedroFonseca.ProCamera2D.ProCamera2DTriggerBoundaries defaultCameraBoundaries;
    /// <summary>
    /// Number of spots filled in CopiesMythicState: one for the real boss and the rest for
    /// fakeGeneralPrefab copies. It indexes a shuffled list of nine quadrant indices, so it must
    /// not exceed nine.
    /// </summary>
    [SerializeField] private int totalNumberOfGenerals = 6;
    [SerializeField] private GameObject slowFastBulletHell;
    [SerializeField] private MMFeedbacks slowFastParticles;
    /// <summary>
    /// Activated during the Mythic GenkidamaState and moved with the boss in MoveInBounds. It is
    /// switched off when the charge completes or is cancelled.
    /// </summary>
    [SerializeField] private GameObject genkidamaMythicShield;
    [SerializeField] private GameObject genkidamaMythicShieldSprite;
    /// <summary>
    /// Paired by index: quadrantMin[k] and quadrantMax[k] bound quadrant k. Both arrays need at
    /// least nine entries, because the shuffled indices reach 8.
    /// </summary>
    [SerializeField] private Transform[] quadrantMin;
    [SerializeField] private Transform[] quadrantMax;
    [SerializeField] private GameObject fakeGeneralPrefab;
    
    [Header("Common Feedbacks")]
    [SerializeField] private MMFeedbacks teleportInFeedbacks;
    [SerializeField] private MMFeedbacks teleportOutFeedbacks;
    [SerializeField] private MMFeedbacks teleportWarningFeedbacks;

    [Header("Debug")]
    [SerializeField, Dropdown("StatesValues")] private string forceState;

    /// <summary>
    /// Animator parameter hashes, computed once. The integer values each state writes to status
    /// (-1, 0 to 9, 12 to 15) must match the animator controller's transitions.
    /// </summary>
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorGenkiFake = Animator.StringToHash("GenkiFakeTrigger");
    private static readonly int AnimatorGenkiChargeStatus = Animator.StringToHash("GenkiChargeStatus");
    private static readonly int AnimatorGuidedShot = Animator.StringToHash("GuidedShotTrigger");
    private static readonly int AnimatorMultiShot = Animator.StringToHash("MultiShotTrigger");
    private static readonly int AnimatorSeal = Animator.StringToHash("seal");
    private static readonly int AnimatorReboundShot = Animator.StringToHash("ReboundShotTrigger");
    private static readonly int AnimatorExtraAuraStatus = Animator.StringToHash("ExtraAuraStatus");
    
    /// <summary>
    /// How many times each attack has been picked. Only the six regular attacks are keys, so Spawn,
    /// HardBulletHell and Death are reached only through forceState or StatesLoop's ending path.
    /// </summary>
    private readonly Dictionary<State, int> _stateCounter = new Dictionary<State, int>();

    private State _lastState = State.Spawn;
    /// <summary>
    /// NextState excludes this value, so the same regular attack is not picked twice in a row.
    /// </summary>
    private State _currentState = State.Spawn;

    /// <summary>
    /// Side the boss is on after its latest teleport, true for the left area. Each teleport block
    /// reads it to jump to the opposite side and then flips it.
    /// </summary>
    private bool _inLeftSide;
    /// <summary>
    /// Set by the two hit callbacks and cleared in LateUpdate, so it means "hit during this frame".
    /// A coroutine resuming after yield return null sees it before LateUpdate clears it. Hits that
    /// land while a coroutine sits in a WaitForSeconds are cleared without being seen.
    /// </summary>
    private bool _damaged;
    /// <summary>
    /// Set only by Death(). StatesLoop waits on it after the AfterCombat block and before running
    /// DeathState.
    /// </summary>
    private bool _death = false;
    /// <summary>
    /// Set only by isSpawnAnimationDone(). Spawn waits on it after starting the dialogue block
    /// outside the boss-rush scene.
    /// </summary>
    private bool _spawnAnimationDone = false;
    
    /// <summary>
    /// Position for the next projectile taken from the normal pool. Callers assign it right before
    /// Get, because PoolGet reads it. The far-off starting value matches where PoolCreate
    /// instantiates, so the prewarm in Awake leaves projectiles off-screen.
    /// </summary>
    private Vector2 _poolProjectilePosition = new Vector2(-10000, -10000);
    private Vector2 _poolHardProjectilePosition = new Vector2(-10000, -10000);
    
    /// <summary>
    /// Rebound objects spawned by the current ReboundState, kept so their vanish feedback can be
    /// played when the attack ends.
    /// </summary>
    private List<GameObject> _rebounds;
    /// <summary>
    /// Shuriken launch points mapped to availability, where true means free. SealsState rebuilds it
    /// on each run, and SealProjectile reserves and frees entries.
    /// </summary>
    private Dictionary<Transform, bool> _sealsPositions;
    
    private ObjectPool<BouncingMissileController> _bulletHellPool;
    private ObjectPool<BouncingMissileController> _hardBulletHellPool;
    
    /// <summary>
    /// King position captured in Start. HardBulletHellState puts the king back here during its
    /// ending.
    /// </summary>
    private Vector3 _kingPositionAtStart;

    /// <summary>
    /// Seeds the attack counters, then builds both projectile pools and prewarms each one by taking
    /// poolSize items and then handing them all back. Taking all of them before releasing any is
    /// what forces poolSize distinct instances: a Get followed at once by a Release would keep
    /// returning the same single object.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        _stateCounter.Add(State.Genkidama, 0);
        _stateCounter.Add(State.GuidedShot, 0);
        _stateCounter.Add(State.MultiShot, 0);
        _stateCounter.Add(State.BulletHell, 0);
        _stateCounter.Add(State.Seals, 0);
        _stateCounter.Add(State.Rebound, 0);
        
        _rebounds = new List<GameObject>(reboundConfig.reboundPositions.Length);

        // Twice the shots of one burst, using the Mythic burst size when that difficulty is
        // active; for example, shotsPerBurst 24 gives 48 prewarmed projectiles. The pool can still
        // grow beyond this on demand, up to the maxSize of 10000.
        int poolSize = GameManager.Instance.BossDifficulty == BossDifficulty.Mythic ? bulletHellConfigMythic.shotsPerBurst * 2 : bulletHellConfig.shotsPerBurst * 2;
        // Arguments in order: create, on-get, on-release, no destroy callback, collection check on
        // (releasing an item that is already pooled throws), default capacity, maximum size.
        _bulletHellPool = new ObjectPool<BouncingMissileController>(
            PoolCreate,
            PoolGet,
            PoolRelease,
            null,
            true,
            poolSize,
            10000
        );
        
        //pre-instantiate all enemies
        List<BouncingMissileController> list = new List<BouncingMissileController>();
        // Every Get here runs PoolGet, which moves the projectile to _poolProjectilePosition,
        // still at its far-off starting value.
        for (int i = 0; i < poolSize; i++)
        {
            list.Add(_bulletHellPool.Get());
        }
        foreach(var p in list)
        {
            _bulletHellPool.Release(p);
        }

        // The hard pool is sized from the hard config alone and has its own position field, so the
        // two pools can be fed without sharing state.
        poolSize = hardBulletHellConfig.shotsPerBurst * 2;
        _hardBulletHellPool = new ObjectPool<BouncingMissileController>(
            HardPoolCreate,
            HardPoolGet,
            HardPoolRelease,
            null,
            true,
            poolSize,
            10000
        );
        
        // The same list is reused, so it must be cleared first; otherwise the first pool's items
        // would be released into the second pool.
        list.Clear();
        for (int i = 0; i < poolSize; i++)
        {
            list.Add(_hardBulletHellPool.Get());
        }
        foreach(var p in list)
        {
            _hardBulletHellPool.Release(p);
        }
    }

    /// <summary>
    /// Applies the difficulty settings, hooks events and starts the intro. Health is set here,
    /// after base.Start has run, rather than in Awake.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            GameManager.Instance.enemyDamageMultiplier = mythicDamageMultiplier;
        }        
        // Zero-damage hits still set _damaged, so they count toward the Genkidama cancel
        // threshold.
        health.OnHitZeroDamage += OnHitZeroDamage;
        boosCameraBoundaries.gameObject.SetActive(true);
        _kingPositionAtStart = KingVariables._theKing.transform.position;

        // Mythic takes priority over the regular difficulty. Each branch that applies sets
        // DamagepopupMinimumHealth to 0, which selects the plain ratio in KingDeath.
        if(GameManager.Instance.BossDifficulty == BossDifficulty.Mythic){
            health.InitialHealth = bossRushHealth;
            health.MaximumHealth = bossRushHealth;
            health.CurrentHealth = bossRushHealth;
            health.DamagepopupMinimumHealth = 0;
        }else {

            // A _difficulty value other than these three leaves the health component as it was.
            switch (GameManager.Instance._difficulty)
            {
                case Difficulty.Easy:
                    health.InitialHealth = easyHealth;
                    health.MaximumHealth = easyHealth;
                    health.CurrentHealth = easyHealth;
                    health.DamagepopupMinimumHealth = 0;
                    break;
                case Difficulty.Normal:
                    health.InitialHealth = normalHealth;
                    health.MaximumHealth = normalHealth;
                    health.CurrentHealth = normalHealth;
                    health.DamagepopupMinimumHealth = 0;
                    break;
                case Difficulty.Hard:
                    health.InitialHealth = hardHealth;
                    health.MaximumHealth = hardHealth;
                    health.CurrentHealth = hardHealth;
                    health.DamagepopupMinimumHealth = 0;
                    break;
            }
            
            
        }

        // Only in boss rush is the boss's remaining health reported when the king dies. OnDestroy
        // removes this handler again.
        if (LevelManager.Instance.IsBossRushScene) { 
            KingVariables._health.OnDeath += KingDeath;
        }
        
        StartCoroutine(Spawn());
    }

    /// <summary>
    /// Reports the boss's remaining health as a percentage to BossRushManager once the king's
    /// health has reached zero. The early return ignores OnDeath while the king's health is still
    /// positive.
    /// </summary>
    private void KingDeath()
    {
        if (KingVariables._health.CurrentHealth > 0)
        {
            return;
        }

        // With a positive DamagepopupMinimumHealth, the percentage is measured against a threshold
        // of DamagepopupMinimumHealth/BaseHealth*MaximumHealth. With 50, 100 and 1000 the
        // threshold is 500, and CurrentHealth 800 (200 taken) gives (500-200)/500*100 = 60.
        // Otherwise it is plain CurrentHealth/MaximumHealth*100, so 250 of 1000 gives 25.
        float percentage;
        if (health.DamagepopupMinimumHealth > 0)
        {
            percentage = ((float)health.DamagepopupMinimumHealth / (float)health.BaseHealth * (float)health.MaximumHealth - ((float)health.MaximumHealth - (float)health.CurrentHealth)) / ((float)health.DamagepopupMinimumHealth / (float)health.BaseHealth * (float)health.MaximumHealth) * 100f;    
        }
        else
        {
            percentage = (float)health.CurrentHealth / (float)health.MaximumHealth * 100f;    
        }
        Debug.Log("BOSS PERCENT: " + percentage);

        BossRushManager.Instance.KingDefeated(percentage);
    }

    protected override void Update()
    {
        base.Update();
        // Runs after base.Update, so the IK target already holds this frame's king position when
        // later scripts read it.
        armIK.transform.position = KingVariables._theKing.transform.position;
    }

    /// <summary>
    /// Clears the per-frame hit flag after the coroutines have had their chance to read it this
    /// frame.
    /// </summary>
    private void LateUpdate()
    {
        _damaged = false;
    }

    /// <summary>
    /// Undoes what Start changed outside this object: it removes the king's OnDeath handler and,
    /// for Mythic, restores the enemy damage multiplier. Removing a handler that was never added
    /// has no effect.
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
    /// Intro sequence. It freezes the king and plays the spawn loop for 5 + timeInLoop seconds.
    /// Outside the boss-rush scene it runs the dialogue and waits for the spawn-animation callback.
    /// It then returns to idle and starts StatesLoop. The king stays frozen through the whole intro
    /// and is released just before the first attack.
    /// </summary>
    private IEnumerator Spawn()
    {
        FreezeKingScript.FreezeKingStatic();

        // Status -1 is the pre-spawn pose, set before the spawn feedbacks start.
        characterAnimator.SetInteger(AnimatorStatus, -1);
        
        spawnConfig.startSpawnFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(5 + spawnConfig.timeInLoop);
        spawnConfig.startSpawnFeedbacks?.StopFeedbacks();

        // The boss-rush scene skips the dialogue and waits a fixed 2 seconds instead of waiting
        // for isSpawnAnimationDone.
        if (SceneManager.GetActiveScene().name != "BossRushQueenGeneral")
        {
            // The long dialogue plays once per save: the flag is stored and the game saved at
            // once, so later visits run the short AlreadyDone block.
            if (!ESAsync.Load<bool>("QueenGeneralDialogueDone", false))
            {
                _flowchart.ExecuteBlock("BeforeCombat");
                ESAsync.Save("QueenGeneralDialogueDone", true);
                ESAsync.SaveGame(false);
            }
            else 
            {
                _flowchart.ExecuteBlock("AlreadyDone");
            }

            // Only isSpawnAnimationDone sets this flag, so the intro holds here until it is
            // called.
            yield return new WaitUntil(() => _spawnAnimationDone);
        }
        else
        {
            yield return new WaitForSeconds(2);
        }
        
        spawnConfig.endSpawnFeedbacks?.PlayFeedbacks();
        
        characterAnimator.SetInteger(AnimatorStatus, 0);

        yield return new WaitForSeconds(1.2f + spawnConfig.timeAfter);
        
        FreezeKingScript.UnFreezeKingStatic();
        
        // Started as a separate coroutine, so Spawn ends while the loop carries on.
        StartCoroutine(StatesLoop());
    }

    /// <summary>
    /// Runs one attack at a time to completion, choosing each with NextState, while the boss is
    /// alive and enabled. When health runs out, the current attack still finishes. The final
    /// HardBulletHell phase, the AfterCombat block and DeathState then follow, in that order.
    /// </summary>
    private IEnumerator StatesLoop()
    {
        while (health.IsAlive && isActiveAndEnabled)
        {
            _lastState = _currentState;
            _currentState = NextState();

            switch (_currentState)
            {
                // Reachable only through forceState, since Spawn is not a counter key.
                case State.Spawn:
                    yield return Spawn();
                    break;
                case State.Genkidama:
                    yield return GenkidamaState();
                    break;
                case State.GuidedShot:
                    yield return GuidedShotState();
                    break;
                case State.MultiShot:
                    // MultiShot and BulletHell each share their counter slot with a Mythic-only
                    // variant, so Mythic fights get the copies attack and the mythic bullet hell
                    // in their place.
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
                    {
                        yield return CopiesMythicState();
                    }
                    else
                    {
                        yield return MultiShotState();
                    }
                    break;
                case State.BulletHell:
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
                    {
                        yield return BulletHellMythicState();
                    }
                    else
                    {
                        yield return BulletHellState();
                    }
                    break;
                case State.Seals:
                    yield return SealsState();
                    break;
                case State.Rebound:
                    yield return ReboundState();
                    break;
                case State.HardBulletHell:
                    yield return HardBulletHellState();
                    break;
                case State.Death:
                    yield return DeathState();
                    break;
            }
        }

        // Skipped when the loop ended because the object was disabled, so the ending runs only
        // after health runs out on an active boss.
        if (isActiveAndEnabled)
        {
            _lastState = _currentState;
            _currentState = State.HardBulletHell;
            yield return HardBulletHellState();

            _flowchart.ExecuteBlock("AfterCombat");
            
            // Only Death() sets _death, so the fight holds here after the AfterCombat block until
            // it is called.
            yield return new WaitUntil(() => _death);
            
            _lastState = _currentState;
            _currentState = State.Death;
            yield return DeathState();
        }
    }

    /// <summary>
    /// Picks uniformly among the attacks with the lowest use count, excluding the attack just run,
    /// and increments the chosen one's count. Example: counts Genkidama 2, GuidedShot 1, MultiShot
    /// 1, BulletHell 2, Seals 2, Rebound 2, with GuidedShot current. The minimum is 1, only
    /// MultiShot qualifies, and its count becomes 2. A forced state returns without touching any
    /// count.
    /// </summary>
    private State NextState()
    {
        if (Enum.TryParse(forceState, out State state))
        {
            return state;
        }
        
        int minState = _stateCounter.Min(p => p.Value);
        var choose = _stateCounter.Where(pair => pair.Key != _currentState && pair.Value == minState).Select(pair => pair.Key).ToArray();
        // Integer Random.Range excludes its upper bound, so the index stays inside the candidate
        // array.
        State returnState = choose[Random.Range(0, choose.Length)];
        _stateCounter[returnState] = _stateCounter[returnState] + 1;
        return returnState;
    }

    /// <summary>
    /// Charge attack. The boss teleports to a random point on one side and charges for loadDuration
    /// seconds, reading _damaged once per frame. Each hit below hitsForCancel makes it feint and
    /// teleport to the other side, and reaching hitsForCancel aborts the charge. If the charge
    /// completes, genkiDamageCollider is instantiated at genkiDmgPosition.
    /// </summary>
    private IEnumerator GenkidamaState()
    {
        var config = GameManager.Instance.BossDifficulty == BossDifficulty.Mythic ? genkidamaConfigMythic : genkidamaConfig;
        
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            genkidamaMythicShield.SetActive(true);
            genkidamaMythicShieldSprite.SetActive(true);
        }

        // Random side pick: true moves the boss into the right-hand rectangle facing left and
        // records _inLeftSide as false; false does the mirror image. The flip blocks below read
        // this value to go to the opposite side.
        _inLeftSide = Random.value >= 0.5f;
        if (_inLeftSide)
        {
            MoveInBounds(config.rightSideLeftBottom.position, config.rightSideRightTop.position);
            FaceLeft();
            _inLeftSide = false;
        }
        else
        {
            MoveInBounds(config.leftSideLeftBottom.position, config.leftSideRightTop.position);
            FaceRight();
            _inLeftSide = true;
        }
        
        SetAura(0.5f, 1f);
        characterAnimator.SetInteger(AnimatorStatus, 7);
        teleportInFeedbacks?.PlayFeedbacks();
        
        config.startFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(1f);
        
        // endTime is fixed here, so the 0.5 seconds each feint spends waiting is part of
        // loadDuration rather than added to it.
        bool cancelled = false;
        float startTime = Time.time;
        float endTime = Time.time + config.loadDuration;
        float nextLimitChargeStatus = 0f;

        int hits = 0;

        while (Time.time <= endTime && !cancelled)
        {
            // The charge fraction runs from 0 to 1 across the window. growFeedbacks fire whenever
            // it reaches the next quarter mark: at 0, 0.25, 0.5, 0.75, and at 1 only if a frame
            // lands exactly on endTime. At most one play happens per frame, even if a long frame
            // skips past two marks.
            float chargeStatus = Mathf.InverseLerp(startTime, endTime, Time.time);
            characterAnimator.SetFloat(AnimatorGenkiChargeStatus, chargeStatus);

            if (chargeStatus >= nextLimitChargeStatus)
            {
                if (config.growFeedbacks && 
                    config.growFeedbacks.TryGetComponent(out SingleAudioFeedback audioFeedback) && 
                    audioFeedback.Label.Equals("GenkidamaGrow"))
                {
                    // The boost is added on every play and not reset here, so the volume keeps
                    // rising on the same component across charges.
                    audioFeedback.Volume += 0.15f;
                }

                config.growFeedbacks?.PlayFeedbacks();
                nextLimitChargeStatus += 0.25f;
            }

            if (_damaged)
            {
                // Example with hitsForCancel 3: the first and second hits each feint and teleport,
                // and the third sets cancelled, so the loop exits at its next check.
                if (++hits >= config.hitsForCancel)
                {
                    cancelled = true;
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
                    {
                        genkidamaMythicShield.SetActive(false);
                    }
                }
                else
                {
                    SetAura(0f, 0.2f);
                    characterAnimator.SetTrigger(AnimatorGenkiFake);

                    yield return new WaitForSeconds(0.25f);
                    // Called before the move, so the stump appears where the boss was standing.
                    MoveStump(transform.position);
                
                    if (_inLeftSide)
                    {
                        MoveInBounds(config.rightSideLeftBottom.position, config.rightSideRightTop.position);
                        FaceLeft();
                        _inLeftSide = false;
                    }
                    else
                    {
                        MoveInBounds(config.leftSideLeftBottom.position, config.leftSideRightTop.position);
                        FaceRight();
                        _inLeftSide = true;
                    }

                    teleportOutFeedbacks?.PlayFeedbacks();
                    SetAura(0.5f, 0.2f);

                    yield return new WaitForSeconds(0.25f);
                    teleportInFeedbacks?.PlayFeedbacks();
                }
            }
            
            yield return null;
        }
        
        config.startFeedbacks?.StopFeedbacks();
        
        // A cancelled charge ends in status 8 and teleports out; in the completed case the Mythic
        // shield is switched off in the else branch instead.
        if (cancelled)
        {
            SetAura(0f, 0.2f);
            
            characterAnimator.SetFloat(AnimatorGenkiChargeStatus, 0);
            characterAnimator.SetInteger(AnimatorStatus, 8);
            
            config.cancelledFeedbacks?.PlayFeedbacks();
            teleportOutFeedbacks?.PlayFeedbacks();

            yield return new WaitForSeconds(0.25f);
            MoveStump(transform.position);
            
            yield return new WaitForSeconds(0.25f);
        }
        else
        {
            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                genkidamaMythicShield.SetActive(false);
            }
            
            SetAura(0f, 1f);
            
            characterAnimator.SetFloat(AnimatorGenkiChargeStatus, 1);
            characterAnimator.SetInteger(AnimatorStatus, 0);
            
            config.loadedFeedbacks?.PlayFeedbacks();
            
            // Delay before the damage collider appears. The instance is not tracked here.
            yield return new WaitForSeconds(2.4f);
            
            characterAnimator.SetFloat(AnimatorGenkiChargeStatus, 0);
            Instantiate(config.genkiDamageCollider, config.genkiDmgPosition.position, Quaternion.identity);
        }
        
        yield return new WaitForSeconds(config.timeAfter);
    }

    /// <summary>
    /// Fires projectilesAmount + 1 homing shots: one at each stop and a final one on leaving.
    /// Between shots the boss teleports to the opposite side after a warning lasting
    /// teleportWarningTime.
    /// </summary>
    private IEnumerator GuidedShotState()
    {
        SetAura(0, 0);
        
        _inLeftSide = Random.value >= 0.5f;
        if (_inLeftSide)
        {
            MoveInBounds(guidedShotConfig.rightSideLeftBottom.position, guidedShotConfig.rightSideRightTop.position);
            FaceLeft();
            _inLeftSide = false;
        }
        else
        {
            MoveInBounds(guidedShotConfig.leftSideLeftBottom.position, guidedShotConfig.leftSideRightTop.position);
            FaceRight();
            _inLeftSide = true;
        }

        characterAnimator.SetInteger(AnimatorStatus, 1);
        teleportInFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.917f);
        
        for (int i = 0; i < guidedShotConfig.projectilesAmount; i++)
        {
            // Started in parallel. The projectile launches timeBeforeTeleport +
            // timeToThrowProjectile after it spawns, while the teleport starts 0.333 seconds after
            // timeBeforeTeleport, so a larger timeToThrowProjectile fires it after the boss has
            // moved.
            StartCoroutine(GuidedShotProjectile());

            yield return new WaitForSeconds(guidedShotConfig.timeBeforeTeleport);
            
            characterAnimator.SetTrigger(AnimatorGuidedShot);
            guidedShotConfig.teleportFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(0.333f);
            
            // Teleportar
            teleportOutFeedbacks?.PlayFeedbacks();

            if (_inLeftSide)
            {
                MoveInBounds(guidedShotConfig.rightSideLeftBottom.position, guidedShotConfig.rightSideRightTop.position);
                FaceLeft();
                _inLeftSide = false;
            }
            else
            {
                MoveInBounds(guidedShotConfig.leftSideLeftBottom.position, guidedShotConfig.leftSideRightTop.position);
                FaceRight();
                _inLeftSide = true;
            }
            
            teleportWarningFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(guidedShotConfig.teleportWarningTime);
            
            // Vem de volta
            characterAnimator.SetTrigger(AnimatorGuidedShot);
            teleportInFeedbacks?.PlayFeedbacks();
        }
        
        // The extra shot after the loop is why the total is projectilesAmount + 1.
        StartCoroutine(GuidedShotProjectile());
        guidedShotConfig.teleportFeedbacks?.PlayFeedbacks();

        characterAnimator.SetInteger(AnimatorStatus, 0);
        teleportOutFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(1.25f + guidedShotConfig.timeAfter);
    }

    /// <summary>
    /// Spawns a frozen projectile, waits, then aims it at the king and restores its speed. The
    /// speed is read from the new instance before it is zeroed, so the prefab's value is what comes
    /// back. The check skips the launch if the instance was destroyed during the wait.
    /// </summary>
    private IEnumerator GuidedShotProjectile()
    {
        BouncingMissileController projectile = Instantiate(guidedShotConfig.projectilePrefab, 
                                                           guidedShotConfig.projectileSpawn.position, 
                                                           Quaternion.identity);
        float speed = projectile.Speed;
        projectile.Speed = 0f;

        guidedShotConfig.spawnProjectileFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(guidedShotConfig.timeBeforeTeleport + guidedShotConfig.timeToThrowProjectile);

        if (projectile)
        {
            projectile.Target = KingVariables._theKing.transform;
            // The direction is the vector from the projectile to the king at launch time; Target
            // is set as well.
            projectile.MoveDirection = KingVariables._theKing.transform.position - projectile.transform.position;
            projectile.Speed = speed;
            guidedShotConfig.shootProjectileFeedbacks?.PlayFeedbacks();
        }
    }

    /// <summary>
    /// Fires projectilesAmount aimed shots from one spot. Each spawns motionless, launches 0.417
    /// seconds later and is followed by a pause of 0.2 + timeBetweenProjectiles. If a projectile is
    /// destroyed before launch, that pause is skipped and the next shot follows after a single
    /// frame.
    /// </summary>
    private IEnumerator MultiShotState()
    {
        SetAura(0, 0);

        _inLeftSide = Random.value >= 0.5f;
        if (_inLeftSide)
        {
            MoveInBounds(multiShotConfig.rightSideLeftBottom.position, multiShotConfig.rightSideRightTop.position);
            FaceLeft();
            _inLeftSide = false;
        }
        else
        {
            MoveInBounds(multiShotConfig.leftSideLeftBottom.position, multiShotConfig.leftSideRightTop.position);
            FaceRight();
            _inLeftSide = true;
        }
        
        characterAnimator.SetInteger(AnimatorStatus, 2);
        teleportInFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.367f);

        // Loop de projetil
        for (int i = 0; i < multiShotConfig.projectilesAmount; i++)
        {
            // Loading fase 1
            BouncingMissileController projectile = Instantiate(multiShotConfig.projectilePrefab,
                                                               multiShotConfig.projectileSpawn.position,
                                                               Quaternion.identity);
            // Same freeze-then-launch pattern as GuidedShotProjectile, done inline so each shot
            // blocks the loop until it has launched.
            float speed = projectile.Speed;
            projectile.Speed = 0f;
            multiShotConfig.spawnProjectile?.PlayFeedbacks();
            
            // Animação do tiro
            characterAnimator.SetTrigger(AnimatorMultiShot);

            yield return new WaitForSeconds(0.417f);

            // Loading fase 2
            if (projectile)
            {
                projectile.Target = KingVariables._theKing.transform;
                projectile.MoveDirection = KingVariables._theKing.transform.position - projectile.transform.position;
                multiShotConfig.shootProjectileFeedbacks?.PlayFeedbacks();
            
                projectile.Speed = speed;
                
                yield return new WaitForSeconds(0.2f + multiShotConfig.timeBetweenProjectiles);
            }
            
            characterAnimator.SetTrigger(AnimatorMultiShot);
            yield return null;
        }
        
        teleportOutFeedbacks?.PlayFeedbacks();

        characterAnimator.SetInteger(AnimatorStatus, 0);
        
        yield return new WaitForSeconds(1.834f + multiShotConfig.timeAfter);
    }

    /// <summary>
    /// Mythic replacement for MultiShot. It places the boss and totalNumberOfGenerals - 1 fake
    /// generals in distinct random quadrants, 0.05 seconds apart. It then cycles the seal pose four
    /// times, one second apart, and teleports out. The fakes are instantiated and not tracked or
    /// removed here.
    /// </summary>
    private IEnumerator CopiesMythicState()
    {
        SetAura(0, 0);

        // Shuffling the nine indices and taking the first totalNumberOfGenerals gives each general
        // its own quadrant. With 6, six of the nine quadrants are used and three stay empty.
        var indexes = new List<int> { 0, 1, 2, 3, 4, 5, 6, 7, 8};
        indexes.Shuffle();

        for (int i = 0; i < totalNumberOfGenerals; i++)
        {
			float x = UnityEngine.Random.Range(quadrantMin[indexes[i]].position.x, quadrantMax[indexes[i]].position.x);
			float y = UnityEngine.Random.Range(quadrantMin[indexes[i]].position.y, quadrantMax[indexes[i]].position.y);
			// The first pick moves the real boss and keeps its z. The others are copies of
			// fakeGeneralPrefab.
			if(i == 0){
				transform.position = new Vector3(x, y, this.transform.position.z);
				characterAnimator.SetInteger(AnimatorStatus, 9);
				teleportInFeedbacks?.PlayFeedbacks();
			} else {
				GameObject enemy = Instantiate(fakeGeneralPrefab, new Vector2(x, y), Quaternion.identity);
			}
            
			yield return new WaitForSeconds(0.05f);
        }
        
        // Seal values 0 to 3, one per second, reusing the seals feedbacks.
        for (int i = 0; i < 4; i++)
        {
            yield return new WaitForSeconds(1);
            characterAnimator.SetInteger(AnimatorSeal, i);
            sealsConfig.changeSealFeedbacks?.PlayFeedbacks();
        }
        
        characterAnimator.SetInteger(AnimatorStatus, 0);
        characterAnimator.SetInteger(AnimatorSeal, 0);
        teleportOutFeedbacks?.PlayFeedbacks();

        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Rings of pooled projectiles fired from a fixed position: burstsAmount bursts, each of
    /// shotsPerBurst evenly spaced shots fired one at a time, with each burst rotated by
    /// angleAfterBurst.
    /// </summary>
    private IEnumerator BulletHellState()
    {
        Vector3 bossPosition = bulletHellConfig.bossPosition.position;
        bossPosition.z = transform.position.z;
        transform.position = bossPosition;
        SetAura(0, 0);
        
        characterAnimator.SetInteger(AnimatorStatus, 5);
        teleportInFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(1f);
        
        bulletHellConfig.startBulletHellFeedbacks?.PlayFeedbacks();
        SetAura(1, 1);
        
        characterAnimator.SetInteger(AnimatorStatus, 6);
        // Two waits in sequence, 1.75 seconds in total, before the first shot.
        yield return new WaitForSeconds(0.833f);
        yield return new WaitForSeconds(0.917f);

        // Example: shotsPerBurst 12 gives 30-degree steps. With angleAfterBurst 10, the second
        // burst fires at 10, 40, 70 degrees and so on. Angles turn counter-clockwise from +X
        // around the Z axis.
        float angleStep = 360f / bulletHellConfig.shotsPerBurst;
        
        bulletHellConfig.startFireModeFeedbacks?.PlayFeedbacks();
        for (int i = 0; i < bulletHellConfig.burstsAmount; i++)
        {
            float shotAngle = i * bulletHellConfig.angleAfterBurst;

            for (int j = 0; j < bulletHellConfig.shotsPerBurst; j++)
            {
                Vector3 direction = Quaternion.AngleAxis(shotAngle, Vector3.forward) * Vector2.right;

                // Must be set before Get, because PoolGet moves the projectile here, two units out
                // along its direction.
                _poolProjectilePosition = transform.position + direction * 2f;
                BouncingMissileController projectile = _bulletHellPool.Get();
                projectile.MoveDirection = direction;
                
                bulletHellConfig.spawnProjectile?.PlayFeedbacks();

                shotAngle += angleStep;
                yield return new WaitForSeconds(bulletHellConfig.timeBetweenShots);
            }
            
            yield return new WaitForSeconds(bulletHellConfig.timeBetweenBursts);
        }

        bulletHellConfig.startBulletHellFeedbacks?.StopFeedbacks();
        bulletHellConfig.startFireModeFeedbacks?.StopFeedbacks();
        bulletHellConfig.endBulletHellFeedbacks?.PlayFeedbacks();
        SetAura(0, 0.3f);
        characterAnimator.SetInteger(AnimatorStatus, 0);
        teleportOutFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.667f + bulletHellConfig.timeAfter);
    }
    
    /// <summary>
    /// Mythic version. It enables the slow/fast zone, stands at bossPositionMythic and fires one
    /// shot per frame at speed 13, overriding the speed PoolGet sets. It draws from the same pool
    /// as the normal bullet hell, whose instances come from bulletHellConfig's prefab.
    /// </summary>
    private IEnumerator BulletHellMythicState()
    {
        slowFastBulletHell.SetActive(true);
        slowFastParticles.Play();
        
        Vector3 bossPosition = bulletHellConfigMythic.bossPositionMythic.position;
        bossPosition.z = transform.position.z;
        transform.position = bossPosition;
        SetAura(0, 0);
        
        characterAnimator.SetInteger(AnimatorStatus, 5);
        teleportInFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(1f);
        
        bulletHellConfigMythic.startBulletHellFeedbacks?.PlayFeedbacks();
        SetAura(1, 1);
        
        characterAnimator.SetInteger(AnimatorStatus, 6);
        yield return new WaitForSeconds(0.833f);
        yield return new WaitForSeconds(0.917f);

        float angleStep = 360f / bulletHellConfigMythic.shotsPerBurst;
        
        for (int i = 0; i < bulletHellConfigMythic.burstsAmount; i++)
        {
            // The fire-mode feedbacks play and stop once per burst here; the normal version runs
            // them across all bursts.
            bulletHellConfigMythic.startFireModeFeedbacks.Play();
            float shotAngle = i * bulletHellConfigMythic.angleAfterBurst;

            for (int j = 0; j < bulletHellConfigMythic.shotsPerBurst; j++)
            {
                Vector3 direction = Quaternion.AngleAxis(shotAngle, Vector3.forward) * Vector2.right;

                _poolProjectilePosition = transform.position + direction * 2f;
                BouncingMissileController projectile = _bulletHellPool.Get();
                projectile.MoveDirection = direction;
                projectile.Speed = 13;
                
                bulletHellConfigMythic.spawnProjectile?.PlayFeedbacks();

                shotAngle += angleStep;
                yield return null;
            }
            
            bulletHellConfigMythic.startFireModeFeedbacks.Stop();
            yield return new WaitForSeconds(bulletHellConfigMythic.timeBetweenBursts);
        }


        bulletHellConfigMythic.startBulletHellFeedbacks?.StopFeedbacks();
        bulletHellConfigMythic.startFireModeFeedbacks?.StopFeedbacks();
        bulletHellConfigMythic.endBulletHellFeedbacks?.PlayFeedbacks();
        SetAura(0, 0.3f);
        characterAnimator.SetInteger(AnimatorStatus, 0);
        teleportOutFeedbacks?.PlayFeedbacks();
        slowFastParticles?.StopFeedbacks();
        yield return new WaitForSeconds(0.667f + bulletHellConfigMythic.timeAfter);
        
        // The zone stays active through the timeAfter pause and is disabled last.
        slowFastBulletHell.SetActive(false);
    }

    /// <summary>
    /// Stands at a fixed left or right point and makes sealsAmount hand seals. Each seal uses a
    /// value from 1 to 4 that differs from the previous one and launches a shuriken from a free
    /// position. A new seal waits until at least one position is free, so the number of positions
    /// caps how many shurikens are loading at once.
    /// </summary>
    private IEnumerator SealsState()
    {
        SetAura(0, 0);

        _inLeftSide = Random.value >= 0.5f;
        if (_inLeftSide)
        {
            // Both corners are the same point, so MoveInBounds places the boss exactly there.
            MoveInBounds(sealsConfig.rightBossPosition.position, sealsConfig.rightBossPosition.position);
            FaceLeft();
            _inLeftSide = false;
        }
        else
        {
            MoveInBounds(sealsConfig.leftBossPosition.position, sealsConfig.leftBossPosition.position);
            FaceRight();
            _inLeftSide = true;
        }

        characterAnimator.SetInteger(AnimatorStatus, 9);
        teleportInFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.667f);

        _sealsPositions = sealsConfig.shurikensPositions.ToDictionary(t => t, t => true);
        int[] seals = {1,2,3,4};
        int lastSeal = 0;

        for (int i = 0; i < sealsConfig.sealsAmount; i++)
        {
            yield return new WaitUntil(() => _sealsPositions.Any(p => p.Value));

            // Random order, then the first value not equal to the last one; a last seal of 3 gives
            // one of 1, 2 or 4. lastSeal starts at 0, which is not in the array, so the first pick
            // is unrestricted.
            lastSeal = seals.OrderBy(s => Random.value).FirstOrDefault(s => s != lastSeal);
            
            characterAnimator.SetInteger(AnimatorSeal, lastSeal);
            sealsConfig.changeSealFeedbacks?.PlayFeedbacks();
            StartCoroutine(SealProjectile());

            yield return new WaitForSeconds(sealsConfig.timeBetweenSeals);
        }
        
        characterAnimator.SetInteger(AnimatorStatus, 0);
        characterAnimator.SetInteger(AnimatorSeal, 0);
        teleportOutFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.917f + sealsConfig.timeAfter);
    }

    /// <summary>
    /// Reserves a random free launch point, spawns a frozen projectile there and launches it at the
    /// king after projectileLoadDuration. The point is freed again 0.2 seconds after the launch.
    /// </summary>
    private IEnumerator SealProjectile()
    {
        var pos = _sealsPositions
                  .Where(p => p.Value)
                  .OrderBy(p => Random.value)
                  .Select(p => p.Key)
                  .FirstOrDefault();

        // With no free position, FirstOrDefault yields a default pair whose key is null, and the
        // coroutine exits without spawning anything.
        if (pos == null)
        {
            yield break;
        }
        
        _sealsPositions[pos] = false;
        
        // Mythic picks its own projectile prefab; everything else about the shot is shared.
        BouncingMissileController projectile = Instantiate(GameManager.Instance.BossDifficulty == BossDifficulty.Mythic ? sealsConfig.projectilePrefabMythic : sealsConfig.projectilePrefab, 
                                                           pos.position, 
                                                           Quaternion.identity);
        float speed = projectile.Speed;
        projectile.Speed = 0f;

        yield return new WaitForSeconds(sealsConfig.projectileLoadDuration);

        if (projectile)
        {
            projectile.Target = KingVariables._theKing.transform;
            projectile.MoveDirection = KingVariables._theKing.transform.position - projectile.transform.position;
            projectile.Speed = speed;
            sealsConfig.throwShurikenFeedbacks?.PlayFeedbacks();
        }
        
        yield return new WaitForSeconds(0.2f);
        // Freed whether or not the projectile survived until launch.
        _sealsPositions[pos] = true;
    }
    
    /// <summary>
    /// Arena hazard attack. It spawns rebound objects at the config's positions and slides the
    /// damage floor and both walls in over 0.5 seconds. It then fires projectilesAmount aimed
    /// shots. Finally it slides the hazards out, hides them and plays each rebound's vanish
    /// feedback.
    /// </summary>
    private IEnumerator ReboundState()
    {
        var config = GameManager.Instance.BossDifficulty == BossDifficulty.Mythic ? reboundConfigMythic : reboundConfig;

        Vector3 bossPosition = config.bossPosition.position;
        bossPosition.z = transform.position.z;
        transform.position = bossPosition;
        SetAura(0, 0);
        
        characterAnimator.SetInteger(AnimatorStatus, 3);
        teleportInFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(1f);
        
        characterAnimator.SetInteger(AnimatorStatus, 4);
        // Rebuilt on each run and sized for the active config, since the Mythic and normal configs
        // may list different positions.
        _rebounds = new List<GameObject>(config.reboundPositions.Length);
        
        foreach (var reboundPos in config.reboundPositions)
        {
            _rebounds.Add(Instantiate(config.reboundPrefab, reboundPos.position, Quaternion.identity));
        }
        
        config.startReboundFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.833f);

        damageFloor.gameObject.SetActive(true);
        damageWallR.gameObject.SetActive(true);
        damageWallL.gameObject.SetActive(true);
        // The DOTween moves run alongside the coroutine. The 0.667-second wait covers the
        // 0.5-second slide before shooting starts.
        damageFloor.DOMoveY(config.damageFloorEnabledPos.position.y, 0.5f).SetEase(Ease.Linear);
        damageWallR.DOMoveX(config.damageWallREnabledPos.position.x, 0.5f).SetEase(Ease.Linear);
        damageWallL.DOMoveX(config.damageWallLEnabledPos.position.x, 0.5f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(0.667f);
        
        for (int i = 0; i < config.projectilesAmount; i++)
        {
            characterAnimator.SetTrigger(AnimatorReboundShot);
            BouncingMissileController projectile = Instantiate(config.projectilePrefab, config.projectileSpawn.position, Quaternion.identity);
            float speed = projectile.Speed;
            projectile.Speed = 0f;
            
            config.spawnProjectileFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(0.333f);

            if (projectile)
            {
                projectile.Target = KingVariables._theKing.transform;
                projectile.MoveDirection = KingVariables._theKing.transform.position - projectile.transform.position;
                projectile.Speed = speed;
                config.shootProjectileFeedbacks?.PlayFeedbacks();
            }

            yield return new WaitForSeconds(0.417f + config.timeBetweenProjectiles);
        }
        
        damageFloor.DOMoveY(config.damageFloorDisabledPos.position.y, 0.5f).SetEase(Ease.Linear);
        damageWallR.DOMoveX(config.damageWallRDisabledPos.position.x, 0.5f).SetEase(Ease.Linear);
        damageWallL.DOMoveX(config.damageWallLDisabledPos.position.x, 0.5f).SetEase(Ease.Linear);
        // Waits out the 0.5-second slide before deactivating, so the hazards are not hidden
        // mid-move.
        yield return new WaitForSeconds(0.5f);
        
        damageFloor.gameObject.SetActive(false);
        damageWallR.gameObject.SetActive(false);
        damageWallL.gameObject.SetActive(false);
        
        foreach (var rebound in _rebounds)
        {
            // Finds the child named "FB Vanish" on each rebound and plays its MMFeedbacks. The
            // rebound objects themselves are not destroyed by this method.
            rebound.transform.Find("FB Vanish").GetComponent<MMFeedbacks>()?.PlayFeedbacks();
        }
        _rebounds.Clear();
        
        teleportOutFeedbacks?.PlayFeedbacks();

        characterAnimator.SetInteger(AnimatorStatus, 0);
        yield return new WaitForSeconds(0.35f + config.timeAfter);
    }
    
    /// <summary>
    /// Final phase, run after health is gone or when forced. Bullet rings and lasers fire together
    /// in each burst while the aura grows in three steps. The king is then frozen, moved back to
    /// where it stood at Start and turned to face right. The king is not unfrozen here; DeathState
    /// does that.
    /// </summary>
    private IEnumerator HardBulletHellState()
    {
        Vector3 bossPosition = hardBulletHellConfig.bossPosition.position;
        bossPosition.z = transform.position.z;
        transform.position = bossPosition;
        SetAura(0, 0);
        
        characterAnimator.SetInteger(AnimatorStatus, 12);
        teleportInFeedbacks?.PlayFeedbacks();
        hardBulletHellConfig.startBulletHellFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(1f);
        
        SetAura(1, 1);
        
        characterAnimator.SetInteger(AnimatorStatus, 13);
        yield return new WaitForSeconds(0.833f);
        yield return new WaitForSeconds(0.917f);

        // The aura growth runs in parallel and is timed from the same burst totals as the loop
        // below.
        StartCoroutine(HardHBAura());
        
        hardBulletHellConfig.startFireModeFeedbacks?.PlayFeedbacks();

        for (int i = 0; i < hardBulletHellConfig.burstsAmount; i++)
        {
            float burstAngle = i * hardBulletHellConfig.angleAfterBurst;
            // A burst's shots and lasers start together, and each spreads its items across
            // burstDuration. The loop waits burstDuration + timeBetweenBursts, so consecutive
            // bursts do not overlap.
            StartCoroutine(HardBHShots(burstAngle));
            StartCoroutine(HardBHLasers(burstAngle));
            yield return new WaitForSeconds(hardBulletHellConfig.burstDuration + hardBulletHellConfig.timeBetweenBursts);
        }

        hardBulletHellConfig.startBulletHellFeedbacks?.StopFeedbacks();
        hardBulletHellConfig.startFireModeFeedbacks?.StopFeedbacks();
        
        hardBulletHellConfig.endBulletHellFeedbacks?.PlayFeedbacks();
        characterAnimator.SetInteger(AnimatorExtraAuraStatus, 4);
        yield return new WaitForSeconds(1f);
        
        hardBulletHellConfig.preDeathFeedbacks?.PlayFeedbacks();
        characterAnimator.SetInteger(AnimatorStatus, 14);
        
        FreezeKingScript.FreezeKingStatic();
        
        yield return new WaitForSeconds(5.5f);
        
        // Applied after the 5.5-second pre-death wait, while the king is still frozen.
        KingVariables._theKing.transform.position = _kingPositionAtStart;
        KingVariables._Character.Face(Character.FacingDirections.Right);

        yield return new WaitForSeconds(1.833f + hardBulletHellConfig.timeAfter);
    }

    /// <summary>
    /// Fires one ring of shotsPerBurst pooled projectiles spaced evenly over burstDuration,
    /// starting at burstAngle. Example: burstDuration 2 and shotsPerBurst 20 give 0.1 seconds and
    /// 18 degrees between shots. The single WaitForSeconds object is reused for every step.
    /// </summary>
    private IEnumerator HardBHShots(float burstAngle)
    {
        var waitBetweenShots = new WaitForSeconds(hardBulletHellConfig.burstDuration / hardBulletHellConfig.shotsPerBurst);
        float angleStep = 360f / hardBulletHellConfig.shotsPerBurst;

        for (int j = 0; j < hardBulletHellConfig.shotsPerBurst; j++)
        {
            Vector3 direction = Quaternion.AngleAxis(burstAngle, Vector3.forward) * Vector2.right;

            // Set before Get, because HardPoolGet places the projectile at this value. The
            // separate field keeps it apart from the normal pool's position.
            _poolHardProjectilePosition = transform.position + direction * 2f;
            var projectile = _hardBulletHellPool.Get();
            projectile.MoveDirection = direction;

            burstAngle += angleStep;
            hardBulletHellConfig.spawnProjectileFeedbacks?.PlayFeedbacks();
            yield return waitBetweenShots;
        }
    }

    /// <summary>
    /// Same spacing rule for lasers: lasersPerBurst instances rotated evenly around the boss over
    /// burstDuration. Example: 4 lasers in 2 seconds are 90 degrees and 0.5 seconds apart.
    /// </summary>
    private IEnumerator HardBHLasers(float burstAngle)
    {
        var waitBetweenShots = new WaitForSeconds(hardBulletHellConfig.burstDuration / hardBulletHellConfig.lasersPerBurst);
        float angleStep = 360f / hardBulletHellConfig.lasersPerBurst;

        for (int j = 0; j < hardBulletHellConfig.lasersPerBurst; j++)
        {
            Quaternion direction = Quaternion.AngleAxis(burstAngle, Vector3.forward);

            var obj = Instantiate(hardBulletHellConfig.laserPrefab, transform.position, direction);
            // Each laser is destroyed 2 seconds after it spawns, however long the burst lasts.
            Destroy(obj, 2f);

            burstAngle += angleStep;
            hardBulletHellConfig.spawnLaserFeedbacks?.PlayFeedbacks();
            yield return waitBetweenShots;
        }
    }
    
    /// <summary>
    /// Raises ExtraAuraStatus to 1, 2 and 3 at each quarter of the total firing time. Example: 4
    /// bursts of burstDuration 2 plus timeBetweenBursts 1 total 12 seconds, so the steps come at 3,
    /// 6 and 9 seconds. HardBulletHellState sets 4 when the bursts end.
    /// </summary>
    private IEnumerator HardHBAura()
    {
        var wait = new WaitForSeconds(hardBulletHellConfig.burstsAmount * (hardBulletHellConfig.burstDuration + hardBulletHellConfig.timeBetweenBursts) / 4);
        for (int i = 1; i <= 3; i++)
        {
            hardBulletHellConfig.auraGrowFeedbacks.Stop();
            yield return wait;
            characterAnimator.SetInteger(AnimatorExtraAuraStatus, i);

            if (hardBulletHellConfig.auraGrowFeedbacks && 
                hardBulletHellConfig.auraGrowFeedbacks.TryGetComponent(out SingleAudioFeedback audioFeedback) &&
                audioFeedback.Label.Equals("GrowAuraSound"))
            {
                // Added on every step and not reset here, so the volume keeps rising on the same
                // component.
                audioFeedback.Volume += 0.15f;
            }
            
            hardBulletHellConfig.auraGrowFeedbacks.Play();
        }
    }
    
    /// <summary>
    /// Records the win: outside boss rush it writes the save flags, and inside it reports to
    /// BossRushManager. It then plays the death sequence for 7.5 seconds, unfreezes the king and
    /// turns off the boss camera area. Outside boss rush the default boundaries are entered again
    /// with a 1-second transition.
    /// </summary>
    private IEnumerator DeathState()
    {
        if (!LevelManager.Instance.IsBossRushScene)
        {
            // The progress entry and the save flag are both written before the game is saved.
            ProgressController.Progress.saveBossDefeated(13);
            ESAsync.Save("LightGeneralBossDefeated", true);
            ESAsync.SaveGame(false);
        }
        else
        {
            // Boss rush freezes the king here. Outside it, the freeze from HardBulletHellState
            // still holds when DeathState follows it in StatesLoop.
            FreezeKingScript.FreezeKingStatic();
            
            BossRushManager.Instance.BossDefeated(5);
        }
        
        hardBulletHellConfig.preDeathFeedbacks?.StopFeedbacks();
        hardBulletHellConfig.deathFeedbacks?.PlayFeedbacks();
        characterAnimator.SetInteger(AnimatorStatus, 15);

        yield return new WaitForSeconds(7.5f);
        
        FreezeKingScript.UnFreezeKingStatic();
        
        boosCameraBoundaries.gameObject.SetActive(false);
        
        if (!LevelManager.Instance.IsBossRushScene)
        {
            defaultCameraBoundaries.TransitionDuration = 1f;
            defaultCameraBoundaries.PublicEnteredTrigger();
        }
    }

    /// <summary>
    /// Teleports to a uniformly random point in the axis-aligned rectangle between the two corners
    /// and keeps z; x and y each use their own random value. Example: corners (0,0) and (4,2) with
    /// randoms 0.5 and 0.25 give (2, 0.5).
    /// </summary>
    private void MoveInBounds(Vector2 leftBottomCorner, Vector2 rightTopCorner)
    {
        Vector3 move = transform.position;
        move.x = Mathf.Lerp(leftBottomCorner.x, rightTopCorner.x, Random.value);
        move.y = Mathf.Lerp(leftBottomCorner.y, rightTopCorner.y, Random.value);
        transform.position = move;

        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            // In Mythic the shield follows every teleport made through this method, not only
            // during Genkidama.
            genkidamaMythicShield.transform.position = transform.position;
        }
    }

    /// <summary>
    /// Moves the stump body to the boss's current x and y, keeping the body's own z. It then resets
    /// the rotation and spins the stump with a torque impulse of random sign.
    /// </summary>
    private void MoveStump(Vector2 position)
    {
        Vector3 stumpPos = stump.position;
        stumpPos.x = transform.position.x;
        stumpPos.y = transform.position.y;
        stump.position = stumpPos;
        
        stump.rotation = 0f;
        float force = Random.value >= 0.5f
            ? Random.Range(1, 2)
            : Random.Range(-2, -1);
        
        stump.AddTorque(force, ForceMode2D.Impulse);
    }

    /// <summary>
    /// Facing is the sign of the body's localScale.x, with positive meaning right. The scale flips
    /// only when the sign is wrong, so repeated calls change nothing.
    /// </summary>
    private void FaceRight()
    {
        Vector3 vector3 = enemyBody.transform.localScale;
        if (vector3.x < 0)
        {
            vector3.x *= -1;
            enemyBody.transform.localScale = vector3;
        }
    }

    /// <summary>
    /// Mirror of FaceRight: forces localScale.x to be negative.
    /// </summary>
    private void FaceLeft()
    {
        Vector3 vector3 = enemyBody.transform.localScale;
        if (vector3.x > 0)
        {
            vector3.x *= -1;
            enemyBody.transform.localScale = vector3;
        }

    }
    
    /// <summary>
    /// Tweens animator layer 3's weight from its current value to the target over the given
    /// duration, with OutSine easing. A weight of 0 with a duration of 0 drops the layer at once.
    /// Each call starts a new tween.
    /// </summary>
    private void SetAura(float weight, float duration)
    {
        DOVirtual.Float(characterAnimator.GetLayerWeight(3), weight, duration, (value =>
        {
            characterAnimator.SetLayerWeight(3, value);
        })).SetEase(Ease.OutSine);
    }
    
    /// <summary>
    /// Public hook that lets StatesLoop move on into DeathState after the AfterCombat block.
    /// </summary>
    public void Death()
    {
        _death = true;
    }
    
    /// <summary>
    /// Keeps the base hit handling and also flags the hit for this frame.
    /// </summary>
    protected override void OnEnemyHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration, float invincibilityDuration)
    {
        base.OnEnemyHitDamage(receiver, instigator, damage, flickerDuration, invincibilityDuration);
        _damaged = true;
    }
    
    private void OnHitZeroDamage(Health receiver, GameObject instigator, int damage, float flickerDuration, float invincibilityDuration)
    {
        _damaged = true;
    }
    
    /// <summary>
    /// Pool factory: instantiates the normal bullet-hell prefab far off-screen and gives the new
    /// projectile _bulletHellPool through its PoolCreate.
    /// </summary>
    private BouncingMissileController PoolCreate()
    {
        var projectile = Instantiate(bulletHellConfig.projectilePrefab, new Vector3(-10000, -10000), Quaternion.identity);
        projectile.PoolCreate(_bulletHellPool);
        return projectile;
    }

    /// <summary>
    /// Runs on every Get. It moves the projectile to _poolProjectilePosition and resets its speed
    /// to the prefab's, which undoes the Mythic override of 13, before the projectile's own PoolGet
    /// runs.
    /// </summary>
    private void PoolGet(BouncingMissileController projectile)
    {
        projectile.transform.position = _poolProjectilePosition;
        projectile.Speed = bulletHellConfig.projectilePrefab.Speed;
        projectile.PoolGet();
    }
    
    /// <summary>
    /// Runs on every Release and hands the work to the projectile's own PoolRelease.
    /// </summary>
    private void PoolRelease(BouncingMissileController projectile)
    {
        projectile.PoolRelease();
    }
    
    /// <summary>
    /// Hard-pool factory, the same as PoolCreate but with the hard prefab and _hardBulletHellPool.
    /// </summary>
    private BouncingMissileController HardPoolCreate()
    {
        var projectile = Instantiate(hardBulletHellConfig.projectilePrefab, new Vector3(-10000, -10000), Quaternion.identity);
        projectile.PoolCreate(_hardBulletHellPool);
        return projectile;
    }

    /// <summary>
    /// Same as PoolGet, but it reads _poolHardProjectilePosition and the hard prefab's speed.
    /// </summary>
    private void HardPoolGet(BouncingMissileController projectile)
    {
        projectile.transform.position = _poolHardProjectilePosition;
        projectile.Speed = hardBulletHellConfig.projectilePrefab.Speed;
        projectile.PoolGet();
    }
    
    private void HardPoolRelease(BouncingMissileController projectile)
    {
        projectile.PoolRelease();
    }

    /// <summary>
    /// Option list for the forceState dropdown: every State name, with "--NONE--" inserted first.
    /// </summary>
    private List<string> StatesValues()
    {
        var names = System.Enum.GetNames(typeof(State)).ToList();
        names.Insert(0, "--NONE--");
        return names;
    }

    /// <summary>
    /// Ends Spawn's wait. The flag is never reset, so a later forced Spawn does not wait again.
    /// </summary>
    public void isSpawnAnimationDone()
    {
        _spawnAnimationDone = true;
    }
    
    /// <summary>
    /// The declaration order plays no part in selection; NextState works only on the counter keys.
    /// </summary>
    private enum State
    {
        Spawn,
        Genkidama,
        GuidedShot,
        MultiShot,
        BulletHell,
        Seals,
        Rebound,
        HardBulletHell,
        Death,
    }
    
    [Serializable]
    public class SpawnConfig
    {
        [Header("Settings")]
        public float timeInLoop;
        public float timeAfter;
        
        [Header("Settings")]
        public MMFeedbacks startSpawnFeedbacks;
        public MMFeedbacks endSpawnFeedbacks;
        public MMFeedbacks noIntroFeedbacks;
    }
    
    [Serializable]
    public class GenkidamaConfig
    {
        [Header("Settings")]
        public float loadDuration;
        public int hitsForCancel;
        public int damage;
        public float timeAfter;
        
        [Header("References")]
        public Transform leftSideLeftBottom;
        public Transform leftSideRightTop;
        public Transform rightSideLeftBottom;
        public Transform rightSideRightTop;
        public GameObject genkiDamageCollider;
        public Transform genkiDmgPosition;
        
        [Header("Feedbacks")]
        public MMFeedbacks startFeedbacks;
        public MMFeedbacks growFeedbacks;
        public MMFeedbacks cancelledFeedbacks;
        public MMFeedbacks loadedFeedbacks;
    }
    
    [Serializable]
    public class GuidedShotConfig
    {
        [Header("Settings")]
        public int projectilesAmount;
        public float teleportWarningTime;
        public float timeBeforeTeleport;
        public float timeToThrowProjectile;
        public float timeAfter;
        
        [Header("Prefabs")]
        public BouncingMissileController projectilePrefab;
        
        [Header("References")]
        public Transform projectileSpawn;
        public Transform leftSideLeftBottom;
        public Transform leftSideRightTop;
        public Transform rightSideLeftBottom;
        public Transform rightSideRightTop;
        
        [Header("Feedbacks")]
        public MMFeedbacks teleportFeedbacks;
        public MMFeedbacks spawnProjectileFeedbacks;
        public MMFeedbacks shootProjectileFeedbacks;
    }

    [Serializable]
    public class MultiShotConfig
    {
        [Header("Settings")]
        public int projectilesAmount;
        public float timeBetweenProjectiles;
        public float timeAfter;
        
        [Header("Prefabs")]
        public BouncingMissileController projectilePrefab;
        
        [Header("References")]
        public Transform projectileSpawn;
        public Transform leftSideLeftBottom;
        public Transform leftSideRightTop;
        public Transform rightSideLeftBottom;
        public Transform rightSideRightTop;
        
        [Header("Feedbacks")]
        public MMFeedbacks spawnProjectile;
        public MMFeedbacks shootProjectileFeedbacks;
    }

    [Serializable]
    public class BulletHellConfig
    {
        [Header("Settings")]
        public int burstsAmount;
        public int shotsPerBurst;
        public float angleAfterBurst;
        public float timeBetweenBursts;
        public float timeBetweenShots;
        public float timeAfter;
        
        [Header("Prefabs")]
        public BouncingMissileController projectilePrefab;
        
        [Header("References")]
        public Transform bossPosition;
        public Transform bossPositionMythic;
        
        [Header("Feedbacks")]
        public MMFeedbacks startBulletHellFeedbacks;
        public MMFeedbacks startFireModeFeedbacks;
        public MMFeedbacks spawnProjectile;
        public MMFeedbacks endBulletHellFeedbacks;
    }
    
    [Serializable]
    public class SealsConfig
    {
        [Header("Settings")]
        public int sealsAmount;
        public float timeBetweenSeals;
        public float projectileLoadDuration;
        public float timeAfter;

        [Header("Prefabs")]
        public BouncingMissileController projectilePrefab;
        public BouncingMissileController projectilePrefabMythic;
        
        [Header("References")]
        public Transform leftBossPosition;
        public Transform rightBossPosition;
        
        public Transform[] shurikensPositions;
        
        [Header("Feedbacks")]
        public MMFeedbacks changeSealFeedbacks;
        public MMFeedbacks throwShurikenFeedbacks;
    }

    [Serializable]
    public class ReboundConfig
    {
        [Header("Settings")]
        public int projectilesAmount;
        public float timeBetweenProjectiles;
        public float timeAfter;
        
        [Header("Prefabs")]
        public BouncingMissileController projectilePrefab;
        public GameObject reboundPrefab;
        
        [Header("References")]
        public Transform bossPosition;
        public Transform projectileSpawn;
        
        public Transform damageFloorEnabledPos;
        public Transform damageFloorDisabledPos;
        
        public Transform damageWallREnabledPos;
        public Transform damageWallRDisabledPos;
        
        public Transform damageWallLEnabledPos;
        public Transform damageWallLDisabledPos;
        
        public Transform[] reboundPositions;
        
        [Header("Feedbacks")]
        public MMFeedbacks startReboundFeedbacks;
        public MMFeedbacks spawnProjectileFeedbacks;
        public MMFeedbacks shootProjectileFeedbacks;
    }

    [Serializable]
    public class HardBulletHellConfig
    {
        [Header("Settings")]
        public int burstsAmount;
        public int shotsPerBurst;
        public int lasersPerBurst;
        public float angleAfterBurst;
        public float burstDuration;
        public float timeBetweenBursts;
        public float timeAfter;
        
        [Header("Prefabs")]
        public BouncingMissileController projectilePrefab;
        public GameObject laserPrefab;
        
        [Header("References")]
        public Transform bossPosition;
        
        [Header("Feedbacks")]
        public MMFeedbacks startBulletHellFeedbacks;
        public MMFeedbacks startFireModeFeedbacks;
        public MMFeedbacks spawnProjectileFeedbacks;
        public MMFeedbacks spawnLaserFeedbacks;
        public MMFeedbacks auraGrowFeedbacks;
        public MMFeedbacks endBulletHellFeedbacks;
        public MMFeedbacks preDeathFeedbacks;
        public MMFeedbacks deathFeedbacks;
    }
}
