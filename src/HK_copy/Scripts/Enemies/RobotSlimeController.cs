/*
 * Runs a patrolling slime enemy like the fire slime, with floor and ceiling modes and a crystal
 * trail, but on death it spawns an impact wave aligned to the surface it stands on. Its explosion
 * threshold grows with the current zone level. Update computes that threshold once, starts the
 * delayed explosion coroutine, and OnDeath and the coroutine share alreadyExploded so only one
 * wave appears per life.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Unity.Mathematics;
using UnityEngine;

public class RobotSlimeController : MonoBehaviour
{
	[SerializeField] private bool ceilingWalking;
	[SerializeField] private Transform model;
	[SerializeField] private float healthPointsToDie;
	public Vector3 HoleDetectionOffsetIfCeilingWalking = new Vector3(0, 0, 0);
	
	[Header("Death")]
	[SerializeField] private SwordEnemyImpactController wavePrefab;
	[SerializeField] private float timeToExplode = 2f;
	private bool alreadyExploded;
	
	[SerializeField] private Transform _crystalInstantiationPos;
	[SerializeField] private GameObject _crystalTrail;
	[SerializeField] private GameObject _crystalTrailCeiling;
	[SerializeField] private GameObject _smokeSlime;
	[SerializeField] private float timeBetweenDropCrystal;
	[Header("Crystal Trail")] [SerializeField] private bool haveTrail = true;
	private bool _canDrop = true;

	[Header("Feedbacks")] 
	[SerializeField] private MMFeedbacks stepsFeedbacks;
	[SerializeField] private MMFeedbacks deathFeedbacks;
	[SerializeField] private MMFeedbacks explosionFeedbacks;
	[SerializeField] private MMFeedbacks patrolFeedbacks;
	
	private static readonly int AnimatorExplosion = Animator.StringToHash("Explosion");

	private CorgiController _corgiController;
	private AIActionPatrolAeternum _aiActionPatrolTelvitor;
	private Character _character;
	private Health _health;

	private bool _canCheckFalling;
	private bool exploding;
	/// <summary>
	/// When false, Start and OnRevive set SlimeDeath on Health.
	/// </summary>
	private bool IASlime;
	
	private float _randomFlip;

	private Animator _animator; 
	private float _startSpeed;
	/// <summary>
	/// Stays 0 until Update computes it; it is recomputed on each frame while it is not positive.
	/// </summary>
	private float _minHealth;

	private void Awake()
	{
		_corgiController = GetComponent<CorgiController>();
		_aiActionPatrolTelvitor = GetComponent<AIActionPatrolAeternum>();
		_character = GetComponent<Character>();
		_health = GetComponent<Health>();
		_animator = GetComponent<Animator>();
	}

	private void Start()
	{
		if (!IASlime)
		{
			_health.SlimeDeath = true;
		}

		_animator.SetBool(AnimatorExplosion, false);
		if (model && _corgiController && ceilingWalking)
		{
			WalkOnCeil();
		}

		if (_character && !_character.InitialFacingDirection.ToString().Equals(_character.DirectionOnSpawn.ToString()))
		{
			Vector3 scale = model.localScale;
			scale.x *= -1;
			model.localScale = scale;
		}

		_startSpeed = GetComponent<CharacterHorizontalMovement>().MovementSpeed;
		
		_health.OnRevive += OnRevive;
		_health.OnDeath += OnDeath;
	
	}

	private void OnRevive()
	{
		StopAllCoroutines();

		GetComponent<AIBrain>().BrainActive = true;
		if (!IASlime)
		{
			_health.SlimeDeath = true;	
		}
		
		_animator.enabled = true;
		_animator.SetBool(AnimatorExplosion, false);
		GetComponent<CharacterHorizontalMovement>().MovementSpeed = _startSpeed;
		
		alreadyExploded = false;
		exploding = false;
		_canDrop = true;
	}

	private void OnDeath()
	{
		patrolFeedbacks?.StopFeedbacks();
		
		if (alreadyExploded)
		{
			return;
		}
		
		alreadyExploded = true;
		deathFeedbacks.StopFeedbacks();
		SlimeExplode();
	}

	private void WalkOnCeil()
	{
		_aiActionPatrolTelvitor.HoleDetectionOffset = HoleDetectionOffsetIfCeilingWalking;
		_corgiController.Parameters.Gravity = Mathf.Abs(_corgiController.Parameters.Gravity);
		
		Vector3 modelScale = model.localScale;
		modelScale.y = -Mathf.Abs(modelScale.y);
		model.localScale = modelScale;

		Vector3 crystalPos = _crystalInstantiationPos.localPosition;
		crystalPos.y = Mathf.Abs(crystalPos.y);
		crystalPos.y += 2f;
		_crystalInstantiationPos.localPosition = crystalPos;
		
		Vector3 smokeSlime = _smokeSlime.transform.localPosition;
		smokeSlime.y = Mathf.Abs(smokeSlime.y);
		smokeSlime.y++;
		_smokeSlime.transform.localPosition = smokeSlime;
	}

	private void WalkOnFloor()
	{
		_aiActionPatrolTelvitor.HoleDetectionOffset = Vector3.zero;
		_corgiController.Parameters.Gravity = -Mathf.Abs(_corgiController.Parameters.Gravity);
		
		Vector3 modelScale = model.localScale;
		modelScale.y = Mathf.Abs(modelScale.y);
		model.localScale = modelScale;

		Vector3 crystalPos = _crystalInstantiationPos.localPosition;
		crystalPos.y = -Mathf.Abs(crystalPos.y);
		crystalPos.y -= 2f;
		_crystalInstantiationPos.localPosition = crystalPos;
		
		Vector3 smokeSlime = _smokeSlime.transform.localPosition;
		smokeSlime.y = -Mathf.Abs(smokeSlime.y);
		smokeSlime.y--;
		_smokeSlime.transform.localPosition = smokeSlime;
	}

	private void Update()
	{
		if (_canDrop)
		{
			StartCoroutine(DropCrystal());
		}

		//MINIMUM HEALTH TO EXPLODE

		if (_minHealth <= 0)
		{
			// For example, MaximumHealth 20, healthPointsToDie 3, zoneLevel 2 and mobsLifeModifier
			// 0 give 20 - (3 + 2^2) = 13, so higher zones need more damage before the countdown
			// starts.
			_minHealth = _health.MaximumHealth - (healthPointsToDie + Mathf.Pow(PersistentSingleton<GameManager>.Instance.CurrentSceneConfig.zoneLevel, (2 + PersistentSingleton<GameManager>.Instance.mobsLifeModifier)));
		}
		
		if (_health && _health.CurrentHealth <= _minHealth)
		{
			if (!wavePrefab)
			{
				return;
			}

			// Stops further crystal drops once the countdown begins.
			_canDrop = false;


			StartCoroutine(OnSlimeDeadCoroutine());
		}
		else if (!_health)
		{
			StopAllCoroutines();
		}


		// Closes the drop gate until the pending DropCrystal reopens it.
		_canDrop = false;

		CheckFalling();
	}

	/// <summary>
	/// After first touching the ceiling, losing contact switches to floor mode permanently.
	/// </summary>
	private void CheckFalling()
	{
		if (!ceilingWalking)
		{
			return;
		}

		if (!_canCheckFalling && _corgiController.State.IsCollidingAbove)
		{
			_canCheckFalling = true;
		}

		if (_canCheckFalling && !_corgiController.State.IsCollidingAbove)
		{
			ceilingWalking = false;
			WalkOnFloor();
		}
	}

	/// <summary>
	/// The player-dead condition needs both Dead and TotalDie, since &amp;&amp; binds tighter than
	/// ||.
	/// </summary>
	private IEnumerator OnSlimeDeadCoroutine()
	{
		if (exploding)
		{
			yield break;
		}

		exploding = true;

		GetComponent<AIBrain>().BrainActive = false;
		GetComponent<CharacterHorizontalMovement>().MovementSpeed = 0;
		deathFeedbacks?.PlayFeedbacks();
		_animator.SetBool(AnimatorExplosion, true);

		float startTime = Time.time;
		yield return new WaitUntil(() =>
			Time.time - startTime > timeToExplode ||
			KingVariables._Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Dead &&
			KingVariables._Character.TotalDie);

		// Setting alreadyExploded before Kill stops OnDeath from spawning a second wave.
		if (_health.IsAlive && !alreadyExploded)
		{
			alreadyExploded = true;
			SlimeExplode();
			_health.SlimeDeath = false;
			_health.Kill();
		}

		_animator.enabled = false;
		exploding = false;
	}

	/// <summary>
	/// Casts up to the controller's height toward the surface the slime walks on. If nothing is
	/// hit, it falls back to the slime's position and a default normal. The wave is turned by the
	/// signed angle from up to the normal: 0 degrees on a floor normal (0,1), 180 on a ceiling
	/// normal (0,-1).
	/// </summary>
	private void SlimeExplode()
	{
		RaycastHit2D hit2D = Physics2D.Raycast(transform.position, ceilingWalking ? Vector2.up : Vector2.down,
			_corgiController.Height(), wavePrefab.ImpactLayers);

		Vector2 normal = hit2D ? hit2D.normal : (ceilingWalking ? Vector2.down : Vector2.up);
		Vector2 point = hit2D ? hit2D.point : (Vector2)transform.position;
		float angle = Vector2.SignedAngle(Vector2.up, normal);
		Instantiate(wavePrefab, point, Quaternion.AngleAxis(angle, Vector3.forward));
	}

	private IEnumerator DropCrystal()
	{
		if (haveTrail)
		{
			if (!ceilingWalking)
			{
				yield return new WaitForSeconds(timeBetweenDropCrystal);
				Instantiate(_crystalTrail, _crystalInstantiationPos.position, Quaternion.identity);
				_canDrop = true;
			}
			else
			{
				yield return new WaitForSeconds(timeBetweenDropCrystal);
				Instantiate(_crystalTrailCeiling, _crystalInstantiationPos.position, Quaternion.identity);
				_canDrop = true;
			}
		}
	}
	
	private void PlayStepFeedback()
	{
		stepsFeedbacks?.PlayFeedbacks();
	}
}
