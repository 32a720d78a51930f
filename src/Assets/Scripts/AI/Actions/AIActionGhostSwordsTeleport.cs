/*
 * Enemy attack that vanishes, waits, then reappears beside the player character held in
 * KingVariables, on whichever side a box cast finds clear. Attack is a coroutine: it sets the
 * attack pose, plays the dodge state and teleport feedbacks, waits, then polls until a side is
 * free. It then moves the enemy there, plays the appear feedbacks and clears ActionInProgress. In
 * hard mode the three delays are zeroed for the two attacks after a full-delay one and then
 * restored from the values saved in Start. Update separately watches for the player's final death
 * and puts the brain back into Patrol.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class AIActionGhostSwordsTeleport : AIActionAttackBase
{
    /// <summary>
    /// Parameter hashes are computed once and shared by every instance.
    /// </summary>
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorLevitate = Animator.StringToHash("levitate");

    [SerializeField] private LayerMask checkLayers;
    [SerializeField] private float distanceToPlayer;

    [SerializeField] private float timeBeforeDisappear;
    [SerializeField] private float timeBeforeAppear;
    [SerializeField] private float timeAfterAppear;

    [SerializeField] private MMFeedbacks teleportFeedbacks;
    [SerializeField] private MMFeedbacks teleportAppearFeedbacks;

    [SerializeField] private bool hardMode;
    /// <summary>
    /// Hard-mode cycle position: 0 means the next finished attack zeroes the delays, 1 advances to
    /// 2, and 2 restores them and wraps back to 0.
    /// </summary>
    private int attackCounter;

    /// <summary>
    /// Inspector delays captured in Start, so hard mode can restore them after zeroing the live
    /// fields.
    /// </summary>
    private float originalTimeBeforeDisappear;
    private float originalTimeAfterAppear;
    private float originalTimeBeforeAppear;


    private void Start()
    {
        base.Start();
        // The snapshot must be taken before any Attack runs, because hard mode overwrites these
        // fields in place.
        originalTimeBeforeDisappear = timeBeforeDisappear;
        originalTimeAfterAppear = timeAfterAppear;
        originalTimeBeforeAppear = timeBeforeAppear;
    }

    private void Update()
    {
        // Acts only when the player character is in the Dead condition and is also flagged
        // TotalDie.
        if (CharacterStates.CharacterConditions.Dead == KingVariables._Character.ConditionState.CurrentState &&
            KingVariables._Character.TotalDie)
            StartCoroutine(ResetGhost());
    }

    private IEnumerator ResetGhost()
    {
        // Forces Patrol with the idle animation, keeps the brain disabled for three seconds, then
        // re-enables it.
        _brain.enabled = false;
        animator.SetInteger(AnimatorStatus, (int)ClassStatus.Idle);
        _brain.TransitionToState("Patrol");
        yield return new WaitForSeconds(3);
        _brain.enabled = true;
    }

    protected override IEnumerator Attack()
    {
        animator.SetInteger(AnimatorStatus, (int)ClassStatus.Attack);
        // Levitate false to be able to set position on the air
        animator.SetBool(AnimatorLevitate, false);

        // The attack pose plays for timeBeforeDisappear before switching to Dodge and firing the
        // teleport feedbacks and trail trigger.
        yield return new WaitForSeconds(timeBeforeDisappear);
        animator.SetInteger(AnimatorStatus, (int)ClassStatus.Dodge);
        teleportFeedbacks?.Initialization();
        teleportFeedbacks?.PlayFeedbacks();
        animator.SetTrigger("TriggerTrail");

        yield return new WaitForSeconds(timeBeforeAppear);

        ContactFilter2D filter2D = new ContactFilter2D();
        filter2D.SetLayerMask(corgiController.PlatformMask);
        filter2D.useTriggers = true;
        RaycastHit2D[] hits = new RaycastHit2D[5];

        // Sizes are in world units: collider size times lossy scale, for this enemy and for the
        // player.
        Vector2 colliderSize = corgiController.BoxCollider.size * corgiController.BoxCollider.transform.lossyScale;
        Vector2 kingColliderSize = KingVariables._corgiController.BoxCollider.size *
                                   KingVariables._corgiController.BoxCollider.transform.lossyScale;
        int leftHits = 0;
        int rightHits = 0;
        do
        {
            var originLeft = KingVariables._theKing.transform.position;
            // The origins sit beside and above the player by the size difference plus 0.05. For
            // example, enemy 2x3 and player 1x2 give origins 1.05 left or right and 1.05 up.
            originLeft.x -= colliderSize.x - kingColliderSize.x + 0.05f;
            originLeft.y += colliderSize.y - kingColliderSize.y + 0.05f;
            var originRight = KingVariables._theKing.transform.position;
            originRight.x += colliderSize.x - kingColliderSize.x + 0.05f;
            originRight.y += colliderSize.y - kingColliderSize.y + 0.05f;

            // Both casts share one five-slot buffer and return only a hit count. The loop retries
            // every frame while both sides are blocked, so the enemy stays hidden until a side
            // clears.
            leftHits = Physics2D.BoxCastNonAlloc(originLeft, colliderSize, transform.eulerAngles.z, Vector2.left, hits,
                distanceToPlayer, checkLayers);
            rightHits = Physics2D.BoxCastNonAlloc(originRight, colliderSize, transform.eulerAngles.z, Vector2.right,
                hits, distanceToPlayer, checkLayers);
            yield return null;
        } while (leftHits > 0 && rightHits > 0);

        // These values are offsets from the player: both sides clear picks one at random,
        // otherwise the clear side is used. For example, distanceToPlayer 4 on the left gives (-4,
        // 0, 0).
        var fixHeightPosition = transform.position;
        if (leftHits <= 0 && rightHits <= 0)
            fixHeightPosition = (Random.value < 0.5f ? Vector3.left : Vector3.right) * distanceToPlayer;
        else if (leftHits <= 0)
            fixHeightPosition = Vector3.left * distanceToPlayer;
        else if (rightHits <= 0) fixHeightPosition = Vector3.right * distanceToPlayer;

        // Raised one unit, so the left example lands at the player plus (-4, 1, 0).
        fixHeightPosition.y++;
        transform.position = KingVariables._theKing.transform.position + fixHeightPosition;

        teleportAppearFeedbacks?.PlayFeedbacks();

        yield return new WaitForSeconds(timeAfterAppear);

        // With hard mode the sequence runs: full delays, then zero, zero, then full again.
        if (hardMode)
        {
            if (attackCounter == 0)
            {
                timeBeforeDisappear = 0;
                timeAfterAppear = 0;
                timeBeforeAppear = 0;
                attackCounter++;
            }
            else if (attackCounter == 2)
            {
                timeBeforeDisappear = originalTimeBeforeDisappear;
                timeAfterAppear = originalTimeAfterAppear;
                timeBeforeAppear = originalTimeBeforeAppear;
                attackCounter = 0;
            }
            else
            {
                attackCounter++;
            }
        }

        animator.SetTrigger("TriggerTrail");

        // Clearing this flag marks the attack as finished.
        ActionInProgress = false;
    }
}
