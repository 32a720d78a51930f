/*
 * Runs a patrolling slime that leaves a crystal trail and bursts into shrapnel. Update starts
 * crystal drops through the _canDrop flag, keeps the trail particles playing only while the body
 * touches its surface, and lets CheckFalling turn a ceiling walker into a floor walker for good
 * once it drops. When health falls to half of its maximum, OnSlimeDeadCoroutine halts the AI,
 * plays the explosion animation and after a delay calls SlimeExplode and kills the Health. OnDeath
 * can trigger the same burst directly, and the shared alreadyExploded flag limits it to one burst
 * until OnRevive resets state.
 */
using System.Collections;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

public class DragonSlimeRedController : MonoBehaviour
{
    #region Serialized Variables

    /// <summary>
    /// When set in the Inspector, Start flips gravity and the model so the slime walks upside down;
    /// CheckFalling clears it once the slime leaves the ceiling.
    /// </summary>
    [SerializeField] private bool ceilingWalking;

    [SerializeField] private Transform model;
    [SerializeField] private BouncingMissileController projectilePrefab;

    [SerializeField] private float healthPointsToDie;
    /// <summary>
    /// Number of missiles SlimeExplode spreads evenly around a full circle.
    /// </summary>
    [SerializeField] private int shrapnelCount;

    #endregion

    /// <summary>
    /// Set by whichever of OnDeath or OnSlimeDeadCoroutine explodes first, so the other path skips
    /// the burst; cleared only in OnRevive.
    /// </summary>
    private bool alreadyExploded;

    #region Crystal Trail

    [Header("Crystal Trail")]
    [SerializeField] private Transform _crystalInstantiationPos;
    [SerializeField] private GameObject _crystalTrail;
    [SerializeField] private GameObject _crystalTrailCeiling;
    [SerializeField] private GameObject _smokeSlime;
    [SerializeField] private ParticleSystem trailParticles;

    #endregion

    #region Feedbacks

    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks stepsFeedbacks;
    [SerializeField] private MMFeedbacks deathFeedbacks;
    [SerializeField] private MMFeedbacks explosionFeedbacks;
    [SerializeField] private MMFeedbacks patrolFeedbacks;

    #endregion

    #region Private Variables

    private CorgiController _corgiController;
    private AIActionPatrolAeternum _aiActionPatrolAeternum;
    private Character _character;
    private Health _health;
    private bool _canCheckFalling;
    /// <summary>
    /// Guards OnSlimeDeadCoroutine: Update starts it every frame while health is at or below half,
    /// and the extra copies exit at once while this is true.
    /// </summary>
    private bool exploding;

    private float _timeBetweenDropCrystal;
    private float _randomFlip;
    /// <summary>
    /// Hole-detection offset given to the patrol action while walking upside down; WalkOnFloor
    /// resets it to zero.
    /// </summary>
    public Vector3 HoleDetectionOffsetIfCeilingWalking = new Vector3(0, 0, 0);

    [SerializeField]private float timeToExplode = 2;
    /// <summary>
    /// Update starts a drop when this is set and then clears it; DropCrystal sets it again after
    /// spawning, which chains one drop after another.
    /// </summary>
    private bool _canDrop = true;
    
    private static readonly int AnimatorExplosion = Animator.StringToHash("Explosion");
    private Animator _animator;
    /// <summary>
    /// Movement speed read in Start and restored by OnRevive after the explosion set it to zero.
    /// </summary>
    private float _startSpeed;

    #endregion

    #region Unity Methods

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
        // Marks the Health as a slime death; OnSlimeDeadCoroutine clears it just before its own
        // Kill call.
        _health.SlimeDeath = true;
        _animator.SetBool(AnimatorExplosion, false);
        if (model && _corgiController && ceilingWalking)
        {
            WalkOnCeil();
        }
        // The two facing values are compared by their enum names; when they differ the model is
        // mirrored on X.
        if (_character && !_character.InitialFacingDirection.ToString().Equals(_character.DirectionOnSpawn.ToString()))
        {
            var localScale = model.localScale;
            localScale.x *= -1;
            model.localScale = localScale;
        }
        _startSpeed = GetComponent<CharacterHorizontalMovement>().MovementSpeed;
        _health.OnRevive += OnRevive;
        _health.OnDeath += OnDeath;
        
