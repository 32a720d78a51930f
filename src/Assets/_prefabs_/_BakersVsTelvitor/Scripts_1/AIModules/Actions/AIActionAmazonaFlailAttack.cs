/*
 * Runs a flail attack as one coroutine per state entry: it faces the king, winds up, extends a
 * tiled chain sprite up to a wall or the maximum distance, holds, retracts, recovers, then
 * restores animator flags and clears ActionInProgress. Feedbacks mark each phase, and all six are
 * stopped on death.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class AIActionAmazonaFlailAttack : AIActionBrarolio
{
	[SerializeField] private float maxFlailDistance;
	[SerializeField] private float flailSpeed;

	[SerializeField]
	private float preAttackTime;

	[SerializeField] private float attackTime;
	[SerializeField] private float recoverAttackTime;

	[SerializeField] private Transform flail;
	[SerializeField] private Transform initialVerticalFlail;
	[SerializeField] private SpriteRenderer tiledRenderer;
	[SerializeField] private LayerMask layerMask;
	
	[SerializeField] private MMFeedbacks attackFeedbacks;
	[SerializeField] private MMFeedbacks hitAttackFeedbacks;
	[SerializeField] private MMFeedbacks recoverAttackFeedbacks;
	[SerializeField] private MMFeedbacks flailWallImpactFeedbacks;
	[SerializeField] private MMFeedbacks afterAttackFeedbacks;
	[SerializeField] private MMFeedbacks patrolFeedbacks;

	private Animator tiledRendererAnimator;
	/// <summary>
	/// This hash is used only for the chain's animator; the body animator is driven by the string
	/// "status".
	/// </summary>
	private static readonly int Status = Animator.StringToHash("status");

	/// <summary>
	/// The death handler stops every feedback so none keeps playing after death.
	/// </summary>
	private void Start()
	{
		GetComponent<Health>().OnDeath += () =>
		{
			attackFeedbacks?.StopFeedbacks();
			hitAttackFeedbacks?.StopFeedbacks();
			recoverAttackFeedbacks?.StopFeedbacks();
			flailWallImpactFeedbacks?.StopFeedbacks();
			afterAttackFeedbacks?.StopFeedbacks();
			patrolFeedbacks?.StopFeedbacks();
		};
	}

	public override void OnEnterState()
	{
		base.OnEnterState();
		
		tiledRendererAnimator = tiledRenderer.GetComponent<Animator>();
		
		patrolFeedbacks?.StopFeedbacks();
		
		StartCoroutine(Attack());
	}

	private IEnumerator Attack()
	{
		// Saved so the flail can be put back in place once the attack ends.
		var flailStartLocalPosition = flail.localPosition;
		
		animator.SetInteger("status",0);
		animator.SetBool("CircleChainBucle", false);
		// Waits one frame after resetting the body animator before turning to face the king.
		yield return null;
		
		// Model flipping is turned off while attacking and turned back on only at the very end of
		// the coroutine.
		character.FlipModelOnDirectionChange = false;
		if (transform.position.x > KingVariables._theKing.transform.position.x)
		{
			character.Face(Character.FacingDirections.Left);
		}
		else
		{
			character.Face(Character.FacingDirections.Right);
		}
		
		
		flail.rotation = Quaternion.Euler(0, 0, 0);
		attackFeedbacks?.PlayFeedbacks();
		animator.SetInteger("status", 4);
		yield return new WaitForSeconds(preAttackTime);
		
		tiledRendererAnimator.SetInteger(Status, 0);
		flail.gameObject.SetActive(true);

		var distance = maxFlailDistance;
		
		// Casts horizontally from the chain toward the facing side. A hit shortens the reach, so
		// with maxFlailDistance 8 and a wall 3 away, the chain extends 3.
		var hit = Physics2D.Raycast(tiledRenderer.transform.position,
			character.IsFacingRight ? Vector2.right : Vector2.left, maxFlailDistance, layerMask);
		if (hit)
		{
			distance = hit.distance;
		}
		
		var initPos = tiledRenderer.transform.localPosition;
		var target = initPos + (character.IsFacingRight ? -tiledRenderer.transform.right : tiledRenderer.transform.right) * distance;

		// Divides by the flail's world scale and negates x, so a target of (3, 0, 0) with scale
		// (2, 2, 1) becomes (-1.5, 0, 0).
		target = new Vector3(-target.x / flail.lossyScale.x, target.y / flail.lossyScale.y, target.z / flail.lossyScale.z);
		
		do
		{
			// Moves at flailSpeed units per second, about 0.17 per frame at speed 10 and 60 fps.
			// The sprite width tracks the distance from the start, so the chain stretches, and the
			// loop ends within 0.1 of the target.
			tiledRenderer.transform.localPosition =
				Vector3.MoveTowards(tiledRenderer.transform.localPosition, target, flailSpeed * Time.deltaTime);
			tiledRenderer.size = new Vector2(
				Vector2.Distance(tiledRenderer.transform.localPosition, initPos),
				tiledRenderer.size.y);
			yield return null;
		} while (Vector2.Distance(tiledRenderer.transform.localPosition, target) > 0.1f);
		
		tiledRendererAnimator.SetInteger(Status, 1);
		attackFeedbacks?.StopFeedbacks();
		hitAttackFeedbacks?.PlayFeedbacks();

		// A wall hit holds for a fixed half second instead of attackTime.
		if (hit)
		{
			flailWallImpactFeedbacks?.PlayFeedbacks();
			yield return new WaitForSeconds(0.5f);
		}
		else
		{
			yield return new WaitForSeconds(attackTime);
		}
		
		recoverAttackFeedbacks?.PlayFeedbacks();
		
		tiledRendererAnimator.SetInteger(Status, 2);
		do
		{
			tiledRenderer.transform.localPosition =
				Vector3.MoveTowards(tiledRenderer.transform.localPosition, initPos, flailSpeed * Time.deltaTime);
			tiledRenderer.size = new Vector2(
				Vector2.Distance(tiledRenderer.transform.localPosition, initPos),
				tiledRenderer.size.y);
			yield return null;
		} while (Vector2.Distance(tiledRenderer.transform.localPosition, initPos) > 0.1f);
		
		flail.gameObject.SetActive(false);
		
		animator.SetInteger("status", 5);
		yield return new WaitForSeconds(recoverAttackTime);
		
		recoverAttackFeedbacks?.StopFeedbacks();
		afterAttackFeedbacks?.PlayFeedbacks();
		
		flail.localPosition = flailStartLocalPosition;
		
		animator.SetInteger("status", 0);
		animator.SetBool("CircleChainBucle", true);
		character.FlipModelOnDirectionChange = true;
		
		// Clearing this lets state-ending decisions see the attack as finished.
		ActionInProgress = false;
	}
	
}
