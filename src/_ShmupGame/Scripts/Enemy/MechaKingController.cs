/*
 * Runs a boss fight made of six hand cannons, three on each hand, that take turns through four
 * attack patterns until the global controller asks for a phase change. Start picks the normal or
 * mythic config for each pattern, and AttackCoroutine then loops: NextState picks the least-used
 * pattern, its state coroutine runs to the end, and the loop pauses. The state coroutines move the
 * cannons with DOTween, play MMFeedbacks, spawn projectiles, and set the flags (_followCam, the
 * _asyncAim flags, _supportAttack, _attacking) that LateUpdate reads each frame to track the
 * camera, aim at the king or ease back to rest. SupportAttackCoroutine runs a single-cannon side
 * attack at the same time and clears global.SupportCoroutine when it ends, which is what lets
 * AttackCoroutine finish.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using Rewired;
using UnityEngine;

/// <summary>
/// Many coroutines run at once on these shared fields, so a flag set by one state coroutine can
/// still be read by LateUpdate while another coroutine is running.
/// </summary>
public class MechaKingController : MonoBehaviour
{
    #region Serialized Fields

    /// <summary>
    /// Pause after each finished state in AttackCoroutine before the next one is picked.
    /// </summary>
    [Header("ConfigGlobal")]
    [SerializeField]
    private float timeBetweenAttacks = 2f;
    /// <summary>
    /// Duration of every MoveOut tween.
    /// </summary>
    [SerializeField] private float timeToOut = 1f;
    /// <summary>
    /// Delay before _attacking is set and the first state is picked.
    /// </summary>
    [SerializeField] private float timeBeforeFirstAttack = 2f;
    /// <summary>
    /// Length of the RepositionCannons tweens, and also how long that coroutine waits.
    /// </summary>
    [SerializeField] private float timeToReposition = 2f;
    /// <summary>
    /// Pause between SideSupportState runs inside SupportAttackCoroutine.
    /// </summary>
    [SerializeField] private float timeBetweenSupportAttacks = 6f;
    /// <summary>
    /// Per-second factor for the rest-pose lerp in LateUpdate; at 8 and 60 fps each frame closes
    /// about 8 × 0.0167 ≈ 13% of the remaining gap.
    /// </summary>
    [SerializeField] private float whileNotAttackingSpeed = 8f;

    /// <summary>
    /// Read for WaitingToPhase (ends both loops) and SupportCoroutine (AttackCoroutine waits until
    /// it is null).
    /// </summary>
    [SerializeField] private MechaGlobalController global;
    /// <summary>
    /// Its localPosition.x is added to the side targets, so the side cannons follow the camera
    /// sideways.
    /// </summary>
    [SerializeField] private GameObject regularCamera;
    [SerializeField] private MechaReferences references;

    /// <summary>
    /// Index convention the states depend on: index 1 is the middle cannon (Side and SplitShot),
    /// and 0 and 2 are the corner cannons (Async and Vertical). Left 0 is upper-left, left 2
    /// lower-left, right 2 upper-right and right 0 lower-right; each array needs at least three
    /// entries.
    /// </summary>
    [SerializeField] private Animator[] leftHandCannonAnimators;
    [SerializeField] private Animator[] rightHandCannonAnimators;

    [SerializeField] private GameObject leftHandParent;
    [SerializeField] private GameObject rightHandParent;

    /// <summary>
    /// Rest poses, matched to the animators by index: LateUpdate and RepositionCannons send cannon
    /// i to entry i, so each array must be at least as long as its animator array.
    /// </summary>
    [SerializeField] private Transform[] leftHandCannonTransformsRef;
    [SerializeField] private Transform[] rightHandCannonTransformsRef;

    /// <summary>
    /// Each pattern has a normal and a mythic config; Start copies one of each pair into the
    /// matching underscore field.
    /// </summary>
    [SerializeField, BoxGroup("SideState")] private SideConfig normalSideConfig;
    [SerializeField, BoxGroup("SideState")] private SideConfig mythicSideConfig;
    [SerializeField, BoxGroup("AsyncState")] private AsyncConfig normalAsyncConfig;
    [SerializeField, BoxGroup("AsyncState")] private AsyncConfig mythicAsyncConfig;
    [SerializeField, BoxGroup("SplitShotState")] private SplitShotConfig normalSplitShotConfig;
    [SerializeField, BoxGroup("SplitShotState")] private SplitShotConfig mythicSplitShotConfig;
    [SerializeField, BoxGroup("VerticalState")] private VerticalConfig normalVerticalConfig;
    [SerializeField, BoxGroup("VerticalState")] private VerticalConfig mythicVerticalConfig;

    /// <summary>
    /// Picked from StatesValues. Any name that parses as a State makes NextState always return it;
    /// "NONE" does not parse, so the random pick is used.
    /// </summary>
    [SerializeField, BoxGroup("States Loop"), Dropdown("StatesValues")] private string forceState;

    #endregion

    #region Private Fields

    /// <summary>
    /// Active configs chosen in Start; every state coroutine and LateUpdate read these, not the
    /// serialized pairs.
    /// </summary>
    private SideConfig _sideConfig;
    private AsyncConfig _asyncConfig;
    private SplitShotConfig _splitShotConfig;
    private VerticalConfig _verticalConfig;

    /// <summary>
    /// How many times NextState has picked each state, so that picks favour the least-used ones.
    /// </summary>
    private readonly Dictionary<State, int> _stateCounter = new Dictionary<State, int>();
    /// <summary>
    /// Last state started, which NextState excludes. Before any state runs it holds the default
    /// value Side, so the first random pick is never Side.
    /// </summary>
    private State _currentState;
    /// <summary>
    /// Only the x of these targets is used in LateUpdate; y is tweened separately by DOMoveY.
    /// </summary>
    private Vector3 _leftSideXPos;
    private Vector3 _rightSideXPos;
    private bool _followCam;
    /// <summary>
    /// One aim flag per corner cannon. Each is true only during the cannon's timeAiming window, and
    /// LateUpdate turns that cannon toward the king while it is set.
    /// </summary>
    private bool _asyncAimLeftUp;
    private bool _asyncAimRightUp;
    private bool _asyncAimLeftDown;
    private bool _asyncAimRightDown;
    /// <summary>
    /// While false, LateUpdate eases every cannon back to its rest pose. This class only ever sets
    /// it to true; clearing it goes through Attacking.
    /// </summary>
    private bool _attacking;
    private bool _updateCoroutine;
    /// <summary>
    /// While true, LateUpdate leaves the right middle cannon alone, because the support side attack
    /// only uses the left one.
    /// </summary>
    private bool _supportAttack;
    /// <summary>
    /// Unit directions from each corner cannon to the king, refreshed every aiming frame; each shot
    /// reads its value as the projectile direction.
    /// </summary>
    private Vector3 _kingPosLeftUp;
    private Vector3 _kingPosRightUp;
    private Vector3 _kingPosLeftDown;
    private Vector3 _kingPosRightDown;

    /// <summary>
    /// Setting this to false also ends SupportAttackCoroutine's loop after its current cycle.
    /// </summary>
    public bool Attacking
    {
        get => _attacking;
        set => _attacking = value;
    }

    #endregion

    #region Start/LateUpdate

    /// <summary>
    /// BossDifficulty is read once here; a later difficulty change does not swap the configs.
    /// </summary>
    private void Start()
    {
        _sideConfig = GameManager.Instance.BossDifficulty == BossDifficulty.Mythic ? mythicSideConfig : normalSideConfig;
        _asyncConfig = GameManager.Instance.BossDifficulty == BossDifficulty.Mythic ? mythicAsyncConfig : normalAsyncConfig;
        _splitShotConfig = GameManager.Instance.BossDifficulty == BossDifficulty.Mythic ? mythicSplitShotConfig : normalSplitShotConfig;
        _verticalConfig = GameManager.Instance.BossDifficulty == BossDifficulty.Mythic ? mythicVerticalConfig : normalVerticalConfig;

        // Seeds a zero count for every State, so NextState's Min and Where see all four keys from
        // the first pick.
        foreach (State state in System.Enum.GetValues(typeof(State)))
        {
            _stateCounter[state] = 0;
        }
    }

    private void LateUpdate()
    {
        // Moves only x toward the side slot's x plus the camera's local x. z is forced to 0 and y
        // is left to the DOMoveY tween. With sideCameraFollowSpeed 5 at dt 0.02, each frame covers
        // 10% of the gap.
        if (_followCam)
        {
            Vector3 leftCannonSideCameraFollowPosition = leftHandCannonAnimators[1].transform.position;
            leftCannonSideCameraFollowPosition.x =
                Mathf.Lerp(leftHandCannonAnimators[1].transform.position.x,
                    _leftSideXPos.x + regularCamera.transform.localPosition.x,
                    _sideConfig.sideCameraFollowSpeed * Time.deltaTime);
            leftHandCannonAnimators[1].transform.position = new Vector3(leftCannonSideCameraFollowPosition.x, leftHandCannonAnimators[1].transform.position.y, 0f);

            // In support mode only the left middle cannon tracks its slot.
            if (!(_supportAttack))
            {
                Vector3 rightCannonSideCameraFollowPosition = rightHandCannonAnimators[1].transform.position;
                rightCannonSideCameraFollowPosition.x =
                    Mathf.Lerp(rightHandCannonAnimators[1].transform.position.x,
                        _rightSideXPos.x + regularCamera.transform.localPosition.x,
                        _sideConfig.sideCameraFollowSpeed * Time.deltaTime);
                rightHandCannonAnimators[1].transform.position = new Vector3(rightCannonSideCameraFollowPosition.x, rightHandCannonAnimators[1].transform.position.y, 0f);
            }
        }

        // SignedAngle from +x gives the z rotation that points the cannon's +x at the king (king
        // straight above gives 90°). The rotation eases toward it, while the stored direction is
        // exact and taken from the latest frame.
        if (_asyncAimLeftUp)
        {
            Vector3 targetVector = KingVariables._theKing.transform.position - leftHandCannonAnimators[0].transform.position;
            float angle = Vector2.SignedAngle(Vector2.right, targetVector);
            leftHandCannonAnimators[0].transform.rotation = Quaternion.Lerp(leftHandCannonAnimators[0].transform.rotation, Quaternion.Euler(0f, 0f, angle),
                _asyncConfig.rotationLerpSpeed * Time.deltaTime);
            _kingPosLeftUp = (KingVariables._theKing.transform.position - leftHandCannonAnimators[0].transform.position).normalized;
        }

        if (_asyncAimRightUp)
        {
            Vector3 targetVector = KingVariables._theKing.transform.position - rightHandCannonAnimators[2].transform.position;
            float angle = Vector2.SignedAngle(Vector2.right, targetVector);
            rightHandCannonAnimators[2].transform.rotation = Quaternion.Lerp(rightHandCannonAnimators[2].transform.rotation, Quaternion.Euler(0f, 0f, angle),
                _asyncConfig.rotationLerpSpeed * Time.deltaTime);
            _kingPosRightUp = (KingVariables._theKing.transform.position - rightHandCannonAnimators[2].transform.position).normalized;
        }

        if (_asyncAimLeftDown)
        {
            Vector3 targetVector = KingVariables._theKing.transform.position - leftHandCannonAnimators[2].transform.position;
            float angle = Vector2.SignedAngle(Vector2.right, targetVector);
            leftHandCannonAnimators[2].transform.rotation = Quaternion.Lerp(leftHandCannonAnimators[2].transform.rotation, Quaternion.Euler(0f, 0f, angle),
                _asyncConfig.rotationLerpSpeed * Time.deltaTime);
            _kingPosLeftDown = (KingVariables._theKing.transform.position - leftHandCannonAnimators[2].transform.position).normalized;
        }

        if (_asyncAimRightDown)
        {
            Vector3 targetVector = KingVariables._theKing.transform.position - rightHandCannonAnimators[0].transform.position;
            float angle = Vector2.SignedAngle(Vector2.right, targetVector);
            rightHandCannonAnimators[0].transform.rotation = Quaternion.Lerp(rightHandCannonAnimators[0].transform.rotation, Quaternion.Euler(0f, 0f, angle),
                _asyncConfig.rotationLerpSpeed * Time.deltaTime);
            _kingPosRightDown = (KingVariables._theKing.transform.position - rightHandCannonAnimators[0].transform.position).normalized;
        }

        // Rest-pose pull: position and z rotation both ease toward the same-index reference
        // transform, with x and y rotation dropped to 0.
        if (!_attacking)
        {
            for (int i = 0; i < leftHandCannonAnimators.Length; i++)
            {
                leftHandCannonAnimators[i].transform.position = Vector3.Lerp(leftHandCannonAnimators[i].transform.position, leftHandCannonTransformsRef[i].transform.position,
                    whileNotAttackingSpeed * Time.deltaTime);
                leftHandCannonAnimators[i].transform.rotation = Quaternion.Lerp(leftHandCannonAnimators[i].transform.rotation,
                    Quaternion.Euler(0f, 0f, leftHandCannonTransformsRef[i].eulerAngles.z), whileNotAttackingSpeed * Time.deltaTime);
            }

            for (int i = 0; i < rightHandCannonAnimators.Length; i++)
            {
                rightHandCannonAnimators[i].transform.position = Vector3.Lerp(rightHandCannonAnimators[i].transform.position, rightHandCannonTransformsRef[i].transform.position,
                    whileNotAttackingSpeed * Time.deltaTime);
                rightHandCannonAnimators[i].transform.rotation = Quaternion.Lerp(rightHandCannonAnimators[i].transform.rotation,
                    Quaternion.Euler(0f, 0f, rightHandCannonTransformsRef[i].eulerAngles.z), whileNotAttackingSpeed * Time.deltaTime);
            }
        }
    }

    #endregion

    /// <summary>
    /// Button exposes this in the inspector through NaughtyAttributes; each call starts another
    /// independent attack loop.
    /// </summary>
    [Button]
    public void StartKingBoss()
    {
        StartCoroutine(AttackCoroutine());
    }

    /// <summary>
    /// Main loop: pick a state, wait for its coroutine to finish, pause, and repeat until the
    /// global controller sets WaitingToPhase.
    /// </summary>
    private IEnumerator AttackCoroutine()
    {
        yield return new WaitForSeconds(timeBeforeFirstAttack);

        // Set before the first state so that LateUpdate's rest-pose pull stops working against the
        // attack tweens.
        _attacking = true;

        do
        {
            State nextState = NextState();

            switch (nextState)
            {
                case State.Side:
                    // yield return on StartCoroutine waits for the whole state, including its
                    // timed waits, before the loop continues.
                    yield return StartCoroutine(SideState());
                    break;
                case State.Async:
                    yield return StartCoroutine(AsyncState());
                    break;
                case State.SplitShot:
                    yield return StartCoroutine(SplitShotState());
                    break;
                case State.Vertical:
                    yield return StartCoroutine(VerticalState());
                    break;
                default:
                    yield return null;
                    break;
            }

            yield return new WaitForSeconds(timeBetweenAttacks);
        } while (!(global.WaitingToPhase));

        // Waits until SupportAttackCoroutine has cleared SupportCoroutine, then resets
        // WaitingToPhase as the last step.
        yield return new WaitWhile(() => global.SupportCoroutine != null);
            global.WaitingToPhase = false;
    }

    /// <summary>
    /// Moves all six cannons off screen, then repeats the left-only side attack until
    /// WaitingToPhase is set or _attacking is cleared. It nulls global.SupportCoroutine at the end,
    /// which releases AttackCoroutine's WaitWhile.
    /// </summary>
    public IEnumerator SupportAttackCoroutine()
    {
        _attacking = true;

        MoveOut(leftHandCannonAnimators[0]);
        MoveOut(leftHandCannonAnimators[1]);
        MoveOut(leftHandCannonAnimators[2]);
        MoveOut(rightHandCannonAnimators[0]);
        MoveOut(rightHandCannonAnimators[1]);
        MoveOut(rightHandCannonAnimators[2]);

        // Fixed one-second wait after the MoveOut tweens start.
        yield return new WaitForSeconds(1f);

        do
        {
            yield return StartCoroutine(SideSupportState());

            yield return new WaitForSeconds(timeBetweenSupportAttacks);
        } while (!(global.WaitingToPhase) && _attacking);

        global.SupportCoroutine = null;
    }

    /// <summary>
    /// Tweens every cannon to its rest pose and rotation (z only) over timeToReposition, using the
    /// async rotation curve. The wait lasts the full duration, so a caller that yields on this
    /// coroutine resumes once the tweens have had that long.
    /// </summary>
    public IEnumerator RepositionCannons()
    {
        for (int i = 0; i < leftHandCannonAnimators.Length; i++)
        {
            leftHandCannonAnimators[i].transform.DOMove(leftHandCannonTransformsRef[i].position, 
                timeToReposition);
            leftHandCannonAnimators[i].transform.DORotate(new Vector3(0f,0f,leftHandCannonTransformsRef[i].eulerAngles.z), 
                timeToReposition).SetEase(_asyncConfig.curveRotationToStart);
        }
        
        for (int i = 0; i < rightHandCannonAnimators.Length; i++)
        {
            rightHandCannonAnimators[i].transform.DOMove(rightHandCannonTransformsRef[i].position, 
                timeToReposition);
            rightHandCannonAnimators[i].transform.DORotate(new Vector3(0f,0f,rightHandCannonTransformsRef[i].eulerAngles.z), 
                timeToReposition).SetEase(_asyncConfig.curveRotationToStart);
        }

        yield return new WaitForSeconds(timeToReposition);
    }

    #region Side Attack

    /// <summary>
    /// Animator parameter hashes are computed once; they must match the parameter names in the
    /// cannon Animator controllers.
    /// </summary>
    private static readonly int ShootBase = Animator.StringToHash("ShootBase");
    private static readonly int MeleeDamageMode = Animator.StringToHash("MeleeDamageMode");

    [Button]
    public void SideAttack()
    {
        StartCoroutine(SideState());
    }

    /// <summary>
    /// Corner cannons leave the screen and both middle cannons go to side slots, with the pair of
    /// slots chosen anew for each attack. Each attack takes timeToPosition + timeChargingShots +
    /// 0.13 + timeAfterShots + timeBetweenShots seconds.
    /// </summary>
    private IEnumerator SideState()
    {
        _currentState = State.Side;

        MoveOut(leftHandCannonAnimators[0]);
        MoveOut(leftHandCannonAnimators[2]);
        MoveOut(rightHandCannonAnimators[0]);
        MoveOut(rightHandCannonAnimators[2]);

        // Each pair names two of the three side slots, one for each cannon;
        // references.sideLeftCannon and sideRightCannon need at least three entries.
        List<List<int>> layouts = new List<List<int>> { new List<int> { 0, 1 }, new List<int> { 1, 2 }, new List<int> { 0, 2 } };
        int _currentIndex = 0;

        MechaCannonReferences feedbacksControllerLeft = leftHandCannonAnimators[1].GetComponent<MechaCannonReferences>();
        MechaCannonReferences feedbacksControllerRight = rightHandCannonAnimators[1].GetComponent<MechaCannonReferences>();


        for (int counter = 0; counter < _sideConfig.numberOfAttacks; counter++)
        {
            // The pair order is reshuffled every third attack while _currentIndex cycles 0, 1, 2,
            // so each block of three attacks uses every pair once. With five attacks, attacks 0 to
            // 2 use one shuffled order, and attack 3 reshuffles with the index back at 0.
            if (counter % 3 == 0)
            {
                MMLists.Shuffle(layouts);
            }

            // Shuffling inside the pair decides which slot goes to the left cannon and which to
            // the right; the pair lists are shuffled in place, so the order carries over to later
            // attacks.
            MMLists.Shuffle(layouts[_currentIndex]);

            _leftSideXPos = references.sideLeftCannon[layouts[_currentIndex][0]].position;
            _rightSideXPos = references.sideRightCannon[layouts[_currentIndex][1]].position;
            // Turned on here so that LateUpdate handles x while the DOMoveY tweens below handle y.
            _followCam = true;

            leftHandCannonAnimators[1].transform.DOMoveY(references.sideLeftCannon[layouts[_currentIndex][0]].position.y, _sideConfig.timeToPosition);
            leftHandCannonAnimators[1].transform.DOLocalRotate(new Vector3(0f, 0f, references.sideLeftCannon[layouts[_currentIndex][0]].eulerAngles.z), _sideConfig.timeToPosition).SetEase(_sideConfig.curveRotationToStart);
            rightHandCannonAnimators[1].transform.DOMoveY(references.sideRightCannon[layouts[_currentIndex][1]].position.y, _sideConfig.timeToPosition);
            rightHandCannonAnimators[1].transform.DOLocalRotate(new Vector3(0f,0f,references.sideRightCannon[layouts[_currentIndex][1]].eulerAngles.z),
                _sideConfig.timeToPosition).SetEase(_sideConfig.curveRotationToStart);

            yield return new WaitForSeconds(_sideConfig.timeToPosition);

            MMFeedbacksExtensions.Play(feedbacksControllerLeft.warning, true);
            MMFeedbacksExtensions.Play(feedbacksControllerRight.warning, true);

            yield return new WaitForSeconds(_sideConfig.timeChargingShots);

            leftHandCannonAnimators[1].SetTrigger(ShootLaser);
            rightHandCannonAnimators[1].SetTrigger(ShootLaser);

            yield return new WaitForSeconds(0.13f);

            MMFeedbacksExtensions.Play(feedbacksControllerLeft.attack, true);
            MMFeedbacksExtensions.Play(feedbacksControllerRight.attack, true);

            // Damage objects are active only for the first half of timeAfterShots, while
            // MeleeDamageMode stays on for all of it.
            _sideConfig.leftCannonSideAttackDamage.SetActive(true);
            _sideConfig.rightCannonSideAttackDamage.SetActive(true);

            leftHandCannonAnimators[1].SetBool(MeleeDamageMode, true);
            rightHandCannonAnimators[1].SetBool(MeleeDamageMode, true);

            yield return new WaitForSeconds(_sideConfig.timeAfterShots / 2f);

            _sideConfig.leftCannonSideAttackDamage.SetActive(false);
            _sideConfig.rightCannonSideAttackDamage.SetActive(false);

            yield return new WaitForSeconds(_sideConfig.timeAfterShots / 2f);

            leftHandCannonAnimators[1].SetBool(MeleeDamageMode, false);
            rightHandCannonAnimators[1].SetBool(MeleeDamageMode, false);

            yield return new WaitForSeconds(_sideConfig.timeBetweenShots);

            _currentIndex += 1;
            if (_currentIndex > 2) _currentIndex = 0;
            // Turns camera following off between attacks; the next iteration turns it back on
            // after choosing new targets.
            _followCam = false;
        }
    }

    /// <summary>
    /// One left-only side attack using _sideConfig timings; only slot 0 or 1 is used (Random.value
    /// above 0.5 picks 0).
    /// </summary>
    private IEnumerator SideSupportState()
    {
        // Tells LateUpdate to skip the right middle cannon while this runs.
        _supportAttack = true;

        MechaCannonReferences feedbacksControllerLeft = leftHandCannonAnimators[1].GetComponent<MechaCannonReferences>();

        int _currentIndex = Random.value > 0.5f ? 0 : 1;

        _leftSideXPos = references.sideLeftCannon[_currentIndex].position;
        _followCam = true;

        leftHandCannonAnimators[1].transform.DOMoveY(references.sideLeftCannon[_currentIndex].position.y, _sideConfig.timeToPosition);
        leftHandCannonAnimators[1].transform.DOLocalRotate(new Vector3(0f, 0f, references.sideLeftCannon[_currentIndex].eulerAngles.z), 
            _sideConfig.timeToPosition).SetEase(_sideConfig.curveRotationToStart);

        yield return new WaitForSeconds(_sideConfig.timeToPosition);

        MMFeedbacksExtensions.Play(feedbacksControllerLeft.warning, true);

        yield return new WaitForSeconds(_sideConfig.timeChargingShots);

        leftHandCannonAnimators[1].SetTrigger(ShootLaser);

        yield return new WaitForSeconds(0.13f);

        MMFeedbacksExtensions.Play(feedbacksControllerLeft.attack, true);

        _sideConfig.leftCannonSideAttackDamage.SetActive(true);

        leftHandCannonAnimators[1].SetBool(MeleeDamageMode, true);

        yield return new WaitForSeconds(_sideConfig.timeAfterShots / 2f);

        _sideConfig.leftCannonSideAttackDamage.SetActive(false);

        yield return new WaitForSeconds(_sideConfig.timeAfterShots / 2f);

        leftHandCannonAnimators[1].SetBool(MeleeDamageMode, false);

        yield return new WaitForSeconds(_sideConfig.timeBetweenShots);

        _followCam = false;
        _supportAttack = false;
    }

    #endregion

    #region Async Attack

    [Button]
    public void AsyncAttack()
    {
        StartCoroutine(AsyncState());
    }

    /// <summary>
    /// Middle cannons leave the screen and the four corner cannons go to the corner references,
    /// then fire aimed shots in turn.
    /// </summary>
    private IEnumerator AsyncState()
    {
        _currentState = State.Async;

        MoveOut(leftHandCannonAnimators[1]);
        MoveOut(rightHandCannonAnimators[1]);

        leftHandCannonAnimators[0].transform.DOMove(references.cornerLeftCannonUp.transform.position, _asyncConfig.timeToPosition);
        leftHandCannonAnimators[0].transform.DOLocalRotate(new Vector3(0f, 0f, references.cornerLeftCannonUp.eulerAngles.z),
            _asyncConfig.timeToPosition).SetEase(_asyncConfig.curveRotationToStart);

        rightHandCannonAnimators[2].transform.DOMove(references.cornerRightCannonUp.transform.position, 1f);
        rightHandCannonAnimators[2].transform.DOLocalRotate(new Vector3(0f,0f,references.cornerRightCannonUp.eulerAngles.z),
            _asyncConfig.timeToPosition).SetEase(_asyncConfig.curveRotationToStart);

        leftHandCannonAnimators[2].transform.DOMove(references.cornerLeftCannonDown.transform.position, _asyncConfig.timeToPosition);
        leftHandCannonAnimators[2].transform.DOLocalRotate(new Vector3(0f,0f,references.cornerLeftCannonDown.eulerAngles.z),
            _asyncConfig.timeToPosition).SetEase(_asyncConfig.curveRotationToStart);

        rightHandCannonAnimators[0].transform.DOMove(references.cornerRightCannonDown.transform.position, 1f);
        rightHandCannonAnimators[0].transform.DOLocalRotate(new Vector3(0f,0f,references.cornerRightCannonDown.eulerAngles.z),
            _asyncConfig.timeToPosition).SetEase(_asyncConfig.curveRotationToStart);

        yield return new WaitForSeconds(_asyncConfig.timeToPosition);

        // Each round starts the four cannons' aim-and-shoot coroutines timeBetweenShoots apart, in
        // the order LU, RU, LD, RD, without waiting for them. With 3 rounds and 0.5 s, this loop
        // takes 6 s.
        for (int counter = 0; counter < _asyncConfig.numberOfShootsPerCannon; counter++)
        {
            StartCoroutine(AsyncAimAndShootCannon(AsyncCannon.LeftUp));
            yield return new WaitForSeconds(_asyncConfig.timeBetweenShoots);
            StartCoroutine(AsyncAimAndShootCannon(AsyncCannon.RightUp));
            yield return new WaitForSeconds(_asyncConfig.timeBetweenShoots);
            StartCoroutine(AsyncAimAndShootCannon(AsyncCannon.LeftDown));
            yield return new WaitForSeconds(_asyncConfig.timeBetweenShoots);
            StartCoroutine(AsyncAimAndShootCannon(AsyncCannon.RightDown));
            yield return new WaitForSeconds(_asyncConfig.timeBetweenShoots);
        }

        yield return new WaitForSeconds(_asyncConfig.timeAfterAllShoots);

        // Clears any aim flag that a still-running shot coroutine left set, so LateUpdate stops
        // rotating the corner cannons.
        _asyncAimLeftUp = false;
        _asyncAimRightUp = false;
        _asyncAimLeftDown = false;
        _asyncAimRightDown = false;
    }

    public enum AsyncCannon { LeftUp, RightUp, LeftDown, RightDown }

    /// <summary>
    /// Sets the cannon's aim flag so LateUpdate turns it toward the king and records the direction.
    /// After timeAiming it clears the flag, waits one frame and reads that direction. The shot
    /// therefore goes where the king was when aiming stopped, not where the king is at firing,
    /// timeBeforeShooting plus 0.13 s later.
    /// </summary>
    private IEnumerator AsyncAimAndShootCannon(AsyncCannon asyncCannon)
    {
        Vector3 instantiatePos = new Vector3();
        Animator cannonAnimator = null;
        Vector3 kingPos = new Vector3();

        switch (asyncCannon)
        {
            case AsyncCannon.LeftUp:
                _asyncAimLeftUp = true;
                cannonAnimator = leftHandCannonAnimators[0];
                yield return new WaitForSeconds(_asyncConfig.timeAiming);
                _asyncAimLeftUp = false;

                // One frame after clearing the flag, the stored direction is the one from the last
                // aiming LateUpdate.
                yield return null;

                instantiatePos = _asyncConfig.asyncProjectileLeftCannonInstantiatePositionUp.transform.position;
                kingPos = _kingPosLeftUp;
                break;
            
            case AsyncCannon.RightUp:
                _asyncAimRightUp = true;
                cannonAnimator = rightHandCannonAnimators[2];
                yield return new WaitForSeconds(_asyncConfig.timeAiming);
                _asyncAimRightUp = false;

                yield return null;
                
                instantiatePos = _asyncConfig.asyncProjectileRightCannonInstantiatePositionUp.transform.position;
                kingPos = _kingPosRightUp;
                break;
            
            case AsyncCannon.LeftDown:
                _asyncAimLeftDown = true;
                cannonAnimator = leftHandCannonAnimators[2];
                yield return new WaitForSeconds(_asyncConfig.timeAiming);
                _asyncAimLeftDown = false;

                yield return null;
                
                instantiatePos = _asyncConfig.asyncProjectileLeftCannonInstantiatePositionDown.transform.position;
                kingPos = _kingPosLeftDown;
                break;
            
            case AsyncCannon.RightDown:
                _asyncAimRightDown = true;
                cannonAnimator = rightHandCannonAnimators[0];
                yield return new WaitForSeconds(_asyncConfig.timeAiming);
                _asyncAimRightDown = false;

                yield return null;
                
                instantiatePos = _asyncConfig.asyncProjectileRightCannonInstantiatePositionDown.transform.position;
                kingPos = _kingPosRightDown;
                break;
        }

        MechaCannonReferences feedbacksController = cannonAnimator.GetComponent<MechaCannonReferences>();

        yield return new WaitForSeconds(_asyncConfig.timeBeforeShooting);

        cannonAnimator.SetTrigger(ShootBase);

        yield return new WaitForSeconds(0.13f);

        MMFeedbacksExtensions.Play(feedbacksController.attack, true);

        // Spawned with no rotation; where the projectile moves comes from MoveDirection and Speed.
        BouncingMissileController projectile = Instantiate(_asyncConfig.asyncProjectilePrefab,
            instantiatePos, Quaternion.identity);
        projectile.MoveDirection = kingPos;
        projectile.Speed = _asyncConfig.projectileSpeed;
    }

    #endregion

    #region Split Shot Attack

    [Button]
    public void SplitShotAttack()
    {
        StartCoroutine(SplitShotState());
    }

    /// <summary>
    /// Middle cannons go to slot 1 on each side and fire alternately with a random spread; corner
    /// cannons leave the screen.
    /// </summary>
    private IEnumerator SplitShotState()
    {
        _currentState = State.SplitShot;

        MoveOut(leftHandCannonAnimators[0]);
        MoveOut(leftHandCannonAnimators[2]);
        MoveOut(rightHandCannonAnimators[0]);
        MoveOut(rightHandCannonAnimators[2]);

        leftHandCannonAnimators[1].transform.DOMove(references.sideLeftCannon[1].position, _splitShotConfig.timeToPosition).
            SetEase(_splitShotConfig.curvePositionToStart);
        leftHandCannonAnimators[1].transform.DOLocalRotate(new Vector3(0f,0f,references.sideLeftCannon[1].eulerAngles.z),
            _splitShotConfig.timeToPosition).SetEase(_splitShotConfig.curveRotationToStart);
        rightHandCannonAnimators[1].transform.DOMove(references.sideRightCannon[1].position, _splitShotConfig.timeToPosition);
        rightHandCannonAnimators[1].transform.DOLocalRotate(new Vector3(0f,0f,references.sideRightCannon[1].eulerAngles.z),
            _splitShotConfig.timeToPosition).SetEase(_splitShotConfig.curveRotationToStart);

        yield return new WaitForSeconds(_splitShotConfig.timeToPosition);

        // Left and right shots alternate timeBetweenShoots apart; each shot coroutine runs on its
        // own and is not awaited.
        for (int counter = 0; counter < _splitShotConfig.numberOfAttacks; counter++)
        {
            StartCoroutine(ShotSplitCannonCoroutine(true, leftHandCannonAnimators[1]));
            yield return new WaitForSeconds(_splitShotConfig.timeBetweenShoots);
            StartCoroutine(ShotSplitCannonCoroutine(false, rightHandCannonAnimators[1]));
            yield return new WaitForSeconds(_splitShotConfig.timeBetweenShoots);
        }

        // Wait some time at end of the attack
        yield return new WaitForSeconds(3f);
    }

    /// <summary>
    /// Turns the cannon to its slot's angle plus a random ±30° over timeToRotate, then after
    /// timeChargingShots fires along the cannon's current world z rotation. If charging is shorter
    /// than the rotation, the shot leaves partway through the turn.
    /// </summary>
    private IEnumerator ShotSplitCannonCoroutine(bool leftCannon, Animator cannonAnimator)
    {
        float angle = 0f;
        MechaCannonReferences feedbacksController = cannonAnimator.GetComponent<MechaCannonReferences>();
        if (leftCannon)
        {
            angle = references.sideLeftCannon[1].eulerAngles.z;
        }
        else
        {
            angle = references.sideRightCannon[1].eulerAngles.z;
        }

        cannonAnimator.transform.DOLocalRotate(new Vector3(0f, 0f, angle + Random.Range(-30f, 30f)), _splitShotConfig.timeToRotate)
            .SetEase(_splitShotConfig.curveRotationToAttack);

        yield return new WaitForSeconds(_splitShotConfig.timeChargingShots);

        cannonAnimator.SetTrigger(ShootBase);

        yield return new WaitForSeconds(0.13f);

        MMFeedbacksExtensions.Play(feedbacksController.attackSplitProjectiles, true);

        // Rotating +x by the z angle gives the firing direction; z = 90° gives (0, 1, 0).
        Vector3 direction = Quaternion.AngleAxis(cannonAnimator.transform.rotation.eulerAngles.z,
            Vector3.forward) * Vector2.right;

        BouncingMissileController projectile = Instantiate(_splitShotConfig.projectilePrefab,
            leftCannon ? _splitShotConfig.leftCannonInstantiatePosition.position : _splitShotConfig.rightCannonInstantiatePosition.position,
            Quaternion.identity);
        projectile.MoveDirection = direction;
        projectile.Speed = _splitShotConfig.bigProjectileSpeed;

        // Random lifetime between the config's min and max. The null check uses Unity's overloaded
        // ==, which also treats an already-destroyed projectile as null.
        yield return new WaitForSeconds(Random.Range(_splitShotConfig.minTimeToDestroyBigProjectile, _splitShotConfig.maxTimeToDestroyBigProjectile));
        
        if (projectile != null)
        {
            projectile.DestroyObject();
        }
    }

    #endregion

    #region Vertical Attack

    [Button]
    public void VerticalAttack()
    {
        StartCoroutine(VerticalState());
    }

    /// <summary>
    /// Middle cannons leave the screen; each round sends the four corner cannons over four
    /// different alive glass platforms, each of which is broken by a shot.
    /// </summary>
    private IEnumerator VerticalState()
    {
        _currentState = State.Vertical;

        MoveOut(leftHandCannonAnimators[1]);
        MoveOut(rightHandCannonAnimators[1]);

        for (int i = 0; i < _verticalConfig.numberOfAttacks; i++)
        {
            // The filter and shuffle pick distinct random platforms each round; indexing 0 to 3
            // assumes at least four are alive.
            List<MechaGlassPlatformController> glassPlatformsUp = references.glassPlatforms
                .Where(glassPlatform => glassPlatform.GlassCurrentState == MechaGlassPlatformController.GlassState.Alive).ToList();
            MMLists.Shuffle(glassPlatformsUp);

            // The round index goes in as respawnTimeCompensation, so later rounds respawn their
            // glass sooner.
            StartCoroutine(ThrowCannonVerticalProjectile(leftHandCannonAnimators[0], glassPlatformsUp[0], i));
            StartCoroutine(ThrowCannonVerticalProjectile(leftHandCannonAnimators[2], glassPlatformsUp[1], i));
            StartCoroutine(ThrowCannonVerticalProjectile(rightHandCannonAnimators[0], glassPlatformsUp[2], i));
            StartCoroutine(ThrowCannonVerticalProjectile(rightHandCannonAnimators[2], glassPlatformsUp[3], i));

            // The three waits add up to more than each shot coroutine's timeToPosition +
            // timePreCharge, so the next round starts timeBetweenAttacks after the previous shots
            // fired.
            yield return new WaitForSeconds(_verticalConfig.timeToPosition);

            yield return new WaitForSeconds(_verticalConfig.timePreCharge);

            yield return new WaitForSeconds(_verticalConfig.timeBetweenAttacks);
        }
    }

    /// <summary>
    /// Marks the platform Broken at once, so the next round's Alive filter skips it even before
    /// DestroyGlassPlatform runs.
    /// </summary>
    private IEnumerator ThrowCannonVerticalProjectile(Animator cannonAnimator, MechaGlassPlatformController glassPlatformChosen, float respawnTimeCompensation)
    {
        glassPlatformChosen.GlassCurrentState = MechaGlassPlatformController.GlassState.Broken;

        // Moves to the platform's x, 12 units above fingerProjectileY, with z 0.
        DOTween.To(() => cannonAnimator.transform.position, x => cannonAnimator.transform.position = x,
            new Vector3(glassPlatformChosen.transform.position.x, references.fingerProjectileY.transform.position.y + 12f, 0f), _verticalConfig.timeToPosition)
            .SetEase(_verticalConfig.curvePositionToStart);
        cannonAnimator.transform.DOLocalRotate(new Vector3(0f, 0f, 0f), _verticalConfig.timeToPosition).SetEase(_verticalConfig.curveRotationToStart);

        yield return new WaitForSeconds(_verticalConfig.timeToPosition);

        MechaCannonReferences feedbacksController = cannonAnimator.GetComponent<MechaCannonReferences>();
        MMFeedbacksExtensions.Play(feedbacksController.warning, true);

        yield return new WaitForSeconds(_verticalConfig.timePreCharge);

        cannonAnimator.SetTrigger(ShootLaser);
        MMFeedbacksExtensions.Play(feedbacksController.attack, true);

        // With timeToRespawnGlass 10, round 2 passes 10 − 2 = 8.
        glassPlatformChosen.DestroyGlassPlatform(_verticalConfig.timeToRespawnGlass - respawnTimeCompensation);
    }


    #endregion

    /// <summary>
    /// Sends the cannon to the nearest outOfScreen point by 2D distance over timeToOut. Index
    /// starts at 0, so entry 0 is used if no point is closer than 9999, and the array needs at
    /// least one entry.
    /// </summary>
    private void MoveOut(Animator cannonAnim)
    {
        int index = 0;
        float minDistance = 9999f;
        for (int i = 0; i < references.outOfScreen.Length; i++)
        {
            float distance = Vector2.Distance(cannonAnim.transform.position, references.outOfScreen[i].transform.position);
            if (minDistance > distance)
            {
                index = i;
                minDistance = distance;
            }
        }

        cannonAnim.transform.DOMove(references.outOfScreen[index].transform.position, timeToOut);
    }

    /// <summary>
    /// Fires Appear on every cannon animator, left hand then right hand.
    /// </summary>
    public void CannonsAppear()
    {
        foreach (var leftAnimator in leftHandCannonAnimators)
        {
            leftAnimator.SetTrigger(Appear);
        }

        foreach (var rightAnimator in rightHandCannonAnimators)
        {
            rightAnimator.SetTrigger(Appear);
        }
    }

    /// <summary>
    /// Fires Vanish on every cannon animator, left hand then right hand.
    /// </summary>
    public void CannonsVanish()
    {
        foreach (var leftAnimator in leftHandCannonAnimators)
        {
            leftAnimator.SetTrigger(Vanish);
        }

        foreach (var rightAnimator in rightHandCannonAnimators)
        {
            rightAnimator.SetTrigger(Vanish);
        }
    }

    /// <summary>
    /// Options for the forceState dropdown: "NONE" first, then the State names in declaration
    /// order.
    /// </summary>
    private List<string> StatesValues()
    {
        List<string> list = System.Enum.GetNames(typeof(State)).ToList();
        list.Insert(0, "NONE");
        return list;
    }

    /// <summary>
    /// A forced state is returned without touching the counters. Otherwise it keeps the states at
    /// the lowest count other than the current one, picks one at random and increments it. With
    /// Side 1, Async 1, SplitShot 0, Vertical 0 and current Async, the candidates are SplitShot and
    /// Vertical.
    /// </summary>
    private State NextState()
    {
        if (System.Enum.TryParse(forceState, out State state))
        {
            return state;
        }

        State[] filteredStates = _stateCounter
            .Where(pair => pair.Key != _currentState && pair.Value == _stateCounter.Min(p => p.Value))
            .Select(pair => pair.Key).ToArray();

        State nextState = filteredStates[UnityEngine.Random.Range(0, filteredStates.Length)];

        _stateCounter[nextState]++;

        return nextState;
    }

    /// <summary>
    /// Side being first matters, because it is _currentState's default value.
    /// </summary>
    private enum State
    {
        Side,
        Async,
        SplitShot,
        Vertical
    }

    private static readonly int Hide = Animator.StringToHash("Hide");
    private static readonly int Attack = Animator.StringToHash("Attack");
    private static readonly int Appear = Animator.StringToHash("Appear");
    private static readonly int Vanish = Animator.StringToHash("Vanish");
    private static readonly int ShootLaser = Animator.StringToHash("ShootLaser");
}
