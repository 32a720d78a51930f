/*
 * Drives a flying enemy that repeatedly charges, aims and fires a laser at the player character
 * reached through KingVariables, then plays a shader-driven death. Action starts the Attack
 * coroutine. Attack steps through load, aim, fire and cooldown phases by setting flags that Update
 * reads each frame to rotate the beam and fit its sprite, collider and impact point to the nearest
 * raycast hit. _working stops a second Attack from starting until the cooldown ends. OnEnemyDeath
 * stops all coroutines and clears those flags by hand, and OnEnemyRevive restores the cached fly
 * speed.
 */
using System.Collections;
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityEngine;

public class CherubEnemyController : IController
{
    [Header("Settings")]
	[SerializeField] private float attackCooldown;
	[SerializeField] private float loadLaserDuration;
	[SerializeField] private float pointLaserDuration;
	[SerializeField] private float shotLaserDuration;
	[SerializeField] private float laserRotationSpeed;
	[SerializeField] private float laserMaxDistance;
	[SerializeField] private LayerMask laserHitLayers;

	[Header("References")]
	[SerializeField] private DefenseTowerBeanShield beanShield;
	[SerializeField] private SpriteRenderer laserSprite;
	[SerializeField] private Animator laserAnimator;
	[SerializeField] private BoxCollider2D laserCollider;
	[SerializeField] private Transform laserImpact;
	[SerializeField] private SpriteRenderer[] enemyDeathSprites;
	[SerializeField] private Transform deathPos;

	[Header("Feedbacks")]
	[SerializeField] private MMFeedbacks loadLaserFeedbacks;
	[SerializeField] private MMFeedbacks shootLaserFeedbacks;
	[SerializeField] private MMFeedbacks stopOverheatFeedbacks;

	private ParticleSystem[] _particleSystems;
	/// <summary>
	/// True from the start of Attack until its cooldown ends; Action checks it so only one attack
	/// sequence runs at a time.
	/// </summary>
	private bool _working;
	private bool dying;
	private float _defaultSpeed;
	/// <summary>
	/// _laserEnabled gates all beam work in Update, _laserRotation lets the beam track the player
	/// during the aim phase, and _laserShooting marks the firing phase, the only time impact
	/// particles are switched on.
	/// </summary>
	private bool _laserEnabled;
	private bool _laserRotation;
	private bool _laserShooting;
	private ParticleSystem[] _laserImpactParticles;
	/// <summary>
	/// Transform the beam hit on the previous frame, compared with the current hit to decide
	/// whether impact particles play.
	/// </summary>
	private Transform _lastPlatformHit;

	/// <summary>
	/// Property and parameter IDs are hashed once, so shader and animator calls skip string
	/// lookups.
	/// </summary>
	private static readonly int ShaderPosition = Shader.PropertyToID("_Pos");
	private static readonly int AnimatorStatus = Animator.StringToHash("status");
	private static readonly int AnimatorLevitateSpd = Animator.StringToHash("LevitateSpd");
	private static readonly int AnimatorDeath = Animator.StringToHash("death");
	private readonly RaycastHit2D[] _raycastHits = new RaycastHit2D[1];
	/// <summary>
	/// One-element buffer, so the laser raycast stores at most one hit and allocates nothing per
	/// frame.
	/// </summary>
	private readonly RaycastHit2D[] _laserHits2D = new RaycastHit2D[1];

	private MaterialPropertyBlock _properties;

	protected override void Awake()
	{
		base.Awake();
		// Cached so Attack and OnEnemyRevive can restore flight after setting the speed to zero.
		_defaultSpeed = characterFly.FlySpeed;
		// Passing true includes inactive children, so impact particles are found even while their
		// objects are disabled.
		_laserImpactParticles = laserAnimator.GetComponentsInChildren<ParticleSystem>(true);
		_particleSystems = GetComponentsInChildren<ParticleSystem>();
		_properties = new MaterialPropertyBlock();
	}

