/*
 * Runs a slime enemy that patrols while leaving a crystal trail, can start on the ceiling and drop
 * to the floor, and explodes once its health falls far enough. Start sets its orientation and
 * subscribes to the Health revive and death events. Each frame, Update restarts the crystal drop,
 * computes the explosion threshold and starts the explosion coroutine when health reaches it. The
 * _canDrop flag lets only one drop wait run at a time, and exploding and alreadyExploded keep the
 * explosion from repeating until OnRevive clears them.
 */
using System;
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

public class AcidSlimeController : MonoBehaviour
{
    [SerializeField] private bool ceilingWalking;
    public Vector3 HoleDetectionOffsetIfCeilingWalking = new Vector3(0, 0, 0);

    [SerializeField] private Transform model;
    [SerializeField] private float healthPointsToDie;
    private bool alreadyExploded = false;

    [SerializeField] private float timeToExplode = 2;

    [SerializeField]
    private Transform _crystalInstantiationPos;

    [SerializeField] private GameObject _crystalTrail;
    [SerializeField] private GameObject _crystalTrailCeiling;
    [SerializeField] private GameObject _smokeSlime;
    [Header("Crystal Trail")] [SerializeField] private bool haveTrail = true;
    [SerializeField] private float timeBetweenDropCrystal;
    private bool _canDrop = true;

    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks stepsFeedbacks;

    [SerializeField] private MMFeedbacks deathFeedbacks;
    [SerializeField] private MMFeedbacks explosionFeedbacks;
    [SerializeField] private MMFeedbacks patrolFeedbacks;

    private static readonly int AnimatorExplosion = Animator.StringToHash("Explosion");

    private CorgiController _corgiController;
    private AIActionPatrolAeternum _aiActionPatrolAeternum;
    private Character _character;
    private Health _health;
    private bool _canCheckFalling;
    private bool exploding = false;
    private float _randomFlip;
    private Animator _animator;
    private float _startSpeed;
    private float _minHealth;
    
    private void Awake()
    {
        _corgiController = GetComponent<CorgiController>();
        _aiActionPatrolAeternum = GetComponent<AIActionPatrolAeternum>();
        _character = GetComponent<Character>();
        _health = GetComponent<Health>();
        _animator = GetComponent<Animator>();
    }

    private void Start()
    {
        _health.SlimeDeath = true;
        _animator.SetBool(AnimatorExplosion, false);

        if (model != null && _corgiController != null && ceilingWalking) WalkOnCeil();

        // Flips the model's X scale when the initial facing differs from the spawn direction; the
        // two values are compared by name through ToString.
        if (_character != null &&
            !_character.InitialFacingDirection.ToString().Equals(_character.DirectionOnSpawn.ToString()))
        {
            var newPosDamageToApp = model.localScale;
            newPosDamageToApp.x *= -1;
            model.localScale = newPosDamageToApp;
        }

        // Saves the speed so OnRevive can restore it after the explosion sets it to zero.
        _startSpeed = GetComponent<CharacterHorizontalMovement>().MovementSpeed;
        _health.OnRevive += OnRevive;
        _health.OnDeath += OnDeath;
    }

    private void OnRevive()
    {
        // Cancels any pending crystal drop or explosion wait so they cannot act on the revived
        // slime.
        StopAllCoroutines();
        _canDrop = true;
        exploding = false;
        GetComponent<AIBrain>().BrainActive = true;
        _health.SlimeDeath = true;
        _animator.enabled = true;
        _animator.SetBool(AnimatorExplosion, false);
        GetComponent<CharacterHorizontalMovement>().MovementSpeed = _startSpeed;
        alreadyExploded = false;
    }

    private void OnDeath()
    {
        patrolFeedbacks?.StopFeedbacks();
        // Plays the explosion feedbacks here only when the slime died some other way;
        // OnSlimeDeadCoroutine sets alreadyExploded before it calls Kill.
        if (!alreadyExploded)
        {
            alreadyExploded = true;
            deathFeedbacks.StopFeedbacks();
            explosionFeedbacks.PlayFeedbacks();
        }
    }

