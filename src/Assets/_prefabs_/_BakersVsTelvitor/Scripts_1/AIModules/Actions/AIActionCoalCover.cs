/*
 * While in the state, the character holds a cover pose, animator status 4, and its Health is
 * invulnerable. Leaving the state stops the feedback and restores status 0 and vulnerability.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

public class AIActionCoalCover : AIActionBrarolio
{
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    [SerializeField] private MMFeedbacks coverFeedBack;
    
    public override void OnEnterState()
    {
        base.OnEnterState();

        coverFeedBack?.PlayFeedbacks();
        animator.SetInteger(AnimatorStatus, 4);
        health.Invulnerable = true;
    }

    public override void PerformAction()
    {
        base.PerformAction();
        
        // Set again every frame, so any other write to the status is overridden.
        animator.SetInteger(AnimatorStatus, 4);
    }

    public override void OnExitState()
    {
        base.OnExitState();
        
        coverFeedBack?.StopFeedbacks();
        animator.SetInteger(AnimatorStatus, 0);
        health.Invulnerable = false;
    }
}