	protected override void Update()
	{
		base.Update();

		// While the player is dead with TotalDie set, this starts a reset coroutine on each frame
		// the condition holds; each one holds dying true for three seconds, which makes Attack
		// skip its firing phase.
		if (MoreMountains.CorgiEngine.CharacterStates.CharacterConditions.Dead == KingVariables._Character.ConditionState.CurrentState && KingVariables._Character.TotalDie)
		{
			StartCoroutine(ResetCherubEnemy());
		}

		if (!_laserEnabled)
		{
			return;
		}

		// Lerp with a factor of laserRotationSpeed * deltaTime eases toward the aim angle instead
		// of snapping; at speed 5 and 60 fps each frame closes about 8% of the remaining gap.
		if (_laserRotation)
		{
			var angle = Vector2.SignedAngle(Vector2.right, KingVariables._theKing.transform.position - laserAnimator.transform.position);
			laserAnimator.transform.rotation = Quaternion.Lerp(laserAnimator.transform.rotation, Quaternion.AngleAxis(angle, Vector3.forward), laserRotationSpeed * Time.deltaTime);
		}

		// Casts along the beam's local right axis, which the rotation above points at the player.
		if (Physics2D.RaycastNonAlloc(laserAnimator.transform.position, laserAnimator.transform.right, _laserHits2D, laserMaxDistance, laserHitLayers) > 0)
		{
			if (laserHitLayers.Match(_laserHits2D[0].transform))
			{
				if (_laserShooting)
				{
					// Particles play only when the same transform is hit on two frames in a row,
					// so they start one frame after the beam settles on a surface and stop while
					// it sweeps between objects.
					LaserImpactParticlesEnabled(_laserHits2D[0].transform == _lastPlatformHit);
				}
				_lastPlatformHit = _laserHits2D[0].transform;
				// Divides the world hit distance by the sprite's world x scale to get a length in
				// local units; a hit at 6 units with a lossy scale of 2 gives 3.
				var size = _laserHits2D[0].distance / laserSprite.transform.lossyScale.x;
				var newLaserSize = laserSprite.size;
				newLaserSize.x = size;
				laserSprite.size = newLaserSize;

				// The collider's x scale receives the same length value as the sprite's width.
				var colliderScale = laserCollider.transform.localScale;
				colliderScale.x = size;
				laserCollider.transform.localScale = colliderScale;

				// The offset is half the length, so a beam 3 units long sits 1.5 local units ahead
				// of the laser origin.
				laserSprite.transform.localPosition = Vector3.right * (size / 2f);
				laserImpact.transform.position = _laserHits2D[0].point;
			}
		}
		else
		{
			// With nothing hit in range, the beam is drawn at laserMaxDistance and impact
			// particles are turned off, even while firing.
			LaserImpactParticlesEnabled(false);
			var size = laserMaxDistance / laserSprite.transform.lossyScale.x;
			var newLaserSize = laserSprite.size;
			newLaserSize.x = size;
			laserSprite.size = newLaserSize;

			var colliderScale = laserCollider.transform.localScale;
			colliderScale.x = size;
			laserCollider.transform.localScale = colliderScale;

			laserSprite.transform.localPosition = Vector3.right * (size / 2f);
			laserImpact.transform.position = laserAnimator.transform.position + laserAnimator.transform.right * size;
		}
	}

	/// <summary>
	/// Holds dying true for three seconds, then returns the body animator to status 0.
	/// </summary>
	private IEnumerator ResetCherubEnemy()
	{
		dying = true;
		yield return new WaitForSeconds(3f);
		characterAnimator.SetInteger(AnimatorStatus, 0);
		dying = false;
	}

	public override void Action()
	{
		base.Action();
		// Returns when a sequence is already running or the enemy is dead.
		if (_working || !health.IsAlive)
		{
			return;
		}
		StartCoroutine(Attack());
	}

	protected override void OnEnemyDeath()
	{
		base.OnEnemyDeath();

		foreach (var particleSystem in _particleSystems)
		{
			particleSystem.Stop();
		}

		foreach (var spriteRenderer in enemyDeathSprites)
		{
			// Clearing and then reading the renderer's block keeps the values it already holds
			// while _Pos is replaced with the death position.
			_properties.Clear();
			spriteRenderer.GetPropertyBlock(_properties);
			_properties.SetVector(ShaderPosition, deathPos.position);
			spriteRenderer.SetPropertyBlock(_properties);
		}
		laserAnimator.SetInteger(AnimatorStatus, 3);
		// Cancels any Attack in progress, so the flags it would have reset later are cleared here
		// instead.
		StopAllCoroutines();
		_working = false;
		_laserEnabled = false;
		_laserRotation = false;
		_laserShooting = false;
		characterFly.FlySpeed = 0f;
		characterAnimator.SetInteger(AnimatorStatus, 0);
		characterAnimator.SetBool(AnimatorDeath, true);
		laserCollider.enabled = false;
		// The shield and its controller are optional.
		if (beanShield != null && beanShield.BeamController != null)
		{
			beanShield.BeamController.ClearShield();
		}

		StartCoroutine(DelayedDeath());
	}

