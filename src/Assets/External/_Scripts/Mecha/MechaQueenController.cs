/*
 * Runs a two-handed boss's attack cycle. Start picks the normal or mythic config set from the boss
 * difficulty, and every attack coroutine reads those sets, so Start must run first.
 * AttackCoroutine waits, runs one finger-drop attack, then loops through patterns chosen by
 * NextState until global.WaitingToPhase is set. Each pattern moves finger Animators and the two
 * hand parents with DOTween tweens and animator triggers, and switches damage objects on around
 * each hit. LateUpdate shares the cutting aim flags and cached directions with the cutting
 * coroutines, and eases the fingers back to their reference transforms while _attacking is false.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using NaughtyAttributes;
using UnityEngine;

public class MechaQueenController : MonoBehaviour
{
    /// <summary>
    /// Attack patterns. NextState picks among these, StatesValues lists their names for the
    /// inspector dropdown, and AttackCoroutine seeds one counter per value.
    /// </summary>
    private enum State
    {
        FingerVertical,
        Scrapping,
        Cutting,
        Slicer
    }

    /// <summary>
    /// Animator parameter hashes are computed once and shared by every finger animator. Most
    /// patterns fire TransitionMode and then a mode trigger such as ProjectileMode or IdleMode.
    /// </summary>
    private static readonly int ProjectileMode = Animator.StringToHash("ProjectileMode");
    private static readonly int ScrapingMode = Animator.StringToHash("ScrapingMode");
    private static readonly int CuttingMode = Animator.StringToHash("CuttingMode");
    private static readonly int SlicerMode = Animator.StringToHash("SlicerMode");
    private static readonly int TransitionMode = Animator.StringToHash("TransitionMode");
    private static readonly int Attack = Animator.StringToHash("Attack");
    private static readonly int TransitionTime = Animator.StringToHash("TransitionTime");
    private static readonly int Hide = Animator.StringToHash("Hide");
    private static readonly int Show = Animator.StringToHash("Show");
    private static readonly int Appear = Animator.StringToHash("Appear");
    private static readonly int Vanish = Animator.StringToHash("Vanish");
    private static readonly int IdleMode = Animator.StringToHash("IdleMode");

    [SerializeField] private MechaGlobalController global;
    [SerializeField] private MechaReferences references;

    /// <summary>
    /// These finger arrays are walked by index alongside the per-finger transform arrays below.
    /// Each of those arrays needs at least as many entries as its hand has animators.
    /// </summary>
    [SerializeField] private Animator[] leftHandFingerAnimators;
    [SerializeField] private Animator[] rightHandFingerAnimators;
    [Header("HandREF")] [SerializeField] private Transform leftHandArmTransformsREF;
    [SerializeField] private Transform rightHandArmTransformsREF;

    /// <summary>
    /// Used only by the cutting coroutines, as local-position targets for the finger tweens.
    /// </summary>
    [Header("IdleREF")] [SerializeField] private Transform[] leftHandFingerTransformsREF;
    [SerializeField] private Transform[] rightHandFingerTransformsREF;

    /// <summary>
    /// Targets for the hand parents in RepositionFingers.
    /// </summary>
    [SerializeField] private Transform leftParentIdleTransformsREF;
    [SerializeField] private Transform rightParentIdleTransformsREF;

    /// <summary>
    /// LateUpdate pins the finger local positions to these while a hand is aiming, and the cutting
    /// coroutines copy their local rotations onto the fingers.
    /// </summary>
    [Header("Cutting")] [SerializeField] private Transform[] leftHandFingerCuttingREF;
    [SerializeField] private Transform[] rightHandFingerCuttingREF;

    /// <summary>
    /// SlicerState copies these world rotations onto the fingers before the fingers hide.
    /// </summary>
    [Header("Slicer")] [SerializeField] private Transform[] leftHandFingerSlicerREF;
    [SerializeField] private Transform[] rightHandFingerSlicerREF;

    /// <summary>
    /// Written into every finger animator's TransitionTime float parameter in Start.
    /// </summary>
    [Header("ConfigGlobal")] [SerializeField]
    private float transitionTime = 4f;

    [SerializeField] private float timeToOut = 1f;
    [SerializeField] private float timeBetweenAttacks = 2f;
    [SerializeField] private float timeBeforeFirstAttack = 2f;
    [SerializeField] private float timeToReposition = 2f;
    [SerializeField] private float timeBetweenSupportAttacks = 3f;
    /// <summary>
    /// Lerp factor per second for the idle return in LateUpdate. It is multiplied by
    /// Time.deltaTime, so 8 at 60 fps moves each finger about 13% of the remaining gap per frame.
    /// </summary>
    [SerializeField] private float whileNotAttackingSpeed = 8f;

    [SerializeField] private GameObject[] leftHandFingerDamage;
    [SerializeField] private GameObject[] rightHandFingerDamage;
    [SerializeField] private GameObject leftHandSlicerDamage;
    [SerializeField] private GameObject rightHandSlicerDamage;

    [SerializeField] private GameObject leftHandParent;
    [SerializeField] private GameObject rightHandParent;
    [SerializeField] private GameObject warningScrappingPrefab;

    /// <summary>
    /// Idle anchors. LateUpdate eases toward these while not attacking, and RepositionFingers
    /// tweens toward them.
    /// </summary>
    [SerializeField] private Transform[] leftHandFingerTransformsRef;
    [SerializeField] private Transform[] rightHandFingerTransformsRef;

    [SerializeField, BoxGroup("FingerProjectile")]
    private FingerProjectileConfig normalFingerProjectileConfig;

    [SerializeField, BoxGroup("FingerProjectile")]
    private FingerProjectileConfig mythicFingerProjectileConfig;

    [SerializeField, BoxGroup("Scrapping")]
    private ScrappingConfig normalScrappingConfig;

    [SerializeField, BoxGroup("Scrapping")]
    private ScrappingConfig mythicScrappingConfig;

    [SerializeField, BoxGroup("Cutting")]
    private CuttingConfig normalCuttingConfig;

    [SerializeField, BoxGroup("Cutting")] private CuttingConfig mythicCuttingConfig;

    [SerializeField, BoxGroup("Slicer")]
    private SlicerConfig normalSlicerConfig;

    [SerializeField, BoxGroup("Slicer")] private SlicerConfig mythicSlicerConfig;

    /// <summary>
    /// Filled by StatesValues. Any entry that parses as a State makes NextState always return it
    /// and skip the counters. "NONE" does not parse, so NextState uses its normal pick.
    /// </summary>
    [SerializeField, Dropdown("StatesValues"), BoxGroup("States Loop")]
    private string forceState;

    /// <summary>
    /// Number of times NextState has picked each state. AttackCoroutine resets it, and it drives
    /// the least-used choice.
    /// </summary>
    private readonly Dictionary<State, int> _stateCounter = new Dictionary<State, int>();
    /// <summary>
    /// Throws started by the current FingerVerticalState run. It is counted before each throw
    /// finishes.
    /// </summary>
    private int _projectileAttacksDone;

    private FingerProjectileConfig _fingerProjectileConfig;
    private ScrappingConfig _scrappingConfig;
    private CuttingConfig _cuttingConfig;
    private SlicerConfig _slicerConfig;

    /// <summary>
    /// Normalized direction from each hand parent to the King. LateUpdate refreshes it only while
    /// the matching aim flag is set, and the cutting charge reads it.
    /// </summary>
    private Vector3 _leftCuttingKingPos;
    private Vector3 _rightCuttingKingPos;
    /// <summary>
    /// While true, LateUpdate turns the hand toward the King every frame and overwrites its finger
    /// local positions.
    /// </summary>
    private bool _aimLeftCutting;
    private bool _aimRightCutting;
    /// <summary>
    /// While false, LateUpdate eases every finger back to its idle anchor. Both attack coroutines
    /// set it true. Other code can change it through Attacking, and setting it false also ends the
    /// support loop.
    /// </summary>
    private bool _attacking;
    /// <summary>
    /// ThrowFingerProjectile sets this when no Alive platform remains, and FingerVerticalState
    /// stops throwing once it sees it.
    /// </summary>
    private bool _outOfPlatforms;
    /// <summary>
    /// NextState excludes this state from its pick, so a pattern does not follow itself unless
    /// forceState asks for it.
    /// </summary>
    private State _currentState;

    public bool Attacking
    {
        get => _attacking;
        set => _attacking = value;
    }

    /// <summary>
    /// Both hands' finger animators get the same TransitionTime before any attack starts.
    /// </summary>
    private void Start()
    {
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            _fingerProjectileConfig = mythicFingerProjectileConfig;
            _scrappingConfig = mythicScrappingConfig;
            _cuttingConfig = mythicCuttingConfig;
            _slicerConfig = mythicSlicerConfig;
        }
        else
        {
            _fingerProjectileConfig = normalFingerProjectileConfig;
            _scrappingConfig = normalScrappingConfig;
            _cuttingConfig = normalCuttingConfig;
            _slicerConfig = normalSlicerConfig;
        }

        foreach (var animator in leftHandFingerAnimators)
        {
            animator.SetFloat(TransitionTime, transitionTime);
        }

        foreach (var animator in rightHandFingerAnimators)
        {
            animator.SetFloat(TransitionTime, transitionTime);
        }

        // Holds the reciprocal of transitionTime, for example 4 gives 0.25. A zero transitionTime
        // gives float infinity rather than an exception.
        transitionTimeSecs = 1 / transitionTime;
    }

    private float transitionTimeSecs = 0;

    /// <summary>
    /// Runs after the animator has been evaluated for the frame, so the positions and rotations
    /// written here override the animated ones.
    /// </summary>
    private void LateUpdate()
    {
        if (_aimLeftCutting)
        {
            // The hand's angle from straight down to the King. If the King is directly to the
            // right, SignedAngle gives +90, and rotating by 90 around z turns the hand's down axis
            // to point right.
            var scrappingAngle =
                Vector2.SignedAngle(Vector2.down, KingVariables._theKing.transform.position - leftHandParent.transform.position);
            leftHandParent.transform.rotation = Quaternion.Euler(0f, 0f, scrappingAngle);

            for (var index = 0; index < leftHandFingerAnimators.Length; index++)
            {
                leftHandFingerAnimators[index].transform.localPosition = leftHandFingerCuttingREF[index].transform.localPosition;
            }

            // This direction includes z before normalizing, while the angle above uses only x and
            // y.
            _leftCuttingKingPos = (KingVariables._theKing.transform.position - leftHandParent.transform.position).normalized;
        }

        if (_aimRightCutting)
        {
            var scrappingAngle =
                Vector2.SignedAngle(Vector2.down, KingVariables._theKing.transform.position - rightHandParent.transform.position);
            rightHandParent.transform.rotation = Quaternion.Euler(0f, 0f, scrappingAngle);

            for (var index = 0; index < rightHandFingerAnimators.Length; index++)
            {
                rightHandFingerAnimators[index].transform.localPosition = rightHandFingerCuttingREF[index].transform.localPosition;
            }

            _rightCuttingKingPos = (KingVariables._theKing.transform.position - rightHandParent.transform.position).normalized;
        }

        if (!_attacking)
        {
            for (int i = 0; i < leftHandFingerAnimators.Length; i++)
            {
                // Only the reference's z rotation is used, so the fingers stay flat in the 2D
                // plane. Both Lerps clamp t, so a factor above 1 snaps the finger straight to the
                // target.
                leftHandFingerAnimators[i].transform.position = Vector3.Lerp(leftHandFingerAnimators[i].transform.position, leftHandFingerTransformsRef[i].transform.position, whileNotAttackingSpeed * Time.deltaTime);
                leftHandFingerAnimators[i].transform.rotation = Quaternion.Lerp(leftHandFingerAnimators[i].transform.rotation, Quaternion.Euler(0f, 0f, leftHandFingerTransformsRef[i].eulerAngles.z), whileNotAttackingSpeed * Time.deltaTime);
            }

            for (int i = 0; i < rightHandFingerAnimators.Length; i++)
            {
                rightHandFingerAnimators[i].transform.position = Vector3.Lerp(rightHandFingerAnimators[i].transform.position, rightHandFingerTransformsRef[i].transform.position, whileNotAttackingSpeed * Time.deltaTime);
                rightHandFingerAnimators[i].transform.rotation = Quaternion.Lerp(rightHandFingerAnimators[i].transform.rotation,
                    Quaternion.Euler(0f, 0f, rightHandFingerTransformsRef[i].eulerAngles.z), whileNotAttackingSpeed * Time.deltaTime);
            }
        }
    }

    #region Buttons

    /// <summary>
    /// Inspector buttons start a separate coroutine and do not stop any pattern that is already
    /// running.
    /// </summary>
    [Button]
    public void StartQueenBoss()
    {
        StartCoroutine(AttackCoroutine());
    }

    [Button]
    public void FingerVerticalAttack()
    {
        StartCoroutine(FingerVerticalState());
    }

    [Button]
    public void ScrappingAttack()
    {
        StartCoroutine(ScrappingState());
    }

    [Button]
    public void CuttingAttack()
    {
        StartCoroutine(CuttingState());
    }

    [Button]
    public void SlicerAttack()
    {
        StartCoroutine(SlicerState());
    }

    #endregion

    /// <summary>
    /// Filling the dictionary with every state at 0 both resets the counts and makes each state a
    /// key, because NextState draws only from existing keys.
    /// </summary>
    private IEnumerator AttackCoroutine()
    {
        foreach (State state in (State[])System.Enum.GetValues(typeof(State)))
        {
            _stateCounter[state] = 0;
        }

        yield return new WaitForSeconds(timeBeforeFirstAttack);

        _attacking = true;

        // The first attack is always the finger drop. It is not counted, but it leaves
        // _currentState at FingerVertical, so the first NextState pick is one of the other three.
        yield return StartCoroutine(FingerVerticalState());
        yield return new WaitForSeconds(timeBetweenAttacks);

        // This is a do-while, so at least one chosen pattern runs after the opening attack even if
        // WaitingToPhase is already true. The flag is checked only after each attack and its
        // pause.
        do
        {
            switch (NextState())
            {
                case State.FingerVertical:
                    yield return StartCoroutine(FingerVerticalState());
                    break;
                case State.Scrapping:
                    yield return StartCoroutine(ScrappingState());
                    break;
                case State.Cutting:
                    yield return StartCoroutine(CuttingState());
                    break;
                case State.Slicer:
                    yield return StartCoroutine(SlicerState());
                    break;
                default:
                    yield return null;
                    break;
            }

            yield return new WaitForSeconds(timeBetweenAttacks);
        } while (!global.WaitingToPhase);

        // The phase change waits until the support loop has cleared global.SupportCoroutine, then
        // consumes the flag.
        yield return new WaitWhile(() => global.SupportCoroutine != null);
        global.WaitingToPhase = false;
    }


    /// <summary>
    /// Support mode. Both hands are sent to off-screen points, left to outOfScreen[1] and right to
    /// outOfScreen[0], so that array needs at least two entries. Each cutting attack then tweens
    /// the hand parent from there to its own random spot.
    /// </summary>
    public IEnumerator SupportAttackCoroutine()
    {
        _attacking = true;

        leftHandParent.transform.DOMove(references.outOfScreen[1].position, 1f);
        rightHandParent.transform.DOMove(references.outOfScreen[0].position, 1f);

        yield return new WaitForSeconds(1f);

        do
        {
            yield return StartCoroutine(CuttingSupportState());
            yield return new WaitForSeconds(timeBetweenSupportAttacks);
        } while (!global.WaitingToPhase && _attacking);

        global.SupportCoroutine = null;
    }

    /// <summary>
    /// The parents move in a quarter of timeToReposition and the fingers follow over half of it.
    /// For example, 2 s gives 0.5 s and then 1 s. The coroutine returns after the first quarter,
    /// and the finger tweens finish on their own.
    /// </summary>
    public IEnumerator RepositionFingers()
    {
        leftHandParent.transform.localRotation = Quaternion.identity;
        rightHandParent.transform.localRotation = Quaternion.identity;

        for (int i = 0; i < leftHandFingerAnimators.Length; i++)
        {
            leftHandFingerAnimators[i].SetTrigger(TransitionMode);
            leftHandFingerAnimators[i].SetTrigger(IdleMode);
        }

        for (int i = 0; i < rightHandFingerAnimators.Length; i++)
        {
            rightHandFingerAnimators[i].SetTrigger(TransitionMode);
            rightHandFingerAnimators[i].SetTrigger(IdleMode);
        }

        leftHandParent.transform.DOMove(leftParentIdleTransformsREF.position, timeToReposition / 4);
        rightHandParent.transform.DOMove(rightParentIdleTransformsREF.position, timeToReposition / 4);

        yield return new WaitForSeconds(timeToReposition / 4);


        for (int i = 0; i < leftHandFingerAnimators.Length; i++)
        {
            leftHandFingerAnimators[i].transform.DOMove(leftHandFingerTransformsRef[i].position, timeToReposition / 2);
            leftHandFingerAnimators[i].transform
                .DORotate(new Vector3(0f, 0f, leftHandFingerTransformsRef[i].eulerAngles.z), timeToReposition / 2)
                .SetEase(_scrappingConfig.curveRotationToStart);
        }

        for (int i = 0; i < rightHandFingerAnimators.Length; i++)
        {
            rightHandFingerAnimators[i].transform.DOMove(rightHandFingerTransformsRef[i].position, timeToReposition / 2);
            rightHandFingerAnimators[i].transform.DORotate(new Vector3(0f, 0f, rightHandFingerTransformsRef[i].eulerAngles.z), timeToReposition / 2)
                .SetEase(_scrappingConfig.curveRotationToStart);
        }
    }

    #region AttackCoroutines

    /// <summary>
    /// Throws fingers one at a time, left hand first and then right, each throw running as its own
    /// coroutine. With numberOfAttacks 4 and three fingers per hand, left 0, 1 and 2 and right 0
    /// throw. After the next timeBetween wait, the check before right finger 1 ends the state. If
    /// numberOfAttacks exceeds the finger count, the outer loop starts again from the first left
    /// finger.
    /// </summary>
    private IEnumerator FingerVerticalState()
    {
        _currentState = State.FingerVertical;
        _outOfPlatforms = false;
        _projectileAttacksDone = 0;
        leftHandParent.transform.localRotation = Quaternion.identity;
        rightHandParent.transform.localRotation = Quaternion.identity;

        while (_projectileAttacksDone < _fingerProjectileConfig.numberOfAttacks)
        {
            foreach (var animator in leftHandFingerAnimators)
            {
                if (_projectileAttacksDone == _fingerProjectileConfig.numberOfAttacks || _outOfPlatforms)
                {
                    yield break;
                }

                _projectileAttacksDone++;

                animator.SetTrigger(TransitionMode);
                animator.SetTrigger(ProjectileMode);

                // StartCoroutine runs ThrowFingerProjectile up to its first yield at once. A
                // missing platform therefore sets _outOfPlatforms before the next finger's check.
                StartCoroutine(ThrowFingerProjectile(animator));

                yield return new WaitForSeconds(_fingerProjectileConfig.timeBetween);
            }

            foreach (var animator in rightHandFingerAnimators)
            {
                if (_projectileAttacksDone == _fingerProjectileConfig.numberOfAttacks || _outOfPlatforms)
                {
                    yield break;
                }

                _projectileAttacksDone++;

                animator.SetTrigger(TransitionMode);
                animator.SetTrigger(ProjectileMode);

                StartCoroutine(ThrowFingerProjectile(animator));

                yield return new WaitForSeconds(_fingerProjectileConfig.timeBetween);
            }
        }
    }

    /// <summary>
    /// Parks the finger above a random Alive platform, shows the warning, then drives it downward.
    /// Impact is detected by position rather than time, because the ease curve decides when the
    /// finger passes the platform.
    /// </summary>
    private IEnumerator ThrowFingerProjectile(Animator finger)
    {
        var glassPlatformChosen = ChosePlatform();
        if (glassPlatformChosen == null)
        {
            _outOfPlatforms = true;
            yield break;
        }

        var feedbacksAndDamageController = finger.GetComponent<MechaFingerFeedbacksAndDamageController>();

        // Marking the platform Broken right away keeps ChosePlatform from giving it to another
        // finger while this one is still in the air.
        glassPlatformChosen.GlassCurrentState = MechaGlassPlatformController.GlassState.Broken;

        // Aims at the platform's x and two units above the fingerProjectileY reference. The
        // two-argument Vector3 sets z to 0.
        DOTween.To(() => finger.transform.position,
                x => finger.transform.position = x,
                new Vector3(glassPlatformChosen.transform.position.x, references.fingerProjectileY.transform.position.y + 2f),
                _fingerProjectileConfig.timeToPosition)
            .SetEase(_fingerProjectileConfig.curvePositionToStart);

        finger.transform.DOLocalRotate(new Vector3(0f, 0f, _fingerProjectileConfig.angle), _fingerProjectileConfig.timeToPosition)
            .SetEase(_fingerProjectileConfig.curveRotationToStart);

        yield return new WaitForSeconds(_fingerProjectileConfig.timeToPosition);

        MMFeedbacksExtensions.Play(feedbacksAndDamageController.warningFingerVerticalFeedbacks, true);
        feedbacksAndDamageController.fingerVerticalDamage.SetActive(true);

        finger.SetTrigger(Attack);

        yield return new WaitForSeconds(_fingerProjectileConfig.timePreCharge);

        // The target is 50 units below the platform, so the finger keeps going down through it.
        // The WaitUntil below fires as the finger drops within 2 units above the platform.
        DOTween.To(() => finger.transform.position,
                x => finger.transform.position = x,
                new Vector3(glassPlatformChosen.transform.position.x, glassPlatformChosen.transform.position.y - 50f),
                _fingerProjectileConfig.timeCharging)
            .SetEase(_fingerProjectileConfig.curvePositionToAttack);

        yield return new WaitUntil(() => finger.transform.position.y < glassPlatformChosen.transform.position.y + 2f);

        MMFeedbacksExtensions.Play(feedbacksAndDamageController.warningFingerVerticalPlatformImpactFeedbacks, true);

        glassPlatformChosen.DestroyGlassPlatform(6f);

        // The damage object stays on for 0.25 s after impact before it is turned off.
        yield return new WaitForSeconds(0.25f);

        feedbacksAndDamageController.fingerVerticalDamage.SetActive(false);

        finger.SetTrigger(TransitionMode);
        finger.SetTrigger(IdleMode);
    }

    /// <summary>
    /// One scraper finger, left finger 0, sweeps across the platform row toward the King's side
    /// while the other five fingers leave the screen. Both hands need at least three finger
    /// animators.
    /// </summary>
    private IEnumerator ScrappingState()
    {
        _currentState = State.Scrapping;


        MoveOut(leftHandFingerAnimators[1]);
        MoveOut(leftHandFingerAnimators[2]);
        MoveOut(rightHandFingerAnimators[0]);
        MoveOut(rightHandFingerAnimators[1]);
        MoveOut(rightHandFingerAnimators[2]);
        var finger = leftHandFingerAnimators[0];

        leftHandParent.transform.localRotation = Quaternion.identity;
        rightHandParent.transform.localRotation = Quaternion.identity;


        // rightToLeft is true when the King is left of zeroPosition. The finger then starts near
        // the right end and sweeps left.
        var rightToLeft = KingVariables._theKing.transform.position.x < references.zeroPosition.position.x;

        // The start platform is glassMargin platforms in from the end the sweep starts at. With 10
        // platforms and margin 2, rightToLeft starts at index 7, otherwise at index 2.
        var firstGlassPos = rightToLeft
            ? references.glassPlatforms[references.glassPlatforms.Length - _scrappingConfig.glassMargin - 1]
            : references.glassPlatforms[_scrappingConfig.glassMargin];

        // The finger's x scale is made negative for a left-to-right sweep, and the OnComplete
        // below makes it positive again.
        if (!rightToLeft)
        {
            var localScale = finger.transform.localScale;
            localScale.x = -Mathf.Abs(localScale.x);
            finger.transform.localScale = localScale;
        }

        finger.SetTrigger(TransitionMode);
        finger.SetTrigger(ScrapingMode);

        DOTween.To(() => finger.transform.position,
                x => finger.transform.position = x,
                new Vector3(firstGlassPos.transform.position.x, firstGlassPos.transform.position.y + 1.2f),
                _scrappingConfig.timeToPosition)
            .SetEase(_scrappingConfig.curvePositionToStart);

        finger.transform.DOLocalRotate(new Vector3(0f, 0f, _scrappingConfig.angle), _scrappingConfig.timeToPosition)
            .SetEase(_scrappingConfig.curveRotationToStart);

        yield return new WaitForSeconds(_scrappingConfig.timeToPosition);

        yield return new WaitForSeconds(0.25f);

        // The warning is spawned 0.25 s after arrival. That 0.25 s is taken off the next wait, so
        // the attack still begins timePreCharge after arrival.
        var scrappingWarning =
            Instantiate(warningScrappingPrefab, leftHandFingerAnimators[0].transform.position, Quaternion.identity);

        if (rightToLeft)
        {
            var localScale = scrappingWarning.transform.localScale;
            localScale.x = -Mathf.Abs(localScale.x);
            scrappingWarning.transform.localScale = localScale;
        }

        yield return new WaitForSeconds(_scrappingConfig.timePreCharge - 0.25f);

        finger.SetTrigger(Attack);
        finger.GetComponentInChildren<MechaFingerFeedbacksAndDamageController>().fingerScrappingDamage.SetActive(true);

        var fingerTransform = finger.transform;
        float targetX;
        // The sweep ends 30 units beyond the last platform in the direction of travel.
        if (!rightToLeft)
        {
            targetX = references.glassPlatforms[references.glassPlatforms.Length - 1].transform.position.x + 30;
        }
        else
        {
            targetX = references.glassPlatforms[0].transform.position.x - 30;
        }

        fingerTransform.DOMoveX(targetX, _scrappingConfig.timeScrappingAttack)
            .SetEase(_scrappingConfig.curvePositionToAttack)
            .OnComplete(() =>
            {
                var scale = finger.transform.localScale;
                scale.x = Mathf.Abs(scale.x);
                finger.transform.localScale = scale;
                finger.GetComponentInChildren<MechaFingerFeedbacksAndDamageController>().fingerScrappingDamage
                    .SetActive(false);

                finger.SetTrigger(TransitionMode);
                finger.SetTrigger(IdleMode);
            });

        // Each platform cracks as the finger passes it, going from the start index to the far end:
        // 7 down to 0, or 2 up to 9, in the example above. Platforms behind the start index are
        // not touched. The state ends when the last platform is passed, which can be before the
        // sweep tween completes.
        if (rightToLeft)
        {
            for (var i = references.glassPlatforms.Length - _scrappingConfig.glassMargin - 1; i >= 0; i--)
            {
                var i1 = i;
                yield return new WaitUntil(() =>
                    references.glassPlatforms[i1].transform.position.x >=
                    leftHandFingerAnimators[0].transform.position.x);

                references.glassPlatforms[i].CrackAndDestroyGlassPlatform(3);
            }
        }
        else
        {
            for (var i = _scrappingConfig.glassMargin; i < references.glassPlatforms.Length; i++)
            {
                var i1 = i;
                yield return new WaitUntil(() =>
                    references.glassPlatforms[i1].transform.position.x <=
                    leftHandFingerAnimators[0].transform.position.x);

                references.glassPlatforms[i].CrackAndDestroyGlassPlatform(6);
            }
        }
    }

    /// <summary>
    /// Starts left and then right hand attacks, timeBetweenHands apart, and does not wait for them
    /// to finish. For example, 2 rounds at 0.5 s start attacks at 0, 0.5, 1.0 and 1.5 s, and the
    /// state returns at 2.0 s.
    /// </summary>
    private IEnumerator CuttingState()
    {
        _currentState = State.Cutting;

        for (int i = 0; i < _cuttingConfig.numberOfDoubleAttacks; i++)
        {
            StartCoroutine(CuttingLeftHand());
            yield return new WaitForSeconds(_cuttingConfig.timeBetweenHands);
            StartCoroutine(CuttingRightHand());
            yield return new WaitForSeconds(_cuttingConfig.timeBetweenHands);
        }
    }

    /// <summary>
    /// Same pattern as CuttingState, using the support count and spacing.
    /// </summary>
    private IEnumerator CuttingSupportState()
    {
        for (int i = 0; i < _cuttingConfig.numberOfDoubleAttacksSupport; i++)
        {
            StartCoroutine(CuttingLeftHand());
            yield return new WaitForSeconds(_cuttingConfig.timeBetweenHandsSupport);
            StartCoroutine(CuttingRightHand());
            yield return new WaitForSeconds(_cuttingConfig.timeBetweenHandsSupport);
        }
    }

    /// <summary>
    /// The left hand goes to a random point in the rectangle spanned by zeroPosition and
    /// rightPosition. It aims at the King until the warning fires, then charges 100 units along the
    /// last cached direction.
    /// </summary>
    private IEnumerator CuttingLeftHand()
    {
        var cuttingParentPosition = new Vector3(Random.Range(references.zeroPosition.position.x, references.rightPosition.position.x),
            Random.Range(references.zeroPosition.position.y, references.rightPosition.position.y));

        for (var index = 0; index < leftHandFingerAnimators.Length; index++)
        {
            _aimLeftCutting = true;

            leftHandFingerAnimators[index].SetTrigger(TransitionMode);
            leftHandFingerAnimators[index].SetTrigger(CuttingMode);
            leftHandFingerAnimators[index].transform.localRotation = leftHandFingerCuttingREF[index].transform.localRotation;
        }

        leftHandParent.transform.DOMove(cuttingParentPosition, _cuttingConfig.timeToPosition)
            .SetEase(_cuttingConfig.curvePositionParentToStart);

        // The lambdas capture index1 because a for-loop variable is shared across iterations.
        // Capturing index would make every tween use the final value. The end value uses index
        // directly because it is read right away.
        for (var index = 0; index < leftHandFingerAnimators.Length; index++)
        {
            var index1 = index;
            DOTween.To(() => leftHandFingerAnimators[index1].transform.localPosition,
                    x => leftHandFingerAnimators[index1].transform.localPosition = x,
                    leftHandFingerTransformsREF[index].localPosition,
                    _cuttingConfig.timeToPosition)
                .SetEase(_cuttingConfig.curvePositionFingersToStart);
        }

        yield return new WaitForSeconds(_cuttingConfig.timeToPosition);

        yield return new WaitForSeconds(_cuttingConfig.timePreCharge);
        MMFeedbacksExtensions.Play(leftHandParent.GetComponent<MechaHandFeedbacksController>().warningScrappingFeedbacks, true);

        // Clearing the aim flag freezes the hand's rotation and stops the direction updates in
        // LateUpdate. The King can then step out of the committed line.
        foreach (var animator in leftHandFingerAnimators)
        {
            _aimLeftCutting = false;

            animator.SetTrigger(Attack);
            animator.GetComponentInChildren<MechaFingerFeedbacksAndDamageController>().fingerTipDamage.SetActive(true);
        }

        yield return null; //Returns null so the _leftCuttingKingPos is updated

        var startLeftHandParentPos = leftHandParent.transform.position;

        // The charge covers a fixed 100 units over timeCharge from wherever the parent stands now.
        // The hand keeps its aimed rotation after the attack.
        leftHandParent.transform.DOMove(startLeftHandParentPos + _leftCuttingKingPos * 100f, _cuttingConfig.timeCharge)
            .SetEase(_cuttingConfig.curvePositionParentToAttack);

        yield return new WaitForSeconds(_cuttingConfig.timeCharge);

        foreach (var animator in leftHandFingerAnimators)
        {
            animator.GetComponentInChildren<MechaFingerFeedbacksAndDamageController>().fingerTipDamage.SetActive(false);

            animator.SetTrigger(TransitionMode);
            animator.SetTrigger(IdleMode);
        }
    }

    /// <summary>
    /// Mirrors CuttingLeftHand, but its x range runs from leftPosition to zeroPosition. Its y range
    /// still comes from zeroPosition and rightPosition.
    /// </summary>
    private IEnumerator CuttingRightHand()
    {
        var cuttingParentPosition = new Vector3(Random.Range(references.leftPosition.position.x, references.zeroPosition.position.x),
            Random.Range(references.zeroPosition.position.y, references.rightPosition.position.y));

        for (var index = 0; index < rightHandFingerAnimators.Length; index++)
        {
            _aimRightCutting = true;

            rightHandFingerAnimators[index].SetTrigger(TransitionMode);
            rightHandFingerAnimators[index].SetTrigger(CuttingMode);
            rightHandFingerAnimators[index].transform.localRotation = rightHandFingerCuttingREF[index].transform.localRotation;
        }

        rightHandParent.transform.DOMove(cuttingParentPosition, _cuttingConfig.timeToPosition)
            .SetEase(_cuttingConfig.curvePositionParentToStart);

        for (var index = 0; index < rightHandFingerAnimators.Length; index++)
        {
            var index1 = index;
            DOTween.To(() => rightHandFingerAnimators[index1].transform.localPosition,
                    x => rightHandFingerAnimators[index1].transform.localPosition = x,
                    rightHandFingerTransformsREF[index].localPosition,
                    _cuttingConfig.timeToPosition)
                .SetEase(_cuttingConfig.curvePositionFingersToStart);
        }

        yield return new WaitForSeconds(_cuttingConfig.timeToPosition);

        yield return new WaitForSeconds(_cuttingConfig.timePreCharge);
        MMFeedbacksExtensions.Play(rightHandParent.GetComponent<MechaHandFeedbacksController>().warningScrappingFeedbacks, true);

        foreach (var animator in rightHandFingerAnimators)
        {
            _aimRightCutting = false;

            animator.SetTrigger(Attack);
            animator.GetComponentInChildren<MechaFingerFeedbacksAndDamageController>().fingerTipDamage.SetActive(true);
        }

        yield return null; //Returns null so the _rightCuttingKingPos is updated

        var startRightHandParentPos = rightHandParent.transform.position;

        rightHandParent.transform.DOMove(startRightHandParentPos + _rightCuttingKingPos * 100f, _cuttingConfig.timeCharge)
            .SetEase(_cuttingConfig.curvePositionParentToAttack);

        yield return new WaitForSeconds(_cuttingConfig.timeCharge);

        foreach (var animator in rightHandFingerAnimators)
        {
            animator.GetComponentInChildren<MechaFingerFeedbacksAndDamageController>().fingerTipDamage.SetActive(false);

            animator.SetTrigger(TransitionMode);
            animator.SetTrigger(IdleMode);
        }
    }

    /// <summary>
    /// Both hands hide as spinning blades, jump to random slicer start points (both may pick the
    /// same one), and are thrown at the King one after the other. After a fixed 2.5 s, the fingers
    /// return to idle and the blade damage is switched off, however far the throws have travelled.
    /// </summary>
    private IEnumerator SlicerState()
    {
        _currentState = State.Slicer;

        // Fingers are snapped to their parent's origin and given the slicer rotations before the
        // Hide trigger.
        for (var index = 0; index < leftHandFingerAnimators.Length; index++)
        {
            leftHandFingerAnimators[index].transform.localPosition = Vector3.zero;
            leftHandFingerAnimators[index].transform.rotation = leftHandFingerSlicerREF[index].transform.rotation;

            leftHandFingerAnimators[index].SetTrigger(TransitionMode);
            leftHandFingerAnimators[index].SetTrigger(SlicerMode);
            leftHandFingerAnimators[index].SetTrigger(Hide);
        }

        for (var index = 0; index < rightHandFingerAnimators.Length; index++)
        {
            rightHandFingerAnimators[index].transform.localPosition = Vector3.zero;
            rightHandFingerAnimators[index].transform.rotation = rightHandFingerSlicerREF[index].transform.rotation;

            rightHandFingerAnimators[index].SetTrigger(TransitionMode);
            rightHandFingerAnimators[index].SetTrigger(SlicerMode);
            rightHandFingerAnimators[index].SetTrigger(Hide);
        }

        yield return null;

        // Random.Range with int arguments excludes the upper bound, so any start point index is
        // valid.
        leftHandParent.transform.position =
            references.slicerStartPoints[Random.Range(0, references.slicerStartPoints.Length)].transform.position;
        rightHandParent.transform.position =
            references.slicerStartPoints[Random.Range(0, references.slicerStartPoints.Length)].transform.position;

        yield return null;

        leftHandSlicerDamage.SetActive(true);
        rightHandSlicerDamage.SetActive(true);

        yield return new WaitForSeconds(_slicerConfig.timeBeforeThrow);

        StartCoroutine(ThrowSlicer(leftHandParent, true));

        yield return new WaitForSeconds(_slicerConfig.timeBetweenThrows);

        StartCoroutine(ThrowSlicer(rightHandParent, false));

        yield return new WaitForSeconds(2.5f);


        for (var index = 0; index < leftHandFingerAnimators.Length; index++)
        {
            leftHandFingerAnimators[index].SetTrigger(TransitionMode);
            leftHandFingerAnimators[index].SetTrigger(IdleMode);
        }

        for (var index = 0; index < rightHandFingerAnimators.Length; index++)
        {
            rightHandFingerAnimators[index].SetTrigger(TransitionMode);
            rightHandFingerAnimators[index].SetTrigger(IdleMode);
        }

        leftHandSlicerDamage.SetActive(false);
        rightHandSlicerDamage.SetActive(false);
    }


    /// <summary>
    /// Shows the fingers after 0.25 s and locks the direction to the King at that moment. The throw
    /// does not home. The warning points along that direction, for example 90° when the King is
    /// straight above, and the hand leaves 0.25 s later.
    /// </summary>
    private IEnumerator ThrowSlicer(GameObject handParent, bool left)
    {
        yield return new WaitForSeconds(0.25f);

        float angle;
        if (left)
        {
            for (int i = 0; i < leftHandFingerAnimators.Length; i++)
            {
                leftHandFingerAnimators[i].SetTrigger(Show);
            }
        }
        else
        {
            for (int i = 0; i < rightHandFingerAnimators.Length; i++)
            {
                rightHandFingerAnimators[i].SetTrigger(Show);
            }
        }

        var feedbacks = handParent.GetComponent<MechaHandFeedbacksController>();
        var startPos = handParent.transform.position;

        var direction = (KingVariables._theKing.transform.position - startPos).normalized;

        angle = Vector2.SignedAngle(Vector2.right, KingVariables._theKing.transform.position - startPos);
        feedbacks.warningSlicerFeedbacks.transform.rotation = Quaternion.Euler(0f, 0f, angle);
        MMFeedbacksExtensions.Play(feedbacks.warningSlicerFeedbacks, true);

        yield return new WaitForSeconds(0.25f);

        // With SetSpeedBased, the duration argument is read as units per second. A speedSlicer of
        // 50 covers the 150 units in 3 s.
        handParent.transform.DOMove(startPos + direction * 150f, _slicerConfig.speedSlicer).SetSpeedBased(true)
            .SetEase(_slicerConfig.curvePositionToAttack);

        // Each loop adds 360 degrees relative to the current angle. A loopDuration of 0.5 with 6
        // loops gives six full turns over 3 s.
        handParent.transform
            .DOLocalRotate(new Vector3(0f, 0f, 360f), _slicerConfig.loopDuration, RotateMode.Fast).SetLoops(_slicerConfig.numberOfLoops, LoopType.Incremental)
            .SetEase(Ease.Linear).SetRelative();
    }

    #endregion

    #region Util

    /// <summary>
    /// Returns null when no platform is Alive. Otherwise it passes the Alive platforms to
    /// RandomElement.
    /// </summary>
    private MechaGlassPlatformController ChosePlatform()
    {
        return references.glassPlatforms.Count(glassPlatform =>
            glassPlatform.GlassCurrentState == MechaGlassPlatformController.GlassState.Alive) == 0
            ? null
            : references.glassPlatforms.Where(glassPlatform =>
                glassPlatform.GlassCurrentState == MechaGlassPlatformController.GlassState.Alive)
                .RandomElement();
    }

    public void FingersAppear()
    {
        foreach (Animator anim in leftHandFingerAnimators)
        {
            anim.SetTrigger(Appear);
        }

        foreach (Animator anim in rightHandFingerAnimators)
        {
            anim.SetTrigger(Appear);
        }
    }

    public void FingersVanish()
    {
        foreach (Animator anim in leftHandFingerAnimators)
        {
            anim.SetTrigger(Vanish);
        }

        foreach (Animator anim in rightHandFingerAnimators)
        {
            anim.SetTrigger(Vanish);
        }
    }

    /// <summary>
    /// Sends the finger to the nearest outOfScreen point by 2D distance. The strict comparison
    /// keeps the first point on ties.
    /// </summary>
    private void MoveOut(Animator fingerAnim)
    {
        var outIndex = 0;
        var minDistance = 9999f;
        for (int i = 0; i < references.outOfScreen.Length; i++)
        {
            var distance = Vector2.Distance(fingerAnim.transform.position, references.outOfScreen[i].transform.position);

            if (minDistance > distance)
            {
                outIndex = i;
                minDistance = distance;
            }
        }

        fingerAnim.transform.DOMove(references.outOfScreen[outIndex].transform.position, timeToOut);
    }

    /// <summary>
    /// Supplies the forceState dropdown. "NONE" is listed first as the entry that forces nothing.
    /// </summary>
    private List<string> StatesValues()
    {
        var values = System.Enum.GetNames(typeof(State)).ToList();
        values.Insert(0, "NONE");
        return values;
    }

    /// <summary>
    /// Picks at random among states other than _currentState whose count equals the lowest count of
    /// all states, then increments that count. With counts FingerVertical 0, Scrapping 1, Cutting
    /// 0, Slicer 1 and current Cutting, the minimum is 0 and FingerVertical is the only candidate,
    /// so it is returned and rises to 1.
    /// </summary>
    private State NextState()
    {
        // A forced state is returned without touching the counters, so it does not change later
        // picks.
        if (System.Enum.TryParse(forceState, out State nextState))
        {
            return nextState;
        }

        var statesWithMinValue = _stateCounter.Where(pair =>
                pair.Key != _currentState && pair.Value == _stateCounter.Min(p => p.Value)).Select(pair => pair.Key)
            .ToArray();


        var randomState = statesWithMinValue[Random.Range(0, statesWithMinValue.Length)];
        _stateCounter[randomState]++;

        return randomState;
    }

    #endregion
}
