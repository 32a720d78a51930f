/*
 * Runs a multi-phase boss fight as one coroutine state machine: StatesLoop asks NextState for the
 * next state and waits for that state's coroutine to finish before asking again. Each phase comes
 * from a QueenBossConfig that supplies health per difficulty, the set of enabled attacks and all
 * attack tuning, while the player character is reached through the static KingVariables. When the
 * boss's health runs out, OnEnemyDeath either refills it from the next phase and raises
 * _switchNextPhase, which NextState turns into an interphase, or stops every coroutine and starts
 * Death. Attacks spawn objects that are tracked in _instantiatedObjects so Death can remove any
 * still alive, and Mythic difficulty swaps in harder configs and variants throughout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Fungus;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Scripts.Controller.AchievementControllers;
using UnityEngine;
using UnityEngine.Video;
using Character = MoreMountains.CorgiEngine.Character;
using CharacterStates = MoreMountains.CorgiEngine.CharacterStates;
using GameManager = MoreMountains.CorgiEngine.GameManager;

public class QueenBossController : IController
{
    /// <summary>
    /// Bit flags, so a phase's enabledAttacks can hold any mix of attacks and ResetAttacksCounter
    /// can test each one with a bitwise AND.
    /// </summary>
    [Flags]
    public enum Attack
    {
        SwordSlashes    = 1 << 0,
        LightDead       = 1 << 1,
        LightSatellites = 1 << 2,
        SwordPortals    = 1 << 3,
        Onrushes        = 1 << 4,
        MeleeAttacks    = 1 << 5
    }

    /// <summary>
    /// States chosen by NextState and set by each state coroutine; StatesLoop ends once
    /// _currentState is Death.
    /// </summary>
    public enum State
    {
        Spawn,
        Attack,
        Interphase1,
        Interphase2,
        Death
    }
    
    [SerializeField] GameObject animeStart;
    /// <summary>
    /// Written into the GameManager's enemyDamageMultiplier on Start under Mythic difficulty and
    /// reset to 1 in OnDestroy.
    /// </summary>
    [SerializeField] private int mythicDamageMultiplier = 2;
    /// <summary>
    /// Indexed by _currentPhaseIndex; index 0 is loaded on the first NextState call and the index
    /// moves up by one per phase switch.
    /// </summary>
    [SerializeField] private QueenBossConfig[] phases;

    [SerializeField] private MMFeedbacks warningFeedbacks;
    [SerializeField] private MMFeedbacks deathFeedbacks;
    
    [Header("Interphases Settings")]
    [SerializeField] private Transform cameraTarget;
    
    /// <summary>
    /// kingUpSpawn and kingDownSpawn are where the interphases teleport the player;
    /// kingUpMinYPosition is the height below which Interphase2 treats the player as having fallen.
    /// </summary>
    [SerializeField] private Transform kingUpSpawn;
    [SerializeField] private Transform kingDownSpawn;
    [SerializeField] private Transform kingUpMinYPosition;
    
    [SerializeField] private Animator platformsAnimator;
    [SerializeField] private Transform leftPlatform;
    [SerializeField] private Transform rightPlatform;
    [SerializeField] private Transform botLeftPlatform;
    [SerializeField] private Transform botRightPlatform;
    /// <summary>
    /// Seconds waited between platform collapses in Interphase2, on top of the fixed 1.567 s after
    /// each trigger.
    /// </summary>
    [SerializeField] private float timeBetweenDestroyPlatforms;
    
    /// <summary>
    /// Set only by FirstFungusIntroDone and SecondFungusIntroDone; Spawn waits on them after
    /// starting the matching Fungus blocks.
    /// </summary>
    [HideInInspector] public bool _firstFungusIntroDone = false;
    [HideInInspector] public bool _secondFungusIntroDone = false;
    [SerializeField] Flowchart _flowchart;
    [SerializeField] Flowchart _afterCombatFlowchart;

    [SerializeField] VideoPlayer beforeDeadAnime;
    [SerializeField] VideoPlayer afterDeadAnime;
    
    
    UnityEngine.Camera cam;
    
    /// <summary>
    /// Attack now running or last run; NextAttack excludes it so the same attack does not play
    /// twice in a row when another option exists, and LightRings polls it to know when to stop.
    /// </summary>
    private Attack _currentAttack;
    private QueenBossConfig _currentPhase;
    private int _currentPhaseIndex;
    private State _currentState;

    /// <summary>
    /// Times each enabled attack has been picked; NextAttack only chooses among the lowest counts,
    /// which spreads attacks evenly over a phase.
    /// </summary>
    private readonly Dictionary<Attack, int> _attacksCounter = new();

    /// <summary>
    /// True until the first NextState call, which loads phase 0 health and returns Spawn.
    /// </summary>
    private bool _firstLoop = true;

    /// <summary>
    /// Every spawned object is added here; StatesLoop drops destroyed entries after each state and
    /// Death destroys what is left.
    /// </summary>
    private List<GameObject> _instantiatedObjects = new(50);

    /// <summary>
    /// Parent of the sword portals; LateUpdate moves it onto the player each frame so the portal
    /// ring follows them.
    /// </summary>
    private Transform _portalsParent;

    /// <summary>
    /// Handshake with Saws: SwordSlashes sets it to true to end the saws, and Saws sets it back to
    /// false.
    /// </summary>
    private bool _stopSaws;

    /// <summary>
    /// Raised by OnEnemyDeath when a further phase exists; read and cleared by NextState.
    /// </summary>
    private bool _switchNextPhase;

    /// <summary>
    /// Animator parameter and shader property IDs are hashed once so the per-frame calls below
    /// avoid string lookups.
    /// </summary>
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorSlash = Animator.StringToHash("slash");
    private static readonly int AnimatorOnrush = Animator.StringToHash("hAttack");
    private static readonly int AnimatorAttack1 = Animator.StringToHash("shortAtt1");
    private static readonly int AnimatorAttack2 = Animator.StringToHash("shortAtt2");
    private static readonly int AnimatorAttack3 = Animator.StringToHash("shortAtt3");
    private static readonly int AnimatorInterphase1 = Animator.StringToHash("interfase1");
    private static readonly int AnimatorInterphase2 = Animator.StringToHash("interfase2");
    private static readonly int AnimatorInterphase2Fall = Animator.StringToHash("interfase2Fall");
    private static readonly int AnimatorCameraDown = Animator.StringToHash("CameraDown");
    private static readonly int AnimatorHurt = Animator.StringToHash("QueenHurt");
    private static readonly int AnimatorDeath = Animator.StringToHash("Death");
    private static readonly int AnimatorAttack = Animator.StringToHash("Attack");
    private static readonly int AnimatorEnd = Animator.StringToHash("End");
    private static readonly int AnimatorActive = Animator.StringToHash("Active");
    private static readonly int AnimatorKill = Animator.StringToHash("Kill");
    private static readonly int AnimatorSelected = Animator.StringToHash("Selected");
    private static readonly int AnimatorExplosion = Animator.StringToHash("explosion");
    private static readonly int PlatformsAnimatorLeft = Animator.StringToHash("PlatSideLeft");
    private static readonly int PlatformsAnimatorRight = Animator.StringToHash("PlatSideRight");
    private static readonly int PlatformsAnimatorBotLeft = Animator.StringToHash("PlatBottomLeft");
    private static readonly int PlatformsAnimatorBotRight = Animator.StringToHash("PlatBottomRight");
    private static readonly int KingAnimatorHide = Animator.StringToHash("Hide");
    private static readonly int ShaderHoleSize = Shader.PropertyToID("_AreaSizeMax");
    private static readonly int ShaderStatus1 = Shader.PropertyToID("_status1");
    private static readonly int ShaderStatus2 = Shader.PropertyToID("_status2");
    private static readonly int ShaderStatus3 = Shader.PropertyToID("_status3");
    private static readonly int ShaderVanish1 = Shader.PropertyToID("_vanish1");
    private static readonly int ShaderVanish2 = Shader.PropertyToID("_vanish2");
    private static readonly int ShaderVanish3 = Shader.PropertyToID("_vanish3");
    private static readonly int SlashCape = Animator.StringToHash("SlashCape");
    private static readonly int FlashWhite = Animator.StringToHash("FlashWhite");
    private static readonly int PowerUp = Animator.StringToHash("PowerUp");

    /// <summary>
    /// Handles the player character's OnDeath in boss rush: it reports how much of the boss's
    /// health was left, and returns early if the player's health is still above zero.
    /// </summary>
    private void KingDeath(){
        if (KingVariables._health.CurrentHealth > 0) {
            return;
        }
        float bossPercent;
        // With DamagepopupMinimumHealth set, the remaining share is measured against a scaled pool
        // m = D / BaseHealth * MaximumHealth. NextState sets all these values equal, so with 1000
        // for each and CurrentHealth 250, m = 1000 and the result is (1000 - 750) / 1000 * 100 =
        // 25.
        if (health.DamagepopupMinimumHealth > 0) {
            bossPercent = ((((float) health.DamagepopupMinimumHealth / (float) health.BaseHealth) * health.MaximumHealth) - (health.MaximumHealth - health.CurrentHealth)) / ((float) health.DamagepopupMinimumHealth / (float) health.BaseHealth * (float) health.MaximumHealth) * 100.0f;
        } else {
            // Fallback is the plain current-to-maximum ratio, for example 250 / 1000 gives 25.
            bossPercent = ((float) health.CurrentHealth / (float) health.MaximumHealth * 100.0f);
        }
        Debug.Log("BOSS PERCENT: " + bossPercent.ToString());
        BossRushManager.Instance.KingDefeated(bossPercent);
    }
    protected override void Start()
    {
        base.Start();
        // The Mythic multiplier is written into a persistent singleton, so it outlives this scene;
        // OnDestroy sets it back to 1.
        if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
            PersistentSingleton<GameManager>.Instance.enemyDamageMultiplier = mythicDamageMultiplier;
        
        cam = Camera.main;

        // KingDeath is only subscribed in boss rush scenes; OnDestroy unsubscribes without
        // checking the scene type.
        if (LevelManager.Instance.IsBossRushScene){
            KingVariables._health.OnDeath += KingDeath;
        }
        
        // The whole fight runs inside this coroutine, so disabling the component or calling
        // StopAllCoroutines ends it.
        StartCoroutine(StatesLoop());
    }

    /// <summary>
    /// Runs after Update so the portal parent and the camera depth are corrected after everything
    /// else has moved this frame.
    /// </summary>
    protected virtual void LateUpdate()
    {
        if (_portalsParent != null)
            _portalsParent.position = KingVariables._theKing.transform.position;

        // Only the camera's z is overwritten, taking the depth of cameraTarget, while x and y stay
        // under ProCamera2D.
        var position = ProCamera2D.Instance.transform.position;
        position.z = cameraTarget.position.z;
        ProCamera2D.Instance.transform.position = position;
    }

    private void OnDestroy()
    {
        if (KingVariables._health != null)
        {
            KingVariables._health.OnDeath -= KingDeath;
        }
        
        if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
            PersistentSingleton<GameManager>.Instance.enemyDamageMultiplier = 1;
    }

    /// <summary>
    /// Decides the next state. The first call loads phase 0 and returns Spawn, a pending phase
    /// switch returns an interphase, and otherwise it returns Attack while the boss lives and Death
    /// once it does not.
    /// </summary>
    private State NextState()
    {
        if (_firstLoop)
        {
            _firstLoop = false;
            _currentPhase = phases[_currentPhaseIndex];
            // All five health values get the same number, so the percentage formula in KingDeath
            // reduces to a plain current-to-maximum ratio. Mythic uses bossRushHealth regardless
            // of the normal difficulty setting.
            if(PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic) {
                health.InitialHealth = _currentPhase.bossRushHealth;
                health.MaximumHealth = _currentPhase.bossRushHealth;
                health.CurrentHealth = _currentPhase.bossRushHealth;
                health.BaseHealth = _currentPhase.bossRushHealth;
                health.DamagepopupMinimumHealth = _currentPhase.bossRushHealth;
            } else {
                switch (PersistentSingleton<GameManager>.Instance._difficulty) {
                    case Difficulty.Easy:
                        health.InitialHealth = _currentPhase.easyHealth;
                        health.MaximumHealth = _currentPhase.easyHealth;
                        health.CurrentHealth = _currentPhase.easyHealth;
                        health.BaseHealth = _currentPhase.easyHealth;
                        health.DamagepopupMinimumHealth = _currentPhase.easyHealth;
                        break;
                    case Difficulty.Normal:
                        health.InitialHealth = _currentPhase.normalHealth;
                        health.MaximumHealth = _currentPhase.normalHealth;
                        health.CurrentHealth = _currentPhase.normalHealth;
                        health.BaseHealth = _currentPhase.normalHealth;
                        health.DamagepopupMinimumHealth = _currentPhase.normalHealth;
                        break;
                    case Difficulty.Hard:
                        health.InitialHealth = _currentPhase.hardHealth;
                        health.MaximumHealth = _currentPhase.hardHealth;
                        health.CurrentHealth = _currentPhase.hardHealth;
                        health.BaseHealth = _currentPhase.hardHealth;
                        health.DamagepopupMinimumHealth = _currentPhase.hardHealth;
                        break;
                }
            }
            
            ResetAttacksCounter();
            
            return State.Spawn;
        }

        if (_switchNextPhase)
        {
            // Pre-increment moves to the next phase before it is read; OnEnemyDeath only raises
            // the flag when a next phase exists.
            _currentPhase = phases[++_currentPhaseIndex];
            ResetAttacksCounter();
            _switchNextPhase = false;
            // Going into phase index 1 plays Interphase1; any later switch plays Interphase2.
            return _currentPhaseIndex == 1 ? State.Interphase1 : State.Interphase2;
        }

        return health.IsAlive ? State.Attack : State.Death;
    }

    /// <summary>
    /// Syncs the counters with the current phase's enabledAttacks. Newly enabled attacks start at
    /// the current minimum count instead of zero, and disabled attacks are removed. For example,
    /// with {SwordSlashes: 3, LightDead: 2}, a newly enabled Onrushes gets 2, so it does not win
    /// every pick until it catches up.
    /// </summary>
    private void ResetAttacksCounter()
    {
        // The minimum is taken before any removal, so it can come from an attack this phase
        // disables; on the first call the dictionary is empty and 0 is used.
        int minCounter = _attacksCounter.Count > 0 ? _attacksCounter.Min(pair => pair.Value) : 0;
        
        foreach (Attack attack in Enum.GetValues(typeof(Attack)))
        {
            if ((attack & _currentPhase.enabledAttacks) != 0)
            {
                if (!_attacksCounter.ContainsKey(attack)) _attacksCounter[attack] = minCounter;
                continue;
            }
            
            if (_attacksCounter.ContainsKey(attack)) _attacksCounter.Remove(attack);
        }
    }
    
    /// <summary>
    /// Picks at random among attacks with the lowest count, leaving out the current attack, and
    /// counts the pick. With {A: 2, B: 2, C: 3} and current A, the only option is B, which rises to
    /// 3.
    /// </summary>
    private Attack NextAttack()
    {
        int minCounter = _attacksCounter.Min(pair => pair.Value);
        Attack[] options = _attacksCounter.Where(pair => pair.Key != _currentAttack && pair.Value <= minCounter).Select(pair => pair.Key).ToArray();
        
        // When no other attack qualifies, the current attack is repeated and its counter is not
        // raised.
        if (options.Length == 0) return _currentAttack;
        
        Attack nextAttack = options[UnityEngine.Random.Range(0, options.Length)];
        _attacksCounter[nextAttack]++;
        
        return nextAttack;
    }

    private IEnumerator StatesLoop()
    {
        do
        {
            // Each state coroutine is nested with yield return, so the loop only continues after
            // that state has fully finished.
            switch (NextState())
            {
                case State.Spawn:
                    yield return Spawn();
                    break;
                case State.Attack:
                    yield return Attacks();
                    break;
                case State.Interphase1:
                    yield return Interphase1();
                    break;
                case State.Interphase2:
                    yield return Interphase2();
                    break;
                case State.Death:
                    yield return Death();
                    break;
            }

            // Destroyed Unity objects compare equal to null, so this drops spawned objects that
            // have already been destroyed and keeps the list short between states.
            _instantiatedObjects = _instantiatedObjects.Where(obj => obj != null).ToList();
        } while (isActiveAndEnabled && _currentState != State.Death);
    }

    public void FirstFungusIntroDone(){
        _firstFungusIntroDone = true;
    }
    public void SecondFungusIntroDone(){
        _secondFungusIntroDone = true;
    }
    /// <summary>
    /// Plays the intro before the first attack, keeping the boss body hidden until the end. A full
    /// two-dialogue intro plays until the save key FirstStartQueenDone exists, and a shorter
    /// dialogue plays after that.
    /// </summary>
    private IEnumerator Spawn()
    {
        _currentState = State.Spawn;

        // Objects tagged KingCameraHeal are turned off for the fight and are not turned back on
        // here.
        GameObject[] cameraHealers = GameObject.FindGameObjectsWithTag("KingCameraHeal");
        foreach (var cameraHealer in cameraHealers){
            cameraHealer.SetActive(false);
        }
        enemyBody.SetActive(false);
        if (!ESAsync.KeyExists("FirstStartQueenDone")){
            characterAnimator.SetInteger(AnimatorStatus, -2);
            yield return new WaitForSeconds(4f);
            _flowchart.ExecuteBlock("First");
            // Blocks until FirstFungusIntroDone has been called; if the flowchart never calls it,
            // the fight never starts.
            yield return new WaitUntil(() => _firstFungusIntroDone);
            characterAnimator.SetInteger(AnimatorStatus, -1);
            yield return new WaitForSeconds(4f);
            _flowchart.ExecuteBlock("Second");
            yield return new WaitUntil(() => _secondFungusIntroDone);
            
            characterAnimator.SetInteger(AnimatorStatus, 0);
            yield return new WaitForSeconds(1f);
            // The player's power-up animation runs for 6.25 s, then the player is unfrozen before
            // the boss body appears.
            KingVariables._kingAnimator.SetBool(PowerUp, true);
            yield return new WaitForSeconds(6.25f);
            KingVariables._kingAnimator.SetBool(PowerUp, false);
            FreezeKingScript.UnFreezeKingStatic();
            yield return new WaitForSeconds(2f);
            // Saved only after the full intro finishes, so quitting during it replays the full
            // intro next time.
            ESAsync.Save("FirstStartQueenDone", true);
        } else {
            characterAnimator.SetInteger(AnimatorStatus, -1);
            yield return new WaitForSeconds(2f);
            _flowchart.ExecuteBlock("Wiped");
            // The shorter intro also waits on _secondFungusIntroDone, so the Wiped block has to
            // signal through SecondFungusIntroDone.
            yield return new WaitUntil(() => _secondFungusIntroDone);
            
            characterAnimator.SetInteger(AnimatorStatus, 0);
            yield return new WaitForSeconds(1f);
            KingVariables._kingAnimator.SetBool(PowerUp, true);
            yield return new WaitForSeconds(6.25f);
            KingVariables._kingAnimator.SetBool(PowerUp, false);
            FreezeKingScript.UnFreezeKingStatic();

            yield return new WaitForSeconds(2f);
        }
        enemyBody.SetActive(true);
    }

    /// <summary>
    /// Runs one attack chosen by NextAttack and returns when it ends; StatesLoop then calls
    /// NextState again.
    /// </summary>
    private IEnumerator Attacks()
    {
        _currentState = State.Attack;

        switch (NextAttack())
        {
            case Attack.SwordSlashes:
                yield return SwordSlashes();
                break;
            case Attack.LightDead:
                yield return LightDead();
                break;
            case Attack.LightSatellites:
                yield return LightSatellites();
                break;
            case Attack.SwordPortals:
                yield return SwordPortals();
                break;
            case Attack.Onrushes:
                // On Mythic, phase index 2 swaps Onrushes for the mythic variant. OnrushesMythic
                // does not set _currentAttack itself, so it is set here first.
                if (_currentPhaseIndex == 2 && PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
                {
                    _currentAttack = Attack.Onrushes;
                    yield return OnrushesMythic();
                }
                else
                {
                    yield return Onrushes();
                }
                break;
            case Attack.MeleeAttacks:
                // On Mythic, phase index 1 also replaces melee attacks with the mythic onrush, but
                // keeps MeleeAttacks as the current attack for NextAttack's repeat check.
                if (_currentPhaseIndex == 1 && PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
                {
                    _currentAttack = Attack.MeleeAttacks;
                    yield return OnrushesMythic();
                }
                else
                {
                    yield return MeleeAttacks();
                }
                break;
        }
    }

    /// <summary>
    /// Teleports to a random slash position after a warning, then fires an even number of timed
    /// slashes, with optional wall saws running alongside until the boss leaves.
    /// </summary>
    private IEnumerator SwordSlashes()
    {
        _currentAttack = Attack.SwordSlashes;

        yield return new WaitForSeconds(_currentPhase.swordSlashes.timeBeforeBossAppear);
        
        transform.position = _currentPhase.swordSlashes.bossPositions.RandomElement().position;
        
        warningFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(_currentPhase.swordSlashes.warningDuration);
        
        // The boss faces toward the room center from whichever side it appeared on; the same rule
        // is used by the other teleporting attacks.
        if (transform.position.x < _currentPhase.roomCenter.position.x)
        {
            FaceRight();
        }
        else
        {
            FaceLeft();
        }

        characterAnimator.SetInteger(AnimatorStatus, 2);
        _currentPhase.swordSlashes.bossAppearFeedbacks?.PlayFeedbacks();
        
        // Fixed waits like 0.833 s line up with animation clip lengths for the status value just
        // set.
        yield return new WaitForSeconds(0.833f);

        characterAnimator.SetBool(SlashCape, true);
        // Saws runs as its own coroutine and only ends when _stopSaws is set further down.
        if (_currentPhase.swordSlashes.enableSaws) StartCoroutine(Saws());

        int slashesAmount = _currentPhase.swordSlashes.slashAmount.RandomRoundedInt();
        // Odd counts are raised by one, so a roll of 5 gives 6 slashes.
        if (slashesAmount % 2 != 0) slashesAmount++;
        
        for (int i = 0; i < slashesAmount; i++)
        {
            if (i == 0) yield return new WaitForSeconds(_currentPhase.swordSlashes.timeBeforeFirstSlash);
            else yield return new WaitForSeconds(_currentPhase.swordSlashes.timeBetweenSlashes);
            
            characterAnimator.SetTrigger(AnimatorSlash);
            // Each slash runs as a separate coroutine, so later slashes overlap with earlier ones
            // still charging or exploding.
            StartCoroutine(Slash());
        }

        yield return new WaitForSeconds(_currentPhase.swordSlashes.timeBeforeBossDisappear);

        // Signals the running Saws coroutine to retract and destroy its saws.
        _stopSaws = true;
        characterAnimator.SetBool(SlashCape, false);
        characterAnimator.SetInteger(AnimatorStatus, 0);
        _currentPhase.swordSlashes.bossAppearFeedbacks?.StopFeedbacks();
        _currentPhase.swordSlashes.bossDisappearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.833f);
    }

    /// <summary>
    /// Spawns one slash on the player's current position, plays its charge feedbacks for 0.5 s plus
    /// the configured delay, triggers the explosion, then ends it and destroys it 2 s later.
    /// </summary>
    private IEnumerator Slash()
    {
        Animator slashAnimator = Instantiate(_currentPhase.swordSlashes.slashPrefab);
        _instantiatedObjects.Add(slashAnimator.gameObject);
        
        var forceX = 0f;
        var forceY = 0f;
        // On Mythic the slash is pushed ahead of the player by a random fraction of their
        // velocity. A horizontal speed of 8 shifts it 0 to 4 units along x, and vertical offsets
        // use up to a quarter of the vertical speed.
        if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic){
            forceX = KingVariables._corgiController.Speed.x == 0.0f? 0f : KingVariables._corgiController.Speed.x * UnityEngine.Random.Range(0.0f, 0.5f);
            forceY = KingVariables._corgiController.Speed.y == 0.0f? 0f : KingVariables._corgiController.Speed.y * UnityEngine.Random.Range(0.0f, 0.25f);
        }
        slashAnimator.transform.position = new Vector3(KingVariables._theKing.transform.position.x + forceX, KingVariables._theKing.transform.position.y + forceY, KingVariables._theKing.transform.position.z);
        // Random roll around the z axis, so each slash cuts at a different angle.
        slashAnimator.transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.forward);

        _currentPhase.swordSlashes.slashStartLoadFeedbacks?.PlayFeedbacks(slashAnimator.transform.position);

        yield return new WaitForSeconds(0.5f);
        
        _currentPhase.swordSlashes.slashEndLoadFeedbacks?.PlayFeedbacks(slashAnimator.transform.position);

        yield return new WaitForSeconds(_currentPhase.swordSlashes.timeBeforeSlashExplosion);

        slashAnimator.SetTrigger(AnimatorAttack);
        _currentPhase.swordSlashes.slashExplosionFeedbacks?.PlayFeedbacks(slashAnimator.transform.position);

        yield return new WaitForSeconds(_currentPhase.swordSlashes.timeBeforeSlashDestroy);

        slashAnimator.SetTrigger(AnimatorEnd);
        Destroy(slashAnimator.gameObject, 2f);
    }

    /// <summary>
    /// Spawns a saw at each wall spawn point and keeps them until _stopSaws is set, then ends and
    /// destroys them.
    /// </summary>
    private IEnumerator Saws()
    {
        Animator leftSaw = Instantiate(_currentPhase.swordSlashes.sawPrefab, _currentPhase.swordSlashes.leftWallSawSpawn.position, Quaternion.identity);
        _instantiatedObjects.Add(leftSaw.gameObject);
        
        Animator rightSaw = Instantiate(_currentPhase.swordSlashes.sawPrefab, _currentPhase.swordSlashes.rightWallSawSpawn.position, Quaternion.identity);
        _instantiatedObjects.Add(rightSaw.gameObject);

        _currentPhase.swordSlashes.sawsAppearFeedbacks?.PlayFeedbacks();
        
        // Clears any leftover true value before waiting, so a stop request from an earlier attack
        // cannot end these saws at once.
        _stopSaws = false;

        yield return new WaitUntil(() => _stopSaws);

        // Reset after use so the flag starts false for the next SwordSlashes.
        _stopSaws = false;
        rightSaw.SetTrigger(AnimatorEnd);
        leftSaw.SetTrigger(AnimatorEnd);
        
        _currentPhase.swordSlashes.sawsDisappearFeedbacks?.PlayFeedbacks();

        // Two seconds and one more frame let the End animation play before the saws are destroyed.
        yield return new WaitForSeconds(2f);
        yield return null;

        Destroy(rightSaw.gameObject);
        Destroy(leftSaw.gameObject);
    }

    /// <summary>
    /// Lights the room with a deadly zone that has up to three safe holes. Each round, every frame
    /// of a 0.1 s kill window damages the player while they stand outside all holes. The hole size,
    /// load and vanish progress are driven through shader properties on the zone's sprite.
    /// </summary>
    private IEnumerator LightDead()
    {
        _currentAttack = Attack.LightDead;

        var lightZone = _currentPhase.lightDead.lightZone.GetComponent<SpriteRenderer>();
        
        yield return new WaitForSeconds(_currentPhase.lightDead.timeBeforeBossAppear);

        transform.position = _currentPhase.lightDead.bossPositions.RandomElement().position;
        
        warningFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(_currentPhase.lightDead.warningDuration);

        if (transform.position.x < _currentPhase.roomCenter.position.x)
        {
            FaceRight();
        }
        else
        {
            FaceLeft();
        }

        characterAnimator.SetInteger(AnimatorStatus, 1);
        _currentPhase.lightDead.lightZone.SetBool(AnimatorActive, true);
        _currentPhase.lightDead.bossAppearFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(1.945f);

        MaterialPropertyBlock propertyBlock = new();
        lightZone.GetPropertyBlock(propertyBlock);
        // The shader size is set to twice the radius, so it works as a diameter, while the damage
        // check below compares distances against the radius itself.
        propertyBlock.SetFloat(ShaderHoleSize, ((PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic) ? _currentPhase.lightDead.holesRadiusMythic : _currentPhase.lightDead.holesRadius) * 2f);
        lightZone.SetPropertyBlock(propertyBlock);
        
        int attacksAmount = _currentPhase.lightDead.attacksAmount.RandomRoundedInt();

        for (int i = 0; i < attacksAmount; i++)
        {
            if (i == 0)
            {
                yield return new WaitForSeconds(_currentPhase.lightDead.timeBeforeFirstAttack);
            }
            else
            {
                // On Mythic the boss teleports to a new position between rounds, which changes
                // which holes pass the distance filter below.
                if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
                {
                    yield return new WaitForSeconds(_currentPhase.lightDead.timeBetweenAttacks);

                    characterAnimator.SetTrigger("Teleport");
                    yield return new WaitForSeconds(0.1875f);
                    transform.position = _currentPhase.lightDead.bossPositions.RandomElement().position;
                    if (transform.position.x < _currentPhase.roomCenter.position.x)
                    {
                        FaceRight();
                    }
                    else
                    {
                        FaceLeft();
                    }
                }
                else
                {
                    yield return new WaitForSeconds(_currentPhase.lightDead.timeBetweenAttacks);
                }
            }

            // Only hole positions more than 7 units from the boss are kept, then shuffled by
            // ordering on fresh GUIDs. The first holesAmount entries are used, so at least that
            // many positions have to pass the filter.
            Transform[] holes = _currentPhase.lightDead.holesPositions
                .Where(hole => Vector2.Distance(hole.position, transform.position) > 7f)
                .OrderBy(_ => Guid.NewGuid())
                .ToArray();

            // Masks beyond holesAmount are moved to float.MinValue, so their distance to the
            // player always exceeds the radius and they never count as safe.
            _currentPhase.lightDead.maskPosition1.position = _currentPhase.lightDead.holesAmount >= 1
                ? holes[0].position
                : new Vector3(float.MinValue, float.MinValue, float.MinValue);
            _currentPhase.lightDead.maskPosition2.position = _currentPhase.lightDead.holesAmount >= 2
                ? holes[1].position
                : new Vector3(float.MinValue, float.MinValue, float.MinValue);
            _currentPhase.lightDead.maskPosition3.position = _currentPhase.lightDead.holesAmount >= 3
                ? holes[2].position
                : new Vector3(float.MinValue, float.MinValue, float.MinValue);
            
            _currentPhase.lightDead.holesStartLoadFeedbacks?.PlayFeedbacks();
            
            float holeLoadDuration = _currentPhase.lightDead.holesLoadDuration;
            float holeStatus = 0f;
            
            // holeStatus grows from 0 past 1 at a rate of deltaTime / holesLoadDuration; with a 2
            // s duration at 60 fps that takes about 120 frames. Only the shader slots in use are
            // animated.
            while (holeStatus <= 1f)
            {
                lightZone.GetPropertyBlock(propertyBlock);
                
                if (_currentPhase.lightDead.holesAmount >= 1)
                {
                    propertyBlock.SetFloat(ShaderStatus1, holeStatus);
                }

                if (_currentPhase.lightDead.holesAmount >= 2)
                {
                    propertyBlock.SetFloat(ShaderStatus2, holeStatus);
                }

                if (_currentPhase.lightDead.holesAmount >= 3)
                {
                    propertyBlock.SetFloat(ShaderStatus3, holeStatus);
                }
                
                lightZone.SetPropertyBlock(propertyBlock);
                
                yield return null;
                
                holeStatus += Time.deltaTime / holeLoadDuration;
            }
            
            _currentPhase.lightDead.lightZone.SetTrigger(AnimatorKill);
            _currentPhase.lightDead.holesStartLoadFeedbacks?.StopFeedbacks();
            _currentPhase.lightDead.lightZoneKillFeedbacks?.PlayFeedbacks();
            
            // The kill check runs only for 0.1 s of game time after the Kill trigger.
            float endTime = Time.time + 0.1f;
            
            while (Time.time <= endTime)
            {
                // The player takes damage only when they are farther than the radius from all
                // three masks; being inside any one hole is enough to avoid it.
                if (Vector2.Distance(_currentPhase.lightDead.maskPosition1.position, KingVariables._theKing.transform.position) > (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic? _currentPhase.lightDead.holesRadiusMythic : _currentPhase.lightDead.holesRadius)
                    && Vector2.Distance(_currentPhase.lightDead.maskPosition2.position, KingVariables._theKing.transform.position) > (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic? _currentPhase.lightDead.holesRadiusMythic : _currentPhase.lightDead.holesRadius)
                    && Vector2.Distance(_currentPhase.lightDead.maskPosition3.position, KingVariables._theKing.transform.position) > (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic? _currentPhase.lightDead.holesRadiusMythic : _currentPhase.lightDead.holesRadius))
                {
                    
                    // Invulnerable is cleared for the call and then restored, so the hit lands
                    // even during ordinary invulnerability.
                    bool invulnerable = KingVariables._health.Invulnerable;
                    KingVariables._health.Invulnerable = false;
                    KingVariables._health.Damage(30, gameObject, 2f, 2f);
                    KingVariables._health.Invulnerable = invulnerable;
                    
                    // Taking this hit without the invulnerable skill active reports the flash
                    // achievement as failed.
                    if (!KingVariables._skillController.InvulnerableSkillActive){
                        Debug.Log("Has sido flasheado. Logro fallado!");
                        AchievementController.Achievements.gotFlashedByQueen();
                    }   
                }
                
                yield return null;
            }
            
            _currentPhase.lightDead.holesVanishFeedbacks?.PlayFeedbacks();
            
            // The vanish phase repeats the ramp from 0 past 1 over holesVanishDuration on the
            // vanish shader slots.
            float holeVanishDuration = _currentPhase.lightDead.holesVanishDuration;
            holeStatus = 0f;
            
            while (holeStatus <= 1f)
            {
                lightZone.GetPropertyBlock(propertyBlock);
                
                if (_currentPhase.lightDead.holesAmount >= 1)
                {
                    propertyBlock.SetFloat(ShaderVanish1, holeStatus);
                }

                if (_currentPhase.lightDead.holesAmount >= 2)
                {
                    propertyBlock.SetFloat(ShaderVanish2, holeStatus);
                }

                if (_currentPhase.lightDead.holesAmount >= 3)
                {
                    propertyBlock.SetFloat(ShaderVanish3, holeStatus);
                }
                
                lightZone.SetPropertyBlock(propertyBlock);
                
                yield return null;
                
                holeStatus += Time.deltaTime / holeVanishDuration;
            }
            
            // All six status and vanish values go back to 0, so the next round starts with closed
            // holes.
            lightZone.GetPropertyBlock(propertyBlock);
            
            propertyBlock.SetFloat(ShaderStatus1, 0.0f);
            propertyBlock.SetFloat(ShaderStatus2, 0.0f);
            propertyBlock.SetFloat(ShaderStatus3, 0.0f);
            propertyBlock.SetFloat(ShaderVanish1, 0.0f);
            propertyBlock.SetFloat(ShaderVanish2, 0.0f);
            propertyBlock.SetFloat(ShaderVanish3, 0.0f);
            
            lightZone.SetPropertyBlock(propertyBlock);
        }

        _currentPhase.lightDead.lightZone.SetBool(AnimatorActive, false);
        yield return new WaitForSeconds(_currentPhase.lightDead.timeBeforeBossDisappear);
        
        characterAnimator.SetInteger(AnimatorStatus, 0);
        _currentPhase.lightDead.bossAppearFeedbacks?.StopFeedbacks();
        _currentPhase.lightDead.bossDisappearFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(1.945f);
    }

    /// <summary>
    /// Spawns rings of orbiting projectiles around the boss, rotating in alternate directions, then
    /// blows them up one at a time in random order. Mythic uses its own config block.
    /// </summary>
    private IEnumerator LightSatellites()
    {
        _currentAttack = Attack.LightSatellites;

        var config = PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic ? _currentPhase.lightSatellitesMythic : _currentPhase.lightSatellites;
        
        yield return new WaitForSeconds(config.timeBeforeBossAppear);
        
        transform.position = config.bossPosition.position;
        
        warningFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(config.warningDuration);

        if (transform.position.x < _currentPhase.roomCenter.position.x)
        {
            FaceRight();
        }
        else
        {
            FaceLeft();
        }

        characterAnimator.SetInteger(AnimatorStatus, 3);
        config.bossAppearFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(1.083f);
        
        List<Animator> circles = new();
        List<Transform> projectiles = new(0);

        for (int i = 0; i < config.projectilesPerCircle.Length; i++)
        {
            if (i == 0)
            {
                yield return new WaitForSeconds(config.timeBeforeFirstCircle);
            }
            else
            {
                yield return new WaitForSeconds(config.timeBetweenCircles);
            }
            
            Animator circle = Instantiate(config.circlePrefab, transform.position + new Vector3(0.0f, 1.5f, 0.0f), Quaternion.identity);
            circles.Add(circle);
            _instantiatedObjects.Add(circle.gameObject);
            // The visual circle radius grows by distanceBetweenCircles per ring: with a spacing of
            // 2, ring 0 ends at 5.5 and ring 1 at 7.5, just outside the projectiles placed at 4.8
            // and 6.8.
            float finalCircleRadius = 5f + i * config.distanceBetweenCircles + 0.5f;
            
            MaterialPropertyBlock properties = new();
            Renderer rend = circle.GetComponentInChildren<Renderer>();
            // A DOTween virtual float animates the _Radius shader value from 0 to the final radius
            // over 0.3 s through a property block on the circle's renderer.
            DOVirtual.Float(0.0f, finalCircleRadius, 0.3f, val =>
            {
                rend.GetPropertyBlock(properties);
                properties.SetFloat("_Radius",
                    val);
                rend.SetPropertyBlock(properties);
            });
            
            config.circleAppearFeedbacks?.PlayFeedbacks();
        }
        
        yield return new WaitForSeconds(0.3f);
        
        Transform projectilesRoot = new GameObject("ProjectilesRoot(GBC)").transform;
        _instantiatedObjects.Add(projectilesRoot.gameObject);
        projectilesRoot.position = transform.position + new Vector3(0.0f, 1.5f, 0.0f);

        for (int i = 0; i < config.projectilesPerCircle.Length; i++)
        {
            float distanceFromCenter = 4.8f + i * config.distanceBetweenCircles;
            // Projectiles are evenly spaced around each ring from a random start angle; 8
            // projectiles give 45° steps.
            float angleBetweenProjectiles = 360f / config.projectilesPerCircle[i];
            float initAngle = UnityEngine.Random.Range(0f, 360f);
            int projectilesAmount = config.projectilesPerCircle[i];

            Transform projectilesParent = new GameObject("ProjectilesParent(GBC)").transform;
            _instantiatedObjects.Add(projectilesParent.gameObject);
            projectilesParent.SetParent(projectilesRoot);
            projectilesParent.localPosition = Vector3.zero;
            
            for (int j = 0; j < projectilesAmount; j++)
            {
                Quaternion rotation = Quaternion.AngleAxis(initAngle + angleBetweenProjectiles * j, Vector3.forward);
                Transform projectile = Instantiate(config.projectilePrefab, Vector3.zero, rotation, projectilesParent);
                _instantiatedObjects.Add(projectile.gameObject);
                // The local offset is the ring direction times the distance, so each projectile
                // sits on its ring around projectilesParent.
                projectile.localPosition = rotation * Vector3.right * distanceFromCenter;
                projectiles.Add(projectile);
            }
            
            // Even rings turn counter-clockwise and odd rings clockwise. The speed-based,
            // infinitely looping rotation begins after timeBeforeBallsMove.
            projectilesParent.DORotate(new Vector3(0, 0, i % 2 == 0 ? 360f : -360f), config.circleRotationSpeed, RotateMode.FastBeyond360)
                .SetSpeedBased(true)
                .SetEase(Ease.Linear)
                .SetDelay(config.timeBeforeBallsMove)
                .SetLoops(-1);
        }
        
        config.projectilesAppearFeedbacks?.PlayFeedbacks();
        
        characterAnimator.SetInteger(AnimatorStatus, 4);
        
        yield return new WaitForSeconds(0.917f);

        // Shuffled by GUID so explosions hop randomly across all rings instead of going ring by
        // ring.
        projectiles = projectiles.OrderBy(_ => Guid.NewGuid()).ToList();
        for (int i = 0; i < projectiles.Count; i++)
        {
            if (i == 0)
            {
                yield return new WaitForSeconds(config.timeBeforeFirstExplosion);
            }
            else
            {
                yield return new WaitForSeconds(config.timeBetweenExplosions);
            }
            
            projectiles[i].GetComponentInChildren<MMFeedbacks>()?.PlayFeedbacks();
            config.projectileExplosionFeedbacks?.PlayFeedbacks(projectiles[i].position);

            // The projectile's feedbacks get one frame to start before it is killed and destroyed.
            yield return null;
            
            // DOKill stops any tweens on the transform before it is destroyed.
            projectiles[i].DOKill();
            Destroy(projectiles[i].gameObject);
        }

        foreach (Animator circle in circles)
        {
            circle.SetTrigger(AnimatorEnd);
            Destroy(circle.gameObject, 3f);
        }
        
        // The remaining children of the root are the per-ring parents; killing their tweens stops
        // the endless rotations before they are destroyed.
        foreach (Transform child in projectilesRoot)
        {
            child.DOKill();
            Destroy(child.gameObject);
        }
        
        Destroy(projectilesRoot.gameObject);
        
        config.circlesDisappearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(config.timeBeforeBossDisappear);
        
        characterAnimator.SetInteger(AnimatorStatus, 0);
        config.projectilesAppearFeedbacks?.StopFeedbacks();
        config.bossAppearFeedbacks?.StopFeedbacks();
        config.bossDisappearFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(0.917f);
    }

    /// <summary>
    /// Places a ring of sword portals around the player that orbits them, then picks portals one at
    /// a time with a roulette highlight and fires a sword from each chosen one. The remaining
    /// portals spread out again after each pick.
    /// </summary>
    private IEnumerator SwordPortals()
    {
        _currentAttack = Attack.SwordPortals;
        // LateUpdate moves this parent onto the player every frame, so the whole ring follows
        // them.
        _portalsParent = new GameObject("PortalsParent(GBC)").transform;

        var config = PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic ? _currentPhase.swordPortalsMythic : _currentPhase.swordPortals;
        
        yield return new WaitForSeconds(config.timeBeforeBossAppear);

        transform.position = config.bossPositions.RandomElement().position;
        
        warningFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(config.warningDuration);

        if (transform.position.x < _currentPhase.roomCenter.position.x)
        {
            FaceRight();
        }
        else
        {
            FaceLeft();
        }
        
        characterAnimator.SetInteger(AnimatorStatus, 5);
        config.bossAppearFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(1.833f);
        
        List<QueenBossSwordPortal> portals = new();
        
        float angleBetweenPortals = 360f / config.portalAmount;
        float initAngle = UnityEngine.Random.Range(0f, 360f);
        
        for (int i = 0; i < config.portalAmount; i++)
        {
            Transform portalParent = new GameObject("PortalParent(GBC)").transform;
            _instantiatedObjects.Add(portalParent.gameObject);
            portalParent.SetParent(_portalsParent);
            portalParent.localPosition = Vector3.zero;
            // Each portal sits under its own parent rotated about the negative z axis. Placed
            // along local right and turned 180°, the portal points back toward the center.
            portalParent.localRotation = Quaternion.AngleAxis(initAngle + i * angleBetweenPortals, Vector3.back);
            QueenBossSwordPortal portal = Instantiate(config.portalPrefab, Vector3.zero, Quaternion.identity);
            _instantiatedObjects.Add(portal.gameObject);
            portal.transform.SetParent(portalParent);
            portal.transform.localPosition = Vector3.right * config.portalsDistanceFromKing;
            portal.transform.localRotation =  Quaternion.AngleAxis(180f, Vector3.forward);
            portals.Add(portal);
        }
        
        // Speed-based endless spin of the whole ring; -359.99° keeps the target short of a full
        // turn.
        _portalsParent.DOLocalRotate(new Vector3(0, 0, -359.99f), config.portalsRotationSpeed, RotateMode.FastBeyond360)
            .SetLoops(-1)
            .SetEase(Ease.Linear)
            .SetSpeedBased(true);
        
        config.portalsAppearFeedbacks?.PlayFeedbacks();

        Coroutine porClick = null;
        for (int i = 0; i < config.portalAmount; i++)
        {
            if (i == 0)
            {
                yield return new WaitForSeconds(config.timeBeforeFirstPortal);
            }
            else
            {
                yield return new WaitForSeconds(config.timeBetweenPortals);
            }
            
            int currentPortal = UnityEngine.Random.Range(0, portals.Count);
            int randomPortal = UnityEngine.Random.Range(0, portals.Count);
            
            // The highlight walks around the portals one step every frame plus 0.1 s and stops on
            // randomPortal after 4 laps, or 2 on Mythic. With 4 portals, a start of 1 and a target
            // of 2, j runs 1 to 18 and ends on 18 % 4 = 2.
            for (int j = currentPortal; j <= portals.Count * (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic? 2 : 4) + randomPortal; j++)
            {
                config.portalsHighLightFeedbacks?.PlayFeedbacks();
                portals[j % portals.Count].Animator.SetBool(AnimatorSelected, true);
                
                // Every step but the last turns its highlight off again, so the chosen portal
                // stays selected.
                if (j < portals.Count * (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic? 2 : 4) + randomPortal)
                {
                    yield return null;
                    portals[j % portals.Count].Animator.SetBool(AnimatorSelected, false);
                    yield return new WaitForSeconds(0.1f);
                }
            }
            
            portals[randomPortal].WarningParticles.SetActive(true);
            // The chosen portal attacks in its own coroutine while selection goes on; porClick
            // keeps only the latest one, so the wait below covers only the last portal.
            porClick = StartCoroutine(Portal(portals[randomPortal]));
            portals.RemoveAt(randomPortal);

            // The remaining portals tween over timeBetweenPortals to even spacing from the same
            // start angle.
            angleBetweenPortals = 360f / portals.Count;
            
            for (int j = 0; j < portals.Count; j++)
            {
                Vector3 angles = Quaternion.AngleAxis(initAngle + j * angleBetweenPortals, Vector3.back).eulerAngles;

                portals[j].transform.parent.DOLocalRotate(angles, config.timeBetweenPortals);
            }
        }

        yield return porClick;

        yield return new WaitForSeconds(config.timeBeforeBossDisappear);
        Destroy(_portalsParent.gameObject);
        characterAnimator.SetInteger(AnimatorStatus, 0);
        config.bossAppearFeedbacks?.StopFeedbacks();
        config.bossDisappearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.833f);
    }

    /// <summary>
    /// Detaches a chosen portal from the orbit so it stays where it was, then extends its sword,
    /// holds it and retracts it, with the collider on only while the sword is out.
    /// </summary>
    private IEnumerator Portal(QueenBossSwordPortal portal)
    {
        portal.transform.SetParent(null);
        yield return new WaitForSeconds(_currentPhase.swordPortals.timeBeforeSword);

        portal.ParticlesLeft.Play();
        portal.ParticlesRight.Play();
        portal.WarningParticles.SetActive(false);
        portal.Animator.SetTrigger(AnimatorAttack);

        yield return null;
        
        portal.WarningParticles.SetActive(true);
        // The sword slides along its local x to maxSwordDistance at swordSpeed units per second;
        // the coroutine waits for the tween to finish.
        TweenerCore<Vector3,Vector3,VectorOptions> tween = portal.Sword.DOLocalMoveX(_currentPhase.swordPortals.maxSwordDistance, _currentPhase.swordPortals.swordSpeed).SetEase(Ease.Linear).SetSpeedBased(true);
        portal.BoxCollider2D.enabled = true;
        _currentPhase.swordPortals.swordAppearFeedbacks?.PlayFeedbacks();
        yield return tween.WaitForCompletion();
        _currentPhase.swordPortals.swordTopFeedbacks?.PlayFeedbacks();
        _currentPhase.swordPortals.swordAppearFeedbacks?.StopFeedbacks();
        portal.ParticlesLeft.Stop();
        portal.ParticlesRight.Stop();
        
        yield return new WaitForSeconds(_currentPhase.swordPortals.timeBeforeRetreatSword);
        
        portal.ParticlesLeft.Play();
        portal.ParticlesRight.Play();

        tween = portal.Sword.DOLocalMoveX(0f, _currentPhase.swordPortals.swordSpeed)
            .SetEase(Ease.Linear)
            .SetSpeedBased(true)
            .OnComplete(delegate
            {
                // The collider is turned off only when the retract tween completes, so the sword
                // can still hit while it is pulling back.
                portal.BoxCollider2D.enabled = false;
            });
        _currentPhase.swordPortals.swordRetreatFeedbacks?.PlayFeedbacks();
        yield return tween.WaitForCompletion();
        _currentPhase.swordPortals.swordRetreatFeedbacks?.StopFeedbacks();
        portal.ParticlesLeft.Stop();
        portal.ParticlesRight.Stop();
        portal.Animator.SetTrigger(AnimatorEnd);
        Destroy(portal.gameObject, 0.8f);
    }

    /// <summary>
    /// Charges across the room onrushesAmount times, switching sides each time, and drops
    /// projectile pairs and light rings at evenly spaced marks as bossBody moves past them.
    /// </summary>
    private IEnumerator Onrushes()
    {
        _currentAttack = Attack.Onrushes;

        bool onLeft = UnityEngine.Random.value > 0.5f;

        for (int i = 0; i < _currentPhase.onrushes.onrushesAmount; i++)
        {
            if (i == 0)
            {
                yield return new WaitForSeconds(_currentPhase.onrushes.timeBeforeFirstOnrush);
            }
            else
            {
                yield return new WaitForSeconds(_currentPhase.onrushes.timeBetweenOnrushes);
            }
            
            // Height is picked at random between the top and bottom limits, and the laser is moved
            // to the same y.
            transform.position = Vector3.Lerp(_currentPhase.onrushes.bossPositionTopLimit.position, _currentPhase.onrushes.bossPositionBottomLimit.position, UnityEngine.Random.value);
            Vector3 laserPos = _currentPhase.onrushes.laser.position;
            laserPos.y = transform.position.y;
            _currentPhase.onrushes.laser.position = laserPos;
            
            if (onLeft)
            {
                FaceRight();
            }
            else
            {
                FaceLeft();
            }
            
            characterAnimator.SetTrigger(AnimatorOnrush);

            _currentPhase.onrushes.onrushFeedbacks?.PlayFeedbacks();
            
            float stopTime = Time.time + 1.5f;
            float xGap = Vector2.Distance(_currentPhase.onrushes.projectilesLeftLimit.position, _currentPhase.onrushes.projectilesRightLimit.position);
            // Spacing is the limit gap divided by a rounded random count. A gap of 20 with 4
            // projectiles gives 5, so the marks fall at 2.5, 7.5, 12.5 and 17.5 from the starting
            // side.
            float distanceBetweenProjectiles = xGap / Mathf.RoundToInt(UnityEngine.Random.Range(_currentPhase.onrushes.projectilesAmount.x, _currentPhase.onrushes.projectilesAmount.y));
            float distanceBetweenLightRings = xGap / Mathf.RoundToInt(UnityEngine.Random.Range(_currentPhase.onrushes.lightRingsAmount.x, _currentPhase.onrushes.lightRingsAmount.y));
            float nextProjectileDistance = distanceBetweenProjectiles / 2f;
            float nextRingDistance = distanceBetweenLightRings / 2f;
            
            yield return null;

            while (Time.time <= stopTime)
            {
                yield return null;
                
                if (_currentPhase.onrushes.enableProjectiles)
                {
                    // Distance is measured from the side the charge starts on, left limit when
                    // onLeft and right limit otherwise, and compared to the next mark. At most one
                    // mark can fire per frame.
                    if ((onLeft ? _currentPhase.onrushes.bossBody.position.x - _currentPhase.onrushes.projectilesLeftLimit.position.x : _currentPhase.onrushes.projectilesRightLimit.position.x - _currentPhase.onrushes.bossBody.position.x) >= nextProjectileDistance)
                    {
                        Vector3 projectilePosition = onLeft
                            ? new Vector3(_currentPhase.onrushes.projectilesLeftLimit.position.x + nextProjectileDistance, _currentPhase.onrushes.bossBody.position.y) 
                            : new Vector3(_currentPhase.onrushes.projectilesRightLimit.position.x - nextProjectileDistance, _currentPhase.onrushes.bossBody.position.y);
                        
                        Animator projectileUp = Instantiate(_currentPhase.onrushes.projectilePrefab, projectilePosition, Quaternion.identity);
                        _instantiatedObjects.Add(projectileUp.gameObject);
                        Animator projectileDown = Instantiate(_currentPhase.onrushes.projectilePrefab, projectilePosition, Quaternion.identity);
                        _instantiatedObjects.Add(projectileDown.gameObject);
                        
                        // One projectile of each pair moves up to the top corner's y and the other
                        // down to the bottom corner's y, and each plays End when it arrives.
                        projectileUp.transform.DOMoveY(_currentPhase.topLeftCorner.position.y, _currentPhase.onrushes.projectilesSpeed)
                            .SetSpeedBased(true)
                            .SetEase(Ease.Linear)
                            .OnComplete(() => projectileUp.SetTrigger(AnimatorEnd));
                        projectileDown.transform.DOMoveY(_currentPhase.botLeftCorner.position.y, _currentPhase.onrushes.projectilesSpeed)
                            .SetSpeedBased(true)
                            .SetEase(Ease.Linear)
                            .OnComplete(() => projectileDown.SetTrigger(AnimatorEnd));
                        
                        nextProjectileDistance += distanceBetweenProjectiles;
                        _currentPhase.onrushes.projectileFeedbacks?.PlayFeedbacks();
                    }
                }
                
                if (_currentPhase.onrushes.enableLightRings)
                {
                    if ((onLeft ? _currentPhase.onrushes.bossBody.position.x - _currentPhase.onrushes.projectilesLeftLimit.position.x : _currentPhase.onrushes.projectilesRightLimit.position.x - _currentPhase.onrushes.bossBody.position.x) >= nextRingDistance)
                    {
                        Vector3 ringPosition = onLeft
                            ? new Vector3(_currentPhase.onrushes.projectilesLeftLimit.position.x + nextRingDistance, _currentPhase.onrushes.bossBody.position.y) 
                            : new Vector3(_currentPhase.onrushes.projectilesRightLimit.position.x - nextRingDistance, _currentPhase.onrushes.bossBody.position.y);
                        
                        Animator ring = Instantiate(_currentPhase.onrushes.lightRingPrefab, ringPosition, Quaternion.identity);
                        _instantiatedObjects.Add(ring.gameObject);
                        // Each light ring explodes one second after it is spawned.
                        DOVirtual.DelayedCall(1f, () => ring.SetTrigger(AnimatorExplosion));
                        
                        nextRingDistance += distanceBetweenLightRings;
                        _currentPhase.onrushes.lightRingFeedbacks?.PlayFeedbacks();
                    }
                }
            }

            // Alternates the charge direction for the next onrush.
            onLeft = !onLeft;
        }
    }

    /// <summary>
    /// Mythic onrush: each charge starts from a random spot around the top limit, within ±15 x and
    /// ±10 y, tilted by up to ±45°, and fires projectile pairs perpendicular to the tilt. Only the
    /// first charge waits; later ones follow a single frame apart.
    /// </summary>
    private IEnumerator OnrushesMythic()
    {
        bool onLeft = UnityEngine.Random.value > 0.5f;

        for (int i = 0; i < _currentPhase.onrushesMythic.onrushesAmount; i++)
        {
            if (i == 0)
            {
                yield return new WaitForSeconds(_currentPhase.onrushesMythic.timeBeforeFirstOnrush);
            }
            else
            {
                yield return null;
            }

            float angle = UnityEngine.Random.Range(-45f, 45f);
            Vector2 pos = new Vector2(_currentPhase.onrushesMythic.bossPositionTopLimit.position.x + UnityEngine.Random.Range(-15f, 15f), _currentPhase.onrushesMythic.bossPositionTopLimit.position.y + UnityEngine.Random.Range(-10f, 10f));
            transform.position = pos;
            transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
            // The laser takes the boss's position and tilt, so its line matches the charge path.
            _currentPhase.onrushesMythic.laser.position = transform.position;
            _currentPhase.onrushesMythic.laser.rotation = Quaternion.AngleAxis(angle, Vector3.forward);

            if (onLeft)
            {
                FaceRight();
            }
            else
            {
                FaceLeft();
            }
            
            characterAnimator.SetTrigger(AnimatorOnrush);
            _currentPhase.onrushesMythic.onrushFeedbacks?.PlayFeedbacks();
            float stopTime = Time.time + 1.5f;
            float xGap = Vector2.Distance(_currentPhase.onrushesMythic.projectilesLeftLimit.position, _currentPhase.onrushesMythic.projectilesRightLimit.position);
            float distanceBetweenProjectiles = xGap / Mathf.RoundToInt(UnityEngine.Random.Range(_currentPhase.onrushesMythic.projectilesAmount.x, _currentPhase.onrushesMythic.projectilesAmount.y));
            float nextProjectileDistance = distanceBetweenProjectiles / 2f;
            
            yield return null;

            while (Time.time <= stopTime)
            {
                yield return null;
                
                if (_currentPhase.onrushesMythic.enableProjectiles)
                {
                    // Spacing is still measured along x only, even on a tilted path.
                    if ((onLeft ? _currentPhase.onrushesMythic.bossBody.position.x - _currentPhase.onrushesMythic.projectilesLeftLimit.position.x : _currentPhase.onrushesMythic.projectilesRightLimit.position.x - _currentPhase.onrushesMythic.bossBody.position.x) >= nextProjectileDistance)
                    {
                        Vector3 projectilePosition = onLeft
                            ? new Vector3(_currentPhase.onrushesMythic.projectilesLeftLimit.position.x + nextProjectileDistance, _currentPhase.onrushesMythic.bossBody.position.y) 
                            : new Vector3(_currentPhase.onrushesMythic.projectilesRightLimit.position.x - nextProjectileDistance, _currentPhase.onrushesMythic.bossBody.position.y);
                        
                        Animator projectileUp = Instantiate(_currentPhase.onrushesMythic.projectilePrefab, projectilePosition, Quaternion.identity);
                        _instantiatedObjects.Add(projectileUp.gameObject);
                        Animator projectileDown = Instantiate(_currentPhase.onrushesMythic.projectilePrefab, projectilePosition, Quaternion.identity);
                        _instantiatedObjects.Add(projectileDown.gameObject);
                        
                        // The pair moves 50 units each way along the tilt plus 90°, which is the
                        // perpendicular, at 1.5 times projectilesSpeed.
                        projectileUp.transform.DOMove(projectilePosition + 50f * (Quaternion.AngleAxis(angle + 90, Vector3.forward) * Vector3.right), _currentPhase.onrushesMythic.projectilesSpeed * 1.5f)
                            .SetSpeedBased(true)
                            .SetEase(Ease.Linear)
                            .OnComplete(() => projectileUp.SetTrigger(AnimatorEnd));
                        projectileDown.transform.DOMove(projectilePosition - 50f *  (Quaternion.AngleAxis(angle + 90, Vector3.forward) * Vector3.right), _currentPhase.onrushesMythic.projectilesSpeed * 1.5f)
                            .SetSpeedBased(true)
                            .SetEase(Ease.Linear)
                            .OnComplete(() => projectileDown.SetTrigger(AnimatorEnd));
                        
                        nextProjectileDistance += distanceBetweenProjectiles;
                        _currentPhase.onrushesMythic.projectileFeedbacks?.PlayFeedbacks();
                    }
                }
            }

            onLeft = !onLeft;
        }

        // Removes the tilt so later attacks start upright.
        transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Appears next to the player before each strike and cycles three melee animations, optionally
    /// running LightRings alongside until the last strike.
    /// </summary>
    private IEnumerator MeleeAttacks()
    {
        _currentAttack = Attack.MeleeAttacks;

        MeleeAttacksConfig config = _currentPhase.meleeAttacks;

        
        Coroutine lightRingCoroutine = null;
        if (config.enableLightRings) lightRingCoroutine = StartCoroutine(LightRings());
        
        for (int i = 0; i < config.attacksAmount; i++)
        {
            if (i == 0)
            {
                yield return new WaitForSeconds(config.timeBeforeFirstAttack);
            }
            else
            {
                yield return new WaitForSeconds(config.timeBetweenAttacks);
            }
            Vector3 position;
            // Near a wall the boss appears on the open side. With distanceFromKing 3, a player 4
            // units from the left corner is under 5, so the boss appears 3 units to their right;
            // away from walls the side is random.
            if(KingVariables._theKing.transform.position.x - _currentPhase.botLeftCorner.position.x < 2 + config.distanceFromKing)
            {
                position = KingVariables._theKing.transform.position + new Vector3(config.distanceFromKing, 0f);
            } else if(_currentPhase.botRightCorner.position.x - KingVariables._theKing.transform.position.x < 2 + config.distanceFromKing)
            {
                position = KingVariables._theKing.transform.position + new Vector3(-config.distanceFromKing, 0f);
            } else
            {
                position = KingVariables._theKing.transform.position + (UnityEngine.Random.value > 0.5 ? new Vector3(-config.distanceFromKing, 0f) : new Vector3(config.distanceFromKing, 0f));
            }
            transform.position = position;
            
            warningFeedbacks?.PlayFeedbacks();
            
            yield return new WaitForSeconds(config.warningDuration);

            FacePlayer();
            
            characterAnimator.SetInteger(AnimatorStatus, 6);
            // The first strike only plays feedbacks. Later strikes cycle i % 3, so i = 1, 2, 3, 4
            // fire attacks 2, 3, 1, 2.
            if (i == 0)
            {
                config.attack1Feedbacks?.PlayFeedbacks();
            }
            else
            {
                switch (i % 3)
                {
                    case 0: 
                        characterAnimator.SetTrigger(AnimatorAttack1);
                        config.attack1Feedbacks?.PlayFeedbacks();
                        break;
                    case 1:
                        characterAnimator.SetTrigger(AnimatorAttack2);
                        config.attack2Feedbacks?.PlayFeedbacks();
                        break;
                    case 2:
                        characterAnimator.SetTrigger(AnimatorAttack3);
                        config.attack3Feedbacks?.PlayFeedbacks();
                        break;
                }
            }
            
            yield return new WaitForSeconds(1.167f);
        }

        // Stops the ring spawner at once; LightRings would also end on its own once the state or
        // attack changes.
        if (lightRingCoroutine != null) StopCoroutine(lightRingCoroutine);
        
        characterAnimator.SetInteger(AnimatorStatus, 0);

        yield return new WaitForSeconds(1f);
    }

    /// <summary>
    /// Spawns a light ring every timeBetweenRings at a random ring position more than 7 units from
    /// the boss. It stops when the boss leaves the melee attack or the component is disabled, and
    /// the check runs only after each wait.
    /// </summary>
    private IEnumerator LightRings()
    {
        bool firstRing = true;
        
        while (isActiveAndEnabled && _currentState == State.Attack && _currentAttack == Attack.MeleeAttacks)
        {
            if (firstRing)
            {
                firstRing = false;
                yield return new WaitForSeconds(_currentPhase.meleeAttacks.timeBeforeFirstRing);
            }
            else
            {
                yield return new WaitForSeconds(_currentPhase.meleeAttacks.timeBetweenRings);
            }
            
            Transform[] ringTargetPositions = _currentPhase.meleeAttacks.lightRingPositions
                .Where(lr => Vector2.Distance(lr.position, transform.position) > 7f)
                .OrderBy(_ => Guid.NewGuid())
                .ToArray();
            
            // Uses the onrush light ring prefab, with a delay from the melee config before it
            // explodes.
            Animator ring = Instantiate(_currentPhase.onrushes.lightRingPrefab, ringTargetPositions[0].position, Quaternion.identity);
            _instantiatedObjects.Add(ring.gameObject);
            DOVirtual.DelayedCall(_currentPhase.meleeAttacks.ringExplosionDelay, () => ring.SetTrigger(AnimatorExplosion));
            _currentPhase.meleeAttacks.lightRingFeedbacks?.PlayFeedbacks();
        }
    }

    /// <summary>
    /// Final defeat: makes the player fully invulnerable, removes the light zone and every spawned
    /// object and healing shard, hides and freezes the player, saves progress, then plays the
    /// ending video for the scene type.
    /// </summary>
    private IEnumerator Death()
    {
        _currentState = State.Death;

        KingVariables._health.TotalInvulnerable = true;

        // One frame passes after making the player invulnerable, so nothing left over from the
        // fight can hurt them.
        yield return null;  

        deathFeedbacks.PlayFeedbacks();
        characterAnimator.SetTrigger(FlashWhite);
        
        yield return new WaitForSeconds(0.25f);
        
        Destroy(_currentPhase.lightDead.lightZone.gameObject);
        // Destroyed entries are skipped because the list is only pruned between states.
        foreach (GameObject instantiatedObject in _instantiatedObjects.Where(obj => obj != null))
        {
            Destroy(instantiatedObject);
        }

        // Destroy is given the component, so only the HealingShardItem scripts are removed,
        // including those on inactive objects.
        foreach (var healingShardItem in FindObjectsOfType<HealingShardItem>(true))
            Destroy(healingShardItem);
        enemyBody.SetActive(false);
        KingVariables._Character.MovementState.ChangeState(CharacterStates.MovementStates.Idle);
        FreezeKingScript.FreezeKingStatic();
        KingVariables._kingAnimator.SetBool(KingAnimatorHide, true);
        KingVariables._minion.gameObject.SetActive(false);

        SaveThrone();
        // Outside boss rush the story video plays; in boss rush the other video plays and
        // BossRushManager is told the boss was defeated, with a 5 s value.
        if (!LevelManager.Instance.IsBossRushScene)
        {
            beforeDeadAnime.Play();
        }
        else
        {
            FreezeKingScript.FreezeKingStatic();
            afterDeadAnime.Play();
            BossRushManager.Instance.BossDefeated(5f);
        }
    }
    
    /// <summary>
    /// Public entry that starts the death animation and, 3 s later, the after-combat Fungus Init
    /// block.
    /// </summary>
    public void animeDeath()
    {
        StartCoroutine(deathAnime());
    }

    private IEnumerator deathAnime()
    {
        characterAnimator.SetTrigger(AnimatorDeath);
        yield return new WaitForSeconds(3f);
        _afterCombatFlowchart.ExecuteBlock("Init");
    }

    /// <summary>
    /// Transition into phase index 1: hides and freezes the player, moves them down and then up
    /// with gravity off while the boss animation plays, restores them, and waits until they land.
    /// It then recenters the light zone and ends the invulnerability OnEnemyDeath set.
    /// </summary>
    private IEnumerator Interphase1()
    {
        KingVariables._Character.MovementState.ChangeState(CharacterStates.MovementStates.Idle);
        FreezeKingScript.FreezeKingStatic();
        KingVariables._kingAnimator.SetBool(KingAnimatorHide, true);
        
        yield return null;
        KingVariables._theKing.transform.position = kingDownSpawn.position;
        characterAnimator.SetTrigger(AnimatorInterphase1);
        yield return new WaitForSeconds(2.6f);
        FreezeKingScript.GravityOffStatic();
        KingVariables._theKing.transform.position = kingUpSpawn.position;
        yield return new WaitForSeconds(7.72f);
        KingVariables._kingAnimator.SetBool(KingAnimatorHide, false);
        FreezeKingScript.GravityOnStatic();
        yield return null;
        // A frame passes after gravity comes back before the grounded check, so the state is
        // polled only after gravity has been restored.
        yield return new WaitUntil(() => KingVariables._corgiController.State.IsGrounded);
        // The light zone moves to phase 1's room center, so LightDead in this phase covers the new
        // room.
        Vector3 pos = _currentPhase.lightDead.lightZone.transform.position;
        pos.x = phases[1].roomCenter.position.x;
        pos.y = phases[1].roomCenter.position.y;
        _currentPhase.lightDead.lightZone.transform.position = pos;
        health.Invulnerable = false;
        FreezeKingScript.UnFreezeKingStatic();
        // Unfreeze is called again a frame later.
        yield return null;
        FreezeKingScript.UnFreezeKingStatic();
    }

    /// <summary>
    /// Transition into phase index 2: collapses the platforms one at a time, nearest to the player
    /// first, until the player falls below kingUpMinYPosition. The player is then moved down with
    /// combat stance changes and sleep blocked while the camera and fall animations play.
    /// </summary>
    private IEnumerator Interphase2()
    {
        health.Invulnerable = true;
        characterAnimator.SetTrigger(AnimatorInterphase2);
        characterAnimator.SetInteger(AnimatorStatus, 5);
        _currentPhase.swordPortals.bossAppearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(1.8f);
        
        List<Transform> platforms = new(){leftPlatform, rightPlatform, botLeftPlatform, botRightPlatform};
        
        for (int i = 0; i < 4; i++)
        {
            // Each pass picks the remaining platform closest to the player at that moment, so the
            // order follows where they stand.
            Transform target = platforms.OrderBy(p => Vector2.Distance(p.position, KingVariables._theKing.transform.position)).First();
            platforms.Remove(target);

            if (target == leftPlatform)
            {
                platformsAnimator.SetTrigger(PlatformsAnimatorLeft);
            }
            else if (target == rightPlatform)
            {
                platformsAnimator.SetTrigger(PlatformsAnimatorRight);
            }
            else if (target == botLeftPlatform)
            {
                platformsAnimator.SetTrigger(PlatformsAnimatorBotLeft);
            }
            else if (target == botRightPlatform)
            {
                platformsAnimator.SetTrigger(PlatformsAnimatorBotRight);
            }
            
            yield return new WaitForSeconds(1.567f);
            
            // Stops collapsing platforms as soon as the player has dropped below the threshold.
            if (KingVariables._theKing.transform.position.y <= kingUpMinYPosition.position.y)
            {
                break;
            }
            
            yield return new WaitForSeconds(timeBetweenDestroyPlatforms);
        }
        
        characterAnimator.SetInteger(AnimatorStatus, 0);
        _currentPhase.swordPortals.bossAppearFeedbacks?.StopFeedbacks();
        _currentPhase.swordPortals.bossDisappearFeedbacks?.PlayFeedbacks();
        
        // With all platforms gone, this waits until the player has fallen below the threshold.
        yield return new WaitUntil(() => KingVariables._theKing.transform.position.y <= kingUpMinYPosition.position.y);
        
        FreezeKingScript.FreezeKingStatic();
        Vector3 pos = kingDownSpawn.position;
        KingVariables._theKing.transform.position = pos;
        KingVariables._skillController.canToNoCombatStance = false;
        KingVariables._skillController.canSleep = false;
        KingVariables._Character.Face(Character.FacingDirections.Right);
        characterAnimator.SetTrigger(AnimatorCameraDown);
        yield return new WaitForSeconds(3f);
        characterAnimator.SetTrigger(AnimatorInterphase2Fall);
        yield return new WaitForSeconds(11.5f);
        health.Invulnerable = false;
        // Recenters the light zone on phase 0's room center, which is the room the fight continues
        // in.
        pos = _currentPhase.lightDead.lightZone.transform.position;
        pos.x = phases[0].roomCenter.position.x;
        pos.y = phases[0].roomCenter.position.y;
        _currentPhase.lightDead.lightZone.transform.position = pos;
        health.Invulnerable = false;
        FreezeKingScript.UnFreezeKingStatic();
        KingVariables._skillController.canToNoCombatStance = true;
        KingVariables._skillController.canSleep = true;
    }

    /// <summary>
    /// After 5.08 s, pushes the player away from phase 2's room center with a 10-unit force each
    /// frame until they touch the wall on that side.
    /// </summary>
    private IEnumerator Repulse()
    {
        yield return new WaitForSeconds(5.08f);
        Vector2 repulseForce = Vector2.right * 10f;

        if (KingVariables._theKing.transform.position.x > phases[2].roomCenter.position.x)
        {
            repulseForce.x = Mathf.Abs(repulseForce.x);
            while (!KingVariables._corgiController.State.IsCollidingRight)
            {
                KingVariables._corgiController.SetForce(repulseForce);
                yield return null;
            }
        }
        else
        {
            repulseForce.x = -Mathf.Abs(repulseForce.x);
            while (!KingVariables._corgiController.State.IsCollidingLeft)
            {
                KingVariables._corgiController.SetForce(repulseForce);
                yield return null;
            }
        }
    }

    /// <summary>
    /// Saves a checkpoint at the fixed throne entry 18 with the player at full health and their
    /// current healing loads and arrows, marks the boss as beaten, and writes the save.
    /// </summary>
    void SaveThrone()
    {
        UnityEngine.Object.FindObjectOfType<GUIManager>()?.SaveMap();
        KingVariables._skillController.SavePoint();
        StartCoroutine(PersistentSingleton<GameManager>.Instance.ActivateGameLogo());
        // The saved health is the player's maximum, so they reload fully healed.
        if(KingVariables._theKing != null)ESAsync.Save("currentHealth", KingVariables._theKing.GetComponent<Health>().MaximumHealth);

        KingThrone throne = PersistentSingleton<GameManager>.Instance.thrones[18];
        throne.available = true;
        PersistentSingleton<GameManager>.Instance.ThroneFrom = throne;
        ESAsync.Save("ActualSceneName", throne.sceneName);
        ESAsync.Save("ActualSceneEntryPoint", throne.entryPointIndex);
        ESAsync.Save("nTexture", 18);
        ESAsync.Save("nGems", KingVariables._characterHealing.CurrentHealingLoads);
        ESAsync.Save("nArrows", KingVariables._bowController.ShotAmount);
        ESAsync.Save("Throne." + throne.sceneName + ".PalaceThrone", true);
        ESAsync.Save("Throne.Discovered." + throne.sceneName, true);
        ESAsync.DeleteKey("ActualMiniThronePath");
        ESAsync.Save("LastThroneScene", throne.sceneName);
        ESAsync.Save("QueenBossDeath", true);
        ESAsync.SaveGame();
    }

    /// <summary>
    /// Plays the hurt trigger on every hit except once Death has begun.
    /// </summary>
    protected override void OnEnemyHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration, float invincibilityDuration)
    {
        base.OnEnemyHitDamage(receiver, instigator, damage, flickerDuration, invincibilityDuration);
        if (_currentState == State.Death) return;
        characterAnimator.SetTrigger(AnimatorHurt);
    }

    /// <summary>
    /// Called when the boss's health runs out. With a further phase, health is refilled from that
    /// phase, the boss is revived and made invulnerable, and the switch flag is raised; the
    /// interphase then clears the invulnerability.
    /// </summary>
    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
        // The switch only takes effect after the running attack coroutine finishes, when
        // StatesLoop next calls NextState.
        if (_currentPhaseIndex < phases.Length - 1)
        {
            QueenBossConfig nextPhase = phases[_currentPhaseIndex + 1];
            if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                health.InitialHealth = nextPhase.bossRushHealth;
                health.MaximumHealth = nextPhase.bossRushHealth;
                health.CurrentHealth = nextPhase.bossRushHealth;
                health.BaseHealth = nextPhase.bossRushHealth;
                health.DamagepopupMinimumHealth = nextPhase.bossRushHealth;
            }
            else
            switch (PersistentSingleton<GameManager>.Instance._difficulty)
            {
                case Difficulty.Easy:
                    health.InitialHealth = nextPhase.easyHealth;
                    health.MaximumHealth = nextPhase.easyHealth;
                    health.CurrentHealth = nextPhase.easyHealth;
                    health.BaseHealth = nextPhase.easyHealth;
                    health.DamagepopupMinimumHealth = nextPhase.easyHealth;
                    break;
                case Difficulty.Normal:
                    health.InitialHealth = nextPhase.normalHealth;
                    health.MaximumHealth = nextPhase.normalHealth;
                    health.CurrentHealth = nextPhase.normalHealth;
                    health.BaseHealth = nextPhase.normalHealth;
                    health.DamagepopupMinimumHealth = nextPhase.normalHealth;
                    break;
                case Difficulty.Hard:
                    health.InitialHealth = nextPhase.hardHealth;
                    health.MaximumHealth = nextPhase.hardHealth;
                    health.CurrentHealth = nextPhase.hardHealth;
                    health.BaseHealth = nextPhase.hardHealth;
                    health.DamagepopupMinimumHealth = nextPhase.hardHealth;
                    break;
            }
            health.Revive();
            health.Invulnerable = true;
            _switchNextPhase = true;
            return;
        }

        // The last phase stops every coroutine, including StatesLoop and any attack in progress,
        // before starting Death.
        StopAllCoroutines();
        StartCoroutine(Death());
    }

    /// <summary>
    /// Flips enemyBody by the sign of its x scale, keeping the size, so the boss faces the player's
    /// side.
    /// </summary>
    public void FacePlayer()
    {
        Vector3 newScale = enemyBody.transform.localScale;

        if (transform.position.x < KingVariables._theKing.transform.position.x)
        {
            newScale.x = Mathf.Abs(newScale.x);
        }
        else
        {
            newScale.x = -Mathf.Abs(newScale.x);
        }

        enemyBody.transform.localScale = newScale;
    }
    
    /// <summary>
    /// Forces a positive x scale to face right; FaceLeft below forces a negative one.
    /// </summary>
    public void FaceRight()
    {
        Vector3 newScale = enemyBody.transform.localScale;
        newScale.x = Mathf.Abs(newScale.x);
        enemyBody.transform.localScale = newScale;
    }
    
    public void FaceLeft()
    {
        Vector3 newScale = enemyBody.transform.localScale;
        newScale.x = -Mathf.Abs(newScale.x);
        enemyBody.transform.localScale = newScale;
    }
}
