/*
 * Drives a ground enemy that walks at patrol speed; each time Action is called, it runs toward the
 * King and then leaps at him with a ballistic jump. On death it freezes, and its respawn object is
 * killed after a delay. The attack runs as one coroutine guarded by _attacking, so Action never
 * starts a second one while it runs; death stops it and clears the flag. The Status animator
 * integer marks the phase: -1 dead, 0 revived or just landed, 1 patrol, 2 running, 3 close-range
 * wind-up, 4 jumping. Gravity is -30 normally and -60 during the jump, matching the 60 in Jump's
 * force formula.
 */
using System;
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using NaughtyAttributes;
using Unity.Mathematics;
using UnityEngine;

public class ZerglingkEnemyController : IController
{
	#region Patrol
	
	[SerializeField] [BoxGroup("Patrol")] [Header("Settings")] private float patrolSpeed;

	#endregion

	#region Search

	[SerializeField] [BoxGroup("Search")] [Header("Settings")] private float runSpeed;
	[SerializeField] [BoxGroup("Search")] private float runMinDistance;
	[SerializeField] [BoxGroup("Search")] private float maxRunningDuration;
	
	#endregion

	#region Jump

	[SerializeField] [BoxGroup("Jump")] [Header("Settings")] private float jumpMaxForce;
	[SerializeField] [BoxGroup("Jump")] private float jumpMinDistance;
	[SerializeField] [BoxGroup("Jump")] private float jumpMaxDistance;
	[SerializeField] [BoxGroup("Jump")] private float jumpMinAngle;
	[SerializeField] [BoxGroup("Jump")] private float jumpMaxAngle;

	#endregion

	#region Attack

	[SerializeField] [BoxGroup("Attack")] [Header("Settings")]
	private float attackCooldown;
	private bool _attacking;

	#endregion
	
	private static readonly int AnimatorStatus = Animator.StringToHash("Status");

	/// <summary>
	/// Waits one frame after the base setup before setting the patrol status and speed.
	/// </summary>
	protected IEnumerator Start()
	{
		base.Start();
		yield return null;
		characterAnimator.SetInteger(AnimatorStatus, 1);
		characterHorizontalMovement.MovementSpeed = patrolSpeed;
	}

	#region Death
	
	protected override void OnEnemyDeath()
	{
		base.OnEnemyDeath();
		
		StopAllCoroutines();
		_attacking = false;

		characterHorizontalMovement.MovementSpeed = 0;
		corgiController.GravityActive(false);
		corgiController.SetForce(Vector2.zero);

		characterAnimator.SetInteger(AnimatorStatus, -1);
		
		StartCoroutine(DelayedDeath());
	}

	/// <summary>
	/// Repeats the freeze one frame after death, then kills the respawn object 1.8 s later.
	/// </summary>
	private IEnumerator DelayedDeath()
	{
		yield return null;
		corgiController.GravityActive(false);
		corgiController.SetForce(Vector2.zero);
		characterHorizontalMovement.MovementSpeed = 0;
		yield return new WaitForSeconds(1.8f);
		autoRespawn.Kill();
	}
	
	#endregion

	#region Revive
	
	protected override void OnEnemyRevive()
	{
		base.OnEnemyRevive();
		corgiController.GravityActive(true);
		characterHorizontalMovement.MovementSpeed = patrolSpeed;
		characterHorizontalMovement.AbilityPermitted = true;
		character.FlipModelOnDirectionChange = true;
		aiBrain.BrainActive = true;
		// Restores the normal gravity that the jump doubles.
		corgiController.Parameters.Gravity = -30;
		characterAnimator.SetInteger(AnimatorStatus, 0);
	}
	
	#endregion

	#region Optimization
	
	public override void OnOptimizerTurnOn()
	{
		base.OnOptimizerTurnOn();
		aiBrain.BrainActive = true;
		characterHorizontalMovement.AbilityPermitted = true;
		corgiController.Parameters.Gravity = -30;
	}
	
	#endregion

	public override void Action()
	{
		base.Action();
		if (_attacking) return;
		StartCoroutine(AttackCoroutine());
	}

