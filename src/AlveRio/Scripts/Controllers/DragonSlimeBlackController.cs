/*
 * Drives a slime enemy that patrols the floor or the ceiling and drops a crystal prefab every
 * timeBetweenDropCrystal seconds. At or below half health, it stops, plays a countdown and then
 * releases a wave prefab aligned to the surface below it. Awake caches sibling components, and
 * Start applies ceiling mode, corrects facing, subscribes to Health revive and death, and starts
 * the patrol feedbacks. Update, the coroutines and the Health callbacks share the alreadyExploded,
 * exploding and _canDrop flags, and OnRevive resets them. The wave spawns at most once per life,
 * whether death comes through the countdown or through Health.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

public class DragonSlimeBlackController : MonoBehaviour
{
    /// <summary>
    /// El vector a insertar cuando el slime camina en la superficie de arriba.
    /// </summary>
    public Vector3 HoleDetectionOffsetIfCeilingWalking = new Vector3(0, 0, 0);

    /// <summary>
    /// Cached hash of the animator bool that is set true when the countdown starts and false on
    /// Start and on revive.
    /// </summary>
    private static readonly int AnimatorExplosion = Animator.StringToHash("Explosion");

    /// <summary>
    /// Define si el Slime caminará del techo o del suelo.
    /// </summary>
    [SerializeField] private bool ceilingWalking;

    /// <summary>
    /// El gráfico del slime.
    /// </summary>
    [SerializeField] private Transform model;

    [SerializeField] private float healthPointsToDie;

    /// <summary>
    /// Spawned on death; its ImpactLayers also filter the ground raycast in SlimeExplode.
    /// </summary>
    [Header("Death")] [SerializeField] private SwordEnemyImpactController wavePrefab;

    [SerializeField] private float timeToExplode = 2;
    /// <summary>
    /// Set by whichever of OnDeath or the countdown releases the wave first.
    /// </summary>
    private bool alreadyExploded;

    [Header("Crystal Trail")] [SerializeField]
    private bool haveTrail = true;

    /// <summary>
    /// Trail gate: Update clears it after starting a drop, and DropCrystal sets it again after
    /// instantiating.
    /// </summary>
    private bool _canDrop = true;
    [SerializeField] private Transform _crystalInstantiationPos;
    [SerializeField] private GameObject _crystalTrail;
    [SerializeField] private GameObject _crystalTrailCeiling;
    [SerializeField] private GameObject _smokeSlime;
    [SerializeField] private float timeBetweenDropCrystal;

    [Header("Feedbacks")] [SerializeField] private MMFeedbacks stepsFeedbacks;
    [SerializeField] private MMFeedbacks deathFeedbacks;
    [SerializeField] private MMFeedbacks explosionFeedbacks;
    [SerializeField] private MMFeedbacks patrolFeedbacks;

    private CorgiController _corgiController;
    private AIActionPatrolAeternum _aiActionPatrolAeternum;
    private Character _character;
    private Health _health;
    private bool _canCheckFalling;
    private bool exploding;
    private float _randomFlip;
    private Animator _animator;
    private float _startSpeed;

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
        // Sets Health.SlimeDeath true; the countdown clears it just before its own Kill call.
        _health.SlimeDeath = true;
        _animator.SetBool(AnimatorExplosion, false);

        if (model && _corgiController && ceilingWalking)
        {
            WalkOnCeil();
        }

        // Compares the facing enums by name and mirrors the model on X when the spawn direction
        // differs.
        if (_character && !_character.InitialFacingDirection.ToString()
            .Equals(_character.DirectionOnSpawn.ToString()))
        {
            Vector3 modelScale = model.localScale;
            modelScale.x *= -1;
            model.localScale = modelScale;
        }

        _startSpeed = GetComponent<CharacterHorizontalMovement>().MovementSpeed;
        _health.OnRevive += OnRevive;
        _health.OnDeath += OnDeath;

        // Starts the patrol loop only when it is not already playing. OnDeath stops it.
        if (patrolFeedbacks && !patrolFeedbacks.IsPlaying)
        {
            patrolFeedbacks.PlayFeedbacks();
        }
    }

    private void OnRevive()
    {
        // Stops a running countdown or drop before the state below is restored.
        StopAllCoroutines();

        GetComponent<AIBrain>().BrainActive = true;
        _health.SlimeDeath = true;
        _animator.enabled = true;
        _animator.SetBool(AnimatorExplosion, false);
        GetComponent<CharacterHorizontalMovement>().MovementSpeed = _startSpeed;
        alreadyExploded = false;
        exploding = false;
        // Re-arms the trail, which Update left disabled during the countdown.
        _canDrop = true;
    }

    private void OnDeath()
    {
        patrolFeedbacks?.StopFeedbacks();

        // Releases the wave only if the countdown has not already done so in this life.
        if (!alreadyExploded)
        {
            alreadyExploded = true;
            deathFeedbacks.StopFeedbacks();
            SlimeExplode();
        }
    }

    /// <summary>
    /// Positive gravity and a model mirrored on Y. Anchors move above the body, e.g. a crystal
    /// local y of -0.5 becomes 2.5 and a smoke y of -0.3 becomes 1.3.
    /// </summary>
    private void WalkOnCeil()
    {
        _aiActionPatrolAeternum.HoleDetectionOffset = HoleDetectionOffsetIfCeilingWalking;
        _corgiController.Parameters.Gravity = Mathf.Abs(_corgiController.Parameters.Gravity);
        var modelScale = model.localScale;
        modelScale.y = -Mathf.Abs(modelScale.y);
        model.localScale = modelScale;
        var crystalPos = _crystalInstantiationPos.localPosition;
        crystalPos.y = Mathf.Abs(crystalPos.y);
        crystalPos.y += 2;
        _crystalInstantiationPos.localPosition = crystalPos;
        var smokePos = _smokeSlime.transform.localPosition;
        smokePos.y = Mathf.Abs(smokePos.y);
        smokePos.y++;
        _smokeSlime.transform.localPosition = smokePos;
    }

    /// <summary>
    /// Inverse of WalkOnCeil, e.g. a crystal y of 2.5 becomes -4.5 and a smoke y of 1.3 becomes
    /// -2.3.
    /// </summary>
    private void WalkOnFloor()
    {
        _aiActionPatrolAeternum.HoleDetectionOffset = Vector3.zero;
        _corgiController.Parameters.Gravity = -Mathf.Abs(_corgiController.Parameters.Gravity);
        var modelScale = model.localScale;
        modelScale.y = Mathf.Abs(modelScale.y);
        model.localScale = modelScale;
        var crystalPos = _crystalInstantiationPos.localPosition;
        crystalPos.y = -Mathf.Abs(crystalPos.y);
        crystalPos.y -= 2;
        _crystalInstantiationPos.localPosition = crystalPos;
        var smokePos = _smokeSlime.transform.localPosition;
        smokePos.y = -Mathf.Abs(smokePos.y);
        smokePos.y--;
        _smokeSlime.transform.localPosition = smokePos;
    }

    private void Update()
    {
        if (_canDrop)
        {
            StartCoroutine(DropCrystal());
        }

        // With MaximumHealth 10, this fires from CurrentHealth 5 down. It repeats every frame, but
        // the exploding guard lets one countdown run.
        if (_health && _health.CurrentHealth <= _health.MaximumHealth / 2)
        {
            // With no wave prefab, the rest of the frame is skipped, including CheckFalling.
            if (!wavePrefab) return;
            _canDrop = false;
            StartCoroutine(OnSlimeDeadCoroutine());
        }

        if (!_health)
        {
            StopAllCoroutines();
        }

        // Cleared every frame, so only the drop started above stays pending.
        _canDrop = false;

        CheckFalling();
    }

    /// <summary>
    /// Ceiling mode only. It arms after the first ceiling contact, then switches permanently to the
    /// floor once that contact is lost.
    /// </summary>
    private void CheckFalling()
    {
        if (!ceilingWalking)
            return;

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

    private IEnumerator OnSlimeDeadCoroutine()
    {
        // exploding is set before the first yield, so the calls made on later frames stop here.
        if (exploding) yield break;

        exploding = true;
        GetComponent<AIBrain>().BrainActive = false;
        GetComponent<CharacterHorizontalMovement>().MovementSpeed = 0f;
        deathFeedbacks?.PlayFeedbacks();
        _animator.SetBool(AnimatorExplosion, true);

        var startTime = Time.time;
        // Waits timeToExplode seconds, or less if the KingVariables._Character character is Dead
        // with TotalDie set.
        yield return new WaitUntil(() => Time.time - startTime > timeToExplode ||
                                         (KingVariables._Character.ConditionState.CurrentState ==
                                              CharacterStates.CharacterConditions.Dead
                                          && KingVariables._Character.TotalDie));

        // alreadyExploded is set before Kill, so OnDeath cannot release a second wave.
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

    private void SlimeExplode()
    {
        explosionFeedbacks?.PlayFeedbacks();

        // Casts along -transform.up for the controller's height, hitting only the wave's
        // ImpactLayers.
        var hit = Physics2D.Raycast(transform.position, -transform.up, _corgiController.Height(), (int) wavePrefab.ImpactLayers);

        // Tilts the wave to the surface normal, e.g. a normal of (-0.707, 0.707) on a slope gives
        // +45 degrees. With no hit, it spawns at the slime's position with no rotation.
        var angle = hit ? Vector2.SignedAngle(Vector2.up, hit.normal) : 0f;
        var spawnPoint = hit ? hit.point : (Vector2) transform.position;

        Instantiate(wavePrefab, spawnPoint, Quaternion.AngleAxis(angle, Vector3.forward));
    }

    /// <summary>
    /// If haveTrail is false, _canDrop is never set again, and the trail stops after the first
    /// frame.
    /// </summary>
    IEnumerator DropCrystal()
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

    /// <summary>
    /// Plays the step feedbacks when one is assigned.
    /// </summary>
    private void PlayStepFeedback()
    {
        stepsFeedbacks?.PlayFeedbacks();
    }
}
