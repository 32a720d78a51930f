/*
 * Each state entry starts a hammer attack that sets status 2, plays its feedback, waits
 * attackTime, resets status to 0 and clears ActionInProgress.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;

public class AIActionCoalHammer : AIActionBrarolio
{
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    
    private bool attacking = false;

    [SerializeField] private float attackTime;

    [SerializeField] private MMFeedbacks hammerAttackFeedbacks;

    public override void OnEnterState()
    {
        base.OnEnterState();
        StartCoroutine(Attack());
    }

    private IEnumerator Attack()
    {
        // If an earlier attack is still running, the new coroutine exits at once, and the earlier
        // one clears ActionInProgress when it finishes.
        if (attacking)
        {
            yield break;
        }
        
        attacking = true;
        
        animator.SetInteger("status", 2);
        hammerAttackFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(attackTime);

        animator.SetInteger("status", 0);
        
        attacking = false;
        
        ActionInProgress = false;
    }
}