	IEnumerator DelayedDeath()
	{
		// Waits one frame before zeroing force, then 1.8 s before handing the body to
		// autoRespawn.Kill.
		yield return null;
		corgiController.SetForce(Vector2.zero);
		yield return new WaitForSeconds(1.8f);
		autoRespawn.Kill();
	}

	protected override void OnEnemyRevive()
	{
		base.OnEnemyRevive();
		// Returns every attack flag to idle and restores the fly speed cached in Awake.
		_working = false;
		_laserEnabled = false;
		_laserRotation = false;
		_laserShooting = false;

		laserCollider.enabled = false;
		characterFly.FlySpeed = _defaultSpeed;
		characterAnimator.SetInteger(AnimatorStatus, 0);
		characterAnimator.SetBool(AnimatorDeath, false);
		foreach (var particleSystem in _particleSystems)
		{
			particleSystem.Stop();
		}
	}

	private IEnumerator Attack()
	{
		// Phases: load for loadLaserDuration, aim for pointLaserDuration, fire for
		// shotLaserDuration, then 0.1 s and 0.2 s of wind-down and attackCooldown before Action
		// may start another attack.
		_working = true;
		characterFly.FlySpeed = 0f;
		// Eases the levitation animation speed from 1 to 0 over half a second while the enemy
		// hovers in place.
		DOVirtual.Float(1, 0f, 0.5f, (v) =>
			characterAnimator.SetFloat(AnimatorLevitateSpd, v));
		loadLaserFeedbacks?.PlayFeedbacks();
		characterAnimator.SetInteger(AnimatorStatus, 1);
		yield return new WaitForSeconds(loadLaserDuration);

		_laserEnabled = true;
		_laserRotation = true;
		laserAnimator.SetInteger(AnimatorStatus, 1);
		var angle = Vector2.SignedAngle(Vector2.right, KingVariables._theKing.transform.position - laserAnimator.transform.position);
		// Snaps the beam onto the player at once, so the lerp in Update starts from the aimed
		// direction.
		laserAnimator.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
		yield return new WaitForSeconds(pointLaserDuration);

		// Ending rotation locks the aim where it stood when the aim phase ended.
		_laserRotation = false;
		// While dying is set, the collider stays off and only the shoot feedback plays.
		if (!dying)
		{
			_laserShooting = true;
			laserCollider.enabled = true;
			laserAnimator.SetInteger(AnimatorStatus, 2);
			shootLaserFeedbacks?.PlayFeedbacks();
			characterAnimator.SetInteger(AnimatorStatus, 2);
			yield return new WaitForSeconds(shotLaserDuration);
		}
		else
		{
			shootLaserFeedbacks?.PlayFeedbacks();
		}
		// Laser status 3 is also the value OnEnemyDeath sets.
		laserAnimator.SetInteger(AnimatorStatus, 3);
		yield return new WaitForSeconds(0.1f);

		_laserShooting = false;
		laserCollider.enabled = false;
		// Stopped here explicitly because Update only stops impact particles when the raycast
		// misses or the hit changes.
		LaserImpactParticlesEnabled(false);
		yield return new WaitForSeconds(0.2f);

		_laserEnabled = false;
		characterFly.FlySpeed = _defaultSpeed;
		DOVirtual.Float(0, 1f, 0.5f, (v) =>
			characterAnimator.SetFloat(AnimatorLevitateSpd, v));

		yield return new WaitForSeconds(attackCooldown);
		stopOverheatFeedbacks?.PlayFeedbacks();
		_working = false;
	}

	/// <summary>
	/// Each system's state is checked before Play or Stop, so calling this every frame neither
	/// restarts running particles nor stops them again.
	/// </summary>
	private void LaserImpactParticlesEnabled(bool particlesEnabled)
	{
		foreach (var particles in _laserImpactParticles)
		{
			if (particlesEnabled)
			{
				if (!particles.isPlaying)
				{
					particles.Play();
				}
				continue;
			}

			if (!particles.isStopped)
			{
				particles.Stop();
			}
		}
	}
}
