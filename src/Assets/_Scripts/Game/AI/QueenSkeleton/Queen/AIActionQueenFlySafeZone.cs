/*
 * Sets the golem skate-forward animation status before running the base fly-to-safe-zone entry.
 * Exit only delegates to the base class.
 */
using UnityEngine;

public class AIActionQueenFlySafeZone : AIActionFlySafeZone
{
	private static readonly int Status = Animator.StringToHash("status");
	public override void OnEnterState()
	{
		animator.SetInteger(Status, (int)BrarolioStatusAISkeleton.GolemSkateforward);

		base.OnEnterState();
	}

	public override void OnExitState()
	{
		base.OnExitState();
	}
}
