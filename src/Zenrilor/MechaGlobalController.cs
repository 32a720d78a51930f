/*
 * Runs a two-boss fight whose phases follow one shared core health pool. The king fights first,
 * the queen takes over below 66 percent, the two alternate below 33 percent, and the death
 * sequence runs at zero. Start sets core health from difficulty, and OnEnable runs the intro,
 * which launches the core's waypoint loop and the boss repositioning loop. Update polls the health
 * ratio and starts transition coroutines, each of which shields the core and waits for
 * `_waitingToPhase` to be cleared through WaitingToPhase and for any boss move to finish. Boolean
 * fields pass hand-offs between these long-running coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;

public class MechaGlobalController : MonoBehaviour
{
    public static MechaGlobalController Instance;
    
    /// <summary>
    /// Used only on Mythic boss difficulty: Start writes it into the GameManager's enemy damage
    /// multiplier and OnDestroy puts that multiplier back to 1.
    /// </summary>
    [SerializeField] private int mythicDamageMultiplier = 2;

    [SerializeField] private Animator animator;

    [SerializeField] private MechaKingController mechaKingController;
    [SerializeField] private MechaQueenController mechaQueenController;
    
    /// <summary>
    /// Scene points for the core path, the core start position, the horizontal thresholds and end
    /// positions for boss movement, and the background boss positions.
    /// </summary>
    [SerializeField] private MechaReferences references;

    [SerializeField] private Transform mechaKingLeftParent;
    [SerializeField] private Transform mechaKingRightParent;
    [SerializeField] private Transform mechaQueenLeftParent;
    [SerializeField] private Transform mechaQueenRightParent;
    
    
    /// <summary>
    /// Core health per difficulty. bossRushHealth is applied whenever boss difficulty is Mythic,
    /// whatever the normal difficulty is.
    /// </summary>
    [Header("Health Settings")]
    
    [SerializeField] private int easyHealth;
    [SerializeField] private int normalHealth;
    [SerializeField] private int hardHealth;
    [SerializeField] private int bossRushHealth;
    
    [Space(20)]
    [SerializeField, BoxGroup("CoreRefs")] private GameObject coreParent;
    /// <summary>
    /// The single health pool for the whole fight: Update turns its ratio into phase changes and
    /// KingDeath turns it into a reported percentage.
    /// </summary>
    [SerializeField, BoxGroup("CoreRefs")] private Health coreHealth;
    [SerializeField, BoxGroup("CoreRefs")] private CircleCollider2D coreHealthCollider;
    [SerializeField, BoxGroup("CoreRefs")] private ParticleSetDualTarget vanishParticlesKing;
    [SerializeField, BoxGroup("CoreRefs")] private ParticleSetDualTarget summonParticlesKing;
    [SerializeField, BoxGroup("CoreRefs")] private ParticleSetDualTarget vanishParticlesQueen;
    [SerializeField, BoxGroup("CoreRefs")] private ParticleSetDualTarget summonParticlesQueen;
    [SerializeField, BoxGroup("CoreRefs")] private Transform coreScaler;
    /// <summary>
    /// Easing for every core move, both between waypoints and back to the start position when a
    /// transition shields the core.
    /// </summary>
    [SerializeField, BoxGroup("CoreRefs")] private AnimationCurve curveCoreMove = new()
    {
        keys = new[]
        {
            new Keyframe(0, 0),
            new Keyframe(1, 1)
        }
    };
    
    /// <summary>
    /// Used both as the tween duration and as the first wait, so each waypoint costs
    /// timeBetweenPoints plus timeWaitingOnPoints: with the defaults, 1.5 + 8.5 = 10 seconds per
    /// point.
    /// </summary>
    [SerializeField, BoxGroup("CoreConfig")] private float timeBetweenPoints = 1.5f;
    [SerializeField, BoxGroup("CoreConfig")] private float timeWaitingOnPoints = 8.5f;
    /// <summary>
    /// Delay each time MoveCoreCoroutine starts (after the intro and after every transition) before
    /// the core makes its first move.
    /// </summary>
    [SerializeField, BoxGroup("CoreConfig")] private float timeBeforeFirstMoveCore = 5f;
    
    /// <summary>
    /// Duration of a last-phase boss move to the front (local zero) or back to the left background,
    /// also used in the death sequence.
    /// </summary>
    [SerializeField] private float timeToGoInFront = 3f;
    /// <summary>
    /// Length of the middle part of each last-phase turn: the supporting boss slides to the right
    /// background over this time, after which the turn asks to hand over.
    /// </summary>
    [SerializeField] private float timeSwapBosses = 15f;
    
    /// <summary>
    /// Duration of each horizontal boss move; the loop also waits exactly this long before clearing
    /// _movingMecha.
    /// </summary>
    [SerializeField] private float timeToChangePosition = 1.5f;
    /// <summary>
    /// Pause after each move, and the polling interval while movement is disabled.
    /// </summary>
    [SerializeField] private float changePositionCooldown = 4.5f;
    
    [SerializeField] private AnimationCurve curveBossGoToFrontAndBackground = new()
    {
        keys = new[]
        {
            new Keyframe(0, 0),
            new Keyframe(1, 1)
        }
    };
    
    [SerializeField] private AnimationCurve curveBossGoToSideBackground = new()
    {
        keys = new[]
        {
            new Keyframe(0, 0),
            new Keyframe(1, 1)
        }
    };
    
    /// <summary>
    /// Pointed at KingVariables._theKing's transform in Start.
    /// </summary>
    [SerializeField] private MMFollowTarget lookAt;

    private Tween _coreMoveTween;
    private bool _coreActive;
    /// <summary>
    /// Handle kept so transitions can stop the core loop; reassigned every time the loop is
    /// restarted.
    /// </summary>
    private Coroutine _coreCoroutine;
    
    /// <summary>
    /// Hand-off flag: a transition or last-phase turn sets it and then waits until it is cleared
    /// through WaitingToPhase before swapping bosses.
    /// </summary>
    private bool _waitingToPhase;
    /// <summary>
    /// Set by a last-phase turn once it sees Phases.Dead; TransitionToDeath waits on it, so the
    /// death sequence only continues after the current turn ends.
    /// </summary>
    private bool _waitingToDeath;
    
    private Coroutine _supportCoroutine;

    /// <summary>
    /// True while a horizontal move is in progress; transitions wait for false so a boss is never
    /// swapped mid-move.
    /// </summary>
    private bool _movingMecha;
    /// <summary>
    /// Gate for MoveMechasCoroutine; cleared when a transition starts and set again once the next
    /// boss is attacking.
    /// </summary>
    private bool _canMoveMecha;

    /// <summary>
    /// Picks which boss the movement loop moves and which one TransitionToDeath sends to the
    /// background.
    /// </summary>
    private bool _lastBossKing = true;
    
    /// <summary>
    /// Starts as KingPhase, the first enum value.
    /// </summary>
    private Phases _currentPhase;
    
    private MechaFightState _fightCurrentState;

    public enum MechaFightState
    {
        MechaKingAttacking,
        MechaQueenAttacking,
    }
    
    public enum Phases
    {
        KingPhase,
        QueenPhase,
        LastPhase,
        Dead
    }
    
    #region AnimatorHash

    private static readonly int IntroStart = Animator.StringToHash("IntroStart");
    private static readonly int KingAppear = Animator.StringToHash("KingAppear");
    private static readonly int KingVanish = Animator.StringToHash("KingVanish");
    private static readonly int QueenAppear = Animator.StringToHash("QueenAppear");
    private static readonly int QueenVanish = Animator.StringToHash("QueenVanish");
    private static readonly int BossChange = Animator.StringToHash("BossChange");
    private static readonly int QueenArms = Animator.StringToHash("QueenArms");
    private static readonly int LastFase = Animator.StringToHash("LastFase");
    private static readonly int CoreShield = Animator.StringToHash("CoreShield");
    private static readonly int Death = Animator.StringToHash("Death");

    #endregion

    public Coroutine SupportCoroutine
    {
        get => _supportCoroutine;
        set => _supportCoroutine = value;
    }

    /// <summary>
    /// The setter is the only path in this class that can clear _waitingToPhase, which releases
    /// every coroutine waiting on it.
    /// </summary>
    public bool WaitingToPhase
    {
        get => _waitingToPhase;
        set => _waitingToPhase = value;
    }

    public MechaKingController MechaKingController
    {
        get => mechaKingController;
        set => mechaKingController = value;
    }

    public MechaQueenController MechaQueenController
    {
        get => mechaQueenController;
        set => mechaQueenController = value;
    }

    /// <summary>
    /// In boss rush scenes, KingDeath is subscribed to KingVariables._health.OnDeath; OnDestroy
    /// unsubscribes while that health still exists.
    /// </summary>
    protected void Awake()
    {
        if (LevelManager.Instance.IsBossRushScene)
        {
            KingVariables._health.OnDeath += KingDeath;
        }
    }

    private void Start()
    {
        lookAt.Target = KingVariables._theKing.transform;

        // Mythic boss difficulty overrides the normal difficulty switch and returns early, so the
        // switch below is skipped.
        if(PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            PersistentSingleton<GameManager>.Instance.enemyDamageMultiplier = mythicDamageMultiplier;
            coreHealth.InitialHealth = bossRushHealth;
            coreHealth.MaximumHealth = bossRushHealth;
            coreHealth.CurrentHealth = bossRushHealth;
            // A zero DamagepopupMinimumHealth makes KingDeath report the plain health ratio.
            coreHealth.DamagepopupMinimumHealth = 0;
            return;
        }
        
        // If _difficulty matches none of these cases, the Health component keeps the values it
        // already had.
        switch (PersistentSingleton<GameManager>.Instance._difficulty)
        {
            case Difficulty.Easy:
                coreHealth.InitialHealth = easyHealth;
                coreHealth.MaximumHealth = easyHealth;
                coreHealth.CurrentHealth = easyHealth;
                coreHealth.DamagepopupMinimumHealth = 0;
                break;
            case Difficulty.Normal:
                coreHealth.InitialHealth = normalHealth;
                coreHealth.MaximumHealth = normalHealth;
                coreHealth.CurrentHealth = normalHealth;
                coreHealth.DamagepopupMinimumHealth = 0;
                break;
            case Difficulty.Hard:
                coreHealth.InitialHealth = hardHealth;
                coreHealth.MaximumHealth = hardHealth;
                coreHealth.CurrentHealth = hardHealth;
                coreHealth.DamagepopupMinimumHealth = 0;
                break;
        }
    }
    
    private void Update()
    {
        // Each branch starts a coroutine whose first step changes _currentPhase, so each fires
        // once. With a maximum of 1000, the king phase ends at 659 (0.659 < 0.66) and the queen
        // phase at 329. Nothing matches once the phase is Dead.
        if(_currentPhase == Phases.KingPhase && ((float)coreHealth.CurrentHealth / (float)coreHealth.MaximumHealth) < 0.66f)
        {
            StartCoroutine(TransitionToPhase2());
        }
        else if (_currentPhase == Phases.QueenPhase && ((float)coreHealth.CurrentHealth / (float)coreHealth.MaximumHealth) < 0.33f)
        {
            StartCoroutine(TransitionToLastPhase());
        }
        else if (_currentPhase == Phases.LastPhase && coreHealth.CurrentHealth <= 0)
        {
            StartCoroutine(TransitionToDeath());
        }
    }

    /// <summary>
    /// Restores the shared damage multiplier that Start raised for Mythic.
    /// </summary>
    private void OnDestroy()
    {
        if (KingVariables._health != null)
        {
            KingVariables._health.OnDeath -= KingDeath;
        }
        
        if(PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            PersistentSingleton<GameManager>.Instance.enemyDamageMultiplier = 1;
        }
    }

    /// <summary>
    /// The intro replays every time the object is enabled.
    /// </summary>
    private void OnEnable()
    {
       StartBoss();
    }
    
    private void KingDeath()
    {
        // The OnDeath event is ignored if the king's health is still above zero.
        if (KingVariables._health.CurrentHealth > 0) return;
        float percent;

        // With a popup minimum, the percentage is measured against a threshold T = min /
        // BaseHealth * MaximumHealth. For min 500, base 1000, max 2000, T is 1000; at current 1600
        // the damage taken is 400, giving (1000 - 400) / 1000 * 100 = 60.
        if(coreHealth.DamagepopupMinimumHealth > 0)
        {
            percent = ((((float)coreHealth.DamagepopupMinimumHealth / (float)coreHealth.BaseHealth) * coreHealth.MaximumHealth)
                       - (coreHealth.MaximumHealth - coreHealth.CurrentHealth))
                      / (((float)coreHealth.DamagepopupMinimumHealth / (float)coreHealth.BaseHealth) * coreHealth.MaximumHealth) * 100f;
        }
        else
        {
            // Otherwise it is the plain ratio: 1600 of 2000 reports 80.
            percent = (float)coreHealth.CurrentHealth / (float)coreHealth.MaximumHealth * 100f;
        }
        
        Debug.Log("BOSS PERCENT: " + percent);
        BossRushManager.Instance.KingDefeated(percent);
    }

    /// <summary>
    /// The button lets the intro be started again from the inspector at any time.
    /// </summary>
    [Button(enabledMode: EButtonEnableMode.Always)]
    public void StartBoss()
    {
        StartCoroutine(StartBossCoroutine());
    }

    /// <summary>
    /// Intro timeline: the core loop and king attacks begin 11 seconds in (7.5 + 1.5 + 2), and boss
    /// movement begins 5 seconds later, at 16.
    /// </summary>
    private IEnumerator StartBossCoroutine()
    {
        animator.SetTrigger(IntroStart);
        animator.SetTrigger(KingAppear);
        
        yield return new WaitForSeconds(7.5f);
        
        summonParticlesKing.SetDualTargetThroughEvent();
        
        yield return new WaitForSeconds(1.5f);

        mechaKingController.CannonsAppear();
        
        yield return new WaitForSeconds(2f);

        // The handle is stored so TransitionToPhase2 can stop this loop.
        _coreCoroutine = StartCoroutine(MoveCoreCoroutine());
        mechaKingController.StartKingBoss();
        
        yield return new WaitForSeconds(5f);
        
        StartCoroutine(MoveMechasCoroutine());
    }

    /// <summary>
    /// Cycles through the waypoints endlessly; it ends only when a transition calls StopCoroutine
    /// on _coreCoroutine.
    /// </summary>
    private IEnumerator MoveCoreCoroutine()
    {
        yield return new WaitForSeconds(timeBeforeFirstMoveCore);
        
        while (true)
        {
            foreach (Transform t in references.corePathWayPoints)
            {
                _coreMoveTween = coreParent.transform.DOMove(t.transform.position, timeBetweenPoints).SetEase(curveCoreMove);
                
                // The two waits run back to back, so the core first finishes its move and then
                // rests on the point.
                yield return new WaitForSeconds(timeBetweenPoints);
                yield return new WaitForSeconds(timeWaitingOnPoints);
            }
        }
    }

    
    /// <summary>
    /// Only the intro starts this loop, and it keeps running for the object's lifetime; transitions
    /// pause it through _canMoveMecha instead of stopping it.
    /// </summary>
    private IEnumerator MoveMechasCoroutine()
    {
        _canMoveMecha = true;
        
        while (true)
        {
            // The gate is checked only here, so a move already under way finishes even if a
            // transition clears the gate meanwhile.
            if (!_canMoveMecha)
            {
                yield return new WaitForSeconds(changePositionCooldown);
                continue;
            }
            
            // Set before the tween so a transition waiting on !_movingMecha holds until the move
            // and its wait are over.
            _movingMecha = true;
        
            Transform x;
            if (_lastBossKing) x = mechaKingController.transform;
            else x = mechaQueenController.transform;
        
            // The boss moves away from KingVariables._theKing: past the left reference it goes to
            // the right end, past the right reference to the left end, and otherwise to the
            // centre.
            if (KingVariables._theKing.transform.position.x < references.enemyMovementLeftReference.transform.position.x)
            {
                x.DOMoveX(references.enemyMovementRightEndPosition.transform.position.x,
                    timeToChangePosition).SetEase(Ease.InOutQuad);
            }
            else if (KingVariables._theKing.transform.position.x > references.enemyMovementRightReference.transform.position.x)
            {
                x.DOMoveX(references.enemyMovementLeftEndPosition.transform.position.x,
                    timeToChangePosition).SetEase(Ease.InOutQuad);
            }
            else
            {
                x.DOMoveX(references.zeroPosition.transform.position.x,
                    timeToChangePosition).SetEase(Ease.InOutQuad);
            }

            yield return new WaitForSeconds(timeToChangePosition);
            _movingMecha = false;
            
            yield return new WaitForSeconds(changePositionCooldown);
        }
    }
    
    #region SecondPhaseCoroutines

    /// <summary>
    /// King-to-queen hand-off. Once released, the queen attacks 9 seconds later (1.5 + 0.5 + 3.5 +
    /// 1.5 + 2), and movement resumes 3 seconds after that.
    /// </summary>
    private IEnumerator TransitionToPhase2()
    {
        // The phase changes first so Update cannot start this coroutine again on the next frame.
        _currentPhase = Phases.QueenPhase;
        _lastBossKing = false;
        _waitingToPhase = true;
        // The core is shielded, its loop is stopped and it is sent back to its start position, all
        // before waiting for the hand-off.
        coreHealth.Invulnerable = true;
        _canMoveMecha = false;
        animator.SetBool(CoreShield, true);
        StopCoroutine(_coreCoroutine);
        coreParent.transform.DOMove(references.coreStartPosition.transform.position, timeBetweenPoints).SetEase(curveCoreMove);
        
        yield return new WaitUntil(() => !_waitingToPhase);
        yield return new WaitUntil(() => !_movingMecha);
        
        animator.SetTrigger(KingVanish);
        StartCoroutine(mechaKingController.RepositionCannons());
        
        yield return new WaitForSeconds(1.5f);

        vanishParticlesKing.SetDualTargetThroughEvent();
        mechaKingController.CannonsVanish();
        
        yield return new WaitForSeconds(0.5f);
        // King attacks stop only after the cannons have vanished.
        mechaKingController.Attacking = false;

        animator.SetTrigger(BossChange);
        animator.SetTrigger(QueenAppear);

        yield return new WaitForSeconds(3.5f);
        
        summonParticlesQueen.SetDualTargetThroughEvent();
        animator.SetBool(QueenArms, true);
        
        yield return new WaitForSeconds(1.5f);
        
        mechaQueenController.FingersAppear();
        
        yield return new WaitForSeconds(2f);
        
        _coreCoroutine = StartCoroutine(MoveCoreCoroutine());
        coreHealth.Invulnerable = false;
        animator.SetBool(CoreShield, false);

        mechaQueenController.StartQueenBoss();

        yield return new WaitForSeconds(3f);
        
        _canMoveMecha = true;
        animator.SetBool(QueenArms, false);
    }
    
    /// <summary>
    /// Queen-to-both hand-off, using the same shield, stop and wait steps as phase 2. It ends by
    /// starting the alternating last-phase turns.
    /// </summary>
    private IEnumerator TransitionToLastPhase()
    {
        _currentPhase = Phases.LastPhase;
        // The king takes the first turn, so movement targets him once it is re-enabled.
        _lastBossKing = true;
        _waitingToPhase = true;
        _canMoveMecha = false;
        coreHealth.Invulnerable = true;
        animator.SetBool(CoreShield, true);
        animator.SetBool(QueenArms, true);
        StopCoroutine(_coreCoroutine);
        coreParent.transform.DOMove(references.coreStartPosition.transform.position, timeBetweenPoints).SetEase(curveCoreMove);
        
        yield return new WaitUntil(() => !_waitingToPhase);
        yield return new WaitUntil(() => !_movingMecha);
        
        animator.SetTrigger(QueenVanish);
        StartCoroutine(mechaQueenController.RepositionFingers());

        yield return new WaitForSeconds(0.5f);
        
        mechaQueenController.FingersVanish();
        
        yield return new WaitForSeconds(1f);

        vanishParticlesQueen.SetDualTargetThroughEvent();

        yield return new WaitForSeconds(0.5f);
        mechaQueenController.Attacking = false;
        
        yield return new WaitForSeconds(2f);
        
        // Both bosses are placed at the background positions while hidden, queen left and king
        // right, before the last-phase animation plays.
        mechaQueenController.transform.position = references.backgroundBossPositionLeft.position;
        mechaKingController.transform.position = references.backgroundBossPositionRight.position;
        
        yield return new WaitForSeconds(0.5f);
        
        animator.SetTrigger(LastFase);

        yield return new WaitForSeconds(3.5f);
        
        animator.SetTrigger(QueenAppear);
        animator.SetTrigger(KingAppear);
        
        yield return new WaitForSeconds(4f);

        summonParticlesQueen.SetDualTargetThroughEvent();
        summonParticlesKing.SetDualTargetThroughEvent();
        
        yield return new WaitForSeconds(2f);
        
        animator.SetBool(QueenArms, true);
        
        yield return new WaitForSeconds(1.5f);
        
        mechaQueenController.FingersAppear();
        mechaKingController.CannonsAppear();

        yield return new WaitForSeconds(2f);

        // From here LastPhaseKingCoroutine and LastPhaseQueenCoroutine start each other, so only
        // one turn runs at a time.
        StartCoroutine(LastPhaseKingCoroutine());
    }

    /// <summary>
    /// King's turn: he comes to the front, the core opens, and after 5 seconds the queen starts
    /// support attacks and slides right. With the defaults the turn lasts 3 + 5 + 15 = 23 seconds
    /// before it asks to hand over.
    /// </summary>
    private IEnumerator LastPhaseKingCoroutine()
    {
        mechaKingController.transform.DOLocalMove(Vector3.zero, timeToGoInFront).SetEase(curveBossGoToFrontAndBackground);
        _lastBossKing = true;
        
        yield return new WaitForSeconds(timeToGoInFront);
        
        coreHealth.Invulnerable = false;
        animator.SetBool(CoreShield, false);
        _coreCoroutine = StartCoroutine(MoveCoreCoroutine());
        
        mechaKingController.StartKingBoss();

        yield return new WaitForSeconds(5f);
        
        _canMoveMecha = true;
        // The support coroutine is stored and exposed through SupportCoroutine; this class never
        // stops it.
        _supportCoroutine = StartCoroutine(mechaQueenController.SupportAttackCoroutine());
        animator.SetBool(QueenArms, false);
        
        mechaQueenController.transform.DOMove(references.backgroundBossPositionRight.transform.position, timeSwapBosses).SetEase(curveBossGoToSideBackground);
        
        yield return new WaitForSeconds(timeSwapBosses);
        // Same hand-off request as the phase transitions; nothing continues until WaitingToPhase
        // clears it.
        _waitingToPhase = true;
        
        // Death is only noticed here, at the end of a turn; TransitionToDeath meanwhile holds the
        // shielded core and waits for _waitingToDeath.
        if (_currentPhase == Phases.Dead)
        {
            yield return new WaitUntil(() => !_waitingToPhase);
            yield return new WaitUntil(() => !_movingMecha);
            
            _waitingToDeath = true;
            
            yield break;
        }
        
        // The same shield, stop and return steps as a phase transition, to prepare the queen's
        // turn.
        coreHealth.Invulnerable = true;
        _canMoveMecha = false;
        animator.SetBool(CoreShield, true);
        StopCoroutine(_coreCoroutine);
        coreParent.transform.DOMove(references.coreStartPosition.transform.position, timeBetweenPoints).SetEase(curveCoreMove);
        animator.SetBool(QueenArms, true);
        
        yield return new WaitUntil(() => !_waitingToPhase);
        yield return new WaitUntil(() => !_movingMecha);
        
        StartCoroutine(mechaKingController.RepositionCannons());
        StartCoroutine(mechaQueenController.RepositionFingers());
        
        yield return new WaitForSeconds(2f);
        mechaQueenController.Attacking = false;
        mechaKingController.Attacking = false;
        
        // The king goes to the left background just as LastPhaseQueenCoroutine starts bringing the
        // queen forward over the same duration.
        mechaKingController.transform.DOMove(references.backgroundBossPositionLeft.transform.position, timeToGoInFront).SetEase(curveBossGoToFrontAndBackground);
        
        StartCoroutine(LastPhaseQueenCoroutine());
    }
    
    /// <summary>
    /// Mirror of LastPhaseKingCoroutine with the roles swapped: the queen comes forward and
    /// attacks, and the king supports and slides right.
    /// </summary>
    private IEnumerator LastPhaseQueenCoroutine()
    {
        // This forward move uses curveBossGoToSideBackground, whereas the king's forward move uses
        // curveBossGoToFrontAndBackground.
        mechaQueenController.transform.DOLocalMove(Vector3.zero, timeToGoInFront).SetEase(curveBossGoToSideBackground);
        _lastBossKing = false;
        
        yield return new WaitForSeconds(timeToGoInFront);
        
        coreHealth.Invulnerable = false;
        animator.SetBool(CoreShield, false);
        _coreCoroutine = StartCoroutine(MoveCoreCoroutine());
        
        mechaQueenController.StartQueenBoss();

        yield return new WaitForSeconds(5f);

        _canMoveMecha = true;

        animator.SetBool(QueenArms, false);
        
        _supportCoroutine = StartCoroutine(mechaKingController.SupportAttackCoroutine());
        
        mechaKingController.transform.DOMove(references.backgroundBossPositionRight.transform.position, timeSwapBosses).SetEase(curveBossGoToSideBackground);
        
        yield return new WaitForSeconds(timeSwapBosses);
        _waitingToPhase = true;
        
        if (_currentPhase == Phases.Dead)
        {
            yield return new WaitUntil(() => !_waitingToPhase);
            yield return new WaitUntil(() => !_movingMecha);
            
            _waitingToDeath = true;
            
            yield break;
        }

        coreHealth.Invulnerable = true;
        _canMoveMecha = false;
        animator.SetBool(CoreShield, true);
        StopCoroutine(_coreCoroutine);
        coreParent.transform.DOMove(references.coreStartPosition.transform.position, timeBetweenPoints).SetEase(curveCoreMove);
        animator.SetBool(QueenArms, true);
        
        yield return new WaitUntil(() => !_waitingToPhase);
        yield return new WaitUntil(() => !_movingMecha);

        StartCoroutine(mechaKingController.RepositionCannons());
        StartCoroutine(mechaQueenController.RepositionFingers());

        yield return new WaitForSeconds(2f);

        mechaQueenController.Attacking = false;
        mechaKingController.Attacking = false;
        
        mechaQueenController.transform.DOMove(references.backgroundBossPositionLeft.transform.position, timeToGoInFront).SetEase(curveBossGoToFrontAndBackground);
        
        // Passes the turn back to the king, which keeps the alternation going until the phase is
        // Dead.
        StartCoroutine(LastPhaseKingCoroutine());
    }
    
    
    
    #endregion
    
    #region DeathCoroutines
    
    /// <summary>
    /// Final sequence. Core shielding starts at once, but the bosses only stand down after a
    /// last-phase turn sets _waitingToDeath.
    /// </summary>
    private IEnumerator TransitionToDeath()
    {
        // Setting Dead stops all of Update's branches and is the signal the last-phase turns check
        // for.
        _currentPhase = Phases.Dead;
        
        coreHealth.Invulnerable = true;
        _canMoveMecha = false;
        animator.SetBool(CoreShield, true);
        StopCoroutine(_coreCoroutine);
        coreParent.transform.DOMove(references.coreStartPosition.transform.position, timeBetweenPoints).SetEase(curveCoreMove);
        animator.SetBool(QueenArms, true);
        
        yield return new WaitUntil(() => _waitingToDeath);
        
        StartCoroutine(mechaKingController.RepositionCannons());
        StartCoroutine(mechaQueenController.RepositionFingers());
        
        yield return new WaitForSeconds(2f);
        
        mechaQueenController.Attacking = false;
        mechaKingController.Attacking = false;

        // _lastBossKing marks the boss that is in front at this point; that boss retreats to the
        // left background before both vanish.
        if (_lastBossKing)
        {
            mechaKingController.transform.DOMove(references.backgroundBossPositionLeft.transform.position, timeToGoInFront).SetEase(curveBossGoToFrontAndBackground);
        }
        else
        {
            mechaQueenController.transform.DOMove(references.backgroundBossPositionLeft.transform.position, timeToGoInFront).SetEase(curveBossGoToFrontAndBackground);
        }
        
        yield return new WaitForSeconds(timeToGoInFront);
        
        animator.SetTrigger(QueenVanish);
        animator.SetTrigger(KingVanish);
        
        yield return new WaitForSeconds(0.5f);
        
        mechaQueenController.FingersVanish();
        mechaKingController.CannonsVanish();

        yield return new WaitForSeconds(1f);

        vanishParticlesQueen.SetDualTargetThroughEvent();
        vanishParticlesKing.SetDualTargetThroughEvent();
        
        yield return new WaitForSeconds(3f);
        
        animator.SetTrigger(Death);
        animator.SetBool(CoreShield, false);
        
        // Only in boss rush scenes are the freeze and BossRushManager's defeat report triggered,
        // with the value 16.
        if(LevelManager.Instance.IsBossRushScene) 
        {
            FreezeKingScript.FreezeKingStatic();
            BossRushManager.Instance.BossDefeated(16f);
        }
    }
    
    #endregion
}
