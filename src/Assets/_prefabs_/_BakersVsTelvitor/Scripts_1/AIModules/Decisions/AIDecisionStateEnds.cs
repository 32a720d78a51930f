/*
 * True once every action of the current state has cleared ActionInProgress, or when there are no
 * actions.
 */
using System.Linq;
using MoreMountains.Tools;

public class AIDecisionStateEnds : AIDecision
{
	public override bool Decide()
	{
		return _brain.CurrentState.Actions.All(a => !a.ActionInProgress);
	}
}
