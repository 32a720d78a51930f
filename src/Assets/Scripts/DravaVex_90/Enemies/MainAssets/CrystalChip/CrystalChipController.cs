/*
 * Drives a ground enemy that patrols, turns around at walls and holes, and attacks when Action
 * finds the King within 50 units horizontally. An attack faces the King, spins up in place, then
 * charges. The charge ends either on a wall contact seen in Update or on a timeout in Attack. Both
 * paths run HitWall, which spawns smoke and a ring of shrapnel, idles, then resumes walking toward
 * the King. Flags such as _preparingAttack, _attacking, _hittingWall, _throwingSharpnel and
 * _turning track the phases, and Action, TurnAround and Update check them before acting. OnDeath
 * stops every coroutine and resets that shared state by hand.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

public class CrystalChipController : IController
{
    [Header("Settings")]
    [SerializeField]
    private bool usePath;
    [SerializeField]
    private float patrolSpeed;
    [SerializeField]
    private float prepareAttackDuration;
    [SerializeField]
    private float prepareAttackRpm;
    [SerializeField]
    private float attackSpeed;
    [SerializeField]
    private float attackMaxDuration;
    [Header("")]
    [SerializeField]
    private int shrapnelCount;
    [SerializeField]
    private CrystalChipShrapnel shrapnelPrefab;
    [Header("References")]
    [SerializeField]
    private Transform body;
    [SerializeField]
    private Transform _smokeInstacePoint;
    [SerializeField]
    private GameObject _smokeShock;
    [Header("Feedbacks")]
    [SerializeField]
    private MMFeedbacks stepsFeedbacks;
    [SerializeField]
    private MMFeedbacks startAttackFeedbacks;
    [SerializeField]
    private MMFeedbacks attackFeedbacks;
    [SerializeField]
    private MMFeedbacks crashFeedbacks;
    /// <summary>
    /// FindPlayer mirrors it on x to match the chase direction, and OnDeath hides it.
    /// </summary>
    [SerializeField]
    private Transform smokeStartRotate;
    
    
    private CorgiController _corgiController;
    private Character _character;
    private CharacterHorizontalMovement _characterHorizontal;
    private AIBrain _aiBrain;
    private AIActionPatrol _aiActionPatrol;
    private DetectorLineAeternum _detectorLineAeternum;
    private MMPath _mmPath;
    
    private Animator _animator;

    private bool _throwingSharpnel;
    private Coroutine _attackCoroutine;
    private bool _preparingAttack;
    private bool _attacking;
    private bool _hittingPlayer;
    private bool _hittingWall;
    /// <summary>
    /// Spin sign, set by FindPlayer: 1 while the enemy moves left, -1 while it moves right.
    /// </summary>
    private sbyte _direction;
    /// <summary>
    /// Degrees added to the body rotation each frame during the wind-up and the charge;
    /// PrepareAttack sets it, and the charge keeps its last value.
    /// </summary>
    private float _currentAngleRotation;
    private bool _turning;
    /// <summary>
    /// Latest smoke instance from HitWall, kept so OnDeath can destroy it.
    /// </summary>
    private GameObject _smokeShockClone;
    
    private static readonly int Status = Animator.StringToHash("status");
    private static readonly int ParticleStart = Animator.StringToHash("particleStart");

    /// <summary>
    /// The values are sent as integers to the animator's status parameter, so their order fixes the
    /// numbers 0 to 4 the animator receives.
    /// </summary>
    private enum _anims
    {
        idle,
        walking,
        chargeAttack,
        attack,
        stunned
    }
    
    protected override void Awake()
    {
        base.Awake();
        _corgiController = GetComponent<CorgiController>();
        _character = GetComponent<Character>();
        _characterHorizontal = GetComponent<CharacterHorizontalMovement>();
        _aiBrain = GetComponent<AIBrain>();
        _aiActionPatrol = GetComponent<AIActionPatrol>();
        _detectorLineAeternum = GetComponent<DetectorLineAeternum>();
        _mmPath = GetComponent<MMPath>();
        
        _animator = GetComponent<Animator>();
    }

    protected override void Start()
    {
        // State selection is delayed by 0.1 s, and SelectState also sets the patrol speed.
        Invoke(nameof(SelectState), 0.1f);
        _animator.SetInteger(Status, (int)_anims.walking);

        health.OnDeath += OnDeath;
        health.OnRevive += OnRevive;
        
        // Wall and hole detections both go through the same guarded turn.
        aiActionPatrol.OnWallDetected += TurnAround;
        aiActionPatrol.OnHoleDetected += TurnAround;
    }
    
    private void TurnAround()
    {
        // A turn is refused during any attack phase or another turn, so a patrol reversal never
        // interrupts a charge.
        if (_attacking || _preparingAttack || _hittingWall || _hittingPlayer || _throwingSharpnel || _turning)
            return;
        
        StartCoroutine(TurnAroundCoroutine());
    }

    private IEnumerator TurnAroundCoroutine()
    {
        if (_attacking || _preparingAttack || _hittingWall || _hittingPlayer || _throwingSharpnel || _turning)
            yield break;
        
        _turning = true;
        // The tween id includes the instance id, so killing by id cancels only this enemy's speed
        // tween. The slow-down takes speed from full to zero over 0.3 s.
        DOTween.Kill("CrystalChipTurn" + GetInstanceID());
        DOVirtual.Float(1, 0, 0.3f, f =>
            {
                characterHorizontalMovement.MovementSpeedMultiplier = f;
            }).SetEase(Ease.Linear)
            .SetId("CrystalChipTurn" + GetInstanceID());
        // Waits until the current animation loop is within its first tenth before switching the
        // animation.
        yield return new WaitUntil(() =>
        {
            return characterAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1 < 0.1f;
        });
        characterAnimator.SetInteger(Status, 5);
        yield return new WaitForSeconds(1f);
        characterAnimator.SetInteger(Status, (int)_anims.walking);
        // The patrol reverses only after the 1 s pause. Speed then eases back to full over 0.2 s
        // and the facing flips.
        _aiActionPatrol.GoOpposite();
        DOTween.Kill("CrystalChipTurn" + GetInstanceID());
        DOVirtual.Float(0, 1, 0.2f, f =>
            {
                characterHorizontalMovement.MovementSpeedMultiplier = f;
            }).SetEase(Ease.Linear)
            .SetId("CrystalChipTurn" + GetInstanceID());
        character.Face(character.IsFacingRight ? Character.FacingDirections.Left : Character.FacingDirections.Right);
        yield return new WaitForSeconds(0.2f);
        // _turning stays set for another 0.2 s, so Update and Action stay idle until the ease-in
        // is done.
        _turning = false;
    }

    private void OnRevive()
    {
        _animator.enabled = true;
    }

    private void OnDeath()
    {
        // Stopping every coroutine leaves their flags and speed values where they were, so each
        // one is reset below.
        StopAllCoroutines();

        if (_smokeShockClone != null)
        {
            Destroy(_smokeShockClone);
        }
        
        stepsFeedbacks?.StopFeedbacks();
        startAttackFeedbacks?.StopFeedbacks();
        attackFeedbacks?.StopFeedbacks();
        crashFeedbacks?.StopFeedbacks();
        
        _preparingAttack = false;
        _attacking = false;
        _hittingPlayer = false;
        _hittingWall = false;
        _turning = false;
        _throwingSharpnel = false;
        _currentAngleRotation = 0;
        smokeStartRotate.gameObject.SetActive(false);
        _characterHorizontal.MovementSpeedMultiplier = 1;
        _characterHorizontal.MovementSpeed = patrolSpeed;
        _animator.SetInteger(Status, (int)_anims.walking);
        // The animator stays off until OnRevive enables it again.
        _animator.enabled = false;
        body.rotation = Quaternion.identity;
    }

    private void SelectState()
    {
        if (usePath)
        {
            _aiBrain.TransitionToState("PatrolPath");
        }
        else
        {
            _aiBrain.TransitionToState("Patrol");
        }

        _characterHorizontal.MovementSpeed = patrolSpeed;
    }

    protected override void Update()
    {
        if (_turning)
        {
            return;
        }
        // The angle already includes Time.deltaTime. With a 60 rpm peak, the body turns about 360
        // degrees per second at full spin.
        if (_preparingAttack || _attacking)
        {
            body.rotation *= Quaternion.AngleAxis(_currentAngleRotation, Vector3.forward);
        }

        if (_attacking)
        {
            // A wall hit counts only on the side the enemy faces.
            if ((!character.IsFacingRight && _corgiController.State.IsCollidingLeft) ||
                (character.IsFacingRight && _corgiController.State.IsCollidingRight))
            {
                // Stopping the charge coroutine skips its own ending, so _attacking is cleared
                // here and HitWall is started directly.
                if (_attackCoroutine != null)
                {
                    StopCoroutine(_attackCoroutine);
                }
                StartCoroutine(HitWall());
                _attacking = false;
                    
                crashFeedbacks?.PlayFeedbacks();
            }
        }
    }

    public override void Action()
    {
        base.Action(); 
        // An attack starts only from plain patrol, and only when the King is less than 50 units
        // away on x; height is ignored.
        if (!_turning && !_attacking && !_hittingPlayer && !_hittingWall && !_preparingAttack && 
            Mathf.Abs(transform.position.x - KingVariables._theKing.transform.position.x) < 50)
        {
            FindPlayer();
            StartCoroutine(PrepareAttack());
        }
    }

    private IEnumerator PrepareAttack()
    {
        if (_preparingAttack)
            yield break;
        
        _preparingAttack = true;
        yield return null;
        
        startAttackFeedbacks?.PlayFeedbacks();
        // Movement stops for the wind-up, and the fixed 0.667 s wait runs before any spin.
        _characterHorizontal.MovementSpeed = 0;
        _animator.SetInteger(Status, (int)_anims.chargeAttack);
        _animator.SetInteger("activa", 1);
        yield return new WaitForSeconds(0.667f);
        
        
        // i grows by deltaTime / prepareAttackDuration each frame, so it reaches 1 after about
        // prepareAttackDuration seconds; for example, 2 s at 50 fps takes about 100 frames.
        // FindPlayer runs every frame, so the enemy keeps facing the King until the charge starts.
        for (float i = 0; i <= 1; i += 1 / prepareAttackDuration * Time.deltaTime)
        {
            // _direction makes the body spin counterclockwise while heading left and clockwise
            // while heading right.
            _currentAngleRotation = i * prepareAttackRpm / 60f * 360 * Time.deltaTime * _direction;
            FindPlayer();
            yield return null;
        }

        // The handle is kept so Update can stop the charge on a wall hit.
        _attackCoroutine = StartCoroutine(Attack());
        _preparingAttack = false;
    }

    private IEnumerator Attack()
    {
        if (_attacking)
            yield break;
        
        _attacking = true;
        if (startAttackFeedbacks && startAttackFeedbacks.IsPlaying)
        {
            startAttackFeedbacks.StopFeedbacks();
        }
        attackFeedbacks?.PlayFeedbacks();
        _characterHorizontal.MovementSpeed = attackSpeed;
        _animator.SetInteger(Status, (int)_anims.attack);

        var startTime = Time.time;
        // The loop ends on timeout or once HitWall has begun.
        while (Time.time - startTime < attackMaxDuration && !_hittingWall)
        {
            if (!_corgiController.State.IsGrounded)
            {
                // Airborne time still counts, but after landing at least 0.5 s of charge remains.
                // For example, with attackMaxDuration 3, landing at 2.8 s leaves 0.2 s, so
                // startTime moves 0.3 s later and 0.5 s remain.
                yield return new WaitUntil(() => _corgiController.State.IsGrounded);
                var remainingTime = attackMaxDuration - (Time.time - startTime);
                if (remainingTime < 0.5f)
                {
                    startTime += 0.5f - remainingTime;
                }
            }
            else
            {
                yield return null;
            }
        }

        // A timeout ends in the same crash sequence as a wall hit.
        if (!_hittingWall)
        {
            StartCoroutine(HitWall());
        }
        _attacking = false;
    }

    private IEnumerator HitPlayer()
    {
        if (_hittingPlayer)
            yield break;
        
        _hittingPlayer = true;
        _characterHorizontal.MovementSpeed = 0;
        body.rotation = Quaternion.identity;
        _animator.SetInteger(Status, (int)_anims.idle);
        
        yield return new WaitForSeconds(2f);
        
        _characterHorizontal.MovementSpeed = patrolSpeed;
        FindPlayer();
        _currentAngleRotation = 0;
        _animator.SetInteger(Status, (int)_anims.walking);
        var previousDistance = _detectorLineAeternum.DetectionDistance;
        _detectorLineAeternum.DetectionDistance = 0;
        yield return null;
        _detectorLineAeternum.DetectionDistance = previousDistance;
        _hittingPlayer = false;
    }

    private IEnumerator HitWall()
    {
        if (_hittingWall)
            yield break;
        
        // While set, this flag blocks Action and TurnAround until the last frame of this
        // coroutine.
        _hittingWall = true;
        if (attackFeedbacks && attackFeedbacks.IsPlaying)
        {
            attackFeedbacks.StopFeedbacks();
        }
        _animator.SetInteger("activa", 0);
        
        _smokeShockClone = Instantiate(_smokeShock, transform.position, Quaternion.identity);
        
        _characterHorizontal.MovementSpeed = 0;
        body.rotation = Quaternion.identity;
        yield return new WaitForSeconds(0.1f);
        // Shrapnel is thrown only while the Character component is enabled.
        if (_character.enabled)
        {
            StartCoroutine(ThrowShrapnel());
        }
        // The idle animation and the 1 s pause both wait until the enemy is on the ground.
        yield return new WaitUntil(() => corgiController.State.IsGrounded);
        _animator.SetInteger(Status, (int)_anims.idle);
        
        yield return new WaitForSeconds(1f);
        
        _characterHorizontal.MovementSpeed = patrolSpeed;
        FindPlayer();
        _currentAngleRotation = 0;
        _animator.SetInteger(Status, (int)_anims.walking);
        // The detector distance stays at zero for one frame before the flag clears, and then the
        // stored value is restored.
        var previousDistance = _detectorLineAeternum.DetectionDistance;
        _detectorLineAeternum.DetectionDistance = 0;
        yield return null;
        _detectorLineAeternum.DetectionDistance = previousDistance;
        _hittingWall = false;
    }

    private void FindPlayer()
    {
        // Moves toward and faces the King's x position; a tie counts as right.
        if (transform.position.x > KingVariables._theKing.transform.position.x)
        {
            _characterHorizontal.SetHorizontalMove(-1);
            _direction = 1;
            smokeStartRotate.localScale = new Vector3(1, 1, 1);
            character.Face(Character.FacingDirections.Left);
            _aiActionPatrol.GoLeft();
        }
        else
        {
            _characterHorizontal.SetHorizontalMove(1);
            _direction = -1;
            smokeStartRotate.localScale = new Vector3(-1, 1, 1);
            character.Face(Character.FacingDirections.Right);
            _aiActionPatrol.GoRight();
        }
    }
    
    private IEnumerator ThrowShrapnel()
    {
        if (_throwingSharpnel)
            yield break;
        
        _throwingSharpnel = true;
        // Pieces are spaced evenly, with a random offset inside one gap. For example, 6 pieces
        // give 60-degree steps, and an offset of 20 yields 20, 80, 140, 200, 260 and 320 degrees.
        var angleBetweenShrapnel = 360f / shrapnelCount;
        var initialRotation = UnityEngine.Random.Range(0f, angleBetweenShrapnel);

        for (var i = 0; i < shrapnelCount; i++)
        {
            Instantiate(shrapnelPrefab, transform.position, Quaternion.AngleAxis(angleBetweenShrapnel * i + initialRotation, Vector3.forward));
        }

        // The guard stays set for prepareAttackDuration after the burst, so overlapping HitWall
        // runs cannot throw twice in that window.
        yield return new WaitForSeconds(prepareAttackDuration);
        _throwingSharpnel = false;
    }

    private void PlayStepFeedbacks()
    {
        stepsFeedbacks?.PlayFeedbacks();
    }
}
