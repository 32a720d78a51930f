/*
 * Runs a flying melee enemy that cycles through the elemental states enabled in enabledStates, and
 * shows each one through an animator value and feedbacks. The base class calls NoAction or Action,
 * and each starts one coroutine; _working lets only one run at a time. Out of range, the enemy
 * flies to a nearby reachable path point and keeps rotating states, teleporting to the closest
 * path point if it was stuck past returnHomeDelay. In range, it enables the projectile controller
 * aimed at the player until the player has stayed away for stopAttackDelay. On death it stops
 * every coroutine, plays the death feedback for the current state, throws a ring of shrapnel if
 * that state is Ice, then calls autoRespawn.Kill.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using MoreMountains.CorgiEngine;
using NaughtyAttributes;
using UnityEngine;

public class CosmosMiniChaosMeleeEnemyController : IController
{
	/// <summary>
	/// Each value is a single bit so enabledStates can hold any combination, and Awake tests each
	/// bit with a mask.
	/// </summary>
	[System.Flags]
	public enum State
	{
		Fire = 1 << 0,
		Ice = 1 << 1,
		Darkness = 1 << 2,
		Light = 1 << 3,
	}

	/// <summary>
	/// Animator parameter IDs are hashed once, so the calls below avoid looking up strings each
	/// time.
	/// </summary>
	private static readonly int AnimatorStatus = Animator.StringToHash("status");
	private static readonly int AnimatorElement = Animator.StringToHash("element");
	private static readonly int Teleport = Animator.StringToHash("Teleport");

	/// <summary>
	/// Set at least one flag: NextState takes Min over _stateCounter, and LINQ's Min throws on an
	/// empty sequence.
	/// </summary>
	[SerializeField, BoxGroup("Boss Settings"), EnumFlags] private State enabledStates;
	[SerializeField, BoxGroup("Boss Settings")] private float stopAttackDelay = 3f;
	[SerializeField, BoxGroup("Boss Settings")] private float returnHomeDelay = 5f;
	/// <summary>
	/// Number of shards thrown in an even ring when the enemy dies in the Ice state.
	/// </summary>
	[SerializeField, BoxGroup("Boss Settings")] private int iceShrapnelCount;

	[SerializeField, BoxGroup("Prefabs")] private BouncingMissileController iceShrapnelPrefab;

	[SerializeField, BoxGroup("Feedbacks")]
	private MMFeedbacks damageTrailFeedbacks;

	[SerializeField, BoxGroup("Feedbacks")]
	private MMFeedbacks enterAttackStateFeedbacks;

	[SerializeField, BoxGroup("Feedbacks")]
	private MMFeedbacks exitAttackStateFeedbacks;

	[SerializeField, BoxGroup("Feedbacks")]
	private MMFeedbacks enterFireStateFeedbacks;

	[SerializeField, BoxGroup("Feedbacks")]
	private MMFeedbacks deathFireStateFeedbacks;

	[SerializeField, BoxGroup("Feedbacks")]
	private MMFeedbacks enterIceStateFeedbacks;

	[SerializeField, BoxGroup("Feedbacks")]
	private MMFeedbacks deathIceStateFeedbacks;

	[SerializeField, BoxGroup("Feedbacks")]
	private MMFeedbacks enterDarknessStateFeedbacks;

	[SerializeField, BoxGroup("Feedbacks")]
	private MMFeedbacks deathDarknessStateFeedbacks;

	[SerializeField, BoxGroup("Feedbacks")]
	private MMFeedbacks enterLightStateFeedbacks;

	[SerializeField, BoxGroup("Feedbacks")]
	private MMFeedbacks deathLightStateFeedbacks;

	private MMPath _mmPath;
	private CosmosMiniChaosMeleeProjectileController _projectileController;
	private CharacterSoulContainer _characterSoulContainer;

	/// <summary>
	/// Awake applies this through SwitchState, whether or not Light is among the enabled states.
	/// </summary>
	private State _currentState = State.Light;
	/// <summary>
	/// True while OutRangeLoop or InRangeLoop runs; NoAction and Action return early while it is
	/// set.
	/// </summary>
	private bool _working;

	/// <summary>
	/// Counts how often each enabled state has been picked, so NextState can favour the least used
	/// ones.
	/// </summary>
	private readonly Dictionary<State, int> _stateCounter = new();

	private float _defaultFlySpeed;

	/// <summary>
	/// Holds the four enter-state feedbacks so that SwitchState and DelayedDeath can stop all of
	/// them before playing a new one.
	/// </summary>
	private MMFeedbacks[] _patrolsFeedbacks;

	protected override void Awake()
	{
		base.Awake();
		_mmPath = GetComponent<MMPath>();
		_projectileController = GetComponent<CosmosMiniChaosMeleeProjectileController>();
		// Searches the children first, including inactive ones, then the parents; the result is
		// attached to the ice shrapnel.
		_characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
		if (_characterSoulContainer == null)
		{
			_characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
		}

		// Only states whose bit is in enabledStates get a counter, so NextState never picks a
		// disabled state.
		foreach (State state in System.Enum.GetValues(typeof(State)))
		{
			if ((state & enabledStates) != 0)
			{
				_stateCounter[state] = 0;
			}
		}

		_patrolsFeedbacks = new[]
		{
			enterDarknessStateFeedbacks, enterIceStateFeedbacks, enterLightStateFeedbacks, enterFireStateFeedbacks,
		};

		// Shows the starting state at once, without waiting for the first state change.
		StartCoroutine(SwitchState());
	}

	protected override void Start()
	{
		base.Start();
		_defaultFlySpeed = characterFly.FlySpeed;
	}

	public override void NoAction()
	{
		base.NoAction();
		if (_working || !health.IsAlive) return;
		StartCoroutine(OutRangeLoop());
	}

	public override void Action()
	{
		base.Action();
		if (_working || !health.IsAlive) return;
		StartCoroutine(InRangeLoop());
	}

	/// <summary>
	/// Keeps moving and rotating states until the player comes in range, then clears _working.
	/// </summary>
	private IEnumerator OutRangeLoop()
	{
		_working = true;
		// -1 means none of the nearby path points can be reached without hitting a blocking layer,
		// so the enemy stays still.
		var pathIndex = GetSafePathIndex();
		// If the player is still out of range after this time, a stuck enemy teleports.
		var teleportTime = Time.time + returnHomeDelay;
		if (pathIndex == -1)
		{
			characterFly.MovementSpeedMultiplier = 0;
		}
		else
		{
			_mmPath.CurrentIndex(pathIndex);
			characterFly.MovementSpeedMultiplier = 1;
		}

		// Each pass takes about 1.5s, either inside SwitchState or in the plain wait, so a state
		// change happens at most every 1.5s.
		do
		{
			var nextState = NextState();
			if (_currentState != nextState)
			{
				_currentState = nextState;
				yield return SwitchState();
			}
			else
			{
				yield return new WaitForSeconds(1.5f);
			}

			if (!playerInRange)
			{
				if (Time.time > teleportTime)
				{
					// Only a stuck enemy teleports. The trigger plays on the way out and again on
					// the way in, 0.6s apart, and movement resumes afterwards.
					if (pathIndex == -1)
					{
						characterAnimator.SetTrigger(Teleport);
						yield return new WaitForSeconds(0.6f);
						pathIndex = GetClosestPathIndex();
						// A path point's world position is the path's original transform position
						// plus the element's offset, the same sum that GetSafePathIndex uses.
						transform.position = _mmPath.GetOriginalTransformPosition() +
						                     _mmPath.PathElements[pathIndex].PathElementPosition;
						_mmPath.CurrentIndex(pathIndex);
						characterAnimator.SetTrigger(Teleport);
						yield return new WaitForSeconds(0.6f);
						characterFly.MovementSpeedMultiplier = 1;
					}

					// Setting the deadline to float.MaxValue stops the teleport branch from
					// running again in this loop; later out-of-range passes wait an extra 1s.
					teleportTime = float.MaxValue;
				}
				else
				{
					yield return new WaitForSeconds(1f);
				}
			}
		} while (!playerInRange);

		_working = false;
	}

	/// <summary>
	/// Takes about 2s plus the length of Attack: 1s wind-up with status 1, the attack, then 1s
	/// recovery with status 0.
	/// </summary>
	private IEnumerator InRangeLoop()
	{
		_working = true;
		exitAttackStateFeedbacks?.StopFeedbacks();
		enterAttackStateFeedbacks?.PlayFeedbacks();
		characterAnimator.SetInteger(AnimatorStatus, 1);
		yield return new WaitForSeconds(1f);
		yield return Attack();
		enterAttackStateFeedbacks?.StopFeedbacks();
		exitAttackStateFeedbacks?.PlayFeedbacks();
		characterAnimator.SetInteger(AnimatorStatus, 0);
		yield return new WaitForSeconds(1f);
		_working = false;
	}

	/// <summary>
	/// Picks at random among the least-picked states other than the current one and counts the
	/// pick. Example: counters {Fire:1, Ice:0, Darkness:0} with Ice current gives min 0 and
	/// candidates [Darkness], so Darkness is chosen and its counter becomes 1. If the current state
	/// is the only one at the minimum, it is returned and no counter changes.
	/// </summary>
	private State NextState()
	{
		var minCounter = _stateCounter.Min(p => p.Value);
		var minValues = _stateCounter.Where(pair => pair.Key != _currentState && pair.Value == minCounter)
			.Select(pair => pair.Key).ToArray();
		if (minValues.Length == 0) return _currentState;
		var nextState = minValues[Random.Range(0, minValues.Length)];
		_stateCounter[nextState]++;
		return nextState;
	}

	/// <summary>
	/// Stops every enter feedback and sets element 0–3 for Fire, Ice, Darkness or Light. The damage
	/// trail runs only in Fire. The 1.5s wait gives callers that yield on this coroutine time for
	/// the change.
	/// </summary>
	private IEnumerator SwitchState()
	{
		_patrolsFeedbacks.ToList().ForEach(feedbacks => feedbacks?.StopFeedbacks());
		switch (_currentState)
		{
			case State.Fire:
				characterAnimator.SetInteger(AnimatorElement, 0);
				enterFireStateFeedbacks?.PlayFeedbacks();
				damageTrailFeedbacks?.PlayFeedbacks();
				break;
			case State.Ice:
				characterAnimator.SetInteger(AnimatorElement, 1);
				enterIceStateFeedbacks?.PlayFeedbacks();
				damageTrailFeedbacks?.StopFeedbacks();
				break;
			case State.Darkness:
				characterAnimator.SetInteger(AnimatorElement, 2);
				enterDarknessStateFeedbacks?.PlayFeedbacks();
				damageTrailFeedbacks?.StopFeedbacks();
				break;
			case State.Light:
				characterAnimator.SetInteger(AnimatorElement, 3);
				enterLightStateFeedbacks?.PlayFeedbacks();
				damageTrailFeedbacks?.StopFeedbacks();
				break;
		}

		yield return new WaitForSeconds(1.5f);
	}

	/// <summary>
	/// Waits 1s, aims the projectile controller from this enemy toward the player and enables it.
	/// The player must then leave range and stay out for stopAttackDelay; if the player returns
	/// within that delay, the wait starts over.
	/// </summary>
	private IEnumerator Attack()
	{
		yield return new WaitForSeconds(1f);
		// The vector is left unnormalized; it points from this enemy to the player's current
		// position.
		_projectileController.MoveDirection = KingVariables._theKing.transform.position - transform.position;
		_projectileController.Target = KingVariables._theKing.transform;
		_projectileController.enabled = true;
		do
		{
			yield return new WaitWhile(() => playerInRange);
			yield return new WaitForSeconds(stopAttackDelay);
		} while (playerInRange);

		_projectileController.enabled = false;
	}

	/// <summary>
	/// Takes the three path points closest to the enemy, casts the rigidbody toward each one
	/// against platforms, moving platforms and fixed enemies, and returns the first whose path has
	/// no hit. It returns -1 if all of them are blocked or the path has no elements.
	/// </summary>
	private int GetSafePathIndex()
	{
		var paths = _mmPath.PathElements.Select((pe, index) =>
		{
			var position = _mmPath.GetOriginalTransformPosition() + pe.PathElementPosition;
			return new { index, position };
		}).OrderBy(pe => Vector2.Distance(pe.position, this.transform.position)).Take(3)
			.ToDictionary(pe => pe.index, pe => pe.position);
		var contactFilter2D = new ContactFilter2D()
		{
			useLayerMask = true,
			layerMask = LayerMask.GetMask("Platforms", "MovingPlatforms", "FixedEnemies"),
			useTriggers = true,
		};
		// One slot is enough, since only the hit count matters.
		var results = new RaycastHit2D[1];
		foreach (var pair in paths)
		{
			var direction = pair.Value - transform.position;
			if (rigidBody.Cast(direction.normalized, contactFilter2D, results, direction.magnitude) <= 0)
			{
				return pair.Key;
			}
		}

		return -1;
	}

	/// <summary>
	/// Returns the index of the nearest path point whether or not it is reachable, or -1 if the
	/// path has no elements.
	/// </summary>
	private int GetClosestPathIndex()
	{
		return _mmPath.PathElements.Select((pe, index) =>
			{
				var position = _mmPath.GetOriginalTransformPosition() + pe.PathElementPosition;
				return new { index, position };
			}).OrderBy(pe => Vector2.Distance(pe.position, this.transform.position)).Select(pe => pe.index)
			.DefaultIfEmpty(-1).FirstOrDefault();
	}

	/// <summary>
	/// Clears the attack status and allows flying again; DelayedRevive then disables the projectile
	/// controller.
	/// </summary>
	protected override void OnEnemyRevive()
	{
		base.OnEnemyRevive();
		characterAnimator.SetInteger(AnimatorStatus, 0);
		characterFly.AbilityPermitted = true;
		StartCoroutine(DelayedRevive());
	}

	/// <summary>
	/// Resumes after the frame has been rendered, so the disable comes after anything else that ran
	/// in the revive frame.
	/// </summary>
	private IEnumerator DelayedRevive()
	{
		yield return new WaitForEndOfFrame();
		_projectileController.enabled = false;
	}

	/// <summary>
	/// StopAllCoroutines ends any running loop, so _working must be cleared here or Action and
	/// NoAction would never start a loop after a revive.
	/// </summary>
	protected override void OnEnemyDeath()
	{
		base.OnEnemyDeath();
		damageTrailFeedbacks?.StopFeedbacks();
		StopAllCoroutines();
		_working = false;
		_projectileController.enabled = false;
		characterAnimator.SetInteger(AnimatorStatus, 2);
		corgiController.SetForce(Vector2.zero);
		characterFly.AbilityPermitted = false;
		StartCoroutine(DelayedDeath());
	}

	/// <summary>
	/// Waits one frame and then stops the movement force again. After the death feedback it waits
	/// 1s before the optional shrapnel and the Kill.
	/// </summary>
	private IEnumerator DelayedDeath()
	{
		yield return null;
		_patrolsFeedbacks.ToList().ForEach(feedbacks => feedbacks?.StopFeedbacks());
		exitAttackStateFeedbacks?.StopFeedbacks();
		enterAttackStateFeedbacks?.StopFeedbacks();
		corgiController.SetForce(Vector2.zero);
		switch (_currentState)
		{
			case State.Fire:
				deathFireStateFeedbacks?.PlayFeedbacks();
				break;
			case State.Ice:
				deathIceStateFeedbacks?.PlayFeedbacks();
				break;
			case State.Darkness:
				deathDarknessStateFeedbacks?.PlayFeedbacks();
				break;
			case State.Light:
				deathLightStateFeedbacks?.PlayFeedbacks();
				break;
		}

		yield return new WaitForSeconds(1f);
		if (_currentState == State.Ice)
		{
			ThrowIceShrapnel();
		}

		autoRespawn.Kill();
	}

	/// <summary>
	/// After a hit, the projectile's direction is set to point from the player to this enemy, away
	/// from the player.
	/// </summary>
	protected override void OnEnemyHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration,
		float invincibilityDuration)
	{
		base.OnEnemyHitDamage(receiver, instigator, damage, flickerDuration, invincibilityDuration);
		_projectileController.MoveDirection = transform.position - KingVariables._theKing.transform.position;
	}

	/// <summary>
	/// Spreads the shards evenly with a random offset. Example: count 4 gives 90° each; with offset
	/// 30° the angles are 30°, 120°, 210° and 300°, and each shard moves along its rotated +x axis.
	/// </summary>
	private void ThrowIceShrapnel()
	{
		var eachAngle = 360f / iceShrapnelCount;
		var offsetAngle = Random.Range(0, eachAngle);
		for (int i = 0; i < iceShrapnelCount; i++)
		{
			var projectileRotation = Quaternion.AngleAxis(eachAngle * i + offsetAngle, Vector3.forward);
			var missileController = Instantiate(iceShrapnelPrefab, this.transform.position, projectileRotation);
			missileController.MoveDirection = projectileRotation * Vector2.right;
			if (_characterSoulContainer != null)
			{
				missileController.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer =
					_characterSoulContainer;
			}
		}
	}
}
