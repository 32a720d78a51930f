/*
 * On entry, sets animator status 3 and clears ActionInProgress after preThrowCoalTime, or at once
 * when the status is already 7.
 */
using System.Collections;
using UnityEngine;

public class AIActionCoalThrow : AIActionBrarolio
{
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    
    private bool attacking = false;

    [SerializeField] private float preThrowCoalTime;

    public override void OnEnterState()
    {
        base.OnEnterState();
        
        // Status 7 is what AIActionCoalThrowLoop sets while throwing, so this path switches the
        // animation without the wait.
        if (animator.GetInteger(AnimatorStatus) == 7)
        {
            animator.SetInteger("status", 3);    
            ActionInProgress = false;
        }
        else
        {
            StartCoroutine(Attack());    
        }
    }

    private IEnumerator Attack()
    {
        // attack
        attacking = true;
        animator.SetInteger("status", 3);
        yield return new WaitForSeconds(preThrowCoalTime);
        
        attacking = false;
        
        ActionInProgress = false;
    }
}
