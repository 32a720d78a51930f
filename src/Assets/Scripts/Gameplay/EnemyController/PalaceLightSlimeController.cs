using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// The controller for the slime of the light palace. This is ot a <c>IEnemy</c>.
/// </summary>
public class PalaceLightSlimeController : MonoBehaviour
{
	#region PRIVATE_FIELDS

	/// <summary>
	/// Hashed once so the animator parameter is not looked up by name each time it is set.
	/// </summary>
	private static readonly int AnimatorExplosion = Animator.StringToHash("Explosion");

	/// <summary>
	/// The direction that the slime will walk after spawned.
	/// </summary>
	private enum GravityDirection
	{
		Default,
		Down,
		Up,
		Left,
		Right
	}

	/// <summary>
	/// The direction that the slime will walk after spawned.
	/// </summary>
	[SerializeField] private GravityDirection gravityDirection;

	/// <summary>
	/// The slime model.
	/// </summary>
	[SerializeField] private Transform model;

	/// <summary>
	/// The amount of life the slime will have when explodes.
	/// </summary>
	[SerializeField] private float healthPointsToDie;

	[Header("Death")]
	/// <summary>
	/// The projectile of the laser death.
	/// </summary>
	[SerializeField] private BouncingLaserSlime laserPrefab;

	/// <summary>
	/// The amount of laser will be generated on death.
	/// </summary>
	[SerializeField] private int laserCount;
    private bool alreadyExploded;

    [SerializeField] private float timeToExplode = 2.0f;

    [Header("Crystal Trail")]
	/// <summary>
	/// If slime have crystal trail behind or not.
	/// </summary>
	[SerializeField] private bool haveTrail = true;

	/// <summary>
	/// Crystal Instantiation position.
	/// </summary>
	[SerializeField] private Transform _crystalInstantiationPos;
	
	private bool _canDrop = true;
	
	/// <summary>
	/// Crystal Prefab,
	/// </summary>
	[SerializeField] private GameObject _crystalTrail;

	[SerializeField] private GameObject _crystalTrailCeiling;

	[SerializeField] private GameObject _smokeSlime;

	/// <summary>
	/// Time Between Drop.
	/// </summary>
	[SerializeField] private float timeBetweenDropCrystal;
	
	[Header("Feedbacks")]
	/// <summary>
	/// The footstep feedback.
	/// </summary>
	[SerializeField] private MMFeedbacks stepsFeedbacks;

	/// <summary>
	/// The feedback that plays when dies.
	/// </summary>
	[SerializeField] private MMFeedbacks deathFeedbacks;

	/// <summary>
	/// The feedback that plays when explodes.
	/// </summary>
	[SerializeField] private MMFeedbacks explosionFeedbacks;

	/// <summary>
	/// The feedback if the slime is not in fight.
	/// </summary>
	[SerializeField] private MMFeedbacks patrolFeedbacks;

	/// <summary>
	/// The corgi controller component.
	/// </summary>
	private CorgiController _corgiController;

	/// <summary>
	/// The patrol component.
	/// </summary>
	private AIActionPatrolAeternum _aiActionPatrolAeternum;

	/// <summary>
	/// The character component.
	/// </summary>
	private Character _character;

	/// <summary>
	/// The health component.
	/// </summary>
	private Health _health;

	/// <summary>
	/// Indicates the slime can fall.
	/// </summary>
	private bool _canCheckFalling;

	private bool exploding;

	/// <summary>
	/// The random flip value.
	/// </summary>
	private float _randomFlip;

	/// <summary>
	/// The animator of the slime.
	/// </summary>
	private Animator _animator;

	/// <summary>
	/// The horizontal patrol speed.
	/// </summary>
	private float _startSpeed;

	/// <summary>
	/// The max health to die.
	/// </summary>
	private float _minHealth;

	#endregion PRIVATE_FIELDS

	#region PRIVATE_METHODS

	/// <summary>
	/// Called when this object is spawned or loaded in the scene.
	/// </summary>
	private void Awake()
	{
		_corgiController = GetComponent<CorgiController>();
		_aiActionPatrolAeternum = GetComponent<AIActionPatrolAeternum>();
		_character = GetComponent<Character>();
		_health = GetComponent<Health>();

		_animator = GetComponent<Animator>();

		if (TryGetComponent<CharacterGravity>(out var gravity))
		{
			// Default leaves the gravity angle as configured on CharacterGravity; the other values
			// are fixed angles in degrees (Down 0, Up 180, Left -90, Right 90).
			switch (gravityDirection)
			{
				case GravityDirection.Down:
					gravity.InitialGravityAngle = 0;
					break;
				case GravityDirection.Up:
					gravity.InitialGravityAngle = 180;
					break;
				case GravityDirection.Left:
					gravity.InitialGravityAngle = -90;
					break;
				case GravityDirection.Right:
					gravity.InitialGravityAngle = 90;
					break;
				default: break;
			}
		}
	}

	/// <summary>
	/// Called when this object is spawned or loaded in the scene.
	/// </summary>
	private void Start()
	{
		_health.SlimeDeath = true;
		_animator.SetBool(AnimatorExplosion, false);

		// The two directions are compared by their names. The model is mirrored on x only when the
		// spawn direction differs from the initial facing.
		if (_character && !_character.InitialFacingDirection.ToString().Equals(_character.DirectionOnSpawn.ToString()))
		{
			Vector3 newScale = model.localScale;
			newScale.x *= -1;
			model.localScale = newScale;
		}

		// Kept so OnRevive can restore the speed after the explosion sets it to zero.
		_startSpeed = GetComponent<CharacterHorizontalMovement>().MovementSpeed;

		_health.OnRevive += OnRevive;
		_health.OnDeath += OnDeath;
	}

