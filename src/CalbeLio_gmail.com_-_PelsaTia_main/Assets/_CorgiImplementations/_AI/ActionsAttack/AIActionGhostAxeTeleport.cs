/*
 * A ghost teleport action that goes invisible (status -1) for timeInvisible and then looks for a
 * free spot beside the player. It box-casts left and right of the player, using its own collider
 * size, for a side with no obstacle within distanceToPlayer. It reappears there one unit above the
 * player's height and faces the player. The casts repeat once per frame until at least one side is
 * clear. When the player is dead with TotalDie set, Update and ResetGhost send the ghost back to
 * Patrol with a three-second brain pause.
 */
using System.Collections;
using static MoreMountains.CorgiEngine.CharacterStates;
using MoreMountains.Feedbacks;
using UnityEngine;

public class AIActionGhostAxeTeleport : AIActionAttackBase
{
    [SerializeField]
    private LayerMask checkLayers;
    [SerializeField]
    private float distanceToPlayer;
    [SerializeField]
    private float timeAfterAppear;
    [SerializeField]
    private float timeInvisible;
    
    [SerializeField]
    private MMFeedbacks teleportFeedbacks;
    [SerializeField]
    private MMFeedbacks teleportAppearFeedbacks;
    
    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    private void Update()
    {
        if (CharacterConditions.Dead == KingVariables._Character.ConditionState.CurrentState && KingVariables._Character.TotalDie)
        {
            StartCoroutine(ResetGhost());
        }
    }

    private IEnumerator ResetGhost()
    {
        _brain.enabled = false;
        
        animator.SetInteger("status", 0);
        _brain.TransitionToState("Patrol");
        yield return new WaitForSeconds(3);
        
        _brain.enabled = true;
    }
    
    protected override IEnumerator Attack()
    {
        teleportFeedbacks?.PlayFeedbacks();
        animator.SetTrigger("TriggerTrail");
        animator.SetInteger(AnimatorStatus, -1);
        yield return new WaitForSeconds(timeInvisible);

        ContactFilter2D contactFilter;

        contactFilter = default;
        contactFilter.SetLayerMask(checkLayers);
        contactFilter.useTriggers = true;

        var hits = new RaycastHit2D[5];
        
        // Box sizes in world units, each the collider size times its transform's lossy scale, for
        // both this ghost and the player.
        var colliderSize = corgiController.BoxCollider.size * (Vector2)corgiController.BoxCollider.transform.lossyScale;
        var kingColliderSize = KingVariables._corgiController.BoxCollider.size * (Vector2)KingVariables._corgiController.BoxCollider.transform.lossyScale;

        var leftHits = 0;
        var rightHits = 0;

        do
        {
            var leftOrigin = KingVariables._theKing.transform.position;
            // Each origin is pushed outward and upward by the size difference plus 0.05; e.g.
            // ghost width 2 and player width 1 give an x offset of 1.05.
            leftOrigin.x -= colliderSize.x - kingColliderSize.x + 0.05f;
            leftOrigin.y += colliderSize.y - kingColliderSize.y + 0.05f;
        
            var rightOrigin = KingVariables._theKing.transform.position;
            rightOrigin.x += colliderSize.x - kingColliderSize.x + 0.05f;
            rightOrigin.y += colliderSize.y - kingColliderSize.y + 0.05f;
        
            leftHits = Physics2D.BoxCastNonAlloc(leftOrigin, colliderSize, transform.eulerAngles.z, Vector2.left,hits, distanceToPlayer , checkLayers);
            // Both casts write into the same hits buffer, so only the returned counts are used.
            rightHits = Physics2D.BoxCastNonAlloc(rightOrigin, colliderSize, transform.eulerAngles.z, Vector2.right,hits, distanceToPlayer , checkLayers);
            yield return null;
        } while (leftHits > 0 && rightHits > 0);

        var targetPos = transform.position;
        // The loop only exits with at least one count at zero, so one of these branches always
        // replaces the starting transform.position.
        if (leftHits <= 0 && rightHits <= 0)
        {
            // With both sides clear the side is a coin flip. The result is an offset that is added
            // to the player's position below.
            targetPos = (Random.value < 0.5f ? Vector3.left : Vector3.right) * distanceToPlayer;
        }
        else if (leftHits <= 0)
        {
            targetPos = Vector3.left * distanceToPlayer;
        }
        else if (rightHits <= 0)
        {
            targetPos = Vector3.right * distanceToPlayer;
        }
        
        // Raises the arrival point one unit above the player's position.
        targetPos.y++;

        transform.position = KingVariables._theKing.transform.position + targetPos;

        var direction = transform.position.x < KingVariables._theKing.transform.position.x ? Vector3.right : Vector3.left;
        characterFly.SetMove(direction);
        teleportAppearFeedbacks?.PlayFeedbacks();
        animator.SetInteger(AnimatorStatus, 0);
        yield return new WaitForSeconds(timeAfterAppear);
        animator.SetTrigger("TriggerTrail");
        
        ActionInProgress = false;
    }
}