        if (patrolFeedbacks && !patrolFeedbacks.IsPlaying)
            patrolFeedbacks.PlayFeedbacks();
    }

    /// <summary>
    /// Undoes the explosion sequence: StopAllCoroutines cancels pending drops and any running
    /// explosion wait, then AI, animator, speed and flags return to their starting values so
    /// crystal drops resume on the next Update.
    /// </summary>
    private void OnRevive()
    {
        StopAllCoroutines();
        _canDrop = true;
        GetComponent<AIBrain>().BrainActive = true;
        _health.SlimeDeath = true;
        _animator.enabled = true;
        _animator.SetBool(AnimatorExplosion, false);
        GetComponent<CharacterHorizontalMovement>().MovementSpeed = _startSpeed;
        alreadyExploded = false;
    }

    /// <summary>
    /// Stops patrol feedback and, when the slime dies before its own explosion ran, plays the
    /// shrapnel burst here instead.
    /// </summary>
    private void OnDeath()
    {
        patrolFeedbacks?.StopFeedbacks();
        if (!alreadyExploded)
        {
            alreadyExploded = true;
            deathFeedbacks.StopFeedbacks();
            SlimeExplode();
        }
    }

    /// <summary>
    /// Sets up ceiling walking: Corgi gravity becomes positive, the model is mirrored on Y, and the
    /// crystal spawn point and smoke move to positive local Y plus an extra 2 and 1 units, e.g. a
    /// spawn point at y = -0.5 ends at 2.5.
    /// </summary>
    private void WalkOnCeil()
    {
        _aiActionPatrolAeternum.HoleDetectionOffset = HoleDetectionOffsetIfCeilingWalking;
        _corgiController.Parameters.Gravity = Mathf.Abs(_corgiController.Parameters.Gravity);
        var localScale = model.localScale;
        localScale.y = -Mathf.Abs(localScale.y);
        model.localScale = localScale;
        var localPosition = _crystalInstantiationPos.localPosition;
        localPosition.y = Mathf.Abs(localPosition.y);
        localPosition.y += 2;
        _crystalInstantiationPos.localPosition = localPosition;
        //Smokeslime
        var localPosition1 = _smokeSlime.transform.localPosition;
        localPosition1.y = Mathf.Abs(localPosition1.y);
        localPosition1.y += 1;
        _smokeSlime.transform.localPosition = localPosition1;
    }

    /// <summary>
    /// Reverses WalkOnCeil: gravity negative, model upright, spawn point and smoke pushed to
    /// negative Y with the same extra 2 and 1 units, e.g. a spawn point at 2.5 becomes -4.5.
    /// </summary>
    private void WalkOnFloor()
    {
        _aiActionPatrolAeternum.HoleDetectionOffset = Vector3.zero;
        _corgiController.Parameters.Gravity = -Mathf.Abs(_corgiController.Parameters.Gravity);
        var localScale = model.localScale;
        localScale.y = Mathf.Abs(localScale.y);
        model.localScale = localScale;
        var localPosition = _crystalInstantiationPos.localPosition;
        localPosition.y = -Mathf.Abs(localPosition.y);
        localPosition.y -= 2;
        _crystalInstantiationPos.localPosition = localPosition;
        //Smokeslime
        var localPosition1 = _smokeSlime.transform.localPosition;
        localPosition1.y = -Mathf.Abs(localPosition1.y);
        localPosition1.y -= 1;
        _smokeSlime.transform.localPosition = localPosition1;
    }
    
    private void Update()
    {
        if (_canDrop)
        {
            StartCoroutine(DropCrystal());
        }
        // Half health triggers the explosion, e.g. 50 or less out of 100; with no projectile
        // prefab the method returns here and the explosion never starts.
        if (_health && _health.CurrentHealth <= _health.MaximumHealth / 2)
        {
            if (!projectilePrefab)
                return;
            _canDrop = false;
            StartCoroutine(OnSlimeDeadCoroutine());
        }
        
        if (!_health)
        {
            StopAllCoroutines();
        }

        // Trail particles play only while touching the surface being walked on (ceiling or ground)
        // and pause in the air.
        if (trailParticles)
        {
            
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
        
        // Cleared every frame; only a finished DropCrystal or OnRevive sets it again.
        _canDrop = false;
        CheckFalling();
    }

    /// <summary>
    /// Only ceiling walkers can fall. The check arms on the first frame touching the ceiling, so a
    /// slime that has not reached it yet isn't switched. The first later frame without ceiling
    /// contact switches it to floor walking permanently.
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

    IEnumerator OnSlimeDeadCoroutine()
    {
        if (exploding)
            yield break;
     
        exploding = true;
        
        // Freezes the slime with AI off and speed zero until OnRevive restores them.
        GetComponent<AIBrain>().BrainActive = false;
        GetComponent<CharacterHorizontalMovement>().MovementSpeed = 0;
        
        deathFeedbacks?.PlayFeedbacks();
        _animator.SetBool(AnimatorExplosion, true);
        var startTime = Time.time;
        // && binds tighter than ||, so the wait ends after timeToExplode seconds, or earlier once
        // the player's character is Dead with TotalDie set.
        yield return new WaitUntil(() => Time.time - startTime > timeToExplode || KingVariables._Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Dead && KingVariables._Character.TotalDie);
        // Skipped if the slime died or already exploded during the wait; alreadyExploded is set
        // first so OnDeath, if raised by this Kill, doesn't burst again.
        if (_health.IsAlive && !alreadyExploded)
        {
            alreadyExploded = true;
            SlimeExplode();
            _health.SlimeDeath = false;
            _health.Kill();
        }

        // Leaves the animator frozen after the explosion; OnRevive enables it again.
        _animator.enabled = false;
        exploding = false;
    }

    private void SlimeExplode()
    {
        explosionFeedbacks?.PlayFeedbacks();
        if (projectilePrefab)
        {
            // Even spacing with a random start angle: with 8 missiles stepDiff is 45, so an offset
            // of 10 gives directions at 10, 55, 100 and so on degrees around Z from +X; a count of
            // zero spawns nothing.
            float stepDiff = (360f / shrapnelCount);
            float randomRotation = Random.Range(0, stepDiff);
            for (int i = 0; i < shrapnelCount; i++)
            {
                var missile = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
                missile.MoveDirection =
                        (Quaternion.AngleAxis(stepDiff * i + randomRotation, Vector3.forward) * Vector3.right)
                        .normalized;
            }
        }
    }

    /// <summary>
    /// Waits a random 0.5 to 1.5 s, then spawns one trail crystal at the spawn point and sets
    /// _canDrop so Update starts the next drop. Before the wait it sets flipY on the _crystalTrail
    /// prefab's sprite, with about even odds each way. With no _crystalTrail nothing spawns and
    /// _canDrop stays false.
    /// </summary>
    IEnumerator DropCrystal()
    {
        if (_crystalTrail)
        {
            if (!ceilingWalking)
            {
                //Random numbers 
                _timeBetweenDropCrystal = Random.Range(0.5f, 1.5f);
                _randomFlip = Random.Range(0f, 2f);

                //Flip crystal
                if (_crystalTrail)
                {
                    var draggableCrystal = _crystalTrail.GetComponentInChildren<SpriteRenderer>();
                    if (draggableCrystal && _randomFlip <= 1)
                    {
                        draggableCrystal.flipY = true;
                    }
                    else if (draggableCrystal && _randomFlip > 1)
                    {
                        draggableCrystal.flipY = false;
                    }
                }

                yield return new WaitForSeconds(_timeBetweenDropCrystal);
                
                //Instantiate crystal
                Instantiate(_crystalTrail, _crystalInstantiationPos.position, Quaternion.identity);
                _canDrop = true;
            }
            else
            {
                //Random numbers 
                _timeBetweenDropCrystal = Random.Range(0.5f, 1.5f);
                _randomFlip = Random.Range(0f, 2f);

                //Flip crystal
                var draggableCrystal = _crystalTrail.GetComponentInChildren<SpriteRenderer>();
                if (draggableCrystal && _randomFlip <= 1)
                {
                    draggableCrystal.flipY = true;
                }
                else if (draggableCrystal && _randomFlip > 1)
                {
                    draggableCrystal.flipY = false;
                }

                yield return new WaitForSeconds(_timeBetweenDropCrystal);

                //Instantiate crystal
                Instantiate(_crystalTrailCeiling, _crystalInstantiationPos.position, Quaternion.identity);
                _canDrop = true;
            }
        }
    }
    #endregion

    /// <summary>
    /// Plays the step feedbacks; nothing in this class calls it.
    /// </summary>
    private void PlayStepFeedback()
    {
        stepsFeedbacks?.PlayFeedbacks();
    }
}
