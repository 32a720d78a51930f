using System;
using System.Collections;
using DG.Tweening;
using FluffyUnderware.DevTools.Extensions;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

/// <summary>
/// The sword knight controller.
/// </summary>
public class SwordKnightEnemyController : IController
{
	#region PUBLIC_PROPERTIES

	/// <summary>
	/// A new array is built on every read. Entries can be null, so callers use ?.
	/// </summary>
	public MMFeedbacks[] SwordKnightFeedbacks => new[]
	{
		patrolFeedbacks, horizontalAttackFeedbacks, upAttackFeedbacks, coverFeedbacks, coverOutFeedbacks
	};

	#endregion PUBLIC_PROPERTIES

	#region PRIVATE_FIELDS

	private static readonly int ShaderPosition = Shader.PropertyToID("_Pos");
	private static readonly int AnimatorStatus = Animator.StringToHash("status");
	private static readonly int AnimatorDeath = Animator.StringToHash("Death");
	private static readonly int AnimatorHandShield = Animator.StringToHash("HandShielded");
	private static readonly int AnimatorWheelSpd = Animator.StringToHash("WheelSpdMod");

	[Header("Settings")]
	/// <summary>
	/// The time that the knight waits before start charging the player.
	/// </summary>
	[SerializeField] private float timeBeforeCharge;

	/// <summary>
	/// The horizontal attack speed.
	/// </summary>
	[SerializeField] private float horizontalAttackSpeed;

	/// <summary>
	/// The horizontal attack cooldown.
	/// </summary>
	[SerializeField] private float horizontalAttackCooldown;

	/// <summary>
	/// The angle in which the knight detects the player to perform the up attack.
	/// </summary>
	[SerializeField] private float upAttackDetectionAngle;

	/// <summary>
	/// The after attack delay.
	/// </summary>
	[SerializeField] private float upAttackCooldown;

	/// <summary>
	/// The value added to the sword wheel animator speed.
	/// </summary>
	[SerializeField] private float wheelSpeedMultiplier;

	/// <summary>
	/// The max X movement value of the IK body.
	/// </summary>
	[SerializeField] private float IKMovementMaxX;

	/// <summary>
	/// The max Y displacement of the shield.
	/// </summary>
	[SerializeField] private float IKShieldMaxY;

	[Header("References")]
	/// <summary>
	/// The transform of the body IK.
	/// </summary>
	[SerializeField] private Transform IKMovement;

	[SerializeField] private Transform IKShiled;

	/// <summary>
	/// The containers of the swords.
	/// </summary>
	[SerializeField] private CharacterSoulContainerExtension[] swordSoulContainers;

	/// <summary>
	/// The damages on touch of the sword knight.
	/// </summary>
	[SerializeField] private DamageOnTouch[] damages;

	/// <summary>
	/// All the sprites of the enemy on death.
	/// </summary>
	[SerializeField] private SpriteRenderer[] enemyDeathSprites;

	/// <summary>
	/// The shader position.
	/// </summary>
	[SerializeField] private Transform deathPos;

	[Header("Feedbacks")]
	/// <summary>
	/// The feedbacks while patrolling.
	/// </summary>
	[SerializeField] private MMFeedbacks patrolFeedbacks;

	/// <summary>
	/// The feedbacks that play when initializing the horizontal attack.
	/// </summary>
	[SerializeField] private MMFeedbacks horizontalAttackFeedbacks;

	/// <summary>
	/// The feedbacks that play when initializing the up attack.
	/// </summary>
	[SerializeField] private MMFeedbacks upAttackFeedbacks;

	/// <summary>
	/// The feedbacks that play when going to cover.
	/// </summary>
	[SerializeField] private MMFeedbacks coverFeedbacks;

	/// <summary>
	/// The feedbacks that playys when coming back from cover.
	/// </summary>
	[SerializeField] private MMFeedbacks coverOutFeedbacks;

	/// <summary>
	/// The beam shield controller.
	/// </summary>
	private DefenseTowerBeanShield _beanShield;

	/// <summary>
	/// The soul container.
	/// </summary>
	private CharacterSoulContainer _characterSoulContainer;

