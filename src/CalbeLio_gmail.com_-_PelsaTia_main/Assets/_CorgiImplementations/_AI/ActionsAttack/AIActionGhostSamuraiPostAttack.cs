/*
 * A samurai recovery step: after timeBefore it sets animator status 3 and plays
 * postAttackFeedbacks, then after duration turns levitate back on, resets status to 0 and clears
 * ActionInProgress.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;

public class AIActionGhostSamuraiPostAttack : AIActionAttackBase
{
    [SerializeField]
    private float timeBefore;
    [SerializeField]
    private float duration;
    
    [Header("Feedbacks")]
    [SerializeField]
    private MMFeedbacks postAttackFeedbacks;
    
    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    protected override IEnumerator Attack()
    {
        yield return new WaitForSeconds(timeBefore);
        
        animator.SetInteger(AnimatorStatus, 3);
        postAttackFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(duration);
        
        animator.SetBool("levitate", true);
        animator.SetInteger(AnimatorStatus, 0);
        
        ActionInProgress = false;
    }
}