	private void OnRevive()
	{
		// Clears any pending explosion or crystal coroutine before the flags below are reset for
		// the new life.
		StopAllCoroutines();
		GetComponent<AIBrain>().BrainActive = true;
		_health.SlimeDeath = true;
		_animator.enabled = true;
		_animator.SetBool(AnimatorExplosion, false);
		GetComponent<CharacterHorizontalMovement>().MovementSpeed = _startSpeed;
		alreadyExploded = false;
		_canDrop = true;
	}

	private void OnDeath()
	{
		patrolFeedbacks?.StopFeedbacks();
		// Lasers spawn only once per life, even if the explosion coroutine has already spawned
		// them.
		if(!alreadyExploded)
		{
			alreadyExploded = true;
			deathFeedbacks.StopFeedbacks();
			SlimeExplode();
		}
	}

	/// <summary>
	/// Called to trigger the slime to walk on the floor.
	/// </summary>
	private void WalkOnFloor()
	{
		_aiActionPatrolAeternum.HoleDetectionOffset = Vector3.zero;

		_corgiController.Parameters.Gravity = -Mathf.Abs(_corgiController.Parameters.Gravity);

		Vector3 newScale = model.localScale;
		// Forces the values below negative whatever their sign was. A crystal local y of 0.5
		// becomes -2.5.
		newScale.y = -Mathf.Abs(newScale.y);
		model.localScale = newScale;

		Vector3 position = _crystalInstantiationPos.localPosition;
		position.y = -Mathf.Abs(position.y);
		position.y -= 2;
		_crystalInstantiationPos.localPosition = position;

		Vector3 smokePosition = _smokeSlime.transform.localPosition;
		smokePosition.y = -Mathf.Abs(smokePosition.y);
		smokePosition.y -= 1;
		_smokeSlime.transform.localPosition = smokePosition;
	}

	/// <summary>
	/// Called once per frame.
	/// </summary>
	private void Update()
	{
		// DropCrystal sets _canDrop back to true only after its wait. Together with the clear at
		// the end of Update, at most one drop is pending, so one crystal falls per
		// timeBetweenDropCrystal. Without a trail it never re-arms.
		if (_canDrop) StartCoroutine(DropCrystal());

		// Computed once it is positive. While the result is zero or less it is recomputed every
		// frame. Example: max 100, healthPointsToDie 10, zoneLevel 3, modifier 0 gives 100 - (10 +
		// 3^2) = 81.
		if (_minHealth <= 0)
			_minHealth = _health.MaximumHealth - (healthPointsToDie + Mathf.Pow(PersistentSingleton<GameManager>.Instance.CurrentSceneConfig.zoneLevel, 2 + PersistentSingleton<GameManager>.Instance.mobsLifeModifier));

		if (_health && _health.CurrentHealth <= _minHealth)
		{
			// Without a laser prefab the rest of Update is skipped, including the _canDrop clear
			// below.
			if (!laserPrefab) return;
			_canDrop = false;

			StartCoroutine(OnSlimeDeadCoroutine());
		}

		if (!_health) StopAllCoroutines();
		_canDrop = false;
	}

	private IEnumerator OnSlimeDeadCoroutine()
	{
		// Update starts this coroutine every frame while health is under the threshold, so this
		// flag lets only one run.
		if (!exploding)
		{
			exploding = true;
			GetComponent<AIBrain>().BrainActive = false;
			GetComponent<CharacterHorizontalMovement>().MovementSpeed = 0;
			deathFeedbacks?.PlayFeedbacks();
			_animator.SetBool(AnimatorExplosion, true);

			float startTime = Time.time;
			// && binds tighter than ||, so this waits for timeToExplode, or for the king to be
			// dead with TotalDie set.
			yield return new WaitUntil(() => Time.time - startTime > timeToExplode || KingVariables._Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Dead && KingVariables._Character.TotalDie);

			if (_health.IsAlive && !alreadyExploded)
			{
				// Marked before Kill so an OnDeath raised by the kill does not spawn a second
				// volley.
				alreadyExploded = true;
				SlimeExplode();
				_health.SlimeDeath = false;
				_health.Kill();
			}
			_animator.enabled = false;
			exploding = false;
		}
	}

	private void SlimeExplode()
	{
		// The lasers are spread over 250 degrees from a random start. With 5 lasers the step is
		// 50, giving start, +50, ... +200. With a laserCount of 0 the loop does not run.
		float dif = 250f / laserCount;
		float startAngle = Random.Range(-20f, 20f);

		for (int i = 0; i < laserCount; i++)
		{
			Instantiate(laserPrefab, transform.position, Quaternion.AngleAxis(startAngle, Vector3.forward));
			startAngle += dif;
			// Runs once per spawned laser, not once per explosion.
			explosionFeedbacks.PlayFeedbacks();
		}
	}

	private IEnumerator DropCrystal()
	{
		if (haveTrail)
		{
			yield return new WaitForSeconds(timeBetweenDropCrystal);
			Instantiate(_crystalTrailCeiling, _crystalInstantiationPos.position, Quaternion.identity);
			_canDrop = true;
		}
	}

	/// <summary>
	/// Called every time the slime steps on the ground.
	/// </summary>
	private void PlayStepFeedback()
	{
		stepsFeedbacks?.PlayFeedbacks();
	}

	#endregion PRIVATE_METHODS
}
