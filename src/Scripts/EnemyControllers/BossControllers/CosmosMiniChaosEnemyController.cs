/*
 * A flying boss that cycles through the elemental states enabled in enabledStates, setting the
 * animator "element" value and playing that element's feedbacks. When the player is in range,
 * Action starts InRangeLoop, which casts an element projectile and then may switch element. When
 * the player is out of range, NoAction starts OutRangeLoop, which steers to a reachable path point
 * or stands still and later teleports onto the path. The _working flag lets only one of these
 * coroutine loops run at a time. OnEnemyDeath stops the loops, restores any frozen fly speed and
 * hands off to DelayedDeath.
 */
using System;
using System.Collections;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class CosmosMiniChaosEnemyController : IController
{
    /// <summary>
    /// Each state is its own bit, so enabledStates can hold any combination set in the inspector,
    /// and single values serve as keys in _stateCounter.
    /// </summary>
    [Flags]
    public enum State : int
    {
        Fire = (1 << 0),
        Ice = (1 << 1),
        Darkness = (1 << 2),
        Light = (1 << 3),
    }

    [SerializeField, EnumFlags, BoxGroup("Boss Settings")]
    private State enabledStates;

    [SerializeField, BoxGroup("Boss Settings")]
    private CosmosMiniChaosProjectileController projectilePrefab;

    [SerializeField, BoxGroup("Boss Settings")]
    private Transform projectileSpawn;

    [SerializeField, BoxGroup("Boss Settings")]
    private float returnHomeDelay = 5f;

    [SerializeField, BoxGroup("Feedbacks")]
    private MMFeedbacks firstEntreAttackStateFeedbacks;

    [SerializeField, BoxGroup("Feedbacks")]
    private MMFeedbacks enterAttackStateFeedbacks;

    [SerializeField, BoxGroup("Feedbacks")]
    private MMFeedbacks exitAttackStateFeedbacks;

    [SerializeField, BoxGroup("Feedbacks")]
    private MMFeedbacks enterFireStateFeedbacks;

    [SerializeField, BoxGroup("Feedbacks")]
    private MMFeedbacks shootFireStateFeedbacks;

    [SerializeField, BoxGroup("Feedbacks")]
    private MMFeedbacks deathFireStateFeedbacks;

    [SerializeField, BoxGroup("Feedbacks")]
    private MMFeedbacks enterIceStateFeedbacks;

    [SerializeField, BoxGroup("Feedbacks")]
    private MMFeedbacks shootIceStateFeedbacks;

    [SerializeField, BoxGroup("Feedbacks")]
    private MMFeedbacks deathIceStateFeedbacks;

    [SerializeField, BoxGroup("Feedbacks")]
    private MMFeedbacks enterDarknessStateFeedbacks;

    [SerializeField, BoxGroup("Feedbacks")]
    private MMFeedbacks shootDarknessStateFeedbacks;

    [SerializeField, BoxGroup("Feedbacks")]
    private MMFeedbacks deathDarknessStateFeedbacks;

    [SerializeField, BoxGroup("Feedbacks")]
    private MMFeedbacks enterLightStateFeedbacks;

    [SerializeField, BoxGroup("Feedbacks")]
    private MMFeedbacks shootLightStateFeedbacks;

    [SerializeField, BoxGroup("Feedbacks")]
    private MMFeedbacks deathLightStateFeedbacks;

    private MMPath _mmPath;
    private CharacterSoulContainer _characterSoulContainer;
    /// <summary>
    /// True while OutRangeLoop or InRangeLoop runs; Action and NoAction check it so that repeated
    /// calls never start a second loop. Each loop clears it at its end, and OnEnemyDeath clears it.
    /// </summary>
    private bool _working;
    /// <summary>
    /// Last non-null closest gravity point seen in Update, used by NoAction as a fallback when no
    /// gravity point is near.
    /// </summary>
    private GravityPoint _initialGravityPoint;

    /// <summary>
    /// Starting element; the SwitchState started in Awake applies it before NextState is ever
    /// called.
    /// </summary>
    private State _currentState = State.Fire;

    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorElement = Animator.StringToHash("element");
    private static readonly int AnimatorTeleport = Animator.StringToHash("Teleport");
    private static readonly int AnimatorDeath = Animator.StringToHash("Death");
    /// <summary>
    /// Counts how often NextState has picked each enabled state; only enabled states get keys, and
    /// NextState draws from the least-picked ones.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<State, int> _stateCounter = new System.Collections.Generic.Dictionary<State, int>();

    private MMFeedbacks[] _patrolsFeedbacks;

    protected override void Awake()
    {
        base.Awake();

        _mmPath = GetComponent<MMPath>();

        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(includeInactive: true);
        if (_characterSoulContainer == null)
        {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }

        // Enum.GetValues yields each single flag, and only those set in enabledStates get a
        // counter. At least one state must be enabled, since NextState's Min throws on an empty
        // dictionary.
        foreach (State val in Enum.GetValues(typeof(State)))
        {
            if ((val & enabledStates) != 0)
            {
                _stateCounter[val] = 0;
            }
        }

        // The four enter-state feedbacks collected so SwitchState and DelayedDeath can stop every
        // one of them before another plays.
        _patrolsFeedbacks = new[]
        {
            enterDarknessStateFeedbacks,
            enterIceStateFeedbacks,
            enterLightStateFeedbacks,
            enterFireStateFeedbacks
        };

        // Applies the starting element's animator value and enter feedback at spawn.
        StartCoroutine(SwitchState());
    }

    protected override void Update()
    {
        base.Update();

        if (characterGravity.ClosestGravityPoint != null && _initialGravityPoint != characterGravity.ClosestGravityPoint)
        {
            _initialGravityPoint = characterGravity.ClosestGravityPoint;
        }
    }

    public override void NoAction()
    {
        base.NoAction();

        var gravityPoint = characterGravity.GetClosestGravityPoint();
        // Out of range the boss uses its own nearest gravity point, or the remembered one when
        // none is near.
        characterGravity.OverrideGravityPoint(gravityPoint != null ? gravityPoint : _initialGravityPoint);

        if (_working || !health.IsAlive)
        {
            return;
        }

        StartCoroutine(OutRangeLoop());
    }

    public override void Action()
    {
        base.Action();

        // In range the boss takes the gravity point the King currently uses.
        characterGravity.OverrideGravityPoint(KingVariables._characterGravity.ClosestGravityPoint);

        if (_working || !health.IsAlive)
        {
            return;
        }

        StartCoroutine(InRangeLoop());
    }

    private IEnumerator OutRangeLoop()
    {
        _working = true;

        // A result of -1 means none of the nearest path points is reachable: the boss stops moving
        // (multiplier 0) until the teleport below.
        var pathIndex = GetSafePathIndex();
        var teleportTime = Time.time + returnHomeDelay;
        if (pathIndex == -1)
        {
            characterFly.MovementSpeedMultiplier = 0f;
        }
        else
        {
            // Otherwise the path is pointed at the reachable element so the boss flies there.
            _mmPath.CurrentIndex(pathIndex);
        }

        while (true)
        {
            var newState = NextState();
            if (_currentState != newState)
            {
                _currentState = newState;
                // Yielding the nested coroutine makes this loop wait for it, including
                // SwitchState's 1.5 s pause.
                yield return SwitchState();
            }
            else
            {
                yield return new WaitForSeconds(1.5f);
            }

            if (playerInRange) break;

            // Once returnHomeDelay has passed, a stalled boss plays Teleport, waits 0.6 s, jumps
            // to the nearest path element, plays Teleport again, waits 0.6 s and regains speed.
            // Setting teleportTime to float.MaxValue keeps this to one time per loop run.
            if (Time.time > teleportTime)
            {
                if (pathIndex == -1)
                {
                    characterAnimator.SetTrigger(AnimatorTeleport);
                    yield return new WaitForSeconds(0.6f);
                    pathIndex = GetClosestPathIndex();
                    // Path element positions are offsets from the path's original position, as in
                    // GetSafePathIndex.
                    transform.position = _mmPath.GetOriginalTransformPosition() + _mmPath.PathElements[pathIndex].PathElementPosition;
                    _mmPath.CurrentIndex(pathIndex);
                    characterAnimator.SetTrigger(AnimatorTeleport);
                    yield return new WaitForSeconds(0.6f);
                    characterFly.MovementSpeedMultiplier = 1f;
                }

                teleportTime = float.MaxValue;
            }
            else
            {
                yield return new WaitForSeconds(1f);
            }

            if (playerInRange || !health.IsAlive)
            {
                break;
            }

        }

        _working = false;
    }

    private IEnumerator InRangeLoop()
    {
        _working = true;

        // Stops any exit feedback still playing before the entry feedbacks start, then sets status
        // 1 (the value Attack also returns to after casting).
        exitAttackStateFeedbacks?.StopFeedbacks();
        firstEntreAttackStateFeedbacks?.PlayFeedbacks();
        enterAttackStateFeedbacks?.PlayFeedbacks();
        characterAnimator.SetInteger(AnimatorStatus, 1);

        yield return new WaitForSeconds(1f);

        while (true)
        {
            // One cycle is the attack (castingSpeed + 1 s) followed by about 3 s either way: 1.5 s
            // in SwitchState plus 1.5 s, or a plain 3 s wait.
            yield return Attack();

            var newState = NextState();
            if (_currentState != newState)
            {
                _currentState = newState;
                yield return SwitchState();
                yield return new WaitForSeconds(1.5f);
            }
            else
            {
                yield return new WaitForSeconds(3f);
            }

            // Range and health are checked only after a full cycle, so leaving range never cuts a
            // cast short.
            if (!playerInRange || !health.IsAlive)
            {
                break;
            }
        }

        enterAttackStateFeedbacks?.StopFeedbacks();
        firstEntreAttackStateFeedbacks?.StopFeedbacks();
        exitAttackStateFeedbacks?.PlayFeedbacks();
        characterAnimator.SetInteger(AnimatorStatus, 0);

        yield return new WaitForSeconds(1f);

        _working = false;
    }

    /// <summary>
    /// Picks randomly among the states, other than the current one, that have the lowest count, and
    /// then increments that state's count. For example, with all four states enabled, every count
    /// at 0 and Fire current, it picks one of Ice, Darkness or Light, and that state's count
    /// becomes 1. When no other state qualifies, it returns the current state unchanged.
    /// </summary>
    private State NextState()
    {
        var minCounter = _stateCounter.Min(p => p.Value);
        var states = _stateCounter
            .Where(pair => pair.Key != _currentState && pair.Value == minCounter)
            .Select(pair => pair.Key)
            .ToArray();

        if (states.Length == 0)
        {
            return _currentState;
        }

        var newState = states[Random.Range(0, states.Length)];
        _stateCounter[newState] = _stateCounter[newState] + 1;
        return newState;
    }

    private IEnumerator SwitchState()
    {
        // Stops every enter feedback first, so only the new element's enter feedback keeps
        // playing.
        _patrolsFeedbacks.ToList().ForEach(feedbacks=>feedbacks?.StopFeedbacks());
        switch (_currentState)
        {
            case State.Fire:
                characterAnimator.SetInteger(AnimatorElement, 0);
                enterFireStateFeedbacks?.PlayFeedbacks();
                break;
            case State.Ice:
                characterAnimator.SetInteger(AnimatorElement, 1);
                enterIceStateFeedbacks?.PlayFeedbacks();
                break;
            case State.Darkness:
                characterAnimator.SetInteger(AnimatorElement, 2);
                enterDarknessStateFeedbacks?.PlayFeedbacks();
                break;
            case State.Light:
                characterAnimator.SetInteger(AnimatorElement, 3);
                enterLightStateFeedbacks?.PlayFeedbacks();
                break;
        }

        yield return new WaitForSeconds(1.5f);
    }

    [SerializeField]
    private float castingSpeed;
    /// <summary>
    /// Holds the fly speed that Attack zeroed, so OnEnemyDeath can restore it if StopAllCoroutines
    /// ends an attack midway; it is null outside an attack.
    /// </summary>
    private float? _flySpeedBeforeAttack;
    private IEnumerator Attack()
    {
        var flySpeed = characterFly.FlySpeed;
        _flySpeedBeforeAttack = flySpeed;
        // The boss hangs still while casting, status 2, for castingSpeed seconds.
        characterFly.FlySpeed = 0f;
        enterAttackStateFeedbacks?.StopFeedbacks();
        characterAnimator.SetInteger(AnimatorStatus, 2);
        switch (_currentState)
        {
            case State.Fire:
                shootFireStateFeedbacks?.PlayFeedbacks();
                break;
            case State.Ice:
                shootIceStateFeedbacks?.PlayFeedbacks();
                break;
            case State.Darkness:
                shootDarknessStateFeedbacks?.PlayFeedbacks();
                break;
            case State.Light:
                shootLightStateFeedbacks?.PlayFeedbacks();
                break;
        }

        yield return new WaitForSeconds(castingSpeed);

        // The projectile carries the current element and aims at the King's position at the moment
        // it is spawned, not at the moment the cast began.
        var projectileController = Instantiate(projectilePrefab, projectileSpawn.position, Quaternion.identity);
        projectileController.State = _currentState;
        projectileController.Target = KingVariables._theKing.transform;
        projectileController.MoveDirection = KingVariables._theKing.transform.position - projectileSpawn.position;

        if (_characterSoulContainer != null)
        {
            // Attaches this boss's soul container to the projectile when one was found in Awake.
            projectileController.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;
        }

        enterAttackStateFeedbacks?.PlayFeedbacks();
        characterAnimator.SetInteger(AnimatorStatus, 1);

        yield return new WaitForSeconds(1f);

        characterFly.FlySpeed = flySpeed;
        _flySpeedBeforeAttack = null;
    }
    /// <summary>
    /// Takes the three path elements nearest the boss and returns the first one the rigidbody can
    /// sweep to without touching a collider on the Platforms, MovingPlatforms or FixedEnemies
    /// layers, triggers included. A one-slot hit buffer is enough because only zero versus some
    /// hits matters. Returns -1 when every candidate is blocked.
    /// </summary>
    private int GetSafePathIndex()
    {
        var pathElements = _mmPath.PathElements.Select((pe, index) =>
            {
                var positionTransform = _mmPath.GetOriginalTransformPosition() + pe.PathElementPosition;
                return new
                {
                    index,
                    position = positionTransform
                };
            }).OrderBy(pe => Vector2.Distance(pe.position, transform.position))
            .Take(3)
            .ToDictionary(pe => pe.index, pe => pe.position);

        var contactFilter = new ContactFilter2D
        {
            useLayerMask = true,
            layerMask = LayerMask.GetMask("Platforms", "MovingPlatforms", "FixedEnemies"),
            useTriggers = true
        };
        var toTargetCasts = new RaycastHit2D[1];
        foreach (var (index, position) in pathElements)
        {
            var vector = (position - transform.position);
            if (rigidBody.Cast(vector.normalized, contactFilter, toTargetCasts,
                    vector.magnitude) <= 0)
            {
                return index;
            }
        }

        return -1;
    }
    /// <summary>
    /// Index of the nearest path element by straight distance, ignoring obstacles; -1 if the path
    /// has no elements.
    /// </summary>
    private int GetClosestPathIndex()
    {
        return _mmPath.PathElements.Select((pe, index) =>
                {
                    var positionTransform = _mmPath.GetOriginalTransformPosition() + pe.PathElementPosition;
                    return new
                    {
                        index,
                        position = positionTransform
                    };
                }).OrderBy(pe => Vector2.Distance(pe.position, transform.position))
            .Select(pe => pe.index)
            .DefaultIfEmpty(-1)
            .FirstOrDefault();
    }

    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();

        // If a loop is still marked as running, the revive leaves the animator and flying
        // untouched; otherwise it clears Death, sets idle status 0 and allows flying again.
        if (_working) return;
        characterAnimator.SetBool(AnimatorDeath, false);
        characterAnimator.SetInteger(AnimatorStatus, 0);
        characterFly.AbilityPermitted = true;
        _working = false;
    }

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();

        characterAnimator.SetBool(AnimatorDeath, true);
        _working = false;
        // Ends whichever loop or attack was running, which is why _working is cleared and the
        // frozen fly speed is restored here.
        StopAllCoroutines();
        if (_flySpeedBeforeAttack.HasValue)
        {
            characterFly.FlySpeed = _flySpeedBeforeAttack.Value;
            _flySpeedBeforeAttack = null;
        }
        characterAnimator.SetInteger(AnimatorStatus, 1);
        corgiController.SetForce(Vector2.zero);
        // Flying is disabled until OnEnemyRevive permits it again.
        characterFly.AbilityPermitted = false;
        StartCoroutine(DelayedDeath());
    }

    /// <summary>
    /// Waits one frame, then stops all looping feedbacks, zeroes force again and plays the current
    /// element's death feedback. One second later it calls autoRespawn.Kill().
    /// </summary>
    private IEnumerator DelayedDeath()
    {
        yield return null;

        _patrolsFeedbacks.ToList().ForEach(feedbacks => feedbacks?.StopFeedbacks());
        exitAttackStateFeedbacks?.StopFeedbacks();
        enterAttackStateFeedbacks?.StopFeedbacks();
        firstEntreAttackStateFeedbacks?.StopFeedbacks();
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
        autoRespawn.Kill();
    }
}
