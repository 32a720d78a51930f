using System.Linq;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;

[RequireComponent(typeof(AIActionFlySafeZone))]
public class AIDecisionFlySafeZone : AIDecision
{
	[SerializeField][MinMaxSlider(0, 120)] private Vector2 coolDownRange;

	private float _onEnterTime;
	private float _randomCooldown;
	
	public override void OnEnterState()
	{
		base.OnEnterState();
		_onEnterTime = Time.time;
		// A new wait is drawn on every entry, between the slider's min and max (0 to 120 seconds).
		_randomCooldown = Random.Range(coolDownRange.x, coolDownRange.y);
	}
	
	public override bool Decide()
	{
		// check cooldown
		if (Time.time - _onEnterTime < _randomCooldown)
		{
			// No decision is made until the wait has passed, even if the action is already in the
			// safe zone.
			return false;
		}
		
		// get all the actions from the current state
		var decisionFlySafeZone = _brain.CurrentState.Actions.OfType<AIActionFlySafeZone>().FirstOrDefault();
		// if any of the actions is a AIActionFlySafeZone, return true if the action is in safe zone
		return decisionFlySafeZone?.InSafeZone() ?? false;
	}
}