	private IEnumerator AttackCoroutine()
	{
		_attacking = true;
		
		// Faces the King first, because Jump picks its angle from IsFacingRight.
		if (transform.position.x < KingVariables._theKing.transform.position.x)
			aiActionPatrol.GoRight();
		else
			aiActionPatrol.GoLeft();
		
		#region Try run to the king

		if (Vector2.Distance(transform.position, KingVariables._theKing.transform.position) > runMinDistance)
		{
			characterHorizontalMovement.MovementSpeed = runSpeed;
			characterAnimator.SetInteger(AnimatorStatus, 2);
			var endRunTime = Time.time + maxRunningDuration;
			// Runs until within runMinDistance or until maxRunningDuration elapses; if it is still
			// too far, the attack ends without a jump.
			yield return new WaitWhile(() => Vector2.Distance(transform.position, KingVariables._theKing.transform.position) > runMinDistance && Time.time < endRunTime);
			if (Vector2.Distance(transform.position, KingVariables._theKing.transform.position) > runMinDistance)
			{
				characterHorizontalMovement.MovementSpeed = patrolSpeed;
				characterAnimator.SetInteger(AnimatorStatus, 1);
				_attacking = false;
				yield break;
			}

			characterHorizontalMovement.MovementSpeed = 0;
		}
		#endregion

		#region Attack
		else
		{
			characterHorizontalMovement.MovementSpeed = 0;
			characterAnimator.SetInteger(AnimatorStatus, 3);
			yield return new WaitForSeconds(1);
		}

		#endregion

		#region Jump

		// The brain and horizontal movement are off during the jump, so only the force set in Jump
		// moves the body.
		characterAnimator.SetInteger(AnimatorStatus, 4);
		aiBrain.BrainActive = false;
		characterHorizontalMovement.AbilityPermitted = false;
		yield return null;
		corgiController.Parameters.Gravity = -60;
		Jump();
		yield return null;

		// Waits for any collision, then restores gravity and cancels the remaining force.
		yield return new WaitUntil(() => corgiController.State.HasCollisions);
		corgiController.Parameters.Gravity = -30;
		corgiController.SetHorizontalForce(0);
		corgiController.SetForce(Vector2.zero);

		yield return new WaitUntil(() => corgiController.State.IsGrounded);

		characterAnimator.SetInteger(AnimatorStatus, 0);
		aiBrain.BrainActive = true;
		characterHorizontalMovement.AbilityPermitted = true;
		characterHorizontalMovement.MovementSpeed = 0;

		yield return new WaitForSeconds(1);
		characterHorizontalMovement.MovementSpeed = patrolSpeed;
		
		#endregion

		characterAnimator.SetInteger(AnimatorStatus, 1);
		// _attacking stays true through the cooldown, which blocks new attacks.
		yield return new WaitForSeconds(attackCooldown);
		_attacking = false;
	}
	
	private void Jump()
	{
		var targetPos = KingVariables._theKing.transform.position;
		var distance = Mathf.Abs(base.transform.position.x - targetPos.x);
		// Nearer targets get steeper angles, because jumpMinDistance maps to jumpMaxAngle and
		// jumpMaxDistance to jumpMinAngle; with 2 to 10 and 30 to 70 degrees, a distance of 6
		// gives 50 degrees.
		var angle = math.remap(jumpMinDistance, jumpMaxDistance, jumpMaxAngle, jumpMinAngle, distance);
		angle = Mathf.Clamp(angle, jumpMinAngle, jumpMaxAngle);
		// When facing left, the angle is mirrored about the vertical.
		angle = character.IsFacingRight ? angle : 180 - angle;
		// Launch speed to reach the King under a gravity of 60: v² = g·dx² / (dx·sin2θ −
		// 2·dy·cos²θ); with dx 6, dy 0 and 50 degrees, this gives about 19.1.
		var force = Mathf.Sqrt(Mathf.Pow(targetPos.x - base.transform.position.x, 2) * 60f / ((targetPos.x - base.transform.position.x) * Mathf.Sin(2*angle*Mathf.Deg2Rad) - 2 * (targetPos.y - base.transform.position.y) * Mathf.Pow(Mathf.Cos(angle*Mathf.Deg2Rad), 2)));
		// A negative denominator makes the root NaN, which falls back to jumpMaxForce; infinity
		// from a zero denominator is clamped to jumpMaxForce.
		if (float.IsNaN(force))
			force = jumpMaxForce;
		else
			force = Mathf.Clamp(force, 0, jumpMaxForce);
		var direction = Quaternion.AngleAxis(angle, Vector3.forward) * Vector2.right;
		corgiController.SetForce(direction * force);
	}
}
