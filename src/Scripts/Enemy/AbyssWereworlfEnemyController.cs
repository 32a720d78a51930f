/*
 * Drives a patrolling enemy whose attack is a straight dash at the king that carries it into a
 * portal and out of another. `Action` starts `Attack` unless a run is active or the cooldown is
 * pending, and `NoAction` resumes patrol feedbacks between runs. `Attack` charges, clamps the dash
 * length, tweens `codeTransform` through fixed points along the dash direction and shrinks the hit
 * collider as it enters the portal. It then plays an exit at the starting spot and resets
 * everything. `_pathPoint` records the current phase; `Update` uses it to carry the feedback root
 * along during the dash, and `OnEnemyDeath` uses it to decide whether portal-disappear feedbacks
 * play.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;
using Random = UnityEngine.Random;

public class AbyssWereworlfEnemyController : IController
{
    [SerializeField] private float attackSpeed;
    /// <summary>
    /// Upper bound on the first dash leg; targets further away are pulled in to this distance along
    /// the same direction.
    /// </summary>
    [SerializeField] private float attackMaxDistance;
    [SerializeField] private Ease attackMoveEase;
    /// <summary>
    /// Seconds after a run finishes during which `_inCooldown` stays true, so `Action` is ignored
    /// while `NoAction` can still patrol.
    /// </summary>
    [SerializeField] private float timePatrollingBetweenAttacks;
    [SerializeField] private float loadAttackDuration;
    /// <summary>
    /// Each renderer is paired by index with the property block of the same index created in
    /// `Awake`.
    /// </summary>
    [SerializeField] private SpriteRenderer[] maskRenderers = new SpriteRenderer[0];
    
    [Header("References")]
    [SerializeField] private BoxCollider2D attackCollider;
    [SerializeField] private Transform enterPortal;
    [SerializeField] private Transform exitPortal;
    [SerializeField] private Transform feedbacksRoot;
    [SerializeField] private Transform feedbacksDamageTarget;
    [SerializeField] private Transform feedbacksDeathTarget;

    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks preventAttackFeedbacks;
    [SerializeField] private MMFeedbacks startAttackFeedbacks;
    [SerializeField] private MMFeedbacks appearExitPortal;
    [SerializeField] private MMFeedbacks enterPortalsFeedbacks;
    [SerializeField] private MMFeedbacks exitPortalsFeedbacks;
    [SerializeField] private MMFeedbacks enterPortalDisappear;
    [SerializeField] private MMFeedbacks exitPortalDisappear;
    [SerializeField] private MMFeedbacks patrolFeedbacks;
    
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorEnterPortalStatus = Animator.StringToHash("enterPortalStatus");
    private static readonly int AnimatorExitPortalStatus = Animator.StringToHash("exitPortalStatus");
    private static readonly int AnimatorFakeExit = Animator.StringToHash("FakeExit");
    private static readonly int ShaderMaskPos = Shader.PropertyToID("_maskPos");
    private static readonly int ShaderMaskRot = Shader.PropertyToID("_maskRot");
        
    private bool _working;
    private bool _inCooldown;
    private bool loadingAttack;
    private PathPoint _pathPoint;
    private MaterialPropertyBlock[] _propertyBlocks;
    private float _defaultSpeed;
    private Vector2 _defaultColliderSize;
    private Vector2 _defaultColliderOffset;

    
    /// <summary>
    /// Phases of one attack in the order `Attack` sets them; `Patrol` is set by `NoAction`, and
    /// `End` marks the reset at the close of a run.
    /// </summary>
    private enum PathPoint
    {
        Patrol,
        Fly,
        EnterPortalOpen,
        EnterPortal,
        Hide,
        ExitPortal,
        End
    }

    protected override void Awake()
    {
        base.Awake();
        // Captured before any attack changes the collider, so `OnEnemyRevive` can restore it even
        // if death came mid-shrink.
        _defaultColliderSize = attackCollider.size;
        _defaultColliderOffset = attackCollider.offset;
        
        //Init material property blocks
        _propertyBlocks = new MaterialPropertyBlock[maskRenderers.Length];
        
        for (int i = 0; i < maskRenderers.Length; i++)
        {
            _propertyBlocks[i] = new MaterialPropertyBlock();
        }
    }

    /// <summary>
    /// Runs as a coroutine and yields one frame, so the movement speed is read after that first
    /// frame has passed.
    /// </summary>
    protected IEnumerator Start() {
        base.Start();
        yield return null;
        _defaultSpeed = characterHorizontalMovement.MovementSpeed;
        var characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>();

        if (characterSoulContainer != null)
        {
            // Soul objects are spawned under the feedback root, which follows the dash and the
            // exit movement.
            characterSoulContainer.instantiateInThisTransform = feedbacksRoot;
        }
    }

    protected override void Update()
    {
        base.Update();

        // During the dash and the approach to the open portal, the feedback root is kept on the
        // moving `codeTransform` every frame.
        switch (_pathPoint)
        {
            case PathPoint.Fly:
                feedbacksRoot.position = codeTransform.position;
                break;
            case PathPoint.EnterPortalOpen:
                feedbacksRoot.position = codeTransform.position;
                break;
        }
        
        // When the king is dead with `TotalDie` set, a reset is scheduled for this enemy.
        if(CharacterStates.CharacterConditions.Dead == KingVariables._Character.ConditionState.CurrentState && KingVariables._Character.TotalDie)
        {
            StartCoroutine(ResetWolf());
        }
    }

    /// <summary>
    /// Three seconds after the king's total death, the animator, AI state, feedback targets and
    /// flipping are returned to patrol defaults.
    /// </summary>
    private IEnumerator ResetWolf() {
        
        yield return new WaitForSeconds(3);
        characterAnimator.SetInteger(AnimatorStatus, 0);
        aiBrain.TransitionToState("Patrol");
        aiBrain.enabled = true;
        feedbacksRoot.localPosition = Vector3.zero;
        feedbacksDamageTarget.localPosition = Vector3.zero;
        feedbacksDeathTarget.localPosition = Vector3.zero;
        character.FlipModelOnDirectionChange = true;
    }
    
    [Button]
    public override void Action()
    {
        base.Action();

        if (_working || _inCooldown)
        {
            return;
        }

        character.FlipModelOnDirectionChange = false;
        StartCoroutine(Attack());
    }

    public override void NoAction()
    {
        base.NoAction();

        if (_working)
        {
            return;
        }

        if (patrolFeedbacks && !patrolFeedbacks.IsPlaying)
        {
            patrolFeedbacks?.PlayFeedbacks();
        }
        
        _pathPoint = PathPoint.Patrol;
        character.FlipModelOnDirectionChange = true;
    }

    /// <summary>
    /// `_inCooldown` is set at the start and cleared only after the post-attack wait, while
    /// `_working` is cleared as soon as the positions are reset.
    /// </summary>
    IEnumerator Attack()
    {
        
        _working = true;
        _inCooldown = true;

        FindPlayer();
        
        _defaultSpeed = characterHorizontalMovement.MovementSpeed;
        // The old speed is cached right before zeroing, and it is put back at the end of a run or
        // on revive.
        characterHorizontalMovement.MovementSpeed = 0;
        
        patrolFeedbacks?.StopFeedbacks();
        preventAttackFeedbacks?.PlayFeedbacks();
        loadingAttack = true;
        
        // Status 1 is the charge; the load duration is waited on top of the helper's wait before
        // switching to status 2.
        yield return AnimatorUtilities.SetIntAndWait(characterAnimator, 0, AnimatorStatus, 1);
        yield return new WaitForSeconds(loadAttackDuration);
        
        loadingAttack = false;
        characterAnimator.SetInteger(AnimatorStatus, 2);
        
        // The aim point is 0.5 units above the king's position.
        var targetPosition = KingVariables._theKing.transform.position + new Vector3(0, 0.5f);
        var targetDirection = (targetPosition - codeTransform.position).normalized;
        var isFacingRight = Vector2.Angle(Vector2.right, targetDirection) < 90;

        // Example: with the king 20 units away and `attackMaxDistance` at 8, the target becomes
        // the point 8 units along the same direction.
        if (Vector3.Distance(codeTransform.position, targetPosition) > attackMaxDistance)
        {
            targetPosition = codeTransform.position + targetDirection * attackMaxDistance;
        }

        if (isFacingRight)
        {
            // For a direction of (0.6, 0.8) the angle from right is about 53°, so the body tilts
            // up 53° and faces right.
            codeTransform.rotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, targetDirection), Vector3.forward);
            character.Face(Character.FacingDirections.Right);
            aiActionPatrol.GoRight();
        }
        else
        {
            // For a direction of (-0.6, 0.8) the signed angle from left is about -53°; combined
            // with facing left, the body tilts the same way toward the king.
            codeTransform.rotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.left, targetDirection), Vector3.forward);
            character.Face(Character.FacingDirections.Left);
            aiActionPatrol.GoLeft();
        }

        Tweener moveTween;

        moveTween = codeTransform.DOMove(targetPosition, attackSpeed).SetSpeedBased().SetEase(attackMoveEase);
        _pathPoint = PathPoint.Fly;
        preventAttackFeedbacks?.StopFeedbacks();
        startAttackFeedbacks?.PlayFeedbacks();
        
        yield return moveTween.WaitForCompletion();
        
        // The entry portal is placed 14 units further along the dash and rotated toward the
        // opposite direction, back at the enemy. The exit portal sits at the root transform, where
        // the run began.
        enterPortal.position = codeTransform.position + targetDirection * 14;
        enterPortal.rotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector3.right, -targetDirection), Vector3.forward);
        exitPortal.position = transform.position;
        exitPortal.localScale = isFacingRight? new Vector3(1, 1, 1) : new Vector3(-1, 1, 1);

        for (var i = 0; i < maskRenderers.Length; i++)
        {
            var maskRenderer = maskRenderers[i];
            var propertyBlock = _propertyBlocks[i];

            maskRenderer.GetPropertyBlock(propertyBlock);

            // The mask position and z-rotation come from the entry portal and are written to each
            // renderer's own block.
            propertyBlock.SetVector(ShaderMaskPos, enterPortal.position);
            propertyBlock.SetFloat(ShaderMaskRot, enterPortal.eulerAngles.z);

            maskRenderer.SetPropertyBlock(propertyBlock);
        }
        
        enterPortalsFeedbacks?.PlayFeedbacks();
        characterAnimator.SetInteger(AnimatorEnterPortalStatus, 1);
        characterAnimator.SetInteger(AnimatorExitPortalStatus, 1);

        // The three legs end 9.7, 15.13 and 21 units along the dash direction, measured from where
        // the first leg stopped.
        var target1 = codeTransform.position + targetDirection * 9.7f;
        var target2 = codeTransform.position + targetDirection * 15.13f;
        var target3 = codeTransform.position + targetDirection * 21f;
        
        var initColliderSize = attackCollider.size;
        var initColliderOffset = attackCollider.offset;
        
        moveTween = codeTransform.DOMove(target1, attackSpeed).SetSpeedBased().SetEase(attackMoveEase);
        // The feedback root keeps following the body during this leg, because `Update` handles
        // `EnterPortalOpen`.
        _pathPoint = PathPoint.EnterPortalOpen;
        yield return moveTween.WaitForCompletion();
        
        _pathPoint = PathPoint.EnterPortal;
        // While the body passes into the portal, the collider's x size lerps to 0.01 and its x
        // offset to -2 by elapsed fraction; at the halfway point of the tween both are at their
        // midpoints.
        moveTween = codeTransform.DOMove(target2, attackSpeed).SetSpeedBased().SetEase(attackMoveEase).OnUpdate(() =>
        {
            var colliderSize = attackCollider.size;
            colliderSize.x = Mathf.Lerp(initColliderSize.x, 0.01f, moveTween.ElapsedPercentage());
            attackCollider.size = colliderSize;

            var colliderOffset = attackCollider.offset;
            colliderOffset.x = Mathf.Lerp(initColliderOffset.x, -2, moveTween.ElapsedPercentage());
            attackCollider.offset = colliderOffset;
        });
        
        yield return moveTween.WaitForCompletion();
        // The collider is turned off once the shrink finishes, and it is re-enabled with its
        // starting size and offset at the end of the run.
        attackCollider.enabled = false;
        
        moveTween = codeTransform.DOMove(target3, attackSpeed).SetSpeedBased().SetEase(attackMoveEase);
        _pathPoint = PathPoint.Hide;
        startAttackFeedbacks?.StopFeedbacks();
        
        yield return moveTween.WaitForCompletion();
        
        characterAnimator.SetTrigger(AnimatorFakeExit);
        _pathPoint = PathPoint.ExitPortal;
        // Each feedback target starts 5 units behind the exit side (to the left when the dash went
        // right). After 0.25 s it tweens for 0.9 s back to the root, then snaps to its local
        // origin.
        feedbacksRoot.position = transform.position + (isFacingRight ? new Vector3(-5, 0) : new Vector3(5, 0));
        feedbacksRoot.DOLocalMove(Vector3.zero, 0.9f).SetDelay(0.25f).OnComplete(() =>
        {
            feedbacksRoot.localPosition = Vector3.zero;
        });
        
        feedbacksDamageTarget.position = transform.position + (isFacingRight ? new Vector3(-5, 0) : new Vector3(5, 0));
        feedbacksDamageTarget.DOMove(transform.position, 0.9f).SetDelay(0.25f).OnComplete(() =>
        {
            feedbacksDamageTarget.localPosition = Vector3.zero;
        });
        
        feedbacksDeathTarget.position = transform.position + (isFacingRight ? new Vector3(-5, 0) : new Vector3(5, 0));
        feedbacksDeathTarget.DOMove(transform.position, 0.9f).SetDelay(0.25f).OnComplete(() =>
        {
            feedbacksDeathTarget.localPosition = Vector3.zero;
        });
        
        appearExitPortal?.PlayFeedbacks();
        yield return new WaitForSeconds(0.778f);
        
        exitPortalsFeedbacks?.PlayFeedbacks();
        characterAnimator.SetInteger(AnimatorEnterPortalStatus, 0);
        characterAnimator.SetInteger(AnimatorExitPortalStatus, 0);
        characterAnimator.SetInteger(AnimatorStatus, 0);

        for (var i = 0; i < maskRenderers.Length; i++)
        {
            var maskRenderer = maskRenderers[i];
            var propertyBlock = _propertyBlocks[i];

            maskRenderer.GetPropertyBlock(propertyBlock);

            // The mask position is moved to negative infinity, away from the portal.
            propertyBlock.SetVector(ShaderMaskPos, Vector4.negativeInfinity);

            maskRenderer.SetPropertyBlock(propertyBlock);
        }

        // The body returns to its parent's origin with no tilt, so the visible return happens at
        // the exit portal's spot.
        codeTransform.localPosition = Vector3.zero;
        codeTransform.rotation = Quaternion.identity;
        
        attackCollider.enabled = true;
        attackCollider.size = initColliderSize;
        attackCollider.offset = initColliderOffset;

        _pathPoint = PathPoint.End;
        yield return null;
        characterHorizontalMovement.MovementSpeed = _defaultSpeed;
        feedbacksRoot.localPosition = Vector3.zero;
        feedbacksDamageTarget.localPosition = Vector3.zero;
        feedbacksDeathTarget.localPosition = Vector3.zero;
        character.FlipModelOnDirectionChange = true;
        _working = false;

        yield return new WaitForSeconds(timePatrollingBetweenAttacks);
        _inCooldown = false;
    }

    /// <summary>
    /// Overrides the base hit handling with an empty body, so taking damage runs nothing in this
    /// class.
    /// </summary>
    protected override void OnEnemyHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration, float invincibilityDuration)
    {
    }

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
        
        AbyssWolfControlFeedbacks.ForEach(feedbacks =>
        {
            feedbacks?.StopFeedbacks();
        });
        
        // This ends any `Attack` run mid-way. The flags are then cleared here, so a revived enemy
        // can attack again.
        StopAllCoroutines();

        // The portal-disappear feedbacks play only when death happens in one of the portal phases.
        if (_pathPoint == PathPoint.EnterPortalOpen ||
            _pathPoint == PathPoint.EnterPortal ||
            _pathPoint == PathPoint.Hide ||
            _pathPoint == PathPoint.ExitPortal)
        {
            enterPortalDisappear?.PlayFeedbacks();
            exitPortalDisappear?.PlayFeedbacks();
        }
        
        enterPortal.gameObject.SetActive(false);
        exitPortal.gameObject.SetActive(false);
        
        _working = false;
        _inCooldown = false;
    }

    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        
        _working = false;
        _inCooldown = false;

        characterAnimator.SetInteger(AnimatorEnterPortalStatus, 0);
        characterAnimator.SetInteger(AnimatorExitPortalStatus, 0);
        characterAnimator.SetInteger(AnimatorStatus, 0);
        // `_defaultSpeed` holds the value cached by the last `Attack`, or the one read in `Start`.
        characterHorizontalMovement.MovementSpeed = _defaultSpeed;
        
        enterPortal.gameObject.SetActive(true);
        exitPortal.gameObject.SetActive(true);
        attackCollider.enabled = true;
        // The collider size and offset come from `Awake`, not from an attack's starting values,
        // because a death mid-run can leave the collider shrunk or disabled.
        attackCollider.size = _defaultColliderSize;
        attackCollider.offset = _defaultColliderOffset;

        codeTransform.localPosition = Vector3.zero;
        codeTransform.rotation = Quaternion.identity;
        feedbacksRoot.localPosition = Vector3.zero;
        feedbacksDamageTarget.localPosition = Vector3.zero;
        feedbacksDeathTarget.localPosition = Vector3.zero;
        
        character.FlipModelOnDirectionChange = true;
    }

    /// <summary>
    /// A new list is built on each get; it holds the six feedbacks that `OnEnemyDeath` stops.
    /// </summary>
    public List<MMFeedbacks> AbyssWolfControlFeedbacks
    {
        get
        {
            List<MMFeedbacks> allFeedbacks = new List<MMFeedbacks>();
        
            allFeedbacks.Add(startAttackFeedbacks);
            allFeedbacks.Add(preventAttackFeedbacks);
            allFeedbacks.Add(patrolFeedbacks);
            allFeedbacks.Add(appearExitPortal);
            allFeedbacks.Add(enterPortalsFeedbacks);
            allFeedbacks.Add(exitPortalsFeedbacks);

            return allFeedbacks;
        }
    }
 
    private void FindPlayer()
    {
        // Only the x positions are compared; when both x values are equal, the enemy faces right.
        if (transform.position.x > KingVariables._theKing.transform.position.x)
        {
            character.Face(Character.FacingDirections.Left);
        }
        else
        {
            character.Face(Character.FacingDirections.Right);
        }
    }
}
