/*
 * Runs a two-phase boss fight as one chain of coroutines. StartFight plays the intro, and each
 * attack coroutine ends by calling Decide, which checks the health thresholds and picks the next
 * attack. Health is set to twice the difficulty value, so the boss is beaten (the Dead coroutine)
 * once it has lost half its pool, and it enrages after losing a quarter. Enrage switches to red
 * bait clues, rage minions and more spear waves. Bait feints chain side and top attacks directly
 * through _baitsRemaining and baitFromTop, and the last attack in the chain returns to Decide.
 * Update keeps bait clues beside the king and, while canLevitate is set, pins the boss above them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Rewired;
using Scripts.Controller.AchievementControllers;
using Scripts.Controller.MobsCollectionControllers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

/// <summary>
/// Expects BoxCollider2D, Character, Animator, Health and DamageOnTouch on the same object. Start
/// fetches them with GetComponent, and the methods below use them without null checks.
/// </summary>
public class PitOfTheDamnedGaribaldiController : MonoBehaviour
{
    #region Fields

    private static readonly int GaribaldiAnimatorStatus = Animator.StringToHash("status");
    private static readonly int GaribaldiAnimatorLevitate = Animator.StringToHash("levitate");
    private static readonly int GaribaldiAnimatorParticlesMode = Animator.StringToHash("ParticleMode");
    private static readonly int GaribaldiAnimatorIntroStatus = Animator.StringToHash("introStatus");
    /// <summary>
    /// These hash the same "status" name as GaribaldiAnimatorStatus but are applied to different
    /// Animators: the spear columns, the room and the spear wave.
    /// </summary>
    private static readonly int SpearsAnimatorStatus = Animator.StringToHash("status");
    private static readonly int RoomAnimatorStatus = Animator.StringToHash("status");
    private static readonly int SpearsWaveAnimatorStatus = Animator.StringToHash("status");
    /// <summary>
    /// A single cached yield instruction that MinionSpawn reuses across its concurrent coroutines
    /// instead of allocating a new one-second wait each time.
    /// </summary>
    private static readonly WaitForSeconds WaitOneSecond = new WaitForSeconds(1);
    private static readonly int IntroDone = Animator.StringToHash("IntroDone");
    private static readonly int IntroDeathStatus = Animator.StringToHash("introDeathStatus");
    private static readonly int Close = Animator.StringToHash("Close");
    private static readonly int Open = Animator.StringToHash("Open");

    [Header("Health Settings")]
    [SerializeField] private int easyHealth;
    [SerializeField] private int normalHealth;
    [SerializeField] private int hardHealth;

    [Header("Spears Attack Settings")]
    [SerializeField] private float timeBetweenSpearAttacks;
    [SerializeField] private Animator[] topSpearsAnimators = new Animator[0];
    [SerializeField] private Animator[] bottomSpearsAnimators = new Animator[0];
    /// <summary>
    /// Number of spear waves per spears attack; spearsAttackAmountEnrage replaces it once the boss
    /// is enraged.
    /// </summary>
    [SerializeField] private int spearsAttackAmount;
    [SerializeField] private int spearsAttackAmountEnrage;

    [Header("Minions Attack Settings")]
    [SerializeField] private float minionsAttackDuration;
    [SerializeField] private GameObject minionPrefab;
    [SerializeField] private GameObject minionRagePrefab;
    [SerializeField] private GameObject minionPortalPrefab;
    [SerializeField] private GameObject minionPortalRagePrefab;
    [SerializeField] private Transform[] minionsSpawnPoints;
    /// <summary>
    /// How long the minions attack waits after spawning when enraged; minionsAttackDuration is used
    /// otherwise.
    /// </summary>
    [SerializeField] private float minionsAttackRageDuration = 5f;

    [Header("Legacy Settings")]
    public float timeBeforeFirstAttack;
    public float timeBeforeAppearFirstTime;
    public float vanishTime;
    public float baitTime;
    public float timeBetweenAttacks;

    public int horizontalAttackDisctance;
    public GameObject spearWavePos;
    public Animator spearWave;
    public GameObject sandCeilingPos;
    public GameObject sandCeilingParticles;
    public GameObject rockParticlePos;
    public GameObject rockParticle;
    public GameObject rightPosition;
    public GameObject leftPosition;
    public GameObject topPosition;
    /// <summary>
    /// Prefab that ShowBaitClues instantiates. StartFightCoroutine sets it to blue, and Decide
    /// switches it to red on enrage.
    /// </summary>
    private GameObject _baitCluePrefab;
    public GameObject baitClueRedPrefab;
    public GameObject baitClueBluePrefab;

    public GameObject _spriteGameObject;
    public GameObject _particleGameObject;

    /// <summary>
    /// Clue instances that are currently shown. UpdateClues moves them with the king each frame,
    /// and ShowBaitClues destroys them and clears the references.
    /// </summary>
    private GameObject leftClue;
    private GameObject rightClue;
    private GameObject topClue;

    public SpriteRenderer _sprite;
    private BoxCollider2D _collider;

    private Character _character;
    private Health _health;
    private DamageOnTouch _damageOnTouch;

    /// <summary>
    /// While true, Update calls Levitate so the boss tracks the king's x from above.
    /// TopAttackCoroutine sets it only for the 0.5 s rise before the drop.
    /// </summary>
    private bool canLevitate;

    private int spearAttackCounter;
    private int lastFloor;
    private int lastRoof;
    /// <summary>
    /// Index of the previous attack in Decide's switch; the weighted pick rerolls whenever it would
    /// repeat this value.
    /// </summary>
    private int lastAttack;

    /// <summary>
    /// Decide sets this once, when health first drops below 75 % of maximum; nothing here clears
    /// it.
    /// </summary>
    private bool enrage;
    private bool baitAttack;
    /// <summary>
    /// Set when a top feint hands off to a side attack, so that side attack skips its vanish and
    /// wait; the side attack clears it again.
    /// </summary>
    private bool baitFromTop;
    /// <summary>
    /// Keeps Decide from starting the Dead coroutine more than once.
    /// </summary>
    private bool dead;
    private bool dying;

    private Animator _animator;
    private Vector3 originalPosition;
    /// <summary>
    /// Minions spawned by MinionSpawn that are still alive. Each minion removes itself on death,
    /// and Dead kills any that remain.
    /// </summary>
    private readonly List<Health> _minionsAlive = new List<Health>();

    public BoxCollider2D doorCollider;
    public GameObject doorToLower;

    public GameObject gemDodgeInvulnerable;

    [SerializeField] private Animator roomAnimator;

    public int startTime;
    /// <summary>
    /// How many more chained feints the current attack sequence will make; Decide rolls it and each
    /// bait step decrements it.
    /// </summary>
    private int _baitsRemaining;

    /// <summary>
    /// Relative chances for Decide's weighted pick. The order matches the switch indices 0 to 4:
    /// top, right, left, spears, minions.
    /// </summary>
    public int weightUpMelee, weightRightMelee, weightLeftMelee, weightSpears, weightAdds;

    /// <summary>
    /// When true, the next Decide skips the weighted pick and opens with the right-side attack.
    /// </summary>
    private bool startFight = true;

    #endregion

    #region Feedbacks

    [Header("Feedbacks")]
    [FormerlySerializedAs("verticalAttackFeedbacks")]
    [SerializeField] private MMFeedbacks spearsAttackMmFeedbacks;
    [SerializeField] private MMFeedbacks downSpecialSpearsAttackMmFeedbacks;
    [SerializeField] private MMFeedbacks topAttackImpactMmFeedbacks;
    [SerializeField] private MMFeedbacks topAttackImpactRageMmFeedbacks;
    [SerializeField] private MMFeedbacks damageRageFeedbacks;
    [SerializeField] private MMFeedbacks topAttackMmFeedbacks;
    [SerializeField] private MMFeedbacks topPreAttackMmFeedbacks;
    [SerializeField] private MMFeedbacks rightLeftBaitPreAttackMmFeedbacks;
    [SerializeField] private MMFeedbacks rightLeftBaitAttackMmFeedbacks;
    [SerializeField] private MMFeedbacks rightLeftAttackMmFeedbacks;
    [SerializeField] private MMFeedbacks baitAlertMmFeedbacks;
    [SerializeField] private MMFeedbacks patrolMmFeedbacks;
    [SerializeField] private MMFeedbacks introFeedbacks;
    [SerializeField] private MMFeedbacks afterIntroFeedbacks;
    [SerializeField] private MMFeedbacks middleHealthMmFeedbacks;
    [SerializeField] private MMFeedbacks vanishFeedbacks;
    [SerializeField] private MMFeedbacks particlesClap;
    [SerializeField] private MMFeedbacks particlesClapRage;
    [SerializeField] private MMFeedbacks minionsFeedbacks;
    [SerializeField] private Flowchart flowchart;
    [SerializeField] private Animator doorAnimator;

    [SerializeField] private GameObject bossDeadDeco;
    [SerializeField] private GameObject bossAliveDeco;

    #endregion

    #region Unity Methods

    /// <summary>
    /// Only boss-rush scenes report the fight result when the king dies; OnDestroy removes the
    /// handler.
    /// </summary>
    private void Awake()
    {
        if (LevelManager.Instance.IsBossRushScene)
        {
            KingVariables._health.OnDeath += KingDeath;
        }
    }

    private void KingDeath()
    {
        // Ignores the event unless the king's health has actually reached zero or below.
        if (KingVariables._health.CurrentHealth > 0)
        {
            return;
        }

        float percent;

        // With a popup minimum set, the percentage is measured against the part of the pool the
        // boss can lose before dying, not the full maximum. Example: normalHealth 100 gives Base =
        // Max = 200 and a minimum of 100; at current 160 the result is (100/200*200 - 40) / 100 *
        // 100 = 60 %.
        if (_health.DamagepopupMinimumHealth > 0)
        {
            percent = ((float)_health.DamagepopupMinimumHealth / _health.BaseHealth * _health.MaximumHealth - (_health.MaximumHealth - _health.CurrentHealth)) / ((float)_health.DamagepopupMinimumHealth / _health.BaseHealth * _health.MaximumHealth) * 100f;
        }
        else
        {
            // Plain share of maximum health, e.g. 50 of 200 gives 25 %.
            percent = (float)_health.CurrentHealth / _health.MaximumHealth * 100f;
        }

        Debug.Log("BOSS PERCENT: " + percent);

        BossRushManager.Instance.KingDefeated(percent);
    }

    private void OnDestroy()
    {
        // Removing a handler that Awake never added, as happens outside boss rush, is a no-op for
        // C# events, so the check only guards against a null reference.
        if (KingVariables._health != null)
        {
            KingVariables._health.OnDeath -= KingDeath;
        }
    }

    /// <summary>
    /// Components are cached before health is configured and before Spawn runs, because Spawn uses
    /// _animator.
    /// </summary>
    void Start()
    {
        originalPosition = transform.position;
        _collider = GetComponent<BoxCollider2D>();
        _character = GetComponent<Character>();
        _animator = GetComponent<Animator>();
        _health = GetComponent<Health>();
        _damageOnTouch = GetComponent<DamageOnTouch>();

        // Stops the long-running intro, patrol and mid-health feedbacks when the boss's own Health
        // reports death.
        _health.OnDeath += () =>
        {
            patrolMmFeedbacks.Stop();
            introFeedbacks.Stop();
            afterIntroFeedbacks.Stop();
            middleHealthMmFeedbacks.Stop();
        };

        // Keeps the Character controller from moving the boss; the attack coroutines place it by
        // setting transform.position directly.
        _character.Freeze();

        // Health is twice the difficulty value, while DamagepopupMinimumHealth keeps the single
        // value, and Decide ends the fight at half. Example: hardHealth 300 gives a 600 pool,
        // enrage below 450 and defeat below 300. A difficulty outside these three cases leaves
        // Health's own values in place.
        switch (GameManager.Instance._difficulty)
        {
            case Difficulty.Easy:
                _health.InitialHealth = easyHealth * 2;
                _health.MaximumHealth = easyHealth * 2;
                _health.CurrentHealth = easyHealth * 2;
                _health.BaseHealth = easyHealth * 2;
                _health.DamagepopupMinimumHealth = easyHealth;
                break;
            case Difficulty.Normal:
                _health.InitialHealth = normalHealth * 2;
                _health.MaximumHealth = normalHealth * 2;
                _health.CurrentHealth = normalHealth * 2;
                _health.BaseHealth = normalHealth * 2;
                _health.DamagepopupMinimumHealth = normalHealth;
                break;
            case Difficulty.Hard:
                _health.InitialHealth = hardHealth * 2;
                _health.MaximumHealth = hardHealth * 2;
                _health.CurrentHealth = hardHealth * 2;
                _health.BaseHealth = hardHealth * 2;
                _health.DamagepopupMinimumHealth = hardHealth;
                break;
        }

        Spawn();
    }

    /// <summary>
    /// Runs every frame whatever the fight state is; UpdateClues only moves clues that currently
    /// exist.
    /// </summary>
    private void Update()
    {
        if (canLevitate)
        {
            Levitate();
        }

        UpdateClues();
    }

    #endregion

    #region Utility Methods

    private void Spawn()
    {
        // For the fight, player death reloads the level and dark portals are disabled; outside
        // boss rush, Dead restores both.
        LevelManager.Instance.ReloadLevelOnPlayerDeath = true;
        LevelManager.Instance.DarkPortalAllowed = false;

        // Stores entry point 0 of this scene, facing right, as the respawn location.
        GameManager.Instance.StorePointsOfEntry(SceneManager.GetActiveScene().name, 0, Character.FacingDirections.Right);

        if (!LevelManager.Instance.IsBossRushScene)
        {
            // Outside boss rush, the king's saved health is refilled to 30 per heart before the
            // fight.
            ESAsync.Save("currentHealth", ESAsync.Load("nHearts", 0) * 30);
        }

        // On later visits the intro is skipped. A defeated boss swaps the room to its dead
        // decoration (except in the BossRushGaribaldiV2 scene); otherwise the animator jumps past
        // the intro.
        if (ESAsync.Load("GaribaldiV2IntroDialogueDone", false))
        {
            if (ESAsync.Load("GaribaldiV2Dead", false))
            {
                if (SceneManager.GetActiveScene().name != "BossRushGaribaldiV2")
                {
                    bossDeadDeco.SetActive(true);
                    bossAliveDeco.SetActive(false);
                }
            }
            else
            {
                _animator.SetTrigger(IntroDone);
            }
        }
    }

    /// <summary>
    /// Public entry point for the fight. It resets startFight so the first attack is the forced
    /// right attack.
    /// </summary>
    public void StartFight()
    {
        startFight = true;
        StartCoroutine(StartFightCoroutine());
    }

    private IEnumerator StartFightCoroutine()
    {
        FreezeKingScript.FreezeKingStatic();
        introFeedbacks.Play();
        doorCollider.enabled = true;
        _animator.SetInteger(GaribaldiAnimatorParticlesMode, 2);

        // The 12-second intro animation plays only while the intro-dialogue save flag is still
        // unset.
        if (!ESAsync.Load("GaribaldiV2IntroDialogueDone", false))
        {
            _animator.SetInteger(IntroDeathStatus, 1);
            yield return new WaitForSeconds(12);
        }

        if (!LevelManager.Instance.IsBossRushScene)
        {
            flowchart.ExecuteBlock("Init");

            // Waits until no Fungus say dialog is active, so the fight continues only after the
            // conversation closes.
            yield return new WaitWhile(() => SayDialog.ActiveSayDialog != null && SayDialog.ActiveSayDialog.isActiveAndEnabled);
        }

        // Closes the door and starts the boss's fight-start state; the king stays frozen through
        // the following 1.7 s.
        doorAnimator.SetTrigger(Close);
        _animator.SetInteger(IntroDeathStatus, 2);

        yield return new WaitForSeconds(1.7f);

        FreezeKingScript.UnFreezeKingStatic();
        _collider.enabled = true;
        yield return new WaitForSeconds(timeBeforeFirstAttack);
        // Bait clues start blue. This first Decide takes the startFight branch.
        _baitCluePrefab = baitClueBluePrefab;
        Decide();
    }

    /// <summary>
    /// Started only by Decide once the boss has lost half its pool. It runs the death sequence and,
    /// outside boss rush, saves the win and reopens the level.
    /// </summary>
    private IEnumerator Dead()
    {
        FreezeKingScript.FreezeKingStatic();

        // Makes the king invulnerable for the rest of the death sequence.
        KingVariables._health.Invulnerable = true;

        patrolMmFeedbacks.Stop();
        introFeedbacks.Stop();
        afterIntroFeedbacks.Stop();
        middleHealthMmFeedbacks.Stop();

        // Set before the first yield so Decide's death check cannot start this coroutine a second
        // time.
        dead = true;
        Vanish();

        yield return new WaitForSeconds(vanishTime);

        // Returns the boss to its spawn position and waits one frame before switching the animator
        // to its death states.
        transform.position = originalPosition;
        yield return null;
        _animator.SetInteger(GaribaldiAnimatorStatus, -1);
        _animator.SetInteger(GaribaldiAnimatorIntroStatus, 6);
        _animator.SetInteger(IntroDeathStatus, 3);

        // Iterates a copy because each minion's OnDeath handler removes it from _minionsAlive
        // while the loop runs.
        foreach (var minionHealth in new List<Health>(_minionsAlive))
        {
            minionHealth.Damage(int.MaxValue, gameObject, 0.2f, 0.2f);
        }

        // Boss rush hands the result to BossRushManager right away and skips the dialogue, saves
        // and quest updates below.
        if (LevelManager.Instance.IsBossRushScene)
        {
            FreezeKingScript.FreezeKingStatic();
            BossRushManager.Instance.BossDefeated(5f);
        }

        yield return new WaitForSeconds(4f);

        if (!LevelManager.Instance.IsBossRushScene)
        {
            // Runs the post-fight Fungus block and waits for its dialog to close before the final
            // animation step.
            flowchart.ExecuteBlock("AfterKill");

            yield return new WaitWhile(() => SayDialog.ActiveSayDialog != null && SayDialog.ActiveSayDialog.isActiveAndEnabled);
        }

        yield return new WaitForSeconds(0.25f);
        _animator.SetInteger(IntroDeathStatus, 4);
        yield return new WaitForSeconds(6f);
        gemDodgeInvulnerable.SetActive(true);

        doorAnimator.SetTrigger(Open);

        yield return new WaitForSeconds(2f);

        if (!LevelManager.Instance.IsBossRushScene)
        {
            FreezeKingScript.UnFreezeKingStatic();
            // Saving GaribaldiV2Dead makes Spawn show the dead decoration on later visits.
            ESAsync.Save("GaribaldiV2Dead", true);

            MobsCollectionController.MobsCollection.RegisterEnemyKill("PotD.Garibaldi2");
            AchievementController.Achievements.achieve(AchievementConstants.Beast.FinishGari2);

            // Undoes the fight-only level settings that Spawn applied.
            LevelManager.Instance.ReloadLevelOnPlayerDeath = false;
            LevelManager.Instance.DarkPortalAllowed = true;
            PersistentSingleton<QuestManager>.Instance.SetQuestStage(QuestManager.QuestId.Quest38, 3);
            FindObjectOfType<QuestInfoText>()?.QuestText(QuestManager.QuestId.Quest38.ToString(), QuestManager.QuestNewUpdatedDone.Updated.ToString());
            doorCollider.enabled = false;
            doorToLower.SetActive(true);
        }
    }

    /// <summary>
    /// Phase change started by Decide. The boss reappears at the right position and is temporarily
    /// invulnerable for about 2.5 s (0.542 + 2) while particle modes 3 and 4 play. It then returns
    /// to Decide, which now picks an attack because enrage is set.
    /// </summary>
    private IEnumerator EnrageCoroutine()
    {
        Vanish();

        yield return new WaitForSeconds(vanishTime);

        _sprite.enabled = false;
        transform.position = rightPosition.transform.position;
        _health.TemporaryInvulnerable = true;
        LookToPlayer();
        middleHealthMmFeedbacks.PlayFeedbacks();
        _collider.enabled = true;
        _sprite.enabled = true;
        _animator.SetInteger(GaribaldiAnimatorStatus, 10);
        _animator.SetBool(GaribaldiAnimatorLevitate, true);

        yield return new WaitForSeconds(0.542f);

        _animator.SetInteger(GaribaldiAnimatorParticlesMode, 3);

        yield return new WaitForSeconds(2f);

        _health.TemporaryInvulnerable = false;
        _animator.SetInteger(GaribaldiAnimatorParticlesMode, 4);

        _animator.SetInteger(GaribaldiAnimatorStatus, 4);
        Decide();
    }

    private void Decide()
    {
        // Death is checked before enrage, so a hit that crosses both thresholds goes straight to
        // Dead. This branch only triggers while the king is alive.
        if (_health.CurrentHealth < _health.MaximumHealth / 2 && !dead && KingVariables._health.IsAlive)
        {
            StartCoroutine(Dead());
            return;
        }

        // Enrage swaps the bait clues and damage feedbacks, then lets EnrageCoroutine call Decide
        // again instead of attacking here.
        if (!enrage && _health.CurrentHealth < _health.MaximumHealth * 0.75f)
        {
            enrage = true;
            _baitCluePrefab = baitClueRedPrefab;
            _health.DamageFeedbacks = damageRageFeedbacks;

            StartCoroutine(EnrageCoroutine());

            return;
        }

        _animator.SetBool(GaribaldiAnimatorStatus, false);

        // Integer Random.Range excludes its maximum, so this gives 0 or 1 chained feints normally
        // and 0 to 2 when enraged.
        _baitsRemaining = Random.Range(0, enrage ? 3 : 2);

        var result = 0;

        // The first decision of a fight always opens with the right-side attack, index 1.
        if (startFight)
        {
            _animator.SetInteger(GaribaldiAnimatorStatus, 4);

            result = 1;
            startFight = false;
        }
        else
        {
            var weightSum = weightAdds + weightSpears + weightLeftMelee + weightRightMelee + weightUpMelee;

            var weights = new[]
            {
                weightUpMelee, weightRightMelee, weightLeftMelee, weightSpears, weightAdds
            };

            // Each pass walks the weights in order and takes the first index whose roll
            // Random.Range(0, weightSum) lands below its weight. A pass with no winner, or one
            // that picks lastAttack, is rolled again. Example: weights {2,1,1,1,1} sum to 6, so
            // index 0 wins on a first roll of 0 or 1.
            do
            {
                result = -1;

                for (var i = 0; i < weights.Length; i++)
                {
                    if (result != -1) break;

                    if (Random.Range(0, weightSum) < weights[i])
                    {
                        result = i;
                    }
                }
            } while (result == -1 || result == lastAttack);
        }

        // Recorded before the attack starts so the next Decide avoids repeating it; side-attack
        // chains may overwrite it.
        lastAttack = result;

        switch (result)
        {
            case 0:
                StartCoroutine(TopAttackCoroutine());
                break;
            case 1:
                StartCoroutine(RightAttackCoroutine());
                break;
            case 2:
                StartCoroutine(LeftAttackCoroutine());
                break;
            case 3:
                StartCoroutine(SpearsAttackCoroutine());
                break;
            case 4:
                StartCoroutine(MinionsAttackCoroutine());
                break;
        }
    }

    /// <summary>
    /// The boss appears on a random side and fires spearsAmount waves. The waves alternate between
    /// the top and bottom spear rows from a random start, and each wave leaves one gap column.
    /// </summary>
    private IEnumerator SpearsAttackCoroutine()
    {
        Vanish();

        yield return new WaitForSeconds(vanishTime);

        _sprite.enabled = false;
        transform.position = Random.value > 0.5f ? leftPosition.transform.position : rightPosition.transform.position;
        LookToPlayer();
        _collider.enabled = true;
        _sprite.enabled = true;
        _animator.SetInteger(GaribaldiAnimatorStatus, 10);
        _animator.SetBool(GaribaldiAnimatorLevitate, true);
        _character.Freeze();

        // Gap candidates are the column indices that both rows have.
        var totalSpears = Mathf.Min(topSpearsAnimators.Length, bottomSpearsAnimators.Length);
        var gapPossibilities = new List<int>();

        for (var i = 0; i < totalSpears; i++)
        {
            gapPossibilities.Add(i);
        }

        var gapIndex = 5;
        var topSpears = Random.value > 0.5f;
        var spearsAmount = enrage ? spearsAttackAmountEnrage : spearsAttackAmount;

        for (var i = 0; i < spearsAmount; i++)
        {
            var lastGapIndex = gapIndex;

            // Each new gap is 3 or 4 columns from the previous one; on the second wave while
            // enraged, only exactly 3 is allowed. Example: a last gap of 5 gives 1, 2, 8 or 9, or
            // 2 or 8 on an enraged second wave.
            gapIndex = gapPossibilities
                .Where(gap => Mathf.Abs(gap - lastGapIndex) > 2 &&
                              (enrage && i == 1 ? Mathf.Abs(gap - lastGapIndex) < 4 : Mathf.Abs(gap - lastGapIndex) < 5))
                .RandomElement();

            spearsAttackMmFeedbacks.PlayFeedbacks();

            // The snap animation starts 1.05 s into each wave; FingerSnapping then lasts 1 s after
            // that delay.
            StartCoroutine(FingerSnapping(1.05f));

            if (topSpears)
            {
                StartCoroutine(SpearsWorkCoroutine(topSpearsAnimators, gapIndex));
            }
            else
            {
                downSpecialSpearsAttackMmFeedbacks.PlayFeedbacks();
                StartCoroutine(SpearsWorkCoroutine(bottomSpearsAnimators, gapIndex));
            }

            topSpears = !topSpears;
            yield return new WaitForSeconds(timeBetweenSpearAttacks);
        }

        // Waits 2 s after the last wave's interval before deciding again.
        yield return new WaitForSeconds(2f);

        _animator.SetInteger(GaribaldiAnimatorStatus, 4);

        Decide();
    }

    /// <summary>
    /// Raises every column except gapIndex for 3 s, then lowers the same columns. A gap index
    /// outside the array raises all columns.
    /// </summary>
    private IEnumerator SpearsWorkCoroutine(Animator[] spearsAnimators, int gapIndex)
    {
        for (var i = 0; i < spearsAnimators.Length; i++)
        {
            if (i != gapIndex) spearsAnimators[i].SetInteger(SpearsAnimatorStatus, 1);
        }

        yield return new WaitForSeconds(3f);

        for (var i = 0; i < spearsAnimators.Length; i++)
        {
            if (i != gapIndex) spearsAnimators[i].SetInteger(SpearsAnimatorStatus, 0);
        }
    }

    /// <summary>
    /// Drops onto the king from above. With feints remaining it is a bait: the clue and alert point
    /// to the side the follow-up comes from, and the coroutine chains into that side attack without
    /// calling Decide.
    /// </summary>
    private IEnumerator TopAttackCoroutine()
    {
        Vanish();

        yield return new WaitForSeconds(vanishTime);

        topPreAttackMmFeedbacks.PlayFeedbacks();
        // A roll of 1 means the follow-up comes from the right (right clue, alert 80 units right);
        // otherwise it comes from the left.
        var rollADice = MMMaths.RollADice(2);

        if (_baitsRemaining > 0)
        {
            if (rollADice == 1)
            {
                StartCoroutine(ShowBaitClues(false, true, false));
            }
            else
            {
                StartCoroutine(ShowBaitClues(true, false, false));
            }

            if (baitAlertMmFeedbacks)
            {
                var direction = rollADice == 1 ? Vector3.right : Vector3.left;

                baitAlertMmFeedbacks.transform.position = transform.position + direction * 80f;
                baitAlertMmFeedbacks.PlayFeedbacks();
            }
        }

        // Keeps the king's x and z but takes the top anchor's height.
        var position = KingVariables._theKing.transform.position;
        position.y = topPosition.transform.position.y;
        transform.position = position;
        _collider.enabled = true;
        _sprite.enabled = true;
        _character.Freeze();

        if (baitAttack)
        {
            _animator.SetInteger(GaribaldiAnimatorStatus, 7);
        }
        else
        {
            _animator.SetInteger(GaribaldiAnimatorStatus, 1);
            // For 0.5 s, Update's Levitate keeps the boss above the king while it rises; then it
            // stops tracking and drops at that x.
            canLevitate = true;
            _animator.SetBool(GaribaldiAnimatorLevitate, true);

            yield return new WaitForSeconds(0.5f);

            canLevitate = false;
            _animator.SetBool(GaribaldiAnimatorLevitate, false);
        }

        if (_baitsRemaining > 0)
        {
            _baitsRemaining--;
            // Tells the chained side attack to skip its own vanish and appear right after
            // baitTime.
            baitFromTop = true;

            yield return new WaitForSeconds(baitTime);

            if (rollADice == 1)
            {
                StartCoroutine(RightAttackCoroutine());
            }
            else
            {
                StartCoroutine(LeftAttackCoroutine());
            }
        }
        else if (baitAttack)
        {
            baitAttack = false;

            yield return new WaitForSeconds(0.333f);

            StartCoroutine(SpearWaveCoroutine());
            if (enrage)
            {
                topAttackImpactRageMmFeedbacks.PlayFeedbacks();
            }
            else
            {
                topAttackImpactMmFeedbacks.PlayFeedbacks();
            }

            yield return new WaitForSeconds(0.916f);

            _animator.SetBool(GaribaldiAnimatorLevitate, true);

            yield return new WaitForSeconds(0.244f + timeBetweenAttacks);

            _animator.SetInteger(GaribaldiAnimatorStatus, 6);

            Decide();
        }
        else
        {
            // Impact sequence: camera shake, vibration on both motors of player 0 when enabled,
            // sand and rock particles at the boss's x, and the spear wave.
            topAttackMmFeedbacks.PlayFeedbacks();

            yield return new WaitForSeconds(0.38f);
            var impact = new Vector2(10, 10);
            ProCamera2DShake.Instance.Shake(0.5f, impact);

            if (PersistentSingleton<GameManager>.Instance.haveVibration)
            {
                ReInput.players.GetPlayer(0).SetVibration(0, 1f, 0.5f);
                ReInput.players.GetPlayer(0).SetVibration(1, 1f, 0.5f);
            }

            Instantiate(sandCeilingParticles, sandCeilingPos.transform.position, Quaternion.identity);
            Instantiate(rockParticle, new Vector3(transform.position.x, rockParticlePos.transform.position.y, transform.position.z), Quaternion.Euler(-90, 0, 0));
            StartCoroutine(SpearWaveCoroutine());
            if (enrage)
            {
                topAttackImpactRageMmFeedbacks.PlayFeedbacks();
            }
            else
            {
                topAttackImpactMmFeedbacks.PlayFeedbacks();
            }

            // About 1.08 s of recovery, then the boss rises and waits timeBetweenAttacks before
            // the next decision.
            yield return new WaitForSeconds(1.083f);

            _animator.SetBool(GaribaldiAnimatorLevitate, true);

            yield return new WaitForSeconds(0.25f + timeBetweenAttacks);

            _animator.SetInteger(GaribaldiAnimatorStatus, 6);

            Decide();
        }
    }

    /// <summary>
    /// Moves the spear wave to its anchor and holds its animator status at 1 for 2 s. Side attacks
    /// read that status and avoid chaining into a top attack meanwhile.
    /// </summary>
    private IEnumerator SpearWaveCoroutine()
    {
        spearWave.transform.position = spearWavePos.transform.position;
        spearWave.SetInteger(SpearsWaveAnimatorStatus, 1);

        yield return new WaitForSeconds(2f);

        spearWave.SetInteger(SpearsWaveAnimatorStatus, 0);
    }

    /// <summary>
    /// Appears horizontalAttackDisctance units along x from the king (to the right for a positive
    /// value) and strikes toward them. As a bait, it chains to the left attack or a top attack.
    /// </summary>
    private IEnumerator RightAttackCoroutine()
    {
        // Skipping the vanish after a top feint makes this side attack follow right after the
        // feint's baitTime.
        if (!baitFromTop)
        {
            Vanish();

            yield return new WaitForSeconds(vanishTime);

            yield return new WaitForSeconds(0f);
        }
        else
        {
            baitFromTop = false;
        }

        var rollADice = MMMaths.RollADice(2);

        if (_baitsRemaining > 0)
        {
            // A roll of 1, or an active spear wave, makes the follow-up the left attack with a
            // left clue; otherwise the follow-up is a top attack with a top clue.
            if (rollADice == 1  || spearWave.GetInteger(SpearsWaveAnimatorStatus) == 1)
            {
                StartCoroutine(ShowBaitClues(true, false, false));
            }
            else
            {
                StartCoroutine(ShowBaitClues(false, false, true));
            }

            if (baitAlertMmFeedbacks)
            {
                // The alert is shifted 80 units left for a left follow-up; Vector3.zero leaves it
                // on the boss for a top follow-up.
                var direction = rollADice == 1 || spearWave.GetInteger(SpearsWaveAnimatorStatus) == 1 ? Vector3.left : Vector3.zero;

                baitAlertMmFeedbacks.transform.position = transform.position + direction * 80f;
                baitAlertMmFeedbacks.PlayFeedbacks();
            }
        }

        _sprite.enabled = false;
        var position = new Vector3(horizontalAttackDisctance, 0, 0);
        transform.position = KingVariables._theKing.transform.position + position;
        LookToPlayer();
        _collider.enabled = true;
        _sprite.enabled = true;

        // Offsets the sprite and particle children for the right-side pose. Every exit path resets
        // them to zero before the next attack.
        _spriteGameObject.transform.localPosition = new Vector3(-3.8f, 0.9f, 0);
        _particleGameObject.transform.localPosition = new Vector3(-8.2f, -1.2f, 0);

        if (baitAttack)
        {
            _animator.SetInteger(GaribaldiAnimatorStatus, 8);
        }
        else
        {
            _animator.SetInteger("status", 9);
        }

        if (_baitsRemaining > 0)
        {
            _baitsRemaining--;

            rightLeftBaitPreAttackMmFeedbacks.PlayFeedbacks();

            yield return new WaitForSeconds(baitTime);

            if (rollADice == 1 || spearWave.GetInteger(SpearsWaveAnimatorStatus) == 1)
            {
                _spriteGameObject.transform.localPosition = new Vector3(0, 0, 0);
                _particleGameObject.transform.localPosition = new Vector3(0, 0, 0);

                StartCoroutine(LeftAttackCoroutine());
            }
            else
            {
                _spriteGameObject.transform.localPosition = new Vector3(0, 0, 0);
                _particleGameObject.transform.localPosition = new Vector3(0, 0, 0);
                // Marks index 2 as the last attack, so the Decide after this chain won't pick the
                // left attack.
                lastAttack = 2;
                StartCoroutine(TopAttackCoroutine());
            }
        }
        else if (baitAttack)
        {
            rightLeftBaitAttackMmFeedbacks.PlayFeedbacks();
            baitAttack = false;

            yield return new WaitForSeconds(0.917f);

            _animator.SetBool(GaribaldiAnimatorLevitate, true);

            yield return new WaitForSeconds(timeBetweenAttacks);

            _spriteGameObject.transform.localPosition = new Vector3(0, 0, 0);
            _particleGameObject.transform.localPosition = new Vector3(0, 0, 0);
            _animator.SetInteger(GaribaldiAnimatorStatus, 5);

            Decide();
        }
        else
        {
            // Plain strike: 1.5 s of attack, then the boss rises and waits timeBetweenAttacks
            // before resetting the pose and deciding.
            rightLeftAttackMmFeedbacks.PlayFeedbacks();

            yield return new WaitForSeconds(1.5f);

            _animator.SetBool(GaribaldiAnimatorLevitate, true);

            yield return new WaitForSeconds(timeBetweenAttacks);

            _spriteGameObject.transform.localPosition = new Vector3(0, 0, 0);
            _particleGameObject.transform.localPosition = new Vector3(0, 0, 0);
            _animator.SetInteger(GaribaldiAnimatorStatus, 5);

            Decide();
        }
    }

    /// <summary>
    /// Mirror of RightAttackCoroutine on the king's other side. As a bait it chains to the right
    /// attack or a top attack, and it uses mirrored child offsets.
    /// </summary>
    private IEnumerator LeftAttackCoroutine()
    {
        if (!baitFromTop)
        {
            Vanish();

            yield return new WaitForSeconds(vanishTime);
        }
        else
        {
            baitFromTop = false;
        }

        _sprite.enabled = false;
        // Same roll rules as the right attack, with left and right swapped.
        var rollADice = MMMaths.RollADice(2);

        if (_baitsRemaining > 0)
        {
            if (rollADice == 1 || spearWave.GetInteger(SpearsWaveAnimatorStatus) == 1)
            {
                StartCoroutine(ShowBaitClues(false, true, false));
            }
            else
            {
                StartCoroutine(ShowBaitClues(false, false, true));
            }

            if (baitAlertMmFeedbacks)
            {
                var direction = rollADice == 1 || spearWave.GetInteger(SpearsWaveAnimatorStatus) == 1 ? Vector3.right : Vector3.zero;

                baitAlertMmFeedbacks.transform.position = transform.position + direction * 80f;
                baitAlertMmFeedbacks.PlayFeedbacks();
            }
        }

        // The negated distance places the boss on the opposite side of the king from the right
        // attack.
        var position = new Vector3(-horizontalAttackDisctance, 0, 0);
        transform.position = KingVariables._theKing.transform.position + position;
        LookToPlayer();
        _collider.enabled = true;
        _sprite.enabled = true;

        _spriteGameObject.transform.localPosition = new Vector3(3.8f, 0.9f, 0);
        _particleGameObject.transform.localPosition = new Vector3(8.2f, -1.2f, 0);

        if (baitAttack)
        {
            _animator.SetInteger(GaribaldiAnimatorStatus, 8);
        }
        else
        {
            _animator.SetInteger(GaribaldiAnimatorStatus, 2);
        }

        if (_baitsRemaining > 0)
        {
            _baitsRemaining--;

            rightLeftBaitPreAttackMmFeedbacks.PlayFeedbacks();

            yield return new WaitForSeconds(baitTime);

            if (rollADice == 1 || spearWave.GetInteger(SpearsWaveAnimatorStatus) == 1)
            {
                _spriteGameObject.transform.localPosition = new Vector3(0, 0, 0);
                _particleGameObject.transform.localPosition = new Vector3(0, 0, 0);

                StartCoroutine(RightAttackCoroutine());
            }
            else
            {
                _spriteGameObject.transform.localPosition = new Vector3(0, 0, 0);
                _particleGameObject.transform.localPosition = new Vector3(0, 0, 0);
                lastAttack = 2;
                StartCoroutine(TopAttackCoroutine());
            }
        }
        else if (baitAttack)
        {
            rightLeftBaitAttackMmFeedbacks.PlayFeedbacks();
            baitAttack = false;

            yield return new WaitForSeconds(0.917f);

            _animator.SetBool(GaribaldiAnimatorLevitate, true);

            yield return new WaitForSeconds(timeBetweenAttacks);

            _spriteGameObject.transform.localPosition = new Vector3(0, 0, 0);
            _particleGameObject.transform.localPosition = new Vector3(0, 0, 0);
            _animator.SetInteger(GaribaldiAnimatorStatus, 5);

            Decide();
        }
        else
        {
            rightLeftAttackMmFeedbacks.PlayFeedbacks();

            yield return new WaitForSeconds(1.5f);

            _animator.SetBool(GaribaldiAnimatorLevitate, true);

            yield return new WaitForSeconds(timeBetweenAttacks);

            _spriteGameObject.transform.localPosition = new Vector3(0, 0, 0);
            _particleGameObject.transform.localPosition = new Vector3(0, 0, 0);
            _animator.SetInteger(GaribaldiAnimatorStatus, 5);

            Decide();
        }
    }

    /// <summary>
    /// The boss appears on a random side, snaps, and opens a portal at every spawn point. Decide
    /// runs after the fixed duration whether or not the minions are dead.
    /// </summary>
    private IEnumerator MinionsAttackCoroutine()
    {
        Vanish();

        yield return new WaitForSeconds(vanishTime);

        _sprite.enabled = false;
        transform.position = Random.value > 0.5f ? leftPosition.transform.position : rightPosition.transform.position;
        LookToPlayer();
        _collider.enabled = true;
        _sprite.enabled = true;
        _animator.SetInteger(GaribaldiAnimatorStatus, 10);
        _animator.SetBool(GaribaldiAnimatorLevitate, true);
        _character.Freeze();

        StartCoroutine(FingerSnapping());
        minionsFeedbacks.PlayFeedbacks();

        // 0.5625 s matches FingerSnapping's wait before the clap particles, so the portals open on
        // the clap.
        yield return new WaitForSeconds(0.5625f);

        foreach (var spawnPoint in minionsSpawnPoints)
        {
            StartCoroutine(MinionSpawn(spawnPoint));
        }

        if (enrage)
        {
            yield return new WaitForSeconds(minionsAttackRageDuration);
        }
        else
        {
            yield return new WaitForSeconds(minionsAttackDuration);
        }

        Decide();
    }

    /// <summary>
    /// One portal per point: the portal opens (status 0), a minion appears after 1 s and is tracked
    /// until its death, then the portal closes (status 1) and is destroyed 2 s later. The enrage
    /// value at the start chooses the rage prefabs.
    /// </summary>
    private IEnumerator MinionSpawn(Transform spawnPoint)
    {
        if (enrage)
        {
            var portalPrefabAnimator = Instantiate(minionPortalRagePrefab, spawnPoint.position, Quaternion.identity).GetComponent<Animator>();
            portalPrefabAnimator.SetInteger(GaribaldiAnimatorStatus, 0);

            yield return WaitOneSecond;

            var minionHealth = Instantiate(minionRagePrefab, spawnPoint.position, Quaternion.identity).GetComponent<Health>();
            _minionsAlive.Add(minionHealth);

            minionHealth.OnDeath += () =>
            {
                _minionsAlive.Remove(minionHealth);
            };
            
            portalPrefabAnimator.SetInteger(GaribaldiAnimatorStatus, 1);

            yield return WaitOneSecond;
            yield return WaitOneSecond;

            Destroy(portalPrefabAnimator.gameObject);
        }
        else
        {
            var portalPrefabAnimator = Instantiate(minionPortalPrefab, spawnPoint.position, Quaternion.identity).GetComponent<Animator>();
            portalPrefabAnimator.SetInteger(GaribaldiAnimatorStatus, 0);

            yield return WaitOneSecond;

            var minionHealth = Instantiate(minionPrefab, spawnPoint.position, Quaternion.identity).GetComponent<Health>();
            _minionsAlive.Add(minionHealth);

            minionHealth.OnDeath += () =>
            {
                _minionsAlive.Remove(minionHealth);
            };

            portalPrefabAnimator.SetInteger(GaribaldiAnimatorStatus, 1);

            yield return WaitOneSecond;
            yield return WaitOneSecond;

            Destroy(portalPrefabAnimator.gameObject);
        }
    }

    /// <summary>
    /// Snap pose (status 3), then clap particles after 0.5625 s (the rage version when enraged),
    /// then back to status 0 after another 0.4375 s. That is 1 s in total after initialDelay.
    /// </summary>
    private IEnumerator FingerSnapping(float initialDelay = 0)
    {
        yield return new WaitForSeconds(initialDelay);

        _animator.SetInteger(GaribaldiAnimatorStatus, 3);

        yield return new WaitForSeconds(0.5625f);

        if (enrage)
        {
            particlesClapRage.PlayFeedbacks();
        }
        else
        {
            particlesClap.PlayFeedbacks();
        }

        yield return new WaitForSeconds(0.4375f);

        _animator.SetInteger(GaribaldiAnimatorStatus, 0);
    }

    /// <summary>
    /// Spawns the chosen clues 5 units from the king's current position and destroys them after 0.3
    /// s. Storing them in fields lets UpdateClues move them in the meantime.
    /// </summary>
    private IEnumerator ShowBaitClues(bool left, bool right, bool top)
    {
        var kingPosition = KingVariables._theKing.transform.position;

        if (left)
        {
            leftClue = Instantiate(_baitCluePrefab, kingPosition + Vector3.left * 5f, Quaternion.identity);
        }

        if (right)
        {
            rightClue = Instantiate(_baitCluePrefab, kingPosition + Vector3.right * 5f, Quaternion.identity);
        }

        if (top)
        {
            topClue = Instantiate(_baitCluePrefab, kingPosition + Vector3.up * 5f, Quaternion.identity);
        }

        yield return new WaitForSeconds(0.3f);

        if (leftClue)
        {
            DestroyImmediate(leftClue.gameObject);
            leftClue = null;
        }

        if (rightClue)
        {
            DestroyImmediate(rightClue.gameObject);
            rightClue = null;
        }

        if (topClue)
        {
            DestroyImmediate(topClue.gameObject);
            topClue = null;
        }
    }

    /// <summary>
    /// Only disables the hit box and plays the vanish effect. Callers wait vanishTime, move the
    /// boss and re-enable the collider themselves.
    /// </summary>
    private void Vanish()
    {
        _collider.enabled = false;
        vanishFeedbacks.PlayFeedbacks();
    }

    private void Levitate()
    {
        // Follows the king's x at the top anchor's height, with z forced to 0.
        transform.position = new Vector3(KingVariables._theKing.transform.position.x, topPosition.transform.position.y, 0);
    }

    /// <summary>
    /// Faces the king and gives the contact knockback the matching sign. Example: a force of 30
    /// becomes -30 when the boss is to the right of the king.
    /// </summary>
    private void LookToPlayer()
    {
        var knockbackPower = Mathf.Abs(_damageOnTouch.DamageCausedKnockbackForce.x);

        if (transform.position.x > KingVariables._theKing.transform.position.x)
        {
            _character.Face(Character.FacingDirections.Left);
            _damageOnTouch.DamageCausedKnockbackForce.x = -knockbackPower;
        }
        else
        {
            _character.Face(Character.FacingDirections.Right);
            _damageOnTouch.DamageCausedKnockbackForce.x = knockbackPower;
        }
    }

    /// <summary>
    /// Keeps the left and right clues 5 units beside the king and the top clue 10 units above.
    /// </summary>
    private void UpdateClues()
    {
        var kingPosition = KingVariables._theKing.transform.position;

        if (leftClue)
        {
            leftClue.transform.position = kingPosition + Vector3.left * 5f;
        }

        if (rightClue)
        {
            rightClue.transform.position = kingPosition + Vector3.right * 5f;
        }

        if (topClue)
        {
            topClue.transform.position = kingPosition + Vector3.up * 10f;
        }
    }

    #endregion
}
