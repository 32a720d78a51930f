/*
 * Runs a boss fight as a loop of coroutines: StartFight plays the intro and calls decide, decide
 * starts one of four attacks, and each attack chain calls decide again when it ends. The attacks
 * move the boss around the king (the object in KingVariables._theKing) by setting its position
 * directly. They also drive scene animators for spears, a spear wave and bait clue markers, while
 * feedback players add sound, camera shake and particles. Shared flags such as bait, baitFromTop,
 * enrage, dead and spearAttackCounter carry state from one coroutine to the next. Health
 * thresholds only take effect inside decide. Health is set to twice the difficulty value, so the
 * fight ends at half health, and in boss-rush scenes the king's death reports how much boss health
 * was left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using static MoreMountains.Tools.MMMaths;
using Random = UnityEngine.Random;

public class HeroRestBossController : MonoBehaviour
{
    /// <summary>
    /// Per-difficulty health. Start doubles it for the Health component and stores the plain value
    /// as DamagepopupMinimumHealth, so the fight ends once a little more than this amount of damage
    /// has been dealt.
    /// </summary>
    [SerializeField]
    private int easyHealth;
    [SerializeField]
    private int normalHealth;
    [SerializeField]
    private int hardHealth;

    public GameObject spearToTop;
    public GameObject spearToBottom;
    /// <summary>
    /// Intro delays used by StartFightCoroutine: the wait after the appear state before the
    /// collider turns on comes from timeBeforeAppearFirstTime, then timeBeforeFirstAttack passes
    /// before the first decide.
    /// </summary>
    public float timeBeforeFirstAttack;
    public float timeBeforeAppearFirstTime;
    public float vanishTime;
    /// <summary>
    /// Number of roof/floor spear waves in one spear attack. At 2 a chain is one roof and one floor
    /// wave in either order, and EnrageCoroutine raises it to 3.
    /// </summary>
    private int spearAttackLimit = 2;
    /// <summary>
    /// Pause between a bait attack's appearance and the follow-up attack it chains into.
    /// </summary>
    public float baitTime;
    /// <summary>
    /// Added to the end of every attack before decide runs again; timeBetweenSpearAttacks is added
    /// to the gap between spear waves instead.
    /// </summary>
    public float timeBetweenAttacks;
    public float timeBetweenSpearAttacks;
    /// <summary>
    /// Horizontal offset from the king used when placing the boss: negative in leftAttack, positive
    /// in rightAttack.
    /// </summary>
    public int horizontalAttackDisctance;
    public GameObject spearWavePos;
    /// <summary>
    /// Single shared wave object. SpearWaveCoroutine holds its animator status at 1 for 4 s, and
    /// the horizontal bait branches read that status to choose their follow-up.
    /// </summary>
    public GameObject spearWave;
    public GameObject sandCeilingPos;
    public GameObject sandCeilingParticles;
    public GameObject rockParticlePos;
    public GameObject rockParticle;
    /// <summary>
    /// Nine spear animators per row, top and bottom. Each roof or floor pattern fires all but one
    /// or two of a row, so the gap moves from pattern to pattern.
    /// </summary>
    public Animator position1Top;
    public Animator position1Bot;
    public Animator position2Top;
    public Animator position2Bot;
    public Animator position3Top;
    public Animator position3Bot;
    public Animator position4Top;
    public Animator position4Bot;
    public Animator position5Top;
    public Animator position5Bot;
    public Animator position6Top;
    public Animator position6Bot;
    public Animator position7Top;
    public Animator position7Bot;
    public Animator position8Top;
    public Animator position8Bot;
    public Animator position9Top;
    public Animator position9Bot;
    public Transform spearTopPos;
    public GameObject rightPosition;
    public GameObject leftPosition;
    public GameObject topPosition;
    public GameObject baitCluePrefab;
    /// <summary>
    /// Live bait clue instances. ShowBaitClues creates and removes them, and UpdateClues moves them
    /// with the king every frame; Unity's object bool test guards each use after destruction.
    /// </summary>
    private GameObject leftClue;
    private GameObject rightClue;
    private GameObject topClue;

    private BoxCollider2D _collider;
    private Character _character;
    private Health _health;
    private DamageOnTouch _damageOnTouch;
    public SpriteRenderer _sprite;
    /// <summary>
    /// Children holding the sprite and particles. The horizontal attacks shift both sideways for
    /// their animation and reset them to zero before chaining or ending.
    /// </summary>
    public GameObject _spriteGameObject;
    public GameObject _particleGameObject;
    public MMFeedbacks fbAchievements;

    /// <summary>
    /// True until the first decide after it is set; that decide always opens with topAttack.
    /// StartFight sets it again.
    /// </summary>
    private bool startFight = true;
    /// <summary>
    /// While true, Update snaps the boss to the king's x on the top row every frame; topAttack
    /// turns it on for 0.5 s.
    /// </summary>
    private bool canLevitate;
    /// <summary>
    /// Waves fired so far in the current spear attack, reset to 0 when the last wave ends.
    /// </summary>
    private int spearAttackCounter;
    /// <summary>
    /// Pattern numbers (1–6) of the last floor and roof waves. They start at 0, so the first roll
    /// of each row is unrestricted, and the reroll loops never repeat a row's pattern back to back.
    /// </summary>
    private int lastFloor;
    private int lastRoof;
    /// <summary>
    /// Attack used last. decide rerolls until it gets a different one, and the horizontal bait
    /// branches set it to 2 after chaining into topAttack.
    /// </summary>
    private int lastAttack;
    private bool enrage;
    /// <summary>
    /// bait is set by BaitDecision and consumed by the next top, left or right attack, which then
    /// chains straight into another attack. baitFromTop tells a horizontal follow-up of topAttack
    /// to skip its vanish and wait.
    /// </summary>
    private bool bait;
    private bool baitAttack;
    private bool baitFromTop;
    /// <summary>
    /// Set by Dead. decide returns early once it is true, so no further attack starts.
    /// </summary>
    private bool dead;
    private bool dying = false;
    /// <summary>
    /// Raised by Update below three quarters health and consumed once by decide, which then runs
    /// EnrageCoroutine.
    /// </summary>
    private bool doEnrageAnimation = false;
    private Animator _animator;

    /// <summary>
    /// Spawn position taken in Start. The story defeat sequence moves the boss back here.
    /// </summary>
    private Vector3 originalPosition;
    /// <summary>
    /// Start sets this to status -1 always in boss rush, and outside it when the save says the
    /// fight is ready and the boss is not yet beaten.
    /// </summary>
    [SerializeField] private Animator roomAnimator;

    /// <summary>
    /// Seconds IntroCoroutine waits before the first decide.
    /// </summary>
    public int startTime;

    /// <summary>
    /// Only boss-rush scenes listen for the king's death, so that the boss's remaining health can
    /// be reported to BossRushManager.
    /// </summary>
    private void Awake() {
        if (LevelManager.Instance.IsBossRushScene) {
            KingVariables._health.OnDeath += KingDeath;
        }
    }

    /// <summary>
    /// Returns unless the king's health is at zero or below, then turns the boss's remaining health
    /// into a percentage for BossRushManager.
    /// </summary>
    private void KingDeath() {
        if (KingVariables._health.CurrentHealth > 0) {
            return;
        }
        
        float percent;
        // Health was doubled in Start, so the percent is measured over the top half only. Example
        // with easyHealth 100: Base and Maximum are 200 and the minimum is 100, giving hpFactor
        // 0.5 and realMaxHealth 100. At CurrentHealth 160 the boss has lost 40, so fakeHealth is
        // 60 and the percent is 60.
        if (_health.DamagepopupMinimumHealth > 0) {
            var hpFactor = (float)_health.DamagepopupMinimumHealth / (float)_health.BaseHealth;
            var realMaxHealth = hpFactor * _health.MaximumHealth;
            var fakeHealth = realMaxHealth - (_health.MaximumHealth - _health.CurrentHealth);
            percent = fakeHealth / realMaxHealth * 100f;
        } else {
            // Without a popup minimum the plain ratio is used; for example, 150 of 200 gives 75.
            percent = (float)_health.CurrentHealth / (float)_health.MaximumHealth * 100f;
        }
        
        Debug.Log("BOSS PERCENT: " + percent.ToString());
        BossRushManager.Instance.KingDefeated(percent);
    }

    /// <summary>
    /// Runs in every scene. Removing a handler that was never added to a C# event has no effect.
    /// </summary>
    private void OnDestroy() {
        if (KingVariables._health != null) {
            KingVariables._health.OnDeath -= KingDeath;
        }
    }

    private void Start()
    {
        originalPosition = transform.position;
        // Outside boss rush, saved keys decide whether the flowchartCollider door's collider is
        // turned off and whether the room animator starts at status -1.
        if (!LevelManager.Instance.IsBossRushScene) {
            if (!ESAsync.KeyExists("AlreadyTalkedGaribaldi")) {
                flowchartCollider.desactivateCollider();
            }

            if (ESAsync.KeyExists("GaribaldiReadyToFight") && !ESAsync.KeyExists("HRCryptBossDead")) {
                roomAnimator.SetInteger("status", -1);
            }
        }
        else {
            roomAnimator.SetInteger("status", -1);
        }

        _collider = GetComponent<BoxCollider2D>();
        _character = GetComponent<Character>();
        _animator = GetComponent<Animator>();
        _health = GetComponent<Health>();
        _damageOnTouch = GetComponent<DamageOnTouch>();
        // When the Health component reports death, only the looping feedbacks are stopped. The
        // fight's own end goes through Dead, which decide starts at half health.
        _health.OnDeath += (() =>
        {
            patrolMmFeedbacks?.StopFeedbacks();
            introFeedbacks?.StopFeedbacks();
            afterIntroFeedbacks?.StopFeedbacks();
            middleHealthMmFeedbacks?.StopFeedbacks();
        });
        // The character stays frozen for the whole fight; every attack moves the boss by writing
        // transform.position.
        _character.Freeze();
        // The doubled value pairs with decide, which starts the defeat below half of maximum. For
        // example, normalHealth 300 gives Maximum 600, and the defeat starts at the first decide
        // with CurrentHealth under 300. Any other difficulty leaves the Health component's own
        // values.
        switch (PersistentSingleton<GameManager>.Instance._difficulty)
        {
            case Difficulty.Easy:
                _health.InitialHealth = easyHealth*2;
                _health.MaximumHealth = easyHealth*2;
                _health.CurrentHealth = easyHealth*2;
                _health.BaseHealth = easyHealth*2;
                _health.DamagepopupMinimumHealth = easyHealth;
                break;
            case Difficulty.Normal:
                _health.InitialHealth = normalHealth*2;
                _health.MaximumHealth = normalHealth*2;
                _health.CurrentHealth = normalHealth*2;
                _health.BaseHealth = normalHealth*2;
                _health.DamagepopupMinimumHealth = normalHealth;
                break;
            case Difficulty.Hard:
                _health.InitialHealth = hardHealth*2;
                _health.MaximumHealth = hardHealth*2;
                _health.CurrentHealth = hardHealth*2;
                _health.BaseHealth = hardHealth*2;
                _health.DamagepopupMinimumHealth = hardHealth;
                break;
        }
        Spawn();
    }

    /// <summary>
    /// Sets level rules for the fight: reload the level on player death and no dark portal. It also
    /// stores entry point 0 facing right for this scene. Dead restores both LevelManager flags
    /// after the story defeat.
    /// </summary>
    private void Spawn()
    {
        LevelManager.Instance.ReloadLevelOnPlayerDeath = true;
        LevelManager.Instance.DarkPortalAllowed = false;
        PersistentSingleton<GameManager>.Instance.StorePointsOfEntry(SceneManager.GetActiveScene().name,0,Character.FacingDirections.Right);
        // Outside boss rush the saved health is refilled to the saved heart count times 30; for
        // example, 4 hearts gives 120, and a missing count gives 0.
        if (!LevelManager.Instance.IsBossRushScene) {
            var maxHearts = ESAsync.Load<int>("nHearts", 0);
            var maxHealth = maxHearts * 30;
            ESAsync.Save("currentHealth", maxHealth);
        }
        
    }

    /// <summary>
    /// Public entry point to the fight. Setting startFight makes the first decide choose topAttack.
    /// </summary>
    public void StartFight()
    {
        startFight = true;
        StartCoroutine(StartFightCoroutine());
    }

    /// <summary>
    /// The boss gets its collider back only after the appear state is set and 0.542 s more have
    /// passed, and it only attacks after timeBeforeFirstAttack.
    /// </summary>
    IEnumerator StartFightCoroutine()
    {
        introFeedbacks?.PlayFeedbacks();
        _animator.SetInteger("introStatus", 4);
        yield return new WaitForSeconds(1.375f);
        _animator.SetInteger("introStatus", 5);
        yield return new WaitForSeconds(timeBeforeAppearFirstTime);
        _animator.SetInteger("status", 10);
        yield return new WaitForSeconds(0.542f);
        GetComponent<BoxCollider2D>().enabled = true;
        yield return new WaitForSeconds(timeBeforeFirstAttack);
        decide();
    }

    /// <summary>
    /// Every frame: follows the king while canLevitate is set, raises the enrage flag and keeps
    /// bait clues on the king.
    /// </summary>
    private void Update()
    {
        if (canLevitate)
        {
            levitate();
        }

        // This only raises a flag. The enraged phase starts at the next decide, so the running
        // attack finishes first. With Maximum 600 the flag goes up once CurrentHealth drops below
        // 450.
        if (_health.CurrentHealth < (3 * _health.MaximumHealth) / 4 && !enrage && !doEnrageAnimation)
        {
            doEnrageAnimation = true;
        }
        
        UpdateClues();
    }

    /// <summary>
    /// Defeat sequence, started from decide. It stops the looping feedbacks, marks the boss dead so
    /// decide does nothing more, and removes its collider through vanish.
    /// </summary>
    IEnumerator Dead()
    {
        patrolMmFeedbacks?.StopFeedbacks();
        introFeedbacks?.StopFeedbacks();
        afterIntroFeedbacks?.StopFeedbacks();
        middleHealthMmFeedbacks?.StopFeedbacks();
        
        dead = true;
        vanish();
        // In boss rush the king is frozen, BossRushManager is told the boss is beaten and the
        // achievement feedback plays, all before the vanish wait.
        if (LevelManager.Instance.IsBossRushScene) {
            FreezeKingScript.FreezeKingStatic();
            BossRushManager.Instance.BossDefeated(5f);
            fbAchievements.Play(true);
        }
        yield return new WaitForSeconds(vanishTime);
        
        
        // Story defeat: the boss returns to its spawn spot, and one frame later the animator
        // values are set. After 1.375 s the quest moves to stage 4, the door's Flowchart runs its
        // Init block, the death feedback plays and the two LevelManager flags Spawn changed are
        // restored.
        if (!LevelManager.Instance.IsBossRushScene) {
            transform.position = originalPosition;
            yield return null;
            _animator.SetInteger("status", -1);
            _animator.SetInteger("introStatus", 6);
            yield return new WaitForSeconds(1.375f);
            
            PersistentSingleton<QuestManager>.Instance.SetQuestStage(QuestManager.QuestId.Quest1,4);
            flowchartCollider.GetComponentInChildren<Flowchart>().ExecuteBlock("Init");
            deathFeedbacks?.PlayFeedbacks();

            LevelManager.Instance.ReloadLevelOnPlayerDeath = false;
            LevelManager.Instance.DarkPortalAllowed = true;
        }
        else {
            _animator.SetInteger("status", -1);
            _animator.SetInteger("introStatus", 6);
            yield return null;
            _animator.SetInteger("status", 2);
            _animator.SetInteger("introStatus", 7);
        }
    }

    /// <summary>
    /// Waits startTime whole seconds, plays the after-intro feedback and hands control to decide,
    /// which starts the attack loop.
    /// </summary>
    IEnumerator IntroCoroutine()
    {
        yield return new WaitForSeconds(startTime);
        afterIntroFeedbacks?.PlayFeedbacks();
        decide();
    }

#pragma warning disable 414
    /// <summary>
    /// Feedback players for each attack phase. When enrage starts, the Health component's
    /// DamageFeedbacks is switched to damageRageFeedbacks.
    /// </summary>
    [HeaderAttribute("Feedbacks")]
    [SerializeField] private MMFeedbacks deathFeedbacks;
    [FormerlySerializedAs("verticalAttackFeedbacks")] [SerializeField] private MMFeedbacks spearsAttackMmFeedbacks;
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
    /// <summary>
    /// Door object: Start may turn off its collider, and its child Flowchart runs Init after the
    /// story defeat.
    /// </summary>
    [SerializeField] private DoorObrController flowchartCollider;
#pragma warning restore 414

    /// <summary>
    /// Move into the enraged phase. The boss vanishes and reappears at rightPosition facing the
    /// king, and it stays invulnerable for about 2.54 s while the middle-health feedback plays. It
    /// then raises spearAttackLimit to 3 and calls decide, which from now on also runs
    /// BaitDecision.
    /// </summary>
    IEnumerator EnrageCoroutine()
    {
        vanish();
        yield return new WaitForSeconds(vanishTime);
        _sprite.enabled = false;
        transform.position = rightPosition.transform.position;
        _health.TemporaryInvulnerable = true;
        searchPlayer();
        middleHealthMmFeedbacks?.Initialization();
        middleHealthMmFeedbacks?.PlayFeedbacks();
        _collider.enabled = true;
        _sprite.enabled = true;
        _animator.SetInteger("status", 10);
        _animator.SetBool("levitate", true);
        yield return new WaitForSeconds(0.542f);
        _animator.SetInteger("ParticleMode", 1);
        yield return new WaitForSeconds(2f);
        _health.TemporaryInvulnerable = false;
        _animator.SetInteger("ParticleMode", 2);
        _animator.SetInteger("status", 4);
        spearAttackLimit = 3;
        decide();
    }

    /// <summary>
    /// Central step of the loop, called at the end of every attack chain. The checks run in order:
    /// defeat, then the dead guard, then the enrage move, and only then a new attack. A pending
    /// defeat or enrage therefore replaces the next attack instead of running beside it.
    /// </summary>
    private void decide()
    {
        // The defeat only starts while the king is alive; otherwise the checks go on and a normal
        // attack follows.
        if (_health.CurrentHealth < _health.MaximumHealth/2 && !dead && KingVariables._health.IsAlive)
        {
            StartCoroutine(Dead());
            return;
        }

        if (dead) {
            return;
        }

        if (doEnrageAnimation) {
                doEnrageAnimation = false;
                enrage = true;
                _health.DamageFeedbacks = damageRageFeedbacks;
                StartCoroutine(EnrageCoroutine());
                return;
            }
        
        _animator.SetBool("levitate", false);
        
        // Once enraged, rolls of 2 or 3 out of 3 set bait. The next top, left or right attack
        // consumes it, while a spear attack leaves it set.
        if (enrage)
        {
            BaitDecision();
        }

        // Rerolls until the attack differs from lastAttack, so decide never picks the same attack
        // twice in a row. With lastAttack at 0 the first roll is kept.
        int attack = RollADice(4);
        while (attack == lastAttack)
        {
            attack = RollADice(4);
        }

        // On the opening decide this overrides the roll with topAttack.
        if (startFight)
        {
            _animator.SetInteger("status", 4);
            attack = 2;
            startFight = false;
        }

        // 1 is spears, 2 top, 3 right and 4 left. Each of these coroutines calls decide when it
        // ends, except spearsAttack, whose roof/floor chain calls it instead.
        lastAttack = attack;
        switch (attack)
        {
            case 1:
                StartCoroutine(spearsAttack());
                break;
            case 2:
                StartCoroutine(topAttack());
                break;
            case 3:
                StartCoroutine(rightAttack());
                break;
            case 4:
                StartCoroutine(leftAttack());
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Slam from above the king. After vanishing, the boss is placed at the king's x on the top row
    /// and follows the king for 0.5 s through canLevitate. It then lands with camera shake,
    /// vibration, particles and the spear wave.
    /// </summary>
    IEnumerator topAttack()
    {
        vanish();
        yield return new WaitForSeconds(vanishTime);
        topPreAttackMmFeedbacks?.Initialization();
        topPreAttackMmFeedbacks?.PlayFeedbacks();
        // With bait, the roll picks the follow-up side: 1 shows the right clue and later runs
        // rightAttack, 2 shows the left clue and runs leftAttack. The alert is placed 80 units
        // toward that side of the boss's position from before the teleport below.
        var result = RollADice(2);
        if (bait)
        {
            if (result == 1)
            {
                StartCoroutine(ShowBaitClues(false, true, false));
            }
            else
            {
                StartCoroutine(ShowBaitClues(true, false, false));
            }
            if (baitAlertMmFeedbacks != null)
            {
                var direction = result == 1 ? Vector3.right : Vector3.left;
                baitAlertMmFeedbacks.transform.position = transform.position + direction * 80;
                baitAlertMmFeedbacks?.Initialization();
                baitAlertMmFeedbacks?.PlayFeedbacks();
            }
        }

        _sprite.enabled = false;
        Vector3 position = KingVariables._theKing.transform.position;
        position.y = topPosition.transform.position.y;
        transform.position = position;
        _collider.enabled = true;
        _sprite.enabled = true;
        _character.Freeze();
        if (baitAttack)
        {
            _animator.SetInteger("status", 7);
        }
        else
        {
            _animator.SetInteger("status", 1);
            canLevitate = true;
            _animator.SetBool("levitate", true);
            yield return new WaitForSeconds(0.5f);
            canLevitate = false;
            _animator.SetBool("levitate", false);
        }

        // Bait path, with no slam. baitFromTop makes the follow-up skip its vanish, and yield
        // break leaves the next decide to that follow-up.
        if (bait)
        {
            bait = false;
            baitFromTop = true;
            yield return new WaitForSeconds(baitTime);
            if (result == 1)
            {
                StartCoroutine(rightAttack());
            }
            else
            {
                StartCoroutine(leftAttack());
            }
            yield break;
        }
        else if (baitAttack)
        {
            baitAttack = false;
            yield return new WaitForSeconds(0.333f);
            StartCoroutine(SpearWaveCoroutine());
            if (enrage)
            {
                topAttackImpactRageMmFeedbacks?.PlayFeedbacks();
            }
            else
            {
                topAttackImpactMmFeedbacks?.PlayFeedbacks();
            }
            yield return new WaitForSeconds(0.916f);
            _animator.SetBool("levitate", true);
            yield return new WaitForSeconds(0.244f + timeBetweenAttacks);
            _animator.SetInteger("status", 6);
        }
        else
        {
            topAttackMmFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(0.38f);
            // Camera shake, plus full-strength vibration on both motors of Rewired player 0 for
            // 0.5 s when vibration is on.
            Vector2 vector2 = new Vector2(10f,10f);
            ProCamera2DShake.Instance.Shake(0.5f,vector2,20,0.1f);
            if(PersistentSingleton<GameManager>.Instance.haveVibration){
                Rewired.Player player = ReInput.players.GetPlayer(0);
                player.SetVibration(0, 1, .5f);
                player.SetVibration(1, 1, .5f);
            }
            Instantiate(sandCeilingParticles, sandCeilingPos.transform.position, Quaternion.identity);
            // Rock particles appear at the boss's x and the height of rockParticlePos, rotated -90
            // degrees on x.
            Instantiate(rockParticle, new Vector3(transform.position.x, rockParticlePos.transform.position.y, transform.position.z), Quaternion.Euler(-90, 0, 0));
            StartCoroutine(SpearWaveCoroutine());
            if (enrage)
            {
                topAttackImpactRageMmFeedbacks?.PlayFeedbacks();
            }
            else
            {
                topAttackImpactMmFeedbacks?.PlayFeedbacks();
            }
            yield return new WaitForSeconds(1.083f);
            _animator.SetBool("levitate", true);
            // From the landing, 1.083 + 0.25 s plus timeBetweenAttacks pass before decide; for
            // example, 2.333 s when timeBetweenAttacks is 1.
            yield return new WaitForSeconds(0.25f + timeBetweenAttacks);
            _animator.SetInteger("status", 6);
        }
        decide();
    }

    /// <summary>
    /// Fires the shared wave from spearWavePos by holding its status at 1 for 4 s, then 0. While it
    /// is 1, bait follow-ups in leftAttack and rightAttack go to the opposite side instead of
    /// topAttack.
    /// </summary>
    IEnumerator SpearWaveCoroutine()
    {
        spearWave.transform.position = spearWavePos.transform.position;
        spearWave.GetComponent<Animator>().SetInteger("status", 1);
        yield return new WaitForSeconds(4f);
        spearWave.GetComponent<Animator>().SetInteger("status", 0);
    }

    /// <summary>
    /// Horizontal attack from horizontalAttackDisctance left of the king. Unless it follows a top
    /// bait, it vanishes first. It then faces the king and shifts the sprite and particle children
    /// for the side animation, resetting them to zero before chaining or finishing.
    /// </summary>
    IEnumerator leftAttack()
    {
        if (!baitFromTop)
        {
            vanish();
            yield return new WaitForSeconds(vanishTime);
            yield return new WaitForSeconds(0);
        }
        else
        {
            baitFromTop = false;
        }
        _sprite.enabled = false;
        var result = RollADice(2);
        // With bait, the follow-up is rightAttack if the roll is 1 or the spear wave is out,
        // otherwise topAttack, and the matching clue shows on the right or above. The alert moves
        // 80 units right only in the first case; otherwise it stays at the boss's position.
        if (bait)
        {
            if (result == 1 || spearWave.GetComponent<Animator>().GetInteger("status") == 1)
            {
                StartCoroutine(ShowBaitClues(false, true, false));
            }
            else
            {
                StartCoroutine(ShowBaitClues(false, false, true));
            }
            if (baitAlertMmFeedbacks != null)
            {
                var direction = result == 1 || spearWave.GetComponent<Animator>().GetInteger("status") == 1 ? Vector3.right : Vector3.zero;
                baitAlertMmFeedbacks.transform.position = transform.position + direction * 80;
                baitAlertMmFeedbacks?.Initialization();
                baitAlertMmFeedbacks?.PlayFeedbacks();
            }
        }
        // The offset is taken from the king's position at this moment; the boss does not track the
        // king afterwards.
        Vector3 attackPosition = new Vector3(-horizontalAttackDisctance, 0, 0);
        transform.position = KingVariables._theKing.transform.position + attackPosition;
        searchPlayer();
        _collider.enabled = true;
        _sprite.enabled = true;
        _spriteGameObject.transform.localPosition = new Vector3(3.8f, 0.9f, 0);
        _particleGameObject.transform.localPosition = new Vector3(8.2f, -1.2f, 0);
        if (baitAttack)
        {
            _animator.SetInteger("status", 8);
        }
        else
        {
            _animator.SetInteger("status", 2);
        }

        // Bait path: after baitTime the children are reset and the follow-up starts with bait
        // already cleared, so it does not chain again. lastAttack 2 stops the decide after it from
        // picking topAttack straight away.
        if (bait)
        {
            bait = false;
            rightLeftBaitPreAttackMmFeedbacks?.Initialization();
            rightLeftBaitPreAttackMmFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(baitTime);
            if (result == 1 || spearWave.GetComponent<Animator>().GetInteger("status") == 1)
            {
                _spriteGameObject.transform.localPosition = new Vector3(0, 0, 0);
                _particleGameObject.transform.localPosition = new Vector3(0, 0, 0);
                StartCoroutine(rightAttack());
            }
            else
            {
                _spriteGameObject.transform.localPosition = new Vector3(0, 0, 0);
                _particleGameObject.transform.localPosition = new Vector3(0, 0, 0);
                lastAttack = 2;
                StartCoroutine(topAttack());
            }
            yield break;
        }else if (baitAttack)
        {
            rightLeftBaitAttackMmFeedbacks?.Initialization();
            rightLeftBaitAttackMmFeedbacks?.PlayFeedbacks();
            baitAttack = false;
            yield return new WaitForSeconds(0.917f);
            _animator.SetBool("levitate", true);
            yield return new WaitForSeconds(timeBetweenAttacks);
            _spriteGameObject.transform.localPosition = new Vector3(0, 0, 0);
            _particleGameObject.transform.localPosition = new Vector3(0, 0, 0);
            _animator.SetInteger("status", 5);
        }
        else
        {
            rightLeftAttackMmFeedbacks?.Initialization();
            rightLeftAttackMmFeedbacks?.PlayFeedbacks();
            // Normal end: 1.5 s of attack, then levitate and timeBetweenAttacks before the
            // children reset and decide runs.
            yield return new WaitForSeconds(1.5f);
            _animator.SetBool("levitate", true);
            yield return new WaitForSeconds(timeBetweenAttacks);
            _spriteGameObject.transform.localPosition = new Vector3(0, 0, 0);
            _particleGameObject.transform.localPosition = new Vector3(0, 0, 0);
            _animator.SetInteger("status", 5);
        }
        decide();
    }

    /// <summary>
    /// Mirror of leftAttack from the king's right: a positive offset, negated child offsets, status
    /// 9 instead of 2, and bait follow-ups to leftAttack or topAttack with the left or top clue.
    /// </summary>
    IEnumerator rightAttack()
    {
        if (!baitFromTop)
        {
            vanish();
            yield return new WaitForSeconds(vanishTime);
            yield return new WaitForSeconds(0);
        }
        else
        {
            baitFromTop = false;
        }
        var result = RollADice(2);
        if (bait)
        {
            if (result == 1 || spearWave.GetComponent<Animator>().GetInteger("status") == 1)
            {
                StartCoroutine(ShowBaitClues(true, false, false));
            }
            else
            {
                StartCoroutine(ShowBaitClues(false, false, true));
            }
            if (baitAlertMmFeedbacks != null)
            {
                // In the side case the alert moves 80 units left of the boss's position before the
                // teleport.
                var direction = result == 1 || spearWave.GetComponent<Animator>().GetInteger("status") == 1 ? Vector3.left : Vector3.zero;
                baitAlertMmFeedbacks.transform.position = transform.position + direction * 80;
                baitAlertMmFeedbacks?.Initialization();
                baitAlertMmFeedbacks?.PlayFeedbacks();
            }
        }
        _sprite.enabled = false;
        Vector3 attackPosition = new Vector3(horizontalAttackDisctance, 0, 0);
        transform.position = KingVariables._theKing.transform.position + attackPosition;
        searchPlayer();
        _collider.enabled = true;
        _sprite.enabled = true;
        _spriteGameObject.transform.localPosition = new Vector3(-3.8f, 0.9f, 0);
        _particleGameObject.transform.localPosition = new Vector3(-8.2f, -1.2f, 0);
        if (baitAttack)
        {
            _animator.SetInteger("status", 8);
        }
        else
        {
            _animator.SetInteger("status", 9);
        }

        if (bait)
        {
            bait = false;
            rightLeftBaitPreAttackMmFeedbacks?.Initialization();
            rightLeftBaitPreAttackMmFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(baitTime);
            if (result == 1 || spearWave.GetComponent<Animator>().GetInteger("status") == 1)
            {
                _spriteGameObject.transform.localPosition = new Vector3(0, 0, 0);
                _particleGameObject.transform.localPosition = new Vector3(0, 0, 0);
                StartCoroutine(leftAttack());
            }
            else
            {
                _spriteGameObject.transform.localPosition = new Vector3(0, 0, 0);
                _particleGameObject.transform.localPosition = new Vector3(0, 0, 0);
                lastAttack = 2;
                StartCoroutine(topAttack());
            }
            yield break;
        }else if (baitAttack)
        {
            rightLeftBaitAttackMmFeedbacks?.Initialization();
            rightLeftBaitAttackMmFeedbacks?.PlayFeedbacks();
            baitAttack = false;
            yield return new WaitForSeconds(0.917f);
            _animator.SetBool("levitate", true);
            yield return new WaitForSeconds(timeBetweenAttacks);
            _spriteGameObject.transform.localPosition = new Vector3(0, 0, 0);
            _particleGameObject.transform.localPosition = new Vector3(0, 0, 0);
            _animator.SetInteger("status", 5);
        }
        else
        {
            rightLeftAttackMmFeedbacks?.Initialization();
            rightLeftAttackMmFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(1.5f);
            _animator.SetBool("levitate", true);
            yield return new WaitForSeconds(timeBetweenAttacks);
            _spriteGameObject.transform.localPosition = new Vector3(0, 0, 0);
            _particleGameObject.transform.localPosition = new Vector3(0, 0, 0);
            _animator.SetInteger("status", 5);
        }
        decide();
    }

    /// <summary>
    /// Sets bait on a roll of 2 or 3 out of 3. A roll of 1 leaves the flag as it is, so a bait
    /// still set from an earlier decide stays.
    /// </summary>
    void BaitDecision()
    {
        var result = RollADice(3);
        if(result == 1)
        {
            return;
        }
        bait = true;
    }

    /// <summary>
    /// Only turns off the collider and plays the vanish feedback. Callers hide the sprite
    /// themselves and turn the collider back on after moving.
    /// </summary>
    void vanish()
    {
        _collider.enabled = false;
        vanishFeedbacks?.PlayFeedbacks();
    }

    /// <summary>
    /// Also forces z to 0.
    /// </summary>
    void levitate()
    {
        transform.position = new Vector3(KingVariables._theKing.transform.position.x, topPosition.transform.position.y, 0);
    }

    /// <summary>
    /// Turns the boss toward the king and gives the knockback's x the matching sign, keeping its
    /// size. A boss to the king's right faces left and pushes with negative x. The horizontal and
    /// spear attacks call it after each placement.
    /// </summary>
    void searchPlayer()
    {
        float force = Mathf.Abs(_damageOnTouch.DamageCausedKnockbackForce.x);
        if(transform.position.x > KingVariables._theKing.transform.position.x)
        {
            _character.Face(Character.FacingDirections.Left);
            _damageOnTouch.DamageCausedKnockbackForce.x = -force;
        }
        else
        {
            _character.Face(Character.FacingDirections.Right);
            _damageOnTouch.DamageCausedKnockbackForce.x = force;
        }
    }
    
    /// <summary>
    /// Opens a spear attack. The boss reappears at leftPosition or rightPosition, faces the king
    /// and starts the roof or floor chain with no earlier pattern. This coroutine ends there; the
    /// chain alternates rows and calls decide itself.
    /// </summary>
    IEnumerator spearsAttack()
    {
        vanish();
        yield return new WaitForSeconds(vanishTime);
        _sprite.enabled = false;
        var decidePosition = RollADice(2);
        yield return new WaitForSeconds(0);
        if(decidePosition == 1)
        {
            transform.position = leftPosition.transform.position;
        }
        else
        {
            transform.position = rightPosition.transform.position;
        }
        searchPlayer();
        _collider.enabled = true;
        _sprite.enabled = true;
        _animator.SetInteger("status", 10);
        _animator.SetBool("levitate", true);
        _character.Freeze();
        var decideInverse = RollADice(2);
        if (decideInverse == 1)
            StartCoroutine(roofSpears(0));
        else
        {
            StartCoroutine(floorSpears(0));
        }
        
    }

    /// <summary>
    /// One roof wave. Each pattern fires all top spears except a gap: pattern 1 leaves out spears 1
    /// and 7, pattern 2 leaves out 3 and 9, pattern 3 leaves out 2 and 8, and patterns 4 to 6 leave
    /// out only the spear with the same number.
    /// </summary>
    IEnumerator roofSpears(int lastRoll)
    {
        spearsAttackMmFeedbacks?.Initialization();
        spearsAttackMmFeedbacks?.PlayFeedbacks();
        spearAttackCounter++;
        Quaternion rotation = Quaternion.AngleAxis(180f,Vector3.forward);
        var result = RollADice(6);
        // Rerolls until the pattern differs from the last roof pattern and from lastRoll, the
        // floor pattern just used (0 means none). For example, lastRoof 3 with lastRoll 5 leaves
        // 1, 2, 4 or 6.
        while (result == lastRoof || ( lastRoll != 0 && result == lastRoll))
        {
            result = RollADice(6);
        }
        switch (result)
        {
            case 1:
                StartCoroutine(StartFloorOrRoofSpears(position2Top));
                StartCoroutine(StartFloorOrRoofSpears(position3Top));
                StartCoroutine(StartFloorOrRoofSpears(position4Top));
                StartCoroutine(StartFloorOrRoofSpears(position5Top));
                StartCoroutine(StartFloorOrRoofSpears(position6Top));
                StartCoroutine(StartFloorOrRoofSpears(position8Top));
                StartCoroutine(StartFloorOrRoofSpears(position9Top));
                lastRoof = 1;
                break;
            case 2:
                StartCoroutine(StartFloorOrRoofSpears(position1Top));
                StartCoroutine(StartFloorOrRoofSpears(position2Top));
                StartCoroutine(StartFloorOrRoofSpears(position4Top));
                StartCoroutine(StartFloorOrRoofSpears(position5Top));
                StartCoroutine(StartFloorOrRoofSpears(position6Top));
                StartCoroutine(StartFloorOrRoofSpears(position7Top));
                StartCoroutine(StartFloorOrRoofSpears(position8Top));
                lastRoof = 2;
                break;
            case 3:
                StartCoroutine(StartFloorOrRoofSpears(position1Top));
                StartCoroutine(StartFloorOrRoofSpears(position3Top));
                StartCoroutine(StartFloorOrRoofSpears(position4Top));
                StartCoroutine(StartFloorOrRoofSpears(position5Top));
                StartCoroutine(StartFloorOrRoofSpears(position6Top));
                StartCoroutine(StartFloorOrRoofSpears(position7Top));
                StartCoroutine(StartFloorOrRoofSpears(position9Top));
                lastRoof = 3;
                break;
            case 4:
                StartCoroutine(StartFloorOrRoofSpears(position1Top));
                StartCoroutine(StartFloorOrRoofSpears(position2Top));
                StartCoroutine(StartFloorOrRoofSpears(position3Top));
                StartCoroutine(StartFloorOrRoofSpears(position5Top));
                StartCoroutine(StartFloorOrRoofSpears(position6Top));
                StartCoroutine(StartFloorOrRoofSpears(position7Top));
                StartCoroutine(StartFloorOrRoofSpears(position8Top));
                StartCoroutine(StartFloorOrRoofSpears(position9Top));
                lastRoof = 4;
                break;
            case 5:
                StartCoroutine(StartFloorOrRoofSpears(position1Top));
                StartCoroutine(StartFloorOrRoofSpears(position2Top));
                StartCoroutine(StartFloorOrRoofSpears(position3Top));
                StartCoroutine(StartFloorOrRoofSpears(position4Top));
                StartCoroutine(StartFloorOrRoofSpears(position6Top));
                StartCoroutine(StartFloorOrRoofSpears(position7Top));
                StartCoroutine(StartFloorOrRoofSpears(position8Top));
                StartCoroutine(StartFloorOrRoofSpears(position9Top));
                lastRoof = 5;
                break;
            case 6:
                StartCoroutine(StartFloorOrRoofSpears(position1Top));
                StartCoroutine(StartFloorOrRoofSpears(position2Top));
                StartCoroutine(StartFloorOrRoofSpears(position3Top));
                StartCoroutine(StartFloorOrRoofSpears(position4Top));
                StartCoroutine(StartFloorOrRoofSpears(position5Top));
                StartCoroutine(StartFloorOrRoofSpears(position7Top));
                StartCoroutine(StartFloorOrRoofSpears(position8Top));
                StartCoroutine(StartFloorOrRoofSpears(position9Top));
                lastRoof = 6;
                break;
        }
        
        // Below the limit, the next wave goes to the floor and receives this roof pattern. With
        // limit 2 a roof-first chain is roof then floor; when enraged it becomes roof, floor,
        // roof.
        if (spearAttackCounter < spearAttackLimit)
        {
            StartCoroutine(FingerSnapping());
            yield return new WaitForSeconds(1.5625f + timeBetweenSpearAttacks);
            StartCoroutine(floorSpears(lastRoof));
        }
        else
        {
            // Last wave: the snap status comes after 1.4375 s and the clap 0.5625 s later. Then
            // 1.5625 − 0.5625 = 1 s plus timeBetweenAttacks passes before status 4, the counter
            // reset and decide.
            yield return new WaitForSeconds(1.4375f);
            
            _animator.SetInteger("status", 3);
            yield return new WaitForSeconds(0.5625f);
            
            if (enrage) {
                particlesClapRage?.PlayFeedbacks();
            }
            else {
                particlesClap?.PlayFeedbacks();
            }
               
            
            
            yield return new WaitForSeconds(1.5625f + timeBetweenAttacks - 0.5625f);
            _animator.SetInteger("status", 4);
            spearAttackCounter = 0;
            decide();
        }
    }

    /// <summary>
    /// Holds one spear animator at status 1 for 3 s. Each spear runs as its own coroutine, so a
    /// whole pattern fires together.
    /// </summary>
    IEnumerator StartFloorOrRoofSpears(Animator spearAnimator)
    {
        spearAnimator.SetInteger("status", 1);
        yield return new WaitForSeconds(3f);
        spearAnimator.SetInteger("status", 0);
    }

    /// <summary>
    /// Floor counterpart of roofSpears: the same six patterns on the bottom row, an extra
    /// downSpecial feedback, and a 1.5 s gap instead of 1.5625 s before the next roof wave.
    /// </summary>
    IEnumerator floorSpears(int lastRoll)
    {
        spearsAttackMmFeedbacks?.Initialization();
        spearsAttackMmFeedbacks?.PlayFeedbacks();
        downSpecialSpearsAttackMmFeedbacks?.Initialization();
        downSpecialSpearsAttackMmFeedbacks.PlayFeedbacks();
        spearAttackCounter++;
        var result = RollADice(6);
        // Same reroll rule as the roof, against lastFloor and the roof pattern passed in.
        while (result == lastFloor ||( lastRoll != 0 && result == lastRoll))
        {
            result = RollADice(6);
        }
        switch (result)
        {
            case 1:
                StartCoroutine(StartFloorOrRoofSpears(position2Bot));
                StartCoroutine(StartFloorOrRoofSpears(position3Bot));
                StartCoroutine(StartFloorOrRoofSpears(position4Bot));
                StartCoroutine(StartFloorOrRoofSpears(position5Bot));
                StartCoroutine(StartFloorOrRoofSpears(position6Bot));
                StartCoroutine(StartFloorOrRoofSpears(position8Bot));
                StartCoroutine(StartFloorOrRoofSpears(position9Bot));
                lastFloor = 1;
                break;
            case 2:
                StartCoroutine(StartFloorOrRoofSpears(position1Bot));
                StartCoroutine(StartFloorOrRoofSpears(position2Bot));
                StartCoroutine(StartFloorOrRoofSpears(position4Bot));
                StartCoroutine(StartFloorOrRoofSpears(position5Bot));
                StartCoroutine(StartFloorOrRoofSpears(position6Bot));
                StartCoroutine(StartFloorOrRoofSpears(position7Bot));
                StartCoroutine(StartFloorOrRoofSpears(position8Bot));
                lastFloor = 2;
                break;
            case 3:
                StartCoroutine(StartFloorOrRoofSpears(position1Bot));
                StartCoroutine(StartFloorOrRoofSpears(position3Bot));
                StartCoroutine(StartFloorOrRoofSpears(position4Bot));
                StartCoroutine(StartFloorOrRoofSpears(position5Bot));
                StartCoroutine(StartFloorOrRoofSpears(position6Bot));
                StartCoroutine(StartFloorOrRoofSpears(position7Bot));
                StartCoroutine(StartFloorOrRoofSpears(position9Bot));
                lastFloor = 3;
                break;
            case 4:
                StartCoroutine(StartFloorOrRoofSpears(position1Bot));
                StartCoroutine(StartFloorOrRoofSpears(position2Bot));
                StartCoroutine(StartFloorOrRoofSpears(position3Bot));
                StartCoroutine(StartFloorOrRoofSpears(position5Bot));
                StartCoroutine(StartFloorOrRoofSpears(position6Bot));
                StartCoroutine(StartFloorOrRoofSpears(position7Bot));
                StartCoroutine(StartFloorOrRoofSpears(position8Bot));
                StartCoroutine(StartFloorOrRoofSpears(position9Bot));
                lastFloor = 4;
                break;
            case 5:
                StartCoroutine(StartFloorOrRoofSpears(position1Bot));
                StartCoroutine(StartFloorOrRoofSpears(position2Bot));
                StartCoroutine(StartFloorOrRoofSpears(position3Bot));
                StartCoroutine(StartFloorOrRoofSpears(position4Bot));
                StartCoroutine(StartFloorOrRoofSpears(position6Bot));
                StartCoroutine(StartFloorOrRoofSpears(position7Bot));
                StartCoroutine(StartFloorOrRoofSpears(position8Bot));
                StartCoroutine(StartFloorOrRoofSpears(position9Bot));
                lastFloor = 5;
                break;
            case 6:
                StartCoroutine(StartFloorOrRoofSpears(position1Bot));
                StartCoroutine(StartFloorOrRoofSpears(position2Bot));
                StartCoroutine(StartFloorOrRoofSpears(position3Bot));
                StartCoroutine(StartFloorOrRoofSpears(position4Bot));
                StartCoroutine(StartFloorOrRoofSpears(position5Bot));
                StartCoroutine(StartFloorOrRoofSpears(position7Bot));
                StartCoroutine(StartFloorOrRoofSpears(position8Bot));
                StartCoroutine(StartFloorOrRoofSpears(position9Bot));
                lastFloor = 6;
                break;
        } 
        
        if (spearAttackCounter < spearAttackLimit)
        {
            StartCoroutine(FingerSnapping());
            yield return new WaitForSeconds(1.5f + timeBetweenSpearAttacks);
            StartCoroutine(roofSpears(lastFloor));
        }
        else
        {
            yield return new WaitForSeconds(1.4375f);
            
            _animator.SetInteger("status", 3);
            yield return new WaitForSeconds(0.5625f);
            
            if (enrage) {
                particlesClapRage?.PlayFeedbacks();
            }
            else {
                particlesClap?.PlayFeedbacks();
            }
            
            
            
            yield return new WaitForSeconds(1.5625f + timeBetweenAttacks - 0.5625f);
            _animator.SetInteger("status", 4);
            spearAttackCounter = 0;
            decide();
        }
    }

    

    /// <summary>
    /// Runs beside the wait between waves: snap status 3 at 1.4375 s, clap 0.5625 s later and
    /// status 0 after another 0.4375 s, 2.4375 s in all.
    /// </summary>
    IEnumerator FingerSnapping()
    {
        yield return new WaitForSeconds(1.4375f);
        _animator.SetInteger("status", 3);
        yield return new WaitForSeconds(0.5625f);
        
        if (enrage) {
            particlesClapRage?.PlayFeedbacks();
        }
        else {
            particlesClap?.PlayFeedbacks();
        }
            
        
        
        yield return new WaitForSeconds(0.4375f);
        _animator.SetInteger("status", 0);
    }

    /// <summary>
    /// Spawns the requested clues 5 units left of, right of or above the king. After 0.3 s it
    /// destroys every clue that exists, including ones from another call, and clears the fields
    /// that UpdateClues reads.
    /// </summary>
    IEnumerator ShowBaitClues(bool left, bool right, bool top)
    {
        var kingPos = KingVariables._theKing.transform.position;
        
        if (left) {
            leftClue = Instantiate(baitCluePrefab, kingPos + Vector3.left * 5, Quaternion.identity);
        }

        if (right) {
            rightClue = Instantiate(baitCluePrefab, kingPos + Vector3.right * 5, Quaternion.identity);
        }

        if (top) {
            topClue = Instantiate(baitCluePrefab, kingPos + Vector3.up * 5, Quaternion.identity);
        }

        yield return new WaitForSeconds(0.3f);

        if (leftClue) {
            DestroyImmediate(leftClue.gameObject);
            leftClue = null;
        }
        
        if (rightClue) {
            DestroyImmediate(rightClue.gameObject);
            rightClue = null;
        }
        
        if (topClue) {
            DestroyImmediate(topClue.gameObject);
            topClue = null;
        }
    }

    /// <summary>
    /// Same cleanup as the second half of ShowBaitClues, limited to the sides passed in.
    /// </summary>
    IEnumerator DestroyBaitClues(bool left, bool right, bool top)
    {
        yield return new WaitForSeconds(0.3f);

        if (left && leftClue) {
            DestroyImmediate(leftClue.gameObject);
            leftClue = null;
        }

        if (right && rightClue) {
            DestroyImmediate(rightClue.gameObject);
            rightClue = null;
        }

        if (top && topClue) {
            DestroyImmediate(topClue.gameObject);
            topClue = null;
        }
    }

    /// <summary>
    /// Called every frame from Update so live clues follow the king: 5 units to either side, and 10
    /// units above for the top clue, which ShowBaitClues spawned 5 units up.
    /// </summary>
    void UpdateClues()
    {
        var kingPos = KingVariables._theKing.transform.position;
        if (leftClue)
        {
            leftClue.transform.position = kingPos + Vector3.left * 5;
        }
        if (rightClue)
        {
            rightClue.transform.position = kingPos + Vector3.right * 5;
        }
        if (topClue)
        {
            topClue.transform.position = kingPos + Vector3.up * 10;
        }
    }

}
