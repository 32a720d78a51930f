/*
 * Runs a multi-phase boss fight as a chain of Unity coroutines. Start picks health and settings by
 * difficulty. StartEnter plays the entrance and runs the flowchart's "Init" block. StartBoss
 * launches Attack, which repeatedly picks one attack state (least used first, never the same one
 * twice in a row), teleports the rigidbody to anchor transforms, fires animator triggers and waits
 * on timings from the chosen settings asset. On Mythic boss difficulty, feint attacks (Bait), a
 * second wall sweep, more charges, impact explosions and a different spear cast are added. When
 * health reaches zero, OnEnemyHitDamage stops every coroutine and DeadCoroutine plays the scripted
 * ending, writes save flags and loads the next level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using NaughtyAttributes;
using Scripts.Controller.AchievementControllers;
using Scripts.Controller.MobsCollectionControllers;
using UnityEngine;
using Random = UnityEngine.Random;

public class LastGaribaldiEnemyController : EnemyController {
    /// <summary>
    /// Attack phases picked by NextState. Every value is a key in _stateCounter, and the names fill
    /// the forceState dropdown.
    /// </summary>
    private enum State {
        Wall = 0,
        TwoHands = 1,
        Sword = 2,
        Charge = 3,
        CastSafeZone = 4,
        CastAsyncSpears = 5
    }

    /// <summary>
    /// Which charge limit CheckWalls found the rigidbody past. ChargeState reads it to snap the
    /// boss onto that wall.
    /// </summary>
    private enum WallCollision {
        None = 0,
        Left = 1,
        Right = 2,
        Up = 3,
        Down = 4
    }

    /// <summary>
    /// One health pool per game difficulty. Start copies the chosen one into initial, maximum and
    /// current health. Mythic boss difficulty uses bossRushHealth whatever the game difficulty is.
    /// </summary>
    [Header("Health Settings")] [SerializeField]
    private int easyHealth;

    [SerializeField] private int normalHealth;
    [SerializeField] private int hardHealth;
    [SerializeField] private int bossRushHealth;

    [SerializeField] private Fungus.Flowchart flowchart;
    [SerializeField] private GameObject bossReferencesGameObject;
    [SerializeField] private LastGaribaldiMaterialManager lastGaribaldiMaterialManager;
    [SerializeField] private GameObject appearGameObject;
    [SerializeField] private GoToLevelEntryPoint goToLevelEntryPoint;

    /// <summary>
    /// Written to the global GameManager.enemyDamageMultiplier in Start on Mythic, and put back to
    /// 1 in OnDestroy.
    /// </summary>
    [SerializeField] private int mythicDamageMultiplier = 2;

    /// <summary>
    /// Compared with Random.value using &lt;=, so 0.75 gives about a 75% chance of a feint before
    /// the wall, two-hands, sword and Mythic spear attacks. The double-bait chance is rolled only
    /// after a first feint has played.
    /// </summary>
    [SerializeField] private float mythicBaitChance = 0.75f;
    [SerializeField] private float mythicDoubleBaitChance = 0.25f;
    /// <summary>
    /// Inclusive upper bound on charges per Charge state on Mythic, used in place of
    /// _settings.chargeMaxAttacks. The lower bound stays _settings.chargeMinAttacks.
    /// </summary>
    [SerializeField] private int chargeMaxAttacksMythic = 5;

    /// <summary>
    /// Spawned at each charge impact on Mythic. Kept in _chargeExplosionList until the Charge state
    /// ends.
    /// </summary>
    [Header("MythicReferences")] [SerializeField]
    private GameObject mythicChargeExplosion;

    /// <summary>
    /// Teleport targets for each attack. The chargeAttack*Limit transforms are the thresholds
    /// CheckWalls tests, and the *Finish transforms are where ChargeState snaps the boss after
    /// crossing one.
    /// </summary>
    [Header("PositionReferences")] [SerializeField]
    private Transform leftWallUp;

    [SerializeField] private Transform leftWallDown;
    [SerializeField] private Transform rightWallUp;
    [SerializeField] private Transform rightWallDown;
    [SerializeField] private Transform ceilingLeft;
    [SerializeField] private Transform ceilingMiddle;
    [SerializeField] private Transform ceilingRight;
    [SerializeField] private Transform floorLeft;
    [SerializeField] private Transform floorMiddle;
    [SerializeField] private Transform floorRight;
    [SerializeField] private Transform roomMiddle;
    [SerializeField] private Transform roomTiredPosition;
    [SerializeField] private Transform deathKingPosition;
    [SerializeField] private Transform chargeAttackLeftLimit;
    [SerializeField] private Transform chargeAttackRightLimit;
    [SerializeField] private Transform chargeAttackUpLimit;
    [SerializeField] private Transform chargeAttackDownLimit;
    [SerializeField] private Transform chargeAttackLeftLimitFinish;
    [SerializeField] private Transform chargeAttackRightLimitFinish;
    [SerializeField] private Transform chargeAttackUpLimitFinish;
    [SerializeField] private Transform chargeAttackDownLimitFinish;
    [SerializeField] private Transform twoHandsLeft;
    [SerializeField] private Transform twoHandsRight;

    [Header("Global")] [SerializeField] private Transform maskPositionTarget;

    /// <summary>
    /// Only Easy uses easyModeSettings. Normal, Hard and any other difficulty fall through to
    /// normalModeSettings in LoadDifficultySettings.
    /// </summary>
    [SerializeField] private LastGaribaldiEnemySettings easyModeSettings;
    [SerializeField] private LastGaribaldiEnemySettings normalModeSettings;

    /// <summary>
    /// Spear hazards driven by the integer animator parameter "status". 0 is written to lower a
    /// spear after every raise. The index tables and loops below reach bottom index 8 and side
    /// index 4, so the arrays need at least nine and five entries.
    /// </summary>
    [SerializeField] private Animator[] bottomSpears;
    [SerializeField] private Animator[] sideSpears;

    /// <summary>
    /// Combo chance in percent, compared with an integer in 0..99 by DecideIfCombo and moved down
    /// or up after each roll.
    /// </summary>
    private float _comboCurrentChance;
    /// <summary>
    /// Last attack state entered. NextState excludes it, and the spear states read it to add a
    /// two-second gap when one follows the other.
    /// </summary>
    private State _currentState;
    /// <summary>
    /// How many times NextState has picked each state. Start zeroes every entry before Attack can
    /// run.
    /// </summary>
    private readonly Dictionary<State, int> _stateCounter = new();
    /// <summary>
    /// Each row lists six of bottom spears 0..8 raised together in CastSafeZoneState. The three
    /// indices a row leaves out (0–2, 3–5 or 6–8) are the gap left open.
    /// </summary>
    private readonly int[][] _bottomCastSafeZones = {
        new[] { 3, 4, 5, 6, 7, 8 },
        new[] { 0, 1, 2, 6, 7, 8 },
        new[] { 0, 1, 2, 3, 4, 5 }
    };

    /// <summary>
    /// Mythic charge explosions spawned during one Charge state. They are destroyed and the list is
    /// cleared when that state ends.
    /// </summary>
    private readonly List<GameObject> _chargeExplosionList = new();
    /// <summary>
    /// Set once when health first reaches zero. It guards the death branch against running again
    /// and makes the charge loop, spear throws and async cast stop.
    /// </summary>
    private bool _dead;
    private Difficulty _enemyDifficulty;
    /// <summary>
    /// Index into Bait's local state list of the feint just played. A second feint in the same
    /// attack reads it to avoid repeating the first.
    /// </summary>
    private int _indexBait = -1;
    /// <summary>
    /// True when the next attack follows after only timeBetweenAttacks, skipping the tired pause in
    /// Attack.
    /// </summary>
    private bool _isCombo;
    /// <summary>
    /// Sword landing point: the king position plus the side offset, sampled when the warning marker
    /// spawns.
    /// </summary>
    private Vector3 _kingPos;
    private LastGaribaldiEnemySettings _settings;
    /// <summary>
    /// Handles of the most recently started ThrowSpears coroutines. They are stopped on death.
    /// </summary>
    private Coroutine _spearsCoroutine1;
    private Coroutine _spearsCoroutine2;
    private Coroutine _spearsCoroutine3;

    /// <summary>
    /// Each row lists three of side spears 0..4 raised together in CastSafeZoneState. The two
    /// indices left out form the gap.
    /// </summary>
    private readonly int[][] _sideCastSafeZones = {
        new[] { 2, 3, 4 },
        new[] { 0, 3, 4 },
        new[] { 0, 1, 4 },
        new[] { 0, 1, 2 }
    };

    /// <summary>
    /// Alternates between 0 and 1 so consecutive swings use SwordAttack1 then SwordAttack2. It
    /// carries over between Sword states and feints.
    /// </summary>
    private int _swordAttack;

    private WallCollision _wallCollision;

    /// <summary>
    /// Inspector dropdown fed by StatesValues. A value that parses as a State makes NextState
    /// return it every round. "NONE" has no matching member, so it fails the parse and normal
    /// selection runs.
    /// </summary>
    [Dropdown(nameof(StatesValues))] [BoxGroup("States Loop")] [SerializeField]
    private string forceState;

    /// <summary>
    /// Same pattern for difficulty. It only changes which settings asset loads, because Start reads
    /// health from GameManager's difficulty directly.
    /// </summary>
    [Dropdown(nameof(DifficultyValues))] [BoxGroup("Difficulty")] [SerializeField]
    private string forceDifficulty;

    /// <summary>
    /// Shared "status" parameter of every spear animator. The code writes 1 in normal casts, 2 in
    /// Mythic casts, 3 in spear feints, and 0 to reset.
    /// </summary>
    private static readonly int Status = Animator.StringToHash("status");
    private static readonly int LastGaribaldiMaskPosition = Shader.PropertyToID("LastGaribaldiMaskPosition");

    /// <summary>
    /// Trigger and bool hashes computed once, so SetTrigger calls avoid hashing strings each frame.
    /// </summary>
    private static readonly int Vanish = Animator.StringToHash("Vanish");
    private static readonly int Intro = Animator.StringToHash("Intro");
    private static readonly int Tired = Animator.StringToHash("Tired");
    private static readonly int WallAttackStart = Animator.StringToHash("WallAttackStart");
    private static readonly int WallAttack = Animator.StringToHash("WallAttack");
    private static readonly int TwoHandsAttackStart = Animator.StringToHash("TwoHandsAttackStart");
    private static readonly int TwoHandsAttack = Animator.StringToHash("TwoHandsAttack");
    private static readonly int SwordAttack1Start = Animator.StringToHash("SwordAttack1Start");
    private static readonly int SwordAttack2Start = Animator.StringToHash("SwordAttack2Start");
    private static readonly int ChargeStart = Animator.StringToHash("ChargeStart");
    private static readonly int ChargeAttack = Animator.StringToHash("ChargeAttack");
    private static readonly int ChargeFinish = Animator.StringToHash("ChargeFinish");
    private static readonly int CastFront = Animator.StringToHash("Cast_front");
    private static readonly int CastSide = Animator.StringToHash("Cast_side");
    private static readonly int SwordAttack1 = Animator.StringToHash("SwordAttack1");
    private static readonly int SwordAttack2 = Animator.StringToHash("SwordAttack2");
    private static readonly int Hide = Animator.StringToHash("Hide");
    private static readonly int DeathStart = Animator.StringToHash("DeathStart");
    private static readonly int GariDead = Animator.StringToHash("GariDead");
    private static readonly int DeathEnd = Animator.StringToHash("DeathEnd");
    private static readonly int IntroEndLoop = Animator.StringToHash("IntroEndLoop");
    private static readonly int UltimaAppear = Animator.StringToHash("UltimaAppear");


    /// <summary>
    /// Only in boss-rush scenes, KingDeath is subscribed to the king's Health.OnDeath. OnDestroy
    /// removes it.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        if (LevelManager.Instance.IsBossRushScene)
            KingVariables._health.OnDeath += KingDeath;
    }

    /// <summary>
    /// Reports to the boss-rush manager how much boss health remained when the king died. The guard
    /// ignores OnDeath calls that fire while the king's health is still above zero.
    /// </summary>
    private void KingDeath() {
        if (KingVariables._health.CurrentHealth > 0) return;

        float damageDone;

        // With a popup threshold T = Min/Base*Max, the result is (T − damage taken)/T*100. For
        // example, Min 500, Base 1000, Max 2000 and current 1600 give T 1000 and damage taken 400,
        // so the result is 60. Otherwise the result is current/max*100, so 300 of 1200 gives 25.
        // Start sets the threshold to 0 in each branch it handles, which selects the second
        // formula.
        if (references.Health.DamagepopupMinimumHealth > 0)
            damageDone = ((float)references.Health.DamagepopupMinimumHealth / references.Health.BaseHealth *
                          references.Health.MaximumHealth -
                          (references.Health.MaximumHealth - references.Health.CurrentHealth)) /
                         ((float)references.Health.DamagepopupMinimumHealth / references.Health.BaseHealth *
                          references.Health.MaximumHealth) * 100;
        else
            damageDone = (float)references.Health.CurrentHealth / references.Health.MaximumHealth *
                         100f;

        Debug.Log("BOSS PERCENT: " + damageDone);

        BossRushManager.Instance.KingDefeated(damageDone);
    }


    /// <summary>
    /// Order matters here: _stateCounter and _settings must be filled before StartBoss runs Attack,
    /// and LoadDifficultySettings must run before comboInitialChance is read.
    /// </summary>
    protected override void Start() {
        base.Start();
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            GameManager.Instance.enemyDamageMultiplier = mythicDamageMultiplier;

        bossReferencesGameObject.SetActive(true);

        // The boss stays immune through the intro. Attack clears the flag when the fight starts.
        references.Health.Invulnerable = true;

        // Every state starts at count zero, so NextState's first pass can pick any of them.
        foreach (State state in Enum.GetValues(typeof(State))) _stateCounter[state] = 0;

        _enemyDifficulty = Enum.TryParse(forceDifficulty, out Difficulty outDifficulty)
            ? outDifficulty
            : GameManager.Instance._difficulty;

        LoadDifficultySettings();

        _comboCurrentChance = _settings.comboInitialChance;

        // If the intro dialogue was already seen in an earlier run, the animator skips ahead to
        // the end of the intro loop.
        if (ESAsync.Load("FinalGaribaldiDialogueDone", false)) {
            references.CharacterAnimator.SetTrigger(IntroEndLoop);
        }

        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) {
            references.Health.InitialHealth = bossRushHealth;
            references.Health.MaximumHealth = bossRushHealth;
            references.Health.CurrentHealth = bossRushHealth;
            references.Health.DamagepopupMinimumHealth = 0;
        }
        else {
            // There is no default case, so a difficulty outside these three keeps whatever health
            // the Health component already had.
            switch (GameManager.Instance._difficulty)
            {
                case Difficulty.Easy:
                    references.Health.InitialHealth = easyHealth;
                    references.Health.MaximumHealth = easyHealth;
                    references.Health.CurrentHealth = easyHealth;
                    references.Health.DamagepopupMinimumHealth = 0;
                    break;
                case Difficulty.Normal:
                    references.Health.InitialHealth = normalHealth;
                    references.Health.MaximumHealth = normalHealth;
                    references.Health.CurrentHealth = normalHealth;
                    references.Health.DamagepopupMinimumHealth = 0;
                    break;
                case Difficulty.Hard:
                    references.Health.InitialHealth = hardHealth;
                    references.Health.MaximumHealth = hardHealth;
                    references.Health.CurrentHealth = hardHealth;
                    references.Health.DamagepopupMinimumHealth = 0;
                    break;
            }
        }

        StartCoroutine(BossMaskPosition());
    }

    /// <summary>
    /// The null check covers scenes where the king's Health was never set up. Removing the handler
    /// is harmless even when Awake never added it.
    /// </summary>
    private void OnDestroy()
    {
        if (KingVariables._health != null)
        {
            KingVariables._health.OnDeath -= KingDeath;
        }
        
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            GameManager.Instance.enemyDamageMultiplier = 1;
    }

    /// <summary>
    /// Runs in Start and again in EnterCoroutine, so forceDifficulty and GameManager's difficulty
    /// are read on both occasions.
    /// </summary>
    private void LoadDifficultySettings() {
        if (_enemyDifficulty == Difficulty.Easy)
            _settings = easyModeSettings;
        else _settings = normalModeSettings;
    }

    /// <summary>
    /// Yields a single frame and then ends.
    /// </summary>
    private IEnumerator BossMaskPosition() {
        yield return null;
    }

    /// <summary>
    /// Dropdown source. "NONE" comes first so the default choice fails Enum.TryParse and the real
    /// difficulty is used.
    /// </summary>
    private List<string> DifficultyValues() {
        var difficulties = Enum.GetNames(typeof(Difficulty)).ToList();
        difficulties.Insert(0, "NONE");
        return difficulties;
    }

    /// <summary>
    /// The base class applies the damage first. The branch below then runs the death sequence
    /// exactly once, guarded by _dead.
    /// </summary>
    protected override void OnEnemyHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration,
        float invincibilityDuration) {
        base.OnEnemyHitDamage(receiver, instigator, damage, flickerDuration, invincibilityDuration);
        if (!_dead && references.Health.CurrentHealth <= 0) {
            _dead = true;
            KingVariables._health.Invulnerable = true;
            // Turning off the boss hitbox stops contact damage while the ending plays.
            var collider = references.Health.GetComponentInChildren<BoxCollider2D>();
            if (collider != null) collider.enabled = false;
            // This must run before DeadCoroutine starts, or it would stop that coroutine too. It
            // also ends Attack and any running attack state.
            StopAllCoroutines();

            if (_spearsCoroutine1 != null) StopCoroutine(_spearsCoroutine1);

            if (_spearsCoroutine2 != null) StopCoroutine(_spearsCoroutine2);

            if (_spearsCoroutine3 != null) StopCoroutine(_spearsCoroutine3);

            // Spears are destroyed rather than reset, so no hazard can rise during the ending.
            foreach (var t in bottomSpears)
                Destroy(t.gameObject);

            foreach (var t in sideSpears)
                Destroy(t.gameObject);

            StartCoroutine(DeadCoroutine());
        }
    }

    /// <summary>
    /// Scripted ending. It freezes the king, moves both characters into place, saves progress
    /// flags, then alternates fixed waits with Fungus dialogue blocks before loading the next
    /// level. The fixed waits alone add up to 45.5 seconds.
    /// </summary>
    private IEnumerator DeadCoroutine() {
        if (LevelManager.Instance.IsBossRushScene)
        {
            FreezeKingScript.FreezeKingStatic();
            BossRushManager.Instance.BossDefeated(5);
        }

        FreezeKingScript.FreezeKingStatic();

        KingVariables._theKing.transform.position = deathKingPosition.position;

        KingVariables._Character.Face(Character.FacingDirections.Right);

        // Tweens animator layer 2's weight from 0 to 1 over the same 0.5 seconds waited below. The
        // weight is then set back to 0 right after DeathStart.
        DOTween.To(value => { references.CharacterAnimator.SetLayerWeight(2, Mathf.Lerp(0, 1, value)); }, 0, 1, 0.5f);

        yield return new WaitForSeconds(0.5f);

        references.RigidBody.position = roomMiddle.transform.position;

        // These flags are written in every mode, including boss rush.
        ESAsync.Save("FinalGaribaldiDead", true);
        ESAsync.Save("POTDAreaMap", true);
        ESAsync.Save("POTDSecretsMap", true);

        // Collection, achievement, quest progress and the ban on reloading after player death
        // apply only outside boss rush.
        if (!LevelManager.Instance.IsBossRushScene)
        {
            MobsCollectionController.MobsCollection.RegisterEnemyKill("PotD.Garibaldi3");
            AchievementController.Achievements.achieve(AchievementConstants.Beast.FinishGari3);
            LevelManager.Instance.ReloadLevelOnPlayerDeath = false;
            LevelManager.Instance.DarkPortalAllowed = true;

            PersistentSingleton<QuestManager>.Instance.SetQuestStage(QuestManager.QuestId.Quest38, 9);
            var questText = UnityEngine.Object.FindObjectOfType<QuestInfoText>();
            if (questText != null)
                questText.QuestText(QuestManager.QuestId.Quest38.ToString(),
                    QuestManager.QuestNewUpdatedDone.Updated.ToString());
        }

        references.CharacterAnimator.SetTrigger(DeathStart);

        references.CharacterAnimator.SetLayerWeight(2, 0f);

        yield return new WaitForSeconds(1f);

        if (!LevelManager.Instance.IsBossRushScene)
        {
            flowchart.ExecuteBlock("GaribaldiLastWords");
            // Waits until no Fungus SayDialog is active, or the active one is disabled, so the
            // next animation starts only after the player finishes the lines.
            yield return new WaitWhile(() => Fungus.SayDialog.ActiveSayDialog != null && Fungus.SayDialog.ActiveSayDialog.isActiveAndEnabled);
        }

        references.CharacterAnimator.SetTrigger(UltimaAppear);

        KingVariables._kingAnimator.SetBool(Hide, true);

        KingVariables._minion.gameObject.SetActive(false);

        yield return new WaitForSeconds(13f);

        if (!LevelManager.Instance.IsBossRushScene)
        {
            flowchart.ExecuteBlock("UltimaVsGaribaldi");
            yield return new WaitWhile(() => Fungus.SayDialog.ActiveSayDialog != null && Fungus.SayDialog.ActiveSayDialog.isActiveAndEnabled);
        }

        references.CharacterAnimator.SetTrigger(GariDead);

        yield return new WaitForSeconds(14f);

        if (!LevelManager.Instance.IsBossRushScene)
        {
            flowchart.ExecuteBlock("UltimaBlock");
            yield return new WaitWhile(() => Fungus.SayDialog.ActiveSayDialog != null && Fungus.SayDialog.ActiveSayDialog.isActiveAndEnabled);
        }

        references.CharacterAnimator.SetTrigger(DeathEnd);

        yield return new WaitForSeconds(17f);

        // Only reached if no coroutine stop interrupted the sequence.
        goToLevelEntryPoint.GoToNextLevel();
    }

    public void StartEnter() {
        StartCoroutine(EnterCoroutine());
    }

    /// <summary>
    /// Freezes the king for the entrance. Dying during the fight will reload the level, and the
    /// dark portal is blocked until DeadCoroutine allows it again.
    /// </summary>
    private IEnumerator EnterCoroutine() {
        FreezeKingScript.FreezeKingStatic();

        LoadDifficultySettings();

        LevelManager.Instance.ReloadLevelOnPlayerDeath = true;
        LevelManager.Instance.DarkPortalAllowed = false;

        yield return new WaitForSeconds(_settings.timeBeforeEnterAnimation);

        references.CharacterAnimator.enabled = true;

        flowchart.ExecuteBlock("Init");
    }

    /// <summary>
    /// Starts the fight loop. Start must already have run, because Attack reads _settings and
    /// _stateCounter.
    /// </summary>
    public void StartBoss() {
        StartCoroutine(Attack());
    }

    /// <summary>
    /// Main fight loop. Each round runs one attack state to completion, then either chains straight
    /// into another (combo) or shows a tired pause whose length shrinks as health drops. It checks
    /// _dead only at the end of a round, but the StopAllCoroutines call on death ends it sooner.
    /// </summary>
    private IEnumerator Attack() {
        references.Health.Invulnerable = false;

        yield return new WaitForSeconds(_settings.timeBeforeStart);

        do {
            // Attack states and feints change rotation, scale and facing, so each round starts
            // from a neutral pose.
            references.CodeTransform.rotation = Quaternion.AngleAxis(0, Vector3.forward);
            references.CodeTransform.localScale = new Vector3(1f, 1f, 1f);
            FaceRight();
            // On the first round _isCombo is still false, so there is no extra wait.
            if (_isCombo) yield return new WaitForSeconds(_settings.timeBetweenAttacks);

            var nextState = NextState();
            switch (nextState) {
                case State.Wall:
                    yield return StartCoroutine(WallState());
                    break;
                case State.TwoHands:
                    yield return StartCoroutine(TwoHandsState());
                    break;
                case State.Sword:
                    yield return StartCoroutine(SwordState());
                    break;
                case State.Charge:
                    yield return StartCoroutine(ChargeState());
                    break;
                case State.CastSafeZone:
                    yield return StartCoroutine(CastSafeZoneState());
                    break;
                // On Mythic, the async-spear slot runs MythicSkillState instead.
                case State.CastAsyncSpears:
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
                        yield return StartCoroutine(MythicSkillState());
                    else
                        yield return StartCoroutine(CastAsyncSpears());
                    break;
                default:
                    yield return null;
                    break;
            }

            DecideIfCombo();

            // A non-combo round places a warning marker, waits warningTime, then teleports to the
            // tired spot.
            if (!_isCombo) {
                Instantiate(appearGameObject, roomTiredPosition.transform.position, Quaternion.identity);
                yield return new WaitForSeconds(_settings.warningTime);

                references.RigidBody.position = roomTiredPosition.transform.position;

                yield return null;

                references.CharacterAnimator.SetTrigger(Tired);

                // The wait moves from timeTired toward 1 as health falls. With timeTired 4: full
                // health waits 4 s, half health waits 4 − 0.5·3 = 2.5 s, and near zero health
                // waits about 1 s.
                yield return new WaitForSeconds(_settings.timeTired -
                                                (1 - (float)references.Health.CurrentHealth /
                                                    references.Health.MaximumHealth) *
                                                Mathf.Abs(_settings.timeTired - 1));

                references.CharacterAnimator.SetTrigger(Vanish);

                yield return new WaitForSeconds(_settings.vanishAnimationTime);
            }
        } while (!_dead);
    }

    /// <summary>
    /// Rolls 0..99 against the current chance. A hit lowers the chance for next time and a miss
    /// raises it. With 50, down 20 and up 10: a hit leaves 30, and a miss then raises it to 40.
    /// There is no clamp, so the chance can go below 0 (never combo) or reach 100 and above (always
    /// combo).
    /// </summary>
    private void DecideIfCombo() {
        if (Random.Range(0, 100) < _comboCurrentChance) {
            _comboCurrentChance -= _settings.comboVarianceDownChance;
            _isCombo = true;
        }
        else {
            _comboCurrentChance += _settings.comboVarianceUpChance;
            _isCombo = false;
        }
    }

    /// <summary>
    /// Updates both the character's facing and the controller's own facingDirection vector.
    /// </summary>
    public void FaceLeft() {
        references.Character.Face(Character.FacingDirections.Left);
        facingDirection = Vector3.left;
    }

    public void FaceRight() {
        references.Character.Face(Character.FacingDirections.Right);
        facingDirection = Vector3.right;
    }

    /// <summary>
    /// Picks uniformly among states whose count equals the lowest count, excluding the state just
    /// played, and then counts the pick. Every state is therefore used once before any is used
    /// twice. Example: counts Wall 1, TwoHands 1, Sword 0, Charge 0, CastSafeZone 1,
    /// CastAsyncSpears 1 with current Charge leaves only Sword.
    /// </summary>
    private State NextState() {
        // A forced state returns before the counter is touched.
        if (Enum.TryParse<State>(forceState, out var currentState)) return currentState;
        var selectedState = _stateCounter
            .Where(pair => pair.Key != _currentState && pair.Value == _stateCounter.Values.Min())
            .Select(pair => pair.Key).ToArray();

        var randomized = selectedState[Random.Range(0, selectedState.Length)];
        _stateCounter[randomized]++;
        return randomized;
    }

    /// <summary>
    /// Dropdown source for forceState. "NONE" comes first so the default choice leaves selection
    /// random.
    /// </summary>
    private List<string> StatesValues() {
        var states = Enum.GetNames(typeof(State)).ToList();
        states.Insert(0, "NONE");
        return states;
    }

    /// <summary>
    /// Sweeps horizontally along a wall from the side opposite the king. On Mythic it may first
    /// play one or two feints and may sweep twice.
    /// </summary>
    private IEnumerator WallState() {
        _currentState = State.Wall;

        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic && Random.value <= mythicBaitChance)
        {
            yield return Bait(State.Wall);
            yield return null;
            if (Random.value <= mythicDoubleBaitChance)
            {
                yield return Bait(State.Wall, true);
                yield return null;
            }
        }

        // The bound is redrawn on every check. On Mythic, after the first sweep a second one
        // follows with 0.75 chance, and there are never more than two. Other difficulties sweep
        // once.
        for (int i = 0; i < (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic ? (Random.value <= 0.75f ? 2 : 1) : 1); i++)
        {
            // With the king right of the room middle, the boss starts on the left wall and sweeps
            // right. With the king above the middle, it uses the lower anchor.
            bool leftWall = KingVariables._theKing.transform.position.x > roomMiddle.position.x;
            bool downwardsWall = KingVariables._theKing.transform.position.y > roomMiddle.position.y;

            Vector3 finalPosition;
            if (leftWall)
            {
                if (downwardsWall)
                {
                    // For the lower anchor, the sprite is flipped vertically and the material
                    // manager is told so through negativeY. Both are reset after the sweep.
                    references.CodeTransform.localScale = new Vector3(1f, -1f, 1f);
                    finalPosition = leftWallDown.position;
                    lastGaribaldiMaterialManager.negativeY = true;
                }
                else
                {
                    references.CodeTransform.localScale = new Vector3(1f, 1f, 1f);
                    finalPosition = leftWallUp.position;
                }
            }
            else
            {
                if (downwardsWall)
                {
                    references.CodeTransform.localScale = new Vector3(-1f, -1f, 1f);
                    finalPosition = rightWallDown.position;
                    lastGaribaldiMaterialManager.negativeY = true;
                }
                else
                {
                    references.CodeTransform.localScale = new Vector3(-1f, 1f, 1f);
                    finalPosition = rightWallUp.position;
                }
            }

            references.RigidBody.position = finalPosition;

            Instantiate(appearGameObject, finalPosition, Quaternion.identity);

            // The appear marker gives the player warningTime to react before the wind-up starts.
            yield return new WaitForSeconds(_settings.warningTime);

            yield return null;

            references.CharacterAnimator.SetTrigger(WallAttackStart);
            yield return new WaitForSeconds(_settings.timeBeforeWallAttack);

            references.CharacterAnimator.SetTrigger(WallAttack);
            // Moves at wallAttackSpeed units per second until 25 units short of the far wall's x.
            // Both directions measure against the lower wall anchors.
            if (leftWall)
                do
                {
                    references.RigidBody.position += Time.deltaTime * _settings.wallAttackSpeed * Vector2.right;
                    yield return null;
                } while (references.RigidBody.position.x < rightWallDown.transform.position.x - 25);
            else
                do
                {
                    references.RigidBody.position += Time.deltaTime * _settings.wallAttackSpeed * Vector2.left;
                    yield return null;
                } while (references.RigidBody.position.x > leftWallDown.transform.position.x + 25);

            // The vanish animation starts while still moving. The second loop carries the boss 25
            // units past the far wall so it leaves the room.
            references.CharacterAnimator.SetTrigger(Vanish);

            if (leftWall)
                do
                {
                    references.RigidBody.position += Time.deltaTime * _settings.wallAttackSpeed * Vector2.right;
                    yield return null;
                } while (references.RigidBody.position.x < rightWallDown.transform.position.x + 25);
            else
                do
                {
                    references.RigidBody.position += Time.deltaTime * _settings.wallAttackSpeed * Vector2.left;
                    yield return null;
                } while (references.RigidBody.position.x > leftWallDown.transform.position.x - 25);

            yield return new WaitForSeconds(0.6f);

            // Restores the pose so a second sweep or the next state starts unflipped.
            references.CodeTransform.localScale = new Vector3(1f, 1f, 1f);
            lastGaribaldiMaterialManager.negativeY = false;
        }
    }

    /// <summary>
    /// Appears beside the floor on the side opposite the king, faces floorMiddle, winds up and
    /// strikes. A Mythic feint may come first.
    /// </summary>
    private IEnumerator TwoHandsState() {
        _currentState = State.TwoHands;

        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic && Random.value <= mythicBaitChance)
        {
            yield return Bait(State.TwoHands);
            yield return null;
            if (Random.value <= mythicDoubleBaitChance)
            {
                yield return Bait(State.TwoHands, true);
                yield return null;
            }
        }

        var spawnPosition = KingVariables._theKing.transform.position.x > floorMiddle.position.x
            ? twoHandsLeft.position
            : twoHandsRight.position;
        Instantiate(appearGameObject, spawnPosition, Quaternion.identity);

        references.RigidBody.position = spawnPosition;

        yield return new WaitForSeconds(_settings.warningTime);
        LookAtTransformFromRigidbody(floorMiddle.transform);

        yield return null;

        references.CharacterAnimator.SetTrigger(TwoHandsAttackStart);

        yield return new WaitForSeconds(_settings.timeBeforeTwoHandsAttack);

        references.CharacterAnimator.SetTrigger(TwoHandsAttack);

        // A fixed 1.354 s comes before the configurable pre-vanish delay.
        yield return new WaitForSeconds(1.354f);

        yield return new WaitForSeconds(_settings.timeBeforeVanishTwoHands);

        references.CharacterAnimator.SetTrigger(Vanish);
        yield return new WaitForSeconds(_settings.vanishAnimationTime);
    }

    /// <summary>
    /// Teleports beside the king for a random number of alternating swings, each announced by a
    /// marker at the landing spot. A Mythic feint may come first.
    /// </summary>
    private IEnumerator SwordState() {
        _currentState = State.Sword;

        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic && Random.value <= mythicBaitChance)
        {
            yield return Bait(State.Sword);
            yield return null;
            if (Random.value <= mythicDoubleBaitChance)
            {
                yield return Bait(State.Sword, true);
                yield return null;
            }
        }

        // Random.Range with integers excludes its maximum, so the +1 makes swordMaxAttacks
        // reachable.
        var numberOfSwordAttacks = Random.Range(_settings.swordMinAttacks, _settings.swordMaxAttacks + 1);

        for (var i = 0; i < numberOfSwordAttacks; i++) {
            // SwordCheckWall gives −1 or +1, placing the boss swordDistanceToKing units left or
            // right of the king.
            var spawnDistanceToKing = new Vector3(SwordCheckWall() * _settings.swordDistanceToKing, 0f, 0f);
            var warning = Instantiate(appearGameObject, KingVariables._theKing.transform.position + spawnDistanceToKing,
                Quaternion.identity);
            // When the king is below chargeAttackDownLimitFinish, the landing point is raised 3
            // units.
            _kingPos = KingVariables._theKing.transform.position + spawnDistanceToKing +
                       (KingVariables._theKing.transform.position.y < chargeAttackDownLimitFinish.position.y
                           ? new Vector3(0, 3, 0)
                           : new Vector3(0, 0, 0));

            // The first swing waits 1.5× warningTime and later swings wait 0.5×. With warningTime
            // 1, that is 1.5 s then 0.5 s.
            if (i == 0) yield return new WaitForSeconds(_settings.warningTime);

            yield return new WaitForSeconds(_settings.warningTime / 2f);

            references.RigidBody.position = _kingPos;
            Destroy(warning.gameObject);
            LookAlPlayerFromRigidbody();
            yield return null;

            // Alternates between the two swing animations and flips _swordAttack for the next
            // swing.
            if (_swordAttack == 0) {
                references.CharacterAnimator.SetTrigger(SwordAttack1Start);
                yield return new WaitForSeconds(_settings.timeBeforeSwordSwing);

                references.CharacterAnimator.SetTrigger(SwordAttack1);
                _swordAttack = 1;
            }
            else {
                references.CharacterAnimator.SetTrigger(SwordAttack2Start);
                yield return new WaitForSeconds(_settings.timeBeforeSwordSwing);

                references.CharacterAnimator.SetTrigger(SwordAttack2);
                _swordAttack = 0;
            }

            yield return new WaitForSeconds(_settings.timeBeforeVanishSwordAttack);

            references.CharacterAnimator.SetTrigger(Vanish);
            yield return new WaitForSeconds(_settings.vanishAnimationTime / 2f);
        }
    }

    /// <summary>
    /// Dashes in straight lines at the king several times, stopping at the arena limits each time.
    /// There are no feints here. On Mythic there are more dashes and explosions appear at each
    /// impact.
    /// </summary>
    private IEnumerator ChargeState() {
        _currentState = State.Charge;

        // Starts on the floor on the side opposite the king.
        var spawnPosition = KingVariables._theKing.transform.position.x > floorMiddle.position.x
            ? floorLeft.position
            : floorRight.position;
        Instantiate(appearGameObject, spawnPosition, Quaternion.identity);

        references.RigidBody.position = spawnPosition;

        yield return new WaitForSeconds(_settings.warningTime);

        LookAlPlayerFromRigidbody();
        yield return null;

        references.CharacterAnimator.SetTrigger(ChargeStart);
        yield return new WaitForSeconds(_settings.timeBeforeFirstCharge);

        // Integer Random.Range excludes the maximum, so +1 makes the maximum reachable. Mythic
        // swaps in chargeMaxAttacksMythic.
        var numberOfChargeAttacks = Random.Range(_settings.chargeMinAttacks,
            GameManager.Instance.BossDifficulty != BossDifficulty.Mythic
                ? _settings.chargeMaxAttacks + 1
                : chargeMaxAttacksMythic + 1);

        // Each dash after the first waits timeBetweenCharges, plays the slam feedback and
        // retargets.
        for (var i = 0; i < numberOfChargeAttacks; i++) {
            if (i != 0)
                yield return new WaitForSeconds(_settings.timeBetweenCharges);
            _settings.chargeAttackSlamFeedbacks.Play(true);
            yield return null;
            references.CharacterAnimator.SetTrigger(ChargeAttack);

            // The direction is sampled once per dash, so the king can step aside while the boss
            // flies in a straight line.
            var kingPos = (Vector2)KingVariables._theKing.transform.position;
            var direction = (kingPos - references.RigidBody.position).normalized;

            // Subtracting 90 from the angle measured from +x turns the transform's local up axis
            // along the direction of travel.
            var angle = Vector2.SignedAngle(Vector2.right, kingPos - references.RigidBody.position) - 90;
            references.CodeTransform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);

            // CheckWalls also records which limit was crossed into _wallCollision.
            do {
                references.RigidBody.position += Time.deltaTime * _settings.chargeAttackSpeed * direction;
                yield return null;
            } while (!CheckWalls() && !_dead);

            references.CharacterAnimator.SetTrigger(ChargeFinish);
            float newY;
            // Snaps the boss onto the matching Finish line and clamps the other coordinate between
            // the limits. In the Up and Down cases, newY holds an x value. The rotation then
            // points local up away from the wall hit.
            switch (_wallCollision) {
                case WallCollision.Left:
                    if (references.RigidBody.position.y > chargeAttackUpLimit.transform.position.y)
                        newY = chargeAttackUpLimit.transform.position.y;
                    else if (references.RigidBody.position.y < chargeAttackDownLimit.transform.position.y)
                        newY = chargeAttackDownLimit.transform.position.y;
                    else
                        newY = references.RigidBody.position.y;
                    references.RigidBody.position = new Vector3(chargeAttackLeftLimitFinish.position.x,
                        newY, 0);
                    // On Mythic, an explosion spawns 5 units further toward the wall hit.
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
                        _chargeExplosionList.Add(Instantiate(mythicChargeExplosion,
                            references.RigidBody.position + new Vector2(-5, 0), Quaternion.identity));

                    references.CodeTransform.rotation = Quaternion.AngleAxis(270, Vector3.forward);
                    break;
                case WallCollision.Right:
                    if (references.RigidBody.position.y > chargeAttackUpLimit.transform.position.y)
                        newY = chargeAttackUpLimit.transform.position.y;
                    else if (references.RigidBody.position.y < chargeAttackDownLimit.transform.position.y)
                        newY = chargeAttackDownLimit.transform.position.y;
                    else
                        newY = references.RigidBody.position.y;
                    references.RigidBody.position = new Vector3(chargeAttackRightLimitFinish.transform.position.x,
                        newY, 0);
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
                        _chargeExplosionList.Add(Instantiate(mythicChargeExplosion,
                            references.RigidBody.position + new Vector2(5, 0), Quaternion.identity));

                    references.CodeTransform.rotation = Quaternion.AngleAxis(90, Vector3.forward);
                    break;
                case WallCollision.Up:
                    if (references.RigidBody.position.x < chargeAttackLeftLimit.transform.position.x)
                        newY = chargeAttackLeftLimit.transform.position.x;
                    else if (references.RigidBody.position.x > chargeAttackRightLimit.transform.position.x)
                        newY = chargeAttackRightLimit.transform.position.x;
                    else
                        newY = references.RigidBody.position.x;
                    references.RigidBody.position = new Vector3(newY,
                        chargeAttackUpLimitFinish.transform.position.y, 0);
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
                        _chargeExplosionList.Add(Instantiate(mythicChargeExplosion,
                            references.RigidBody.position + new Vector2(0, 5), Quaternion.identity));

                    references.CodeTransform.rotation = Quaternion.AngleAxis(180, Vector3.forward);
                    break;
                case WallCollision.Down:
                    if (references.RigidBody.position.x < chargeAttackLeftLimit.transform.position.x)
                        newY = chargeAttackLeftLimit.transform.position.x;
                    else if (references.RigidBody.position.x > chargeAttackRightLimit.transform.position.x)
                        newY = chargeAttackRightLimit.transform.position.x;
                    else
                        newY = references.RigidBody.position.x;
                    references.RigidBody.position = new Vector3(newY,
                        chargeAttackDownLimitFinish.transform.position.y, 0);
                    if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
                        _chargeExplosionList.Add(Instantiate(mythicChargeExplosion,
                            references.RigidBody.position + new Vector2(0, -5), Quaternion.identity));

                    references.CodeTransform.rotation = Quaternion.AngleAxis(0, Vector3.forward);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
                case WallCollision.None:
                    break;
            }

            yield return null;

            _settings.chargeAttackSlamFeedbacks.Play(true);
        }

        // After the last dash, each explosion gets the Vanish trigger and is destroyed one second
        // later. The list is then cleared for the next Charge state.
        yield return new WaitForSeconds(_settings.timeBeforeVanishChargeState);
        references.CharacterAnimator.SetTrigger(Vanish);
        yield return new WaitForSeconds(_settings.vanishAnimationTime);
        foreach (var explosion in _chargeExplosionList) {
            explosion.GetComponent<Animator>().SetTrigger(Vanish);
            Destroy(explosion, 1);
        }

        _chargeExplosionList.Clear();

        references.CodeTransform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// From the ceiling middle, raises most floor and side spears at once and leaves one gap in
    /// each group for the player to stand in.
    /// </summary>
    private IEnumerator CastSafeZoneState() {
        // Adds a two-second gap when this directly follows the spear-throw state.
        if (_currentState == State.CastAsyncSpears)
            yield return new WaitForSeconds(2);
        _currentState = State.CastSafeZone;

        references.RigidBody.position = ceilingMiddle.transform.position;

        references.CharacterAnimator.SetTrigger(CastFront);

        yield return new WaitForSeconds(_settings.timeCastingBeforeSafeZone);

        // Random.Range(0, 3) picks one of the first three rows in each table.
        var bottomChoice = Random.Range(0, 3);
        var sideChoice = Random.Range(0, 3);

        for (var i = 0; i < _bottomCastSafeZones[bottomChoice].Length; i++) {
            bottomSpears[_bottomCastSafeZones[bottomChoice][i]].SetInteger(Status,
                GameManager.Instance.BossDifficulty == BossDifficulty.Mythic ? 2 : 1);
        }

        for (var i = 0; i < _sideCastSafeZones[sideChoice].Length; i++) {
            sideSpears[_sideCastSafeZones[sideChoice][i]].SetInteger(Status,
                GameManager.Instance.BossDifficulty == BossDifficulty.Mythic ? 2 : 1);
        }

        // Mythic keeps the spears up for a fixed 2.25 s and uses status 2 instead of the settings
        // timing.
        yield return new WaitForSeconds(GameManager.Instance.BossDifficulty == BossDifficulty.Mythic ? 2.25f : _settings.timeToTriggerSafeZoneSpears);

        for (var i = 0; i < _bottomCastSafeZones[bottomChoice].Length; i++)
            bottomSpears[_bottomCastSafeZones[bottomChoice][i]].SetInteger(Status, 0);

        for (var i = 0; i < _sideCastSafeZones[sideChoice].Length; i++)
            sideSpears[_sideCastSafeZones[sideChoice][i]].SetInteger(Status, 0);

        yield return new WaitForSeconds(_settings.timeBeforeVanishSafeZone);

        references.CharacterAnimator.SetTrigger(Vanish);
        yield return new WaitForSeconds(_settings.vanishAnimationTime);
    }

    /// <summary>
    /// Mythic replacement for CastAsyncSpears. After a possible feint, it appears in the ceiling
    /// corner on the side opposite the king and raises one block of five bottom spears for 2.25 s.
    /// </summary>
    private IEnumerator MythicSkillState()
    {
        if (_currentState == State.CastSafeZone)
            yield return new WaitForSeconds(2);

        _currentState = State.CastAsyncSpears;

        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic && Random.value <= mythicBaitChance)
        {
            yield return Bait(State.CastAsyncSpears);
            yield return null;
            if (Random.value <= mythicDoubleBaitChance)
            {
                yield return Bait(State.CastAsyncSpears, true);
                yield return null;
            }
        }

        // With the king right of floorMiddle, it uses ceilingLeft and bottom spears 4–8. Otherwise
        // it uses ceilingRight and spears 0–4. Index 4 is in both blocks.
        bool leftSide = KingVariables._theKing.transform.position.x > floorMiddle.transform.position.x;

        if (leftSide)
            references.RigidBody.position = ceilingLeft.transform.position;
        else
            references.RigidBody.position = ceilingRight.transform.position;

        LookAtTransformFromRigidbody(floorMiddle.transform);

        references.CharacterAnimator.SetTrigger(CastSide);

        if (leftSide)
        {
            for (var i = 4; i < 9; i++)
                bottomSpears[i].SetInteger(Status, 2);
        }
        else
        {
            for (var i = 0; i < 5; i++)
                bottomSpears[i].SetInteger(Status, 2);
        }

        yield return new WaitForSeconds(2.25f);

        if (leftSide)
        {
            for (var i = 4; i < 9; i++)
                bottomSpears[i].SetInteger(Status, 0);
        }
        else
        {
            for (var i = 0; i < 5; i++)
                bottomSpears[i].SetInteger(Status, 0);
        }

        references.CharacterAnimator.SetTrigger(Vanish);
        yield return new WaitForSeconds(_settings.vanishAnimationTime);
    }

    /// <summary>
    /// From a random ceiling corner, starts overlapping spear throws in steps
    /// timeCastingBetweenAsync apart. Each throw rises for 3 s on its own coroutine.
    /// </summary>
    private IEnumerator CastAsyncSpears() {
        if (_currentState == State.CastSafeZone)
            yield return new WaitForSeconds(2);

        _currentState = State.CastAsyncSpears;

        if (Random.Range(0, 2) == 0)
            references.RigidBody.position = ceilingLeft.transform.position;
        else
            references.RigidBody.position = ceilingRight.transform.position;

        LookAtTransformFromRigidbody(floorMiddle.transform);

        references.CharacterAnimator.SetTrigger(CastSide);

        for (var i = 0; i < sideSpears.Length; i++) {
            if (_dead) yield break;
            // Side indices 0..4 map to themselves.
            _spearsCoroutine1 = StartCoroutine(ThrowSpears(false, i > 4 ? i - (sideSpears.Length - 1) : i));
            // Each step also raises the mirrored bottom spear. With nine bottom spears, step 0
            // raises 0 and 8 and step 3 raises 3 and 5. At step 4 the mirror would be 4 again, so
            // only the second call runs.
            if (i != 4) _spearsCoroutine2 = StartCoroutine(ThrowSpears(true, bottomSpears.Length - 1 - i));
            _spearsCoroutine2 = StartCoroutine(ThrowSpears(true, i));
            yield return new WaitForSeconds(_settings.timeCastingBetweenAsync);
        }

        // Side spear 4 is thrown once more after the loop.
        _spearsCoroutine3 = StartCoroutine(ThrowSpears(false, 4));

        yield return new WaitForSeconds(_settings.timeBeforeVanishCastAsync);

        references.CharacterAnimator.SetTrigger(Vanish);
        yield return new WaitForSeconds(_settings.vanishAnimationTime);
    }

    /// <summary>
    /// Raises one spear with status 1, holds it for 3 s, then lowers it. The early exit keeps
    /// throws from starting after death.
    /// </summary>
    private IEnumerator ThrowSpears(bool isBottom, int index) {
        if (_dead) yield break;
        if (isBottom) {
            bottomSpears[index].SetInteger(Status, 1);

            yield return new WaitForSeconds(3f);
            bottomSpears[index].SetInteger(Status, 0);
        }
        else {
            sideSpears[index].SetInteger(Status, 1);

            yield return new WaitForSeconds(3f);
            sideSpears[index].SetInteger(Status, 0);
        }
    }

    /// <summary>
    /// Plays the wind-up of a different attack and vanishes without firing its attack trigger.
    /// Charge and CastSafeZone are never used as feints.
    /// </summary>
    private IEnumerator Bait(State state, bool doubleBait = false)
    {
        var states = new List<State>
        {
            State.TwoHands,
            State.Wall,
            State.Sword,
            State.CastAsyncSpears,
        };

        var selectedIndex = -1;
        // Redraws until the pick differs from the real attack. For a second feint it must also
        // differ from the first, which set _indexBait. At least two of the four entries always
        // remain allowed, so the loop ends.
        do
        {
            selectedIndex = Random.Range(0, states.Count);
        } while (states[selectedIndex] == state || (doubleBait && states[selectedIndex] == states[_indexBait]));

        _indexBait = selectedIndex;


        switch (states[_indexBait])
        {
            case State.TwoHands:
                Debug.Log("BAITED TWOHANDS");

                var spawnPosition = KingVariables._theKing.transform.position.x > floorMiddle.position.x
                    ? twoHandsLeft.position
                    : twoHandsRight.position;
                Instantiate(appearGameObject, spawnPosition, Quaternion.identity);

                references.RigidBody.position = spawnPosition;

                yield return new WaitForSeconds(_settings.warningTime);
                LookAtTransformFromRigidbody(floorMiddle.transform);

                yield return null;

                references.CharacterAnimator.SetTrigger(TwoHandsAttackStart);

                yield return new WaitForSeconds(_settings.timeBeforeTwoHandsAttack);

                // Vanishing at half vanishAnimationTime keeps feints shorter than the real
                // attacks.
                references.CharacterAnimator.SetTrigger(Vanish);
                yield return new WaitForSeconds(_settings.vanishAnimationTime/2f);

                break;

            // Same wall choice and flipping as WallState. negativeY is cleared here, and the scale
            // is reset after the switch.
            case State.Wall:
                Debug.Log("BAITED WALL");

                bool leftWall = KingVariables._theKing.transform.position.x > roomMiddle.position.x;
                bool downwardsWall = KingVariables._theKing.transform.position.y > roomMiddle.position.y;

                Vector3 finalPosition;
                if (leftWall)
                {
                    if (downwardsWall)
                    {
                        references.CodeTransform.localScale = new Vector3(1f, -1f, 1f);
                        finalPosition = leftWallDown.position;
                        lastGaribaldiMaterialManager.negativeY = true;
                    }
                    else
                    {
                        references.CodeTransform.localScale = new Vector3(1f, 1f, 1f);
                        finalPosition = leftWallUp.position;
                    }
                }
                else
                {
                    if (downwardsWall)
                    {
                        references.CodeTransform.localScale = new Vector3(-1f, -1f, 1f);
                        finalPosition = rightWallDown.position;
                        lastGaribaldiMaterialManager.negativeY = true;
                    }
                    else
                    {
                        references.CodeTransform.localScale = new Vector3(-1f, 1f, 1f);
                        finalPosition = rightWallUp.position;
                    }
                }

                references.RigidBody.position = finalPosition;

                Instantiate(appearGameObject, finalPosition, Quaternion.identity);

                yield return new WaitForSeconds(_settings.warningTime);

                yield return null;

                references.CharacterAnimator.SetTrigger(WallAttackStart);
                yield return new WaitForSeconds(_settings.timeBeforeWallAttack);

                references.CharacterAnimator.SetTrigger(Vanish);

                yield return new WaitForSeconds(_settings.vanishAnimationTime/2f);

                lastGaribaldiMaterialManager.negativeY = false;

                break;

            // Always uses the first swing's wind-up and leaves _swordAttack unchanged.
            case State.Sword:
                Debug.Log("BAITED SWORD");

                var spawnDistanceToKing = new Vector3(SwordCheckWall() * _settings.swordDistanceToKing, 0f, 0f);
                var warning = Instantiate(appearGameObject, KingVariables._theKing.transform.position + spawnDistanceToKing,
                    Quaternion.identity);
                _kingPos = KingVariables._theKing.transform.position + spawnDistanceToKing +
                           (KingVariables._theKing.transform.position.y < chargeAttackDownLimitFinish.position.y
                               ? new Vector3(0, 3, 0)
                               : new Vector3(0, 0, 0));

                // Waits 1.5× warningTime in total, like a first real swing.
                yield return new WaitForSeconds(_settings.warningTime);

                yield return new WaitForSeconds(_settings.warningTime / 2f);

                references.RigidBody.position = _kingPos;
                Destroy(warning.gameObject);
                LookAlPlayerFromRigidbody();
                yield return null;

                references.CharacterAnimator.SetTrigger(SwordAttack1Start);
                yield return new WaitForSeconds(_settings.timeBeforeSwordSwing);

                references.CharacterAnimator.SetTrigger(Vanish);
                yield return new WaitForSeconds(_settings.vanishAnimationTime/2f);

                break;

            // A spear feint uses status 3 on the same five-spear block as MythicSkillState, for
            // 1.5 s.
            case State.CastAsyncSpears:
                bool leftSide = KingVariables._theKing.transform.position.x > floorMiddle.transform.position.x;

                if (leftSide)
                    references.RigidBody.position = ceilingLeft.transform.position;
                else
                    references.RigidBody.position = ceilingRight.transform.position;

                LookAtTransformFromRigidbody(floorMiddle.transform);

                references.CharacterAnimator.SetTrigger(CastSide);

                if (leftSide)
                {
                    for (var i = 4; i < 9; i++)
                        bottomSpears[i].SetInteger(Status, 3);
                }
                else
                {
                    for (var i = 0; i < 5; i++)
                        bottomSpears[i].SetInteger(Status, 3);
                }

                yield return new WaitForSeconds(1.5f);

                if (leftSide)
                {
                    for (var i = 4; i < 9; i++)
                        bottomSpears[i].SetInteger(Status, 0);
                }
                else
                {
                    for (var i = 0; i < 5; i++)
                        bottomSpears[i].SetInteger(Status, 0);
                }

                references.CharacterAnimator.SetTrigger(Vanish);
                yield return new WaitForSeconds(_settings.vanishAnimationTime/2f);
                break;
        }

        // Resets the pose the feint changed before the real attack starts.
        references.CodeTransform.rotation = Quaternion.AngleAxis(0, Vector3.forward);
        references.CodeTransform.localScale = new Vector3(1f, 1f, 1f);
        FaceRight();
    }

    /// <summary>
    /// Tests the limits in a fixed order: up, down, left, right. A corner crossing therefore
    /// reports the first match, so past both the up and left limits gives Up.
    /// </summary>
    private bool CheckWalls() {
        if (references.RigidBody.position.y >= chargeAttackUpLimit.transform.position.y) {
            _wallCollision = WallCollision.Up;
            return true;
        }

        if (references.RigidBody.position.y <= chargeAttackDownLimit.transform.position.y) {
            _wallCollision = WallCollision.Down;
            return true;
        }

        if (references.RigidBody.position.x <= chargeAttackLeftLimit.transform.position.x) {
            _wallCollision = WallCollision.Left;
            return true;
        }

        if (references.RigidBody.position.x >= chargeAttackRightLimit.transform.position.x) {
            _wallCollision = WallCollision.Right;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the side of the king (−1 left, +1 right) on which a sword swing lands. Near the
    /// right limit the boss is forced left and near the left limit forced right. Otherwise
    /// Random.Range(0, 2) gives 0 or 1, and ×2−1 turns that into −1 or +1.
    /// </summary>
    private int SwordCheckWall() {
        if (KingVariables._theKing.transform.position.x > chargeAttackRightLimitFinish.position.x) return -1;
        return KingVariables._theKing.transform.position.x < chargeAttackLeftLimitFinish.position.x
            ? 1
            : Random.Range(0, 2) * 2 - 1;
    }
}
