/*
 * A samurai wind-up. It holds status 1 with levitate off and plays preAttackFeedbacks for
 * duration. It then waits a random delay drawn from timeBeforeAttack, and alertAttackFeedbacks
 * marks the last alertAttack seconds of that delay. Leaving the state stops both feedback sets.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class AIActionGhostSamuraiPreAttack : AIActionAttackBase
{
    [SerializeField]
    [MinMaxSlider(0,15)]
    private Vector2 timeBeforeAttack;
    [SerializeField]
    private float alertAttack = 0.5f;
    [SerializeField]
    private float duration;
    
    [Header("Feedbacks")]
    [SerializeField]
    private MMFeedbacks preAttackFeedbacks;
    [SerializeField]
    private MMFeedbacks alertAttackFeedbacks;
    
    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    public override void OnExitState()
    {
        base.OnExitState();
        
        preAttackFeedbacks?.StopFeedbacks();
        alertAttackFeedbacks?.StopFeedbacks();
    }

    protected override IEnumerator Attack()
    {
        animator.SetInteger(AnimatorStatus, 1);
        animator.SetBool("levitate", false);

        preAttackFeedbacks?.Initialization();
        preAttackFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(duration);

        alertAttackFeedbacks?.Initialization();

        var finalTime = Random.Range(timeBeforeAttack.x, timeBeforeAttack.y);

        // If the delay is no longer than the alert window, the alert plays at once for the whole
        // delay, or not at all at zero. Otherwise, e.g. delay 2 with alert 0.5, it waits 1.5,
        // alerts, then waits 0.5.
        if (finalTime <= alertAttack)
        {
            if (finalTime > 0)
            {
                alertAttackFeedbacks?.PlayFeedbacks();
            }

            yield return new WaitForSeconds(finalTime);
        }
        else
        {
            yield return new WaitForSeconds(finalTime - alertAttack);
            
            alertAttackFeedbacks?.PlayFeedbacks();
            
            yield return new WaitForSeconds(alertAttack);
        }

        // ActionInProgress is cleared only while this action still belongs to the brain's current
        // state.
        if (_brain.CurrentState.Actions.Contains(this))
        {
            ActionInProgress = false;
        }
    }
}