	/// <summary>
	/// Indicates the enemy is doing something.
	/// </summary>
	private bool _working;

	/// <summary>
	/// Indicates if the knight can turn to player.
	/// </summary>
	private bool _canTurn;

	/// <summary>
	/// Indicates if the shield can track the player.
	/// </summary>
	private bool _canShieldIK;

	/// <summary>
	/// Indicates there is a wall.
	/// </summary>
	private bool _wallDetected;

	/// <summary>
	/// Indicates there is a hole.
	/// </summary>
	private bool _holeDetected;

	/// <summary>
	/// The default horizontal movement speed.
	/// </summary>
	private float _defaultSpeed;

	private MaterialPropertyBlock _properties;

	#endregion PRIVATE_FIELDS

	#region IENEMYCONTROLLER_METHODS

	/// <summary>
	/// Called when the object is activation or loaded on scene.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		_beanShield = GetComponentInChildren<DefenseTowerBeanShield>(true);
		_characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);

		// Searched in children, inactive ones included, then in parents. If none is found, the
		// swords keep whatever container they already had.
		if (_characterSoulContainer == null)
			_characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();

		if (_characterSoulContainer != null)
			foreach (CharacterSoulContainerExtension container in swordSoulContainers)
				container.SoulContainer = _characterSoulContainer;

		// One block is reused for every death sprite. It is re-read from each sprite before
		// writing.
		_properties = new MaterialPropertyBlock();
	}

	/// <summary>
	/// Called when the object is activation or loaded on scene.
	/// </summary>
	protected override void Start()
	{
		base.Start();

		// These flags are set by patrol events and cleared in LateUpdate, so they hold only for
		// the frame that raised them.
		aiActionPatrol.OnWallDetected += () => { _wallDetected = true; };
		aiActionPatrol.OnHoleDetected += () => { _holeDetected = true; };

		patrolFeedbacks?.PlayFeedbacks();
		characterAnimator.SetInteger(AnimatorStatus, 1);

		StartCoroutine(DelayedInitializer());
	}

	private IEnumerator DelayedInitializer()
	{
		// Read one frame late, after every first-frame Start has run.
		yield return null;
		_defaultSpeed = characterHorizontalMovement.MovementSpeed;
	}

	/// <summary>
	/// Called by Unity every frame.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		characterAnimator.SetFloat(AnimatorWheelSpd, Mathf.Min(Mathf.Abs(corgiController.Speed.x), characterHorizontalMovement.MovementSpeed) * wheelSpeedMultiplier);

		Vector3 position = IKMovement.localPosition;

		// Maps speed to the body lean. With _defaultSpeed 4, max 0.5 and speed 2, x is 0.25. Min
		// caps only the positive side.
		position.x = Unity.Mathematics.math.remap(-_defaultSpeed, _defaultSpeed, -IKMovementMaxX, IKMovementMaxX, Mathf.Min(corgiController.Speed.x,
			characterHorizontalMovement.MovementSpeed));

		// Before _defaultSpeed is read it is 0, the remap divides 0 by 0, and the result is NaN.
		IKMovement.localPosition = float.IsNaN(position.x) ? Vector3.zero : position;

		if (_canShieldIK)
		{
			Vector2 direction = (KingVariables._theKing.transform.position - transform.position).normalized;
			float distance = Vector2.Distance(IKShiled.position, transform.position);
			Vector3 axis = IKShiled.localPosition;

			// The shield follows the king vertically, scaled by the shield's distance and clamped
			// to ±IKShieldMaxY.
			axis.y = Mathf.Clamp(direction.y * distance, -IKShieldMaxY, IKShieldMaxY);

			IKShiled.localPosition = axis;
		}
		else
		{
			IKShiled.localPosition = Vector3.zero;
		}

		// During an attack the model does not flip, so a wall or hole ends the charge by stopping
		// the movement.
		if (_working && !character.FlipModelOnDirectionChange && (_wallDetected || _holeDetected))
			characterHorizontalMovement.MovementSpeed = 0f;
	}

	private void LateUpdate()
	{
		_wallDetected = false;
		_holeDetected = false;
	}

	/// <summary>
	/// Called by the brain when the patroller is triggered.
	/// </summary>
	public override void Action()
	{
		base.Action();

		if (_canTurn)
			LookAtPlayer();

		// Only one attack runs at a time. Turning toward the player still happens during the
		// charge wind-up.
		if (_working || !health.IsAlive)
			return;

		if (PlayerInUpZone())
			StartCoroutine(UpAttack(false));
		else
			StartCoroutine(HorizontalAttack());
	}

	/// <summary>
	/// Called by the brain when the patroller is in idle mode.
	/// </summary>
	public override void NoAction()
	{
		base.NoAction();

		if (_working)
			return;

		character.FlipModelOnDirectionChange = true;
	}

	/// <summary>
	/// Called when the enemy dies.
	/// </summary>
	protected override void OnEnemyDeath()
	{
		base.OnEnemyDeath();
		StopAllCoroutines();

		// Stopped coroutines never reach their own resets, so these flags are cleared here.
		_working = false;
		_canTurn = false;
		_canShieldIK = false;

		foreach (DamageOnTouch damage in damages)
			damage.enabled = false;

		foreach (SpriteRenderer sprite in enemyDeathSprites)
		{
			sprite.GetPropertyBlock(_properties);
			_properties.SetVector(ShaderPosition, deathPos.position);
			sprite.SetPropertyBlock(_properties);
		}

		characterHorizontalMovement.MovementSpeed = 0;
		corgiController.GravityActive(false);
		corgiController.SetForce(Vector2.zero);

		characterAnimator.SetBool(AnimatorDeath, true);

		if (_beanShield != null && _beanShield.BeamController != null)
			_beanShield.BeamController.ClearShield();

		SwordKnightFeedbacks.ForEach(x => x?.StopFeedbacks());

		StartCoroutine(DelayedDeath());
	}

	private IEnumerator DelayedDeath()
	{
		yield return null;

		// Applied again a frame later, so values changed during the death frame are overridden.
		corgiController.GravityActive(false);
		corgiController.SetForce(Vector2.zero);
		characterHorizontalMovement.MovementSpeed = 0;

		yield return new WaitForSeconds(1.8f);

		autoRespawn.Kill();
	}

	/// <summary>
	/// Called when the enemy revive.
	/// </summary>
	protected override void OnEnemyRevive()
	{
		base.OnEnemyRevive();

		foreach (DamageOnTouch damage in damages)
			damage.enabled = true;

		// A death during the cover stage can leave the knight invulnerable.
		health.Invulnerable = false;

		corgiController.GravityActive(true);
		characterHorizontalMovement.MovementSpeed = _defaultSpeed;

		characterAnimator.SetBool(AnimatorDeath, false);
		characterAnimator.SetInteger(AnimatorStatus, 1);
		characterAnimator.SetFloat(AnimatorWheelSpd, 1);

		patrolFeedbacks?.PlayFeedbacks();
	}

	/// <summary>
	/// Called when player is too far away to the enemy.
	/// </summary>
	public override void OnOptimizerTurnOn()
	{
		base.OnOptimizerTurnOn();
		health.Invulnerable = false;
	}

	#endregion IENEMYCONTROLLER_METHODS

	#region PRIVATE_METHODS

	/// <summary>
	/// The horizontal attack.
	/// </summary>
	private IEnumerator HorizontalAttack()
	{
		_working = true;
		_canTurn = true;
		_canShieldIK = true;
		// Taken again at each attack, so the speed after the attack matches the speed before it.
		_defaultSpeed = characterHorizontalMovement.MovementSpeed;

		yield return null;

		character.FlipModelOnDirectionChange = false;

		characterAnimator.SetInteger(AnimatorStatus, 0);
		characterAnimator.SetBool(AnimatorHandShield, true);

		upAttackFeedbacks?.StopFeedbacks();
		patrolFeedbacks?.StopFeedbacks();
		coverFeedbacks?.PlayFeedbacks();

		// Slows to a stop over 0.667 s and becomes invulnerable only if the tween completes.
		DOVirtual.Float(_defaultSpeed, 0, .667f, v => { characterHorizontalMovement.MovementSpeed = v; })
			.SetId("SwordKnightStopSpeed")
			.OnComplete(() => { health.Invulnerable = true; });

		float startTime = Time.time;
		// The wind-up lasts at least 0.5 s, even if timeBeforeCharge is shorter.
		float maxTime = Mathf.Max(.5f, timeBeforeCharge);

		yield return new WaitUntil(() => Time.time - startTime > maxTime || PlayerInUpZone());

		_canTurn = false;
		_canShieldIK = false;

		if (PlayerInUpZone())
		{
			// Chains into the up attack. It cancels the slowdown and the invulnerability, and this
			// routine keeps _working until its own cooldown ends.
			yield return UpAttack(true);
		}
		else
		{
			if (character.IsFacingRight)
				aiActionPatrol.GoRight();
			else
				aiActionPatrol.GoLeft();

			// Killed so the running slowdown cannot overwrite the charge speed.
			DOTween.Kill("SwordKnightStopSpeed");
			characterHorizontalMovement.MovementSpeed = horizontalAttackSpeed;

			characterAnimator.SetInteger(AnimatorStatus, 2);
			horizontalAttackFeedbacks?.PlayFeedbacks();
			patrolFeedbacks?.PlayFeedbacks();

			health.Invulnerable = false;

			yield return new WaitForSeconds(1.292f);
		}

		character.FlipModelOnDirectionChange = true;

		yield return null;

		characterHorizontalMovement.MovementSpeed = _defaultSpeed;

		characterAnimator.SetInteger(AnimatorStatus, 1);
		characterAnimator.SetBool(AnimatorHandShield, false);
		coverOutFeedbacks?.PlayFeedbacks();

		yield return new WaitForSeconds(horizontalAttackCooldown);

		_working = false;
	}

	/// <summary>
	/// The up attack.
	/// </summary>
	private IEnumerator UpAttack(bool fromCharge)
	{
		_working = true;

		// Coming from the charge, the knight is still in cover, so it leaves cover first.
		if (fromCharge)
		{
			DOTween.Kill("SwordKnightStopSpeed");
			health.Invulnerable = false;
			characterAnimator.SetBool(AnimatorHandShield, false);
			coverOutFeedbacks?.PlayFeedbacks();
		}

		characterAnimator.SetInteger(AnimatorStatus, 3);
		upAttackFeedbacks?.PlayFeedbacks();

		yield return new WaitForSeconds(1.167f);

		patrolFeedbacks?.PlayFeedbacks();
		
		// From a charge, the pose goes back to cover and _working is left for HorizontalAttack to
		// clear.
		if (fromCharge)
		{
			characterAnimator.SetInteger(AnimatorStatus, 0);
			coverFeedbacks?.PlayFeedbacks();
			characterAnimator.SetBool(AnimatorHandShield, true);
		}
		else
		{
			characterAnimator.SetInteger(AnimatorStatus, 1);

			yield return new WaitForSeconds(upAttackCooldown);
			_working = false;
		}
	}
	
	/// <summary>
	/// Checks if the player is in the detection angle of the sword attack.
	/// </summary>
	/// <returns>Return true if the player is in the detection angle. Otherwise, false.</returns>
	private bool PlayerInUpZone()
	{
		Vector3 dir = KingVariables._theKing.transform.position - transform.position;

		// Angle is unsigned (0 to 180), so the zone is a cone of ±upAttackDetectionAngle around
		// world up. z is dropped.
		return Vector2.Angle(Vector2.up, dir) <= upAttackDetectionAngle;
	}

	/// <summary>
	/// Called by Unity when the object is selected.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.cyan;

		Vector3 target = Vector3.up * 4f;

		// Draws the two edges of the up-attack cone, 4 units long.
		Gizmos.DrawLine(transform.position, transform.position + Quaternion.AngleAxis(upAttackDetectionAngle, Vector3.forward) * target);
		Gizmos.DrawLine(transform.position, transform.position + Quaternion.AngleAxis(-upAttackDetectionAngle, Vector3.forward) * target);
	}

	#endregion PRIVATE_METHODS
}
