/*
 * Drives a slime enemy that patrols on the floor or ceiling, drops crystal trail objects at random
 * intervals, and explodes into shrapnel once it has lost enough health. Update keeps one
 * DropCrystal coroutine pending at a time through the _canDrop flag. It also plays the trail
 * particles only while the slime touches its walking surface, and switches a ceiling walker to the
 * floor once it falls off. Reaching the health threshold starts a countdown coroutine that stops
 * the slime and then explodes and kills it. Dying by other means explodes it through OnDeath, and
 * the alreadyExploded flag gives one explosion per death until OnRevive resets the flags.
 */
using System.Collections;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class CrystalSlimeController : MonoBehaviour
{
    [SerializeField] private bool ceilingWalking;

    [SerializeField] private Transform model;
    [SerializeField] private Transform shrapnel;
    /// <summary>
    /// Health lost before the explosion countdown starts, measured down from MaximumHealth.
    /// </summary>
    [SerializeField] private float healthPointsToDie;
    [SerializeField] private int shrapnelCount;

    private bool alreadyExploded;

    [Header("Crystal Trail")]
    [SerializeField] private Transform _crystalInstantiationPos;
    [SerializeField] private GameObject _crystalTrail;
    [SerializeField] private GameObject _crystalTrailCeiling;
    [SerializeField] private GameObject _smokeSlime;
    [SerializeField] private ParticleSystem trailParticles;

    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks stepsFeedbacks;
    [SerializeField] private MMFeedbacks deathFeedbacks;
    [SerializeField] private MMFeedbacks explosionFeedbacks;

    public Vector3 HoleDetectionOffsetIfCeilingWalking = new Vector3(0, 0, 0);

    private CorgiController               _corgiController;
    private AIActionPatrolAeternum _aiActionPatrolAeternum;

    private Character _character;
    private Health    _health;

    private bool  _canCheckFalling;
    private bool  _canDrop = true;
    private bool  exploding;
    private float _timeBetweenDropCrystal;
    private float _randomFlip;

    [SerializeField] private float timeToExplode = 2f;
    
    private          Animator _animator;
    private          float _startSpeed;

    /// <summary>
    /// Animator parameter hash: Start and OnRevive set it to 0, and the countdown sets it to 2.
    /// </summary>
    private static readonly int Status = Animator.StringToHash("status");

    private void Awake()
    {
        _corgiController       = GetComponent<CorgiController>();
        _aiActionPatrolAeternum = GetComponent<AIActionPatrolAeternum>();
        _character             = GetComponent<Character>();
        _health                = GetComponent<Health>();
        _animator              = GetComponent<Animator>();
    }

    private void Start()
    {
        _health.SlimeDeath = true;
        _animator.SetInteger(Status, 0);

        if (model && _corgiController && ceilingWalking)
            WalkOnCeil();

        // Mirrors the model horizontally when the character's spawn direction differs from its
        // initial facing.
        if (_character != null && !_character.InitialFacingDirection.ToString()
                .Equals(_character.DirectionOnSpawn.ToString()))
        {
            var localScale = model.localScale;
            localScale.x *= -1;
            model.localScale = localScale;
        }

        _startSpeed = GetComponent<CharacterHorizontalMovement>().MovementSpeed;

        // OnDeath covers deaths that skip the countdown. OnRevive restores what the countdown
        // changed.
        _health.OnRevive += OnRevive;
        _health.OnDeath  += OnDeath;
    }

    private void OnRevive()
    {
        // Stops any pending countdown or crystal drop before resetting the flags they read.
        StopAllCoroutines();
        GetComponent<AIBrain>().BrainActive = true;
        _health.SlimeDeath = true;
        _animator.enabled = true;
        _animator.SetInteger(Status, 0);
        GetComponent<CharacterHorizontalMovement>().MovementSpeed = _startSpeed;
        alreadyExploded = false;
        exploding = false;
        _canDrop = true;
    }

    private void OnDeath()
    {
        // The countdown sets alreadyExploded before calling Kill, so this returns and the slime
        // does not explode twice.
        if (alreadyExploded)
            return;
        alreadyExploded = true;
        
        deathFeedbacks.StopFeedbacks();
        SlimeExplode();
    }

    /// <summary>
    /// Makes gravity positive so the controller pulls toward the ceiling, and flips the model
    /// upside down. It moves the crystal spawn point and the smoke above the body, 2 and 1 units
    /// past the magnitude of their local height. For example, a spawn point at y -1 becomes 3.
    /// </summary>
    private void WalkOnCeil()
    {
        _aiActionPatrolAeternum.HoleDetectionOffset = HoleDetectionOffsetIfCeilingWalking;
        _corgiController.Parameters.Gravity   = Mathf.Abs(_corgiController.Parameters.Gravity);
        Vector3 localScale = model.localScale;
        localScale.y          = -Mathf.Abs(localScale.y);
        model.localScale      = localScale;
        var cristalInstantiation = _crystalInstantiationPos.localPosition;
        cristalInstantiation.y  = Mathf.Abs(cristalInstantiation.y);
        cristalInstantiation.y += 2;
        _crystalInstantiationPos.localPosition = cristalInstantiation;
        var localPosition = _smokeSlime.transform.localPosition;
        localPosition.y  = Mathf.Abs(localPosition.y);
        localPosition.y += 1f;
        _smokeSlime.transform.localPosition = localPosition;
    }

    /// <summary>
    /// Mirrors WalkOnCeil with negated values. For example, a spawn point at y 3 becomes -3 and
    /// then -5.
    /// </summary>
    private void WalkOnFloor()
    {
        _aiActionPatrolAeternum.HoleDetectionOffset = Vector3.zero;
        _corgiController.Parameters.Gravity   = -Mathf.Abs(_corgiController.Parameters.Gravity);
        Vector3 localScale = model.localScale;
        localScale.y          = Mathf.Abs(localScale.y);
        model.localScale      = localScale;
        var cristalInstantiation = _crystalInstantiationPos.localPosition;
        cristalInstantiation.y  = -Mathf.Abs(cristalInstantiation.y);
        cristalInstantiation.y -= 2;
        _crystalInstantiationPos.localPosition = cristalInstantiation;
        var localPosition = _smokeSlime.transform.localPosition;
        localPosition.y  = -Mathf.Abs(localPosition.y);
        localPosition.y -= 1f;
        _smokeSlime.transform.localPosition = localPosition;
    }

    private void Update()
    {
        // Update clears _canDrop at its end in the same frame, and DropCrystal sets it again only
        // after spawning, so one drop coroutine is pending at a time.
        if (_canDrop)
            StartCoroutine(DropCrystal());

        // With MaximumHealth 10 and healthPointsToDie 3, the countdown starts once CurrentHealth
        // is 7 or less. Its exploding flag ignores the repeated starts from later frames.
        if (_health != null && _health.CurrentHealth <= _health.MaximumHealth - healthPointsToDie)
        {
            _canDrop = false;
            // Without shrapnel, Update returns here and skips the particle and falling checks as
            // well as the countdown.
            if (!shrapnel)
                return;

            StartCoroutine(OnSlimeDeadCoroutine());
        }

        if (!_health)
            StopAllCoroutines();

        if (trailParticles)
        {
            // Trail particles play only while the slime touches the surface it walks on: the
            // ceiling when ceiling walking, otherwise the ground.
            if (ceilingWalking)
            {
                if (_corgiController.State.IsCollidingAbove && trailParticles.isPaused)
                    trailParticles.Play();

                else if (!_corgiController.State.IsCollidingAbove && trailParticles.isPlaying)
                    trailParticles.Pause();
            }
            else
            {
                if (_corgiController.State.IsGrounded && trailParticles.isPaused)
                    trailParticles.Play();

                else if (!_corgiController.State.IsGrounded && trailParticles.isPlaying)
                    trailParticles.Pause();
            }
        }

        _canDrop = false;
        CheckFalling();
    }

    private void CheckFalling()
    {
        // Check if the corgi controller if falling from the ceiling //

        if (!ceilingWalking)
            return;

        // Falling is checked only after the slime has touched the ceiling once, so a slime that
        // has not yet reached the ceiling is not switched to the floor.
        if (!_canCheckFalling && _corgiController.State.IsCollidingAbove)
            _canCheckFalling = true;

        if (_canCheckFalling && !_corgiController.State.IsCollidingAbove)
        {
            // The switch is one-way: nothing here sets ceilingWalking back to true.
            ceilingWalking = false;
            WalkOnFloor();
        }
    }

    private IEnumerator OnSlimeDeadCoroutine()
    {
        if (exploding)
            yield break;
        
        exploding = true;

        // Stops the AI and horizontal movement before the wait. OnRevive restores both, using the
        // speed cached in Start.
        GetComponent<AIBrain>().BrainActive = false;
        GetComponent<CharacterHorizontalMovement>().MovementSpeed = 0;
        deathFeedbacks?.PlayFeedbacks();
        _animator.SetInteger(Status, 2);

        var startTime = Time.time;
        // Waits timeToExplode seconds, or less if the player character is dead with TotalDie set.
        yield return new WaitUntil(() => (Time.time - startTime > timeToExplode)
                                         || (KingVariables._Character.ConditionState.CurrentState 
                                             == CharacterStates.CharacterConditions.Dead
                                             && KingVariables._Character.TotalDie));
        
        // alreadyExploded is set before Kill, so the OnDeath handler returns early if Kill raises
        // it.
        if (_health.IsAlive && !alreadyExploded)
        {
            alreadyExploded = true;
            SlimeExplode();
            _health.SlimeDeath = false;
            _health.Kill();
        }
        // Runs even when the slime died during the wait, so the animator stops in both cases.
        // OnRevive re-enables it.
        _animator.enabled = false;
        exploding = false;
    }

    private void SlimeExplode()
    {
        explosionFeedbacks?.PlayFeedbacks();

        // Spreads the shrapnel evenly with a random offset. For example, 4 pieces give a 90-degree
        // step, and an offset of 30 yields 30, 120, 210 and 300 degrees about z. With
        // shrapnelCount 0 the loop does not run.
        float angleStep = 360f / shrapnelCount;
        float angle     = Random.Range(0f, angleStep);
        for (int i = 0; i < shrapnelCount; i++)
        {
            if (shrapnel)
                Instantiate(shrapnel, transform.position, Quaternion.AngleAxis(angleStep * i + angle, Vector3.forward));
        }
    }

    private IEnumerator DropCrystal()
    {
        // If _crystalTrail is missing, the coroutine ends without setting _canDrop, so no further
        // drops start.
        if (_crystalTrail)
        {
            if (!ceilingWalking)
            {
                // Each drop waits a random 0.5 to 1.5 seconds.
                _timeBetweenDropCrystal = Random.Range(.5f, 1.5f);
                // A value from 0 to 2 gives roughly even odds of flipping vertically. The flip is
                // set on _crystalTrail's own sprite renderer, so the copy instantiated from it
                // below carries it.
                _randomFlip = Random.Range(0f, 2f);
                
                if (_crystalTrail)
                {
                    var crystalSprite = _crystalTrail.GetComponentInChildren<SpriteRenderer>();
                    if (crystalSprite && _randomFlip <= 1)
                        crystalSprite.flipY = true;
                    else if (crystalSprite && _randomFlip > 1)
                        crystalSprite.flipY = false;

                }

                yield return new WaitForSeconds(_timeBetweenDropCrystal);

                // The copy spawns at the instantiation point in world space with no parent.
                Instantiate(_crystalTrail, _crystalInstantiationPos.position, Quaternion.identity);
                _canDrop = true;
            }
            else
            {
                _timeBetweenDropCrystal = Random.Range(.5f, 1.5f);
                _randomFlip = Random.Range(0f, 2f);
                
                var crystalSprite = _crystalTrail.GetComponentInChildren<SpriteRenderer>();
                if (crystalSprite && _randomFlip <= 1)
                    crystalSprite.flipY = true;
                else if (crystalSprite && _randomFlip > 1)
                    crystalSprite.flipY = false;

                yield return new WaitForSeconds(_timeBetweenDropCrystal);

                // Ceiling walkers spawn the separate ceiling prefab at the same point.
                Instantiate(_crystalTrailCeiling, _crystalInstantiationPos.position, Quaternion.identity);
                _canDrop = true;
            }
        }
    }

    #region Feedbacks

    private void PlayStepFeedback() => stepsFeedbacks?.PlayFeedbacks();

    #endregion
}
