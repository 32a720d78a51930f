/*
 * Runs the giant skeleton's heavy attack as a timed sequence of four phases. Each phase plays an
 * optional feedback and sets the "status" animator integer, then waits its configured time.
 * Entering the state starts the sequence, and exiting the state or dying stops it. When all phases
 * finish, the sequence clears ActionInProgress.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class AIActionGiantSkeletonAttack : AIActionBrarolio
{
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    [SerializeField]
    private float waitBeforeAttack;

    [SerializeField]
    private float waitAfterAttack;

    [SerializeField]
    private float waitBeforeRecover;

    [SerializeField]
    private float waitAfterRecover;

    [SerializeField]
    private MMFeedbacks attackFeedbacks;

    [SerializeField]
    private MMFeedbacks recoverFeedbacks;

    [SerializeField]
    private MMFeedbacks postAttackFeedbacks;

    private Coroutine _attackCoroutine;

    protected override void Start ()
    {
	    base.Start();
        health.OnDeath += OnDeath;
    }

    /// <summary>
    /// Stops the feedbacks only while an attack coroutine is held, because OnExitState and this
    /// method both null the reference after stopping it.
    /// </summary>
    private void OnDeath()
    {
        if (_attackCoroutine != null)
        {
            attackFeedbacks?.StopFeedbacks();
            recoverFeedbacks?.StopFeedbacks();
	        postAttackFeedbacks?.StopFeedbacks();
	        StopCoroutine(_attackCoroutine);
            _attackCoroutine = null;
        }
    }

    public override void OnEnterState()
	{
		base.OnEnterState();

		_attackCoroutine = StartCoroutine(Attack());
	}

	public override void OnExitState()
	{
		base.OnExitState();

		if (_attackCoroutine != null)
		{
			StopCoroutine(_attackCoroutine);
			_attackCoroutine = null;
		}
	}

	private IEnumerator Attack()
	{
        // The total run is the sum of the four waits. For example, waits of 0.5, 1, 0.5 and 0.5
        // return the animator to Idle 2.5 seconds after entering the state.
        yield return new WaitForSeconds(waitBeforeAttack);
        attackFeedbacks.PlayFeedbacks();
		animator.SetInteger(AnimatorStatus, (int)BrarolioStatusAISkeleton.GiantHeavyAttack);

		yield return new WaitForSeconds(waitAfterAttack);
		recoverFeedbacks?.PlayFeedbacks();
		animator.SetInteger(AnimatorStatus, (int)BrarolioStatusAISkeleton.GiantRecovery);

		yield return new WaitForSeconds(waitBeforeRecover);
		postAttackFeedbacks?.PlayFeedbacks();
		animator.SetInteger(AnimatorStatus, (int)BrarolioStatusAISkeleton.GiantPostAttack);

		yield return new WaitForSeconds(waitAfterRecover);
        animator.SetInteger(AnimatorStatus, (int)BrarolioStatusAISkeleton.Idle);

		// This line is reached only if neither OnExitState nor OnDeath stopped the coroutine
		// first.
		ActionInProgress = false;
    }
}
