/*
 * Declares two missile types built on BouncingMissileController. The melee one adds nothing to the
 * base. The other reads State once in Start to turn on the matching visual object; Fire also
 * starts the damage trail and Darkness disables DamageOnTouch. Whenever its life ends or it hits
 * something, it plays the impact feedback for its state, and the Ice state also spawns a ring of
 * shrapnel.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class CosmosMiniChaosMeleeProjectileController : BouncingMissileController
{
}

public class CosmosMiniChaosProjectileController : BouncingMissileController
{
	[Header("Settings")] [SerializeField] private int iceShrapnelCount;

	[Header("Prefabs")] [SerializeField] private BouncingMissileController iceShrapnelPrefab;

	[Header("References")] [SerializeField]
	private GameObject fireObject;

	[SerializeField] private GameObject iceObject;
	[SerializeField] private GameObject darknessObject;
	[SerializeField] private GameObject lightObject;

	[Header("Other Feedbacks")] [SerializeField]
	private MMFeedbacks damageTrailFeedbacks;

	[SerializeField] private MMFeedbacks fireImpactFeedbacks;
	[SerializeField] private MMFeedbacks iceImpactFeedbacks;
	[SerializeField] private MMFeedbacks darknessImpactFeedbacks;
	[SerializeField] private MMFeedbacks lightImpactFeedbacks;

	/// <summary>
	/// The type is CosmosMiniChaosEnemyController.State, not the melee controller's enum. Set it
	/// before Start runs, such as right after Instantiate, because Start reads it only once.
	/// </summary>
	public CosmosMiniChaosEnemyController.State State { get; set; }

	private DamageOnTouch _damageOnTouch;

	protected override void Awake()
	{
		base.Awake();
		_damageOnTouch = GetComponent<DamageOnTouch>();
	}

	protected override void Start()
	{
		base.Start();
		switch (State)
		{
			case CosmosMiniChaosEnemyController.State.Fire:
				fireObject.SetActive(true);
				damageTrailFeedbacks?.PlayFeedbacks();
				break;
			case CosmosMiniChaosEnemyController.State.Ice:
				iceObject.SetActive(true);
				break;
			case CosmosMiniChaosEnemyController.State.Darkness:
				darknessObject.SetActive(true);
				_damageOnTouch.enabled = false;
				break;
			case CosmosMiniChaosEnemyController.State.Light:
				lightObject.SetActive(true);
				break;
		}
	}

	public override void LifeOver()
	{
		base.LifeOver();
		PlayCustomFeedbacks();
	}

	public override void Impact(Collision2D collision)
	{
		base.Impact(collision);
		PlayCustomFeedbacks();
	}

	/// <summary>
	/// Called from both LifeOver and Impact, so an ice projectile spawns shrapnel however it ends.
	/// </summary>
	private void PlayCustomFeedbacks()
	{
		switch (State)
		{
			case CosmosMiniChaosEnemyController.State.Fire:
				fireImpactFeedbacks?.PlayFeedbacks();
				break;
			case CosmosMiniChaosEnemyController.State.Ice:
				iceImpactFeedbacks?.PlayFeedbacks();
				ThrowShrapnel();
				break;
			case CosmosMiniChaosEnemyController.State.Darkness:
				darknessImpactFeedbacks?.PlayFeedbacks();
				break;
			case CosmosMiniChaosEnemyController.State.Light:
				lightImpactFeedbacks?.PlayFeedbacks();
				break;
		}
	}

	/// <summary>
	/// Uses the same ring layout as the melee enemy: 360° divided by iceShrapnelCount, plus one
	/// random offset shared by every shard.
	/// </summary>
	private void ThrowShrapnel()
	{
		var eachAngle = 360f / iceShrapnelCount;
		var offsetAngle = Random.Range(0, eachAngle);
		for (int i = 0; i < iceShrapnelCount; i++)
		{
			var projectileRotation = Quaternion.AngleAxis(eachAngle * i + offsetAngle, Vector3.forward);
			var missileController = Instantiate(iceShrapnelPrefab, this.transform.position, projectileRotation);
			missileController.MoveDirection = projectileRotation * Vector2.right;
		}
	}
}