    private void WalkOnCeil()
    {
        _aiActionPatrolAeternum.HoleDetectionOffset = HoleDetectionOffsetIfCeilingWalking;
        // A positive gravity pulls the controller toward the ceiling, and the negative Y scale
        // turns the model upside down.
        _corgiController.Parameters.Gravity = Mathf.Abs(_corgiController.Parameters.Gravity);
        var newPosModel = model.localScale;
        newPosModel.y = -Mathf.Abs(newPosModel.y);
        model.localScale = newPosModel;

        var newPosCrystal = _crystalInstantiationPos.localPosition;
        newPosCrystal.y = Mathf.Abs(newPosCrystal.y);
        // Moves the spawn point above the body, so a local y of -1 becomes 1 and then 3.
        newPosCrystal.y += 2;
        _crystalInstantiationPos.localPosition = newPosCrystal;

        var newPosSmoke = _smokeSlime.transform.localPosition;
        newPosSmoke.y = Mathf.Abs(newPosSmoke.y);
        newPosSmoke.y++;
        _smokeSlime.transform.localPosition = newPosSmoke;
    }

    private void WalkOnFloor()
    {
        _aiActionPatrolAeternum.HoleDetectionOffset = Vector3.zero;
        _corgiController.Parameters.Gravity = -Mathf.Abs(_corgiController.Parameters.Gravity);
        var newPosModel = model.localScale;
        newPosModel.y = Mathf.Abs(newPosModel.y);
        model.localScale = newPosModel;

        var newPosCrystal = _crystalInstantiationPos.localPosition;
        newPosCrystal.y = -Mathf.Abs(newPosCrystal.y);
        // Mirrors WalkOnCeil, so a local y of 3 becomes -3 and then -5.
        newPosCrystal.y -= 2;
        _crystalInstantiationPos.localPosition = newPosCrystal;

        var newPosSmoke = _smokeSlime.transform.localPosition;
        newPosSmoke.y = -Mathf.Abs(newPosSmoke.y);
        newPosSmoke.y--;
        _smokeSlime.transform.localPosition = newPosSmoke;
    }

    private void Update()
    {
        if (_canDrop)
        {
            StartCoroutine(DropCrystal());
        }

        // The threshold is computed once, unless the result is zero or below. For example,
        // MaximumHealth 100, healthPointsToDie 10, zoneLevel 3 and mobsLifeModifier 0 give 100 -
        // (10 + 3^2) = 81.
        if (_minHealth <= 0)
            _minHealth = _health.MaximumHealth - (healthPointsToDie +
                                                  Mathf.Pow(
                                                      PersistentSingleton<GameManager>.Instance.CurrentSceneConfig
                                                          .zoneLevel, 2 + PersistentSingleton<GameManager>.Instance
                                                          .mobsLifeModifier));

        // This check passes on every frame while health stays low, and the exploding flag makes
        // the extra coroutines return at once.
        if (_health && _health.CurrentHealth <= _minHealth)
        {
            _canDrop = false;
            StartCoroutine(OnSlimeDeadCoroutine());
        }

        if (!_health)
        {
            StopAllCoroutines();
        }

        _canDrop = false;
        CheckFalling();
    }

    private void CheckFalling()
    {
        if (!ceilingWalking)
        {
            return;
        }

        // Falling is only checked after the slime has touched the ceiling once, so a slime that
        // spawns in the air is not switched to the floor straight away.
        if (!_canCheckFalling && _corgiController.State.IsCollidingAbove)
        {
            _canCheckFalling = true;
        }

        if (_canCheckFalling && !_corgiController.State.IsCollidingAbove)
        {
            // The switch is permanent: clearing ceilingWalking also makes CheckFalling return
            // early from then on.
            ceilingWalking = false;
            WalkOnFloor();
        }
    }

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

        var startTime = Time.time;

        // The explosion waits timeToExplode seconds, but it happens sooner if the player character
        // is dead with TotalDie set.
        yield return new WaitUntil(() =>
            Time.time - startTime > timeToExplode ||
            (KingVariables._Character.ConditionState.CurrentState ==
                CharacterStates.CharacterConditions.Dead && KingVariables._Character.TotalDie));

        // Skips Kill when the slime has already died, for example through OnDeath, so the
        // explosion feedbacks play only once.
        if (_health.IsAlive && !alreadyExploded)
        {
            alreadyExploded = true;
            explosionFeedbacks.PlayFeedbacks();
            _health.SlimeDeath = false;
            _health.Kill();
        }

        _animator.enabled = false;
        exploding = false;
    }

    private IEnumerator DropCrystal()
    {
        // When haveTrail is false, the coroutine never sets _canDrop back to true, so no crystals
        // are dropped.
        if (haveTrail)
        {
            // The prefab is chosen when the wait starts, so a switch to the floor during the wait
            // still spawns the ceiling prefab.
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
        // Does nothing when no step feedback is assigned.
        stepsFeedbacks?.PlayFeedbacks();
    }
}
