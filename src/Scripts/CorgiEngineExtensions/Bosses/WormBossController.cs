/*
 * Runs a worm boss fight as a chain of coroutines. Start loads the first round and starts Spawn,
 * which hands off to Crawl. Crawl patrols between two limits and bites whenever the king comes in
 * range, then switches to HardAttack once the round's bite quota is used. HardAttack waits for a
 * hit or a timeout, then returns to Crawl, moves to the next round through Minions, or ends in
 * Dead or DeadBossRush. OnHit sets _hurt and raises the hit count, and both decide those branches.
 * In Mythic difficulty, the WormAttacking flag on WormBossRushGlobalController gates hard attacks
 * so only one can be claimed at a time.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class WormBossController : MonoBehaviour
{
    /// <summary>
    /// Hashed "status" animator parameter. Crawl sets 1, a bite 2, a hard attack 3, Minions 4 and
    /// then 5, Dead 6 and DeadBossRush 7.
    /// </summary>
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    
    /// <summary>
    /// One entry per round. Its count sets the boss health and the number of hits before death.
    /// With 3 entries and one hit per hard attack, Start loads index 0 and the first hit loads
    /// index 1. After the third hit, 3 is not below 3, so the boss dies instead of reading past the
    /// end.
    /// </summary>
    [SerializeField]
    [ReorderableList]
    private List<WormBossConfig> roundsConfig = new List<WormBossConfig>();
    [SerializeField] private GameObject deathPrefab;
    [SerializeField] private MMFeedbacks openDoorFeedbacks;
    [SerializeField] private Transform deathPrefabSpawn;
    [SerializeField] private Transform endBossPosition;
    [SerializeField] private GameObject tongueItem;
    [SerializeField] private GameObject darkShieldItem;
    [SerializeField] private MMFeedbacks achievementFeedbacks;

    [Header("Mythic Effects")]
    [SerializeField] private MMFeedbacks enterRocksEffect;
    [SerializeField] private MMFeedbacks screamLinesEffect;
    [SerializeField] private MMFeedbacks ceilingRocksEffect;
    [SerializeField] private MMFeedbacks spawnBossFeedbacks;

    private Animator _animator;
    /// <summary>
    /// Seconds that must pass after _lastAttackTime before CanAttack allows a bite. It is rolled
    /// again per round and after every bite.
    /// </summary>
    private float _biteCoolDown;
    private WormBossConfig _currentConfig;
    [ShowNonSerializedField] private State _currentState;
    private Health _health;
    private int _hitsCount;
    /// <summary>
    /// Set by OnHit and cleared only when HardAttack moves to the next round.
    /// </summary>
    private bool _hurt;
    /// <summary>
    /// Time the current hard attack's vulnerable wait began, read by EndHardAttack.
    /// </summary>
    private float _idleTime;
    private float _lastAttackTime;
    /// <summary>
    /// Bites allowed per crawl before a hard attack, rolled per round in NextConfig.
    /// </summary>
    private int _maxAttacks;
    private int _nextIndex;
    private GameObject FB_KingisDead;

    /// <summary>
    /// Makes Update start ResetBattle once per king death rather than every frame.
    /// </summary>
    private bool _reset = true;

    public int HitsCount
    {
        get => _hitsCount;
        set => _hitsCount = value;
    }

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _health = GetComponent<Health>();

        // Only boss rush scenes listen for the king's death. OnDestroy removes the handler again
        // while the king's Health still exists.
        if (LevelManager.Instance.IsBossRushScene)
        {
            KingVariables._health.OnDeath += KingDeath;
        }
    }

    private void KingDeath()
    {
        // Ignores the event unless the king's health has really reached zero.
        if (KingVariables._health.CurrentHealth > 0)
        {
            return;
        }

        float percent;

        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            // Each hit on either worm costs 10 points. For example, 2 hits on the first worm and 3
            // on the second give 100 - 50 = 50.
            percent = 100 - 10 * (WormBossRushGlobalController.Instance.FirstWorm.HitsCount + WormBossRushGlobalController.Instance.SecondWorm.HitsCount);
        }
        else
        {
            percent = 100;
        }

        Debug.Log("BOSS PERCENT: " + percent.ToString());
        BossRushManager.Instance.KingDefeated(percent);
    }

    private void OnDestroy()
    {
        if (KingVariables._health != null)
        {
            KingVariables._health.OnDeath -= KingDeath;
        }
    }

    private void Start()
    {
        _health.OnHit += OnHit;
        // Health scales with the round count, so 3 rounds give 3000. NextConfig must run before
        // Spawn, because Spawn reads _currentConfig.spawnDuration.
        _health.MaximumHealth = roundsConfig.Count * 1000;
        _health.CurrentHealth = roundsConfig.Count * 1000;
        NextConfig();
        StartCoroutine(Spawn());
    }

    void Update()
    {
        // Fires when the king is dead with TotalDie set. It plays the feedback on the object
        // tagged ResetBossFB, if one exists, and starts ResetBattle by name.
        if(CharacterStates.CharacterConditions.Dead == KingVariables._Character.ConditionState.CurrentState && KingVariables._Character.TotalDie && _reset)
        {
            FB_KingisDead = GameObject.FindGameObjectWithTag("ResetBossFB");
            FB_KingisDead?.GetComponent<EventOnKingDie>().PlayFeedback();

            StartCoroutine("ResetBattle");
            _reset = false;
        }
    }

    private void OnDrawGizmos()
    {
        if (_currentConfig == null)
        {
            return;
        }

        Gizmos.color = Color.red;
        // Draws the attack zone that CanAttack tests: a box centred on the boss with half-widths
        // maxDistanceToAttackX and maxDistanceToAttackY.
        Gizmos.DrawWireCube(transform.position, new Vector3(_currentConfig.maxDistanceToAttackX * 2, _currentConfig.maxDistanceToAttackY * 2));
    }

    IEnumerator ResetBattle()
    {
        yield return new WaitForSeconds(4);

        // Only the current round's feedbacks are stopped. Destroying the object four seconds after
        // the king's death also ends every running coroutine of this boss.
        _currentConfig.spawnFeedbacks?.StopFeedbacks();
        _currentConfig.crawlFeedbacks?.StopFeedbacks();
        _currentConfig.startCrawlFeedbacks?.StopFeedbacks();
        _currentConfig.attackFeedbacks?.StopFeedbacks();
        _currentConfig.hardAttackFeedbacks?.StopFeedbacks();
        _currentConfig.hardAttackEndFeedbacks?.StopFeedbacks();
        _currentConfig.minionsFeedbacks?.StopFeedbacks();
        _currentConfig.deadFeedbacks?.StopFeedbacks();

        DestroyImmediate(gameObject);
    }

    private IEnumerator Spawn()
    {
        _currentState = State.Spawn;

        // The level reloads on player death and the dark portal stays closed for the whole fight.
        // Dead restores both flags at its end.
        LevelManager.Instance.ReloadLevelOnPlayerDeath = true;
        LevelManager.Instance.DarkPortalAllowed = false;
        GameManager.Instance.StorePointsOfEntry(SceneManager.GetActiveScene().name, 3, Character.FacingDirections.Right);
        if (LevelManager.Instance.IsBossRushScene == false)
        {
            // Outside boss rush, health is saved as 30 per heart, so 4 hearts store 120.
            ESAsync.Save("currentHealth", ESAsync.Load("nHearts", 0) * 30);
        }

        spawnBossFeedbacks.Play(true);
        // Mythic adds 2.5 seconds of rock and scream effects before the normal spawn delay.
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            ceilingRocksEffect.Play(true);
            enterRocksEffect.Play(true);
            yield return new WaitForSeconds(1f);
            screamLinesEffect.Play(true);
            yield return new WaitForSeconds(1f);
            screamLinesEffect.Play(true);
            yield return new WaitForSeconds(0.5f);
            screamLinesEffect.Play(true);
        }

        yield return new WaitForSeconds(_currentConfig.spawnDuration);
        StartCoroutine(Crawl());
    }

    private IEnumerator Crawl()
    {
        _currentState = State.Crawl;
        // Restarting the clock means the bite cooldown counts from the start of the crawl.
        // Movement only begins after the 2.1-second wait.
        _lastAttackTime = Time.time;
        _currentConfig.startCrawlFeedbacks?.PlayFeedbacks();
        _currentConfig.crawlFeedbacks?.PlayFeedbacks();
        _animator.SetInteger(AnimatorStatus, 1);
        yield return new WaitForSeconds(2.1f);
        // The first leg heads to a random side, and every later leg alternates.
        var directionDecision = Random.value > 0.5;
        int attacksCount = 0;
        // attacksCount never exceeds _maxAttacks, so this loop only ends through the hard-attack
        // branch's yield break.
        while (attacksCount < _maxAttacks + 1)
        {
            var crawlTo = directionDecision
                ? _currentConfig.leftCrawlLimit.position
                : _currentConfig.rightCrawlLimit.position;
            crawlTo.y = transform.position.y;
            directionDecision = !directionDecision;
            // MoveTowards lands exactly on crawlTo, so the distance reaches zero and the leg ends.
            while (!Mathf.Approximately(Vector3.Distance(transform.position, crawlTo), 0))
            {
                transform.position = Vector3.MoveTowards(transform.position, crawlTo, _currentConfig.crawlSpeed * Time.deltaTime);

                if (CanAttack())
                {
                    // With _maxAttacks 2, the first two in-range moments bite and the third starts
                    // a hard attack. In Mythic, while WormAttacking is set, every in-range moment
                    // bites instead, and none of those bites is counted.
                    if((attacksCount < _maxAttacks) || (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic && WormBossRushGlobalController.Instance.WormAttacking))
                    {
                        _currentConfig.crawlFeedbacks?.StopFeedbacks();
                        // Movement pauses until the whole bite sequence finishes.
                        yield return StartCoroutine(Attack());
                        _currentConfig.crawlFeedbacks?.PlayFeedbacks();
                        // Attack changed the state, so it is restored. The attack clock and a
                        // fresh cooldown start after the bite ends.
                        _currentState = State.Crawl;
                        _lastAttackTime = Time.time;
                        _biteCoolDown = Random.Range(_currentConfig.timeBeforeAttack.x, _currentConfig.timeBeforeAttack.y);
                        if (attacksCount < _maxAttacks && (GameManager.Instance.BossDifficulty != BossDifficulty.Mythic || WormBossRushGlobalController.Instance.WormAttacking == false))
                        {
                            attacksCount++;
                        }
                    }
                    else
                    {
                        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
                        {
                            // Claims the shared flag before the hard attack, so any controller
                            // reaching this check in Crawl keeps biting instead of starting its
                            // own.
                            WormBossRushGlobalController.Instance.WormAttacking = true;
                        }
                        StartCoroutine(HardAttack());
                        yield break;
                    }
                }

                yield return null;
            }
        }
    }

    private IEnumerator Attack()
    {
        _currentState = State.Attack;
        _currentConfig.startCrawlFeedbacks?.StopFeedbacks();
        _currentConfig.crawlFeedbacks?.StopFeedbacks();
        _currentConfig.attackFeedbacks?.PlayFeedbacks();

        // After waitTimeBeforeBite, status 2 is held for at least one frame before SetIntAndWait
        // is given status 1. Attack ends when that helper's enumerator does.
        yield return new WaitForSeconds(_currentConfig.waitTimeBeforeBite);

        _animator.SetInteger(AnimatorStatus, 2);
        _currentConfig.crawlFeedbacks?.PlayFeedbacks();
        yield return null;
        yield return AnimatorUtilities.SetIntAndWait(_animator, 0, AnimatorStatus, 1);
    }

    private IEnumerator HardAttack()
    {
        _currentState = State.HardAttack;
        _currentConfig.crawlFeedbacks?.StopFeedbacks();
        _currentConfig.hardAttackFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(_currentConfig.waitTimeBeforeAttack);
        yield return AnimatorUtilities.SetIntAndWait(_animator, 0, AnimatorStatus, 3);
        // Marks the start of the vulnerable window. WaitUntil polls EndHardAttack every frame
        // until hardAttackWaitTime has passed or a hit lands.
        _idleTime = Time.time;
        yield return new WaitUntil(EndHardAttack);
        if (_hurt)
        {
            if (_hitsCount < roundsConfig.Count)
            {
                // _hurt is cleared before the next round, so the next hard attack does not end at
                // once.
                _hurt = false;
                NextConfig();
                StartCoroutine(Minions());
            }
            else
            {
                // Normal difficulty uses Dead, which opens the exit and destroys the boss. Mythic
                // uses DeadBossRush.
                if (GameManager.Instance.BossDifficulty != BossDifficulty.Mythic)
                {
                    StartCoroutine(Dead());
                }
                else
                {
                    StartCoroutine(DeadBossRush());
                }
            }
        }
        else
        {
            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                // No hit landed, so the flag is released and the worm goes back to crawling in the
                // same round.
                WormBossRushGlobalController.Instance.WormAttacking = false;
            }
            _currentConfig.hardAttackEndFeedbacks?.PlayFeedbacks();
            StartCoroutine(Crawl());
        }
    }

    private IEnumerator Minions()
    {
        _currentState = State.Minions;
        _currentConfig.minionsFeedbacks?.PlayFeedbacks();
        _animator.SetInteger(AnimatorStatus, 4);
        yield return new WaitForSeconds(1);

        // Mythic spawns the boss rush prefab, while other difficulties spawn the normal minion
        // prefab.
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            yield return StartCoroutine(InstantiateBombs());
        }
        else
        {
            yield return StartCoroutine(InstantiateMinions());
        }

        yield return new WaitForSeconds(_currentConfig.timeBetweenMinion);
        _animator.SetInteger(AnimatorStatus, 5);

        // The idle phase after spawning lasts minionsDuration, or minionsDurationBossRush in
        // Mythic.
        if (GameManager.Instance.BossDifficulty != BossDifficulty.Mythic)
        {
            yield return new WaitForSeconds(_currentConfig.minionsDuration);
        }
        else
        {
            yield return new WaitForSeconds(_currentConfig.minionsDurationBossRush);
        }

        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            // Releases the flag that was claimed in Crawl before the hard attack that led here.
            WormBossRushGlobalController.Instance.WormAttacking = false;
        }

        StartCoroutine(Crawl());
    }

    IEnumerator InstantiateMinions()
    {
        // Spawns maxMinions eggs, each after a timeBetweenMinion delay, at a random point between
        // the two instantiate limits. Each egg is given its crawl bounds. A maxMinions of 0 spawns
        // none.
        for (int i = 0; i < _currentConfig.maxMinions; i++)
        {
            yield return new WaitForSeconds(_currentConfig.timeBetweenMinion);
            var position = Vector3.Lerp(_currentConfig.leftInstantiateLimit.position, _currentConfig.rightInstantiateLimit.position, Random.value);
            var worm = Instantiate(_currentConfig.minionsPrefab, position, quaternion.identity);
            worm.LeftWormPathMaxPoint = _currentConfig.leftMinionCrawlLimit.position;
            worm.RightWormPathMaxPoint = _currentConfig.rightMinionCrawlLimit.position;
        }
    }

    IEnumerator InstantiateBombs()
    {
        // Same loop as InstantiateMinions, but it uses minionsBossRushPrefab.
        for (int i = 0; i < _currentConfig.maxMinions; i++)
        {
            yield return new WaitForSeconds(_currentConfig.timeBetweenMinion);
            var position = Vector3.Lerp(_currentConfig.leftInstantiateLimit.position, _currentConfig.rightInstantiateLimit.position, Random.value);
            var worm = Instantiate(_currentConfig.minionsBossRushPrefab, position, quaternion.identity);
            worm.LeftWormPathMaxPoint = _currentConfig.leftMinionCrawlLimit.position;
            worm.RightWormPathMaxPoint = _currentConfig.rightMinionCrawlLimit.position;
        }
    }

    private IEnumerator Dead()
    {
        _currentState = State.Dead;

        // Defeat progress is saved only outside boss rush.
        if (LevelManager.Instance.IsBossRushScene == false)
        {
            ESAsync.Save("AscensionCave16WormBoss", true);
            ProgressController.Progress.saveBossDefeated(6);
        }
        
        achievementFeedbacks?.PlayFeedbacks();
        _currentConfig.deadFeedbacks?.PlayFeedbacks();
        // Removes every WormEnemy in the scene when the boss dies.
        foreach (var eggs in FindObjectsOfType<WormEnemy>())
        {
            Destroy(eggs.gameObject);
        }

        _animator.SetInteger(AnimatorStatus, 6);

        if (LevelManager.Instance.IsBossRushScene)
        {
                // In boss rush, the king is frozen and the defeat is reported at once, before the
                // timed sequence.
                FreezeKingScript.FreezeKingStatic();
                BossRushManager.Instance.BossDefeated(5);
        }

        // timeToDestroy is split in two halves. The king is moved to endBossPosition and frozen
        // between them, and the exit opens after the second half.
        yield return new WaitForSeconds(_currentConfig.timeToDestroy/2);

        KingVariables._theKing.transform.position = endBossPosition.position;

        GetComponent<FreezeKingScript>().FreezeKing();

        yield return new WaitForSeconds(_currentConfig.timeToDestroy / 2);

        _currentConfig.deadFeedbacks?.StopFeedbacks();
        openDoorFeedbacks?.PlayFeedbacks();
        foreach (var movingPlatform in FindObjectsOfType<MovingPlatform>())
        {
            // Sends every moving platform back to its first path point.
            movingPlatform.GoToPathIndex(0);
        }

        GetComponent<FreezeKingScript>().UnFreezeKing();

        Instantiate(deathPrefab, deathPrefabSpawn.position, Quaternion.identity);
        tongueItem.SetActive(true);
        darkShieldItem.SetActive(true);

        yield return new WaitForSeconds(1);
        // Restores the level flags set in Spawn one second after the rewards appear, then removes
        // the boss.
        LevelManager.Instance.ReloadLevelOnPlayerDeath = false;
        LevelManager.Instance.DarkPortalAllowed = true;
        Destroy(gameObject);
    }
    private IEnumerator DeadBossRush()
    {
        _currentState = State.Dead;
        _currentConfig.deadFeedbacks?.PlayFeedbacks();
        foreach (var eggs in FindObjectsOfType<WormEnemy>())
        {
            Destroy(eggs.gameObject);
        }

        _animator.SetInteger(AnimatorStatus, 7);

        // The defeat is reported only in the call where both worms' counters read 5. For example,
        // with counts of 5 and 4, the worm that dies first does not report.
        if (LevelManager.Instance.IsBossRushScene && WormBossRushGlobalController.Instance.FirstWorm.HitsCount == 5 && WormBossRushGlobalController.Instance.SecondWorm.HitsCount == 5)
        {
                FreezeKingScript.FreezeKingStatic();
                BossRushManager.Instance.BossDefeated(5);
        }

        // Both halves of timeToDestroy are waited back to back.
        yield return new WaitForSeconds(_currentConfig.timeToDestroy / 2);

        yield return new WaitForSeconds(_currentConfig.timeToDestroy / 2);
        _currentConfig.deadFeedbacks?.StopFeedbacks();

        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            WormBossRushGlobalController.Instance.WormAttacking = false;
        }

    }

    private bool CanAttack()
    {
        // Uses only the X and Y offset from the boss to the king. For example, with maximums of 4
        // and 2 and an offset of (3, 1), the king is in range, but the result is true only once
        // the cooldown has also passed.
        var inRange = (Vector2) (KingVariables._theKing.transform.position - transform.position);
        return Time.time - _lastAttackTime > _biteCoolDown &&
               Mathf.Abs(inRange.x) < _currentConfig.maxDistanceToAttackX &&
               Mathf.Abs(inRange.y) < _currentConfig.maxDistanceToAttackY;
    }

    private bool EndHardAttack()
    {
        // The hard attack ends on timeout or as soon as _hurt is set, whichever comes first.
        var hardEnd = Time.time - _idleTime > _currentConfig.hardAttackWaitTime;
        return hardEnd || _hurt;
    }

    private void NextConfig()
    {
        // Advances the round and rolls its limits. The float range includes both ends and the cast
        // truncates, so a range of (2, 4) yields 2 or 3, or 4 only on an exact draw.
        _currentConfig = roundsConfig[_nextIndex++];
        _maxAttacks = (int) Random.Range(_currentConfig.maxAttacks.x, _currentConfig.maxAttacks.y);
        _biteCoolDown = Random.Range(_currentConfig.timeBeforeAttack.x, _currentConfig.timeBeforeAttack.y);
    }

    private void OnHit()
    {
        // Every hit reported by Health counts, whatever the current state.
        _hurt = true;
        _hitsCount++;
    }

    /// <summary>
    /// Nothing in this class reads _currentState. It is only shown in the inspector.
    /// </summary>
    private enum State
    {
        Spawn,
        Crawl,
        Attack,
        HardAttack,
        Minions,
        Dead
    }

    /// <summary>
    /// Settings for one round. NextConfig applies them in list order.
    /// </summary>
    [System.Serializable]
    public class WormBossConfig
    {
        [Header("Spawn State Settings")] public float spawnDuration;

        public MMFeedbacks spawnFeedbacks;

        [Header("Crawl State Settings")] 
        public float crawlSpeed;
        public Transform leftCrawlLimit;
        public Transform rightCrawlLimit;
        public MMFeedbacks crawlFeedbacks;
        public MMFeedbacks startCrawlFeedbacks;

        [Header("Bite State Settings")]
        [MinMaxSlider(0f, 20f)]
        [AllowNesting]
        public Vector2 maxAttacks;
        [MinMaxSlider(0f, 20f)]
        [AllowNesting]
        public Vector2 timeBeforeAttack;
        public float waitTimeBeforeBite;
        public float maxDistanceToAttackX;
        public float maxDistanceToAttackY;
        public MMFeedbacks attackFeedbacks;

        [Header("Hard Attack State Settings")] public float waitTimeBeforeAttack;
        public float hardAttackWaitTime;
        public MMFeedbacks hardAttackFeedbacks;
        public MMFeedbacks hardAttackEndFeedbacks;

        [Header("Minions State Settings")] 
        public float minionsDuration;
        public float minionsDurationBossRush = 3f;
        public int maxMinions;
        public float timeBetweenMinion;
        public WormBossEgg minionsPrefab;
        public WormBossEgg minionsBossRushPrefab;
        public Transform leftInstantiateLimit;
        public Transform rightInstantiateLimit;
        public Transform leftMinionCrawlLimit;
        public Transform rightMinionCrawlLimit;
        public MMFeedbacks minionsFeedbacks;

        [Header("Dead State Settings")] 
        public float timeToDestroy;
        public MMFeedbacks deadFeedbacks;
    }
}
