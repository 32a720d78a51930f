/*
 * Drives the lich skeleton's ranged attack. Awake locates a soul container. Start begins the
 * looping fly feedback and hooks death and revive. Entering the state runs Attack, which shows the
 * charge animation through "attackStatus", waits the charge time, plays the start feedback and
 * then waits again. It then fires one projectile aimed at the king, returns to Idle, waits, and
 * clears ActionInProgress. Death stops all three feedbacks and the attack, and revive restarts
 * only the fly feedback.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class AIActionLichSkeletonAttack : AIActionBrarolio
{
	private static readonly int AnimatorStatus = Animator.StringToHash("status");
	[SerializeField]
	private float chargeAttackTime;

	[SerializeField]
	private float waitTimeAfterAttack;

	[SerializeField]
	private float waitTimeBeforeProjectileSpawn;

	[SerializeField]
	private MissileController projectilePrefab;

	[SerializeField]
	private Transform projectileSpawnPoint;

	[Header("Feedbacks")]
	[SerializeField]
	private MMFeedbacks loadAttackFeedbacks;

	[SerializeField]
	private MMFeedbacks startAttackFeedbacks;

	[SerializeField]
	private MMFeedbacks flyFeedbacks;

	private CharacterSoulContainer _characterSoulContainer;
	private Coroutine _attackCoroutine;

	protected override void Awake()
	{
		base.Awake();
		// The search covers inactive children first and falls back to the parents. The field stays
		// null when neither search finds a container, and then projectiles are spawned without
		// one.
		_characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);

		if (_characterSoulContainer == null)
		{
			_characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
		}
	}

	protected override void Start()
	{
		base.Start();
        flyFeedbacks?.PlayFeedbacks();
        health.OnDeath += OnDeath;
		health.OnRevive += OnRevice;
	}

	private void OnDeath()
	{
		flyFeedbacks?.StopFeedbacks();
		loadAttackFeedbacks?.StopFeedbacks();
        startAttackFeedbacks?.StopFeedbacks();
        if (_attackCoroutine != null)
		{
			StopCoroutine(_attackCoroutine);
			_attackCoroutine = null;
		}
	}

	/// <summary>
	/// Restarts the fly feedback that OnDeath stopped. The charge and attack feedbacks are left for
	/// the next attack to replay.
	/// </summary>
	private void OnRevice()
	{
		flyFeedbacks?.PlayFeedbacks();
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
		loadAttackFeedbacks?.PlayFeedbacks();
		// This class drives the "attackStatus" parameter, not the hashed "status" parameter
		// declared above.
		animator.SetInteger("attackStatus", (int)BrarolioStatusLichAISkeleton.ChargeAttack);

		yield return new WaitForSeconds(chargeAttackTime);

        startAttackFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(waitTimeBeforeProjectileSpawn);

		if (projectilePrefab)
		{
			// For example, with the king directly above the spawn point the direction is (0,1).
			// SignedAngle from right is then 90, so the projectile is rotated 90 degrees about Z
			// and its local right points up.
			Vector2 targetDirection = KingVariables._theKing.transform.position - projectileSpawnPoint.position;
			Quaternion rotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, targetDirection), Vector3.forward);
			MissileController missile = Instantiate(projectilePrefab, projectileSpawnPoint.position, rotation);

			if (_characterSoulContainer != null)
			{
				// Each projectile gets its own extension component pointing at the shooter's soul
				// container.
				missile.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;
			}
		}

		// Idle is set before the post-attack wait, so the recovery time plays out in the idle
		// animation.
		animator.SetInteger("attackStatus", (int)BrarolioStatusLichAISkeleton.Idle);
		yield return new WaitForSeconds(waitTimeAfterAttack);

		ActionInProgress = false;
	}
}
