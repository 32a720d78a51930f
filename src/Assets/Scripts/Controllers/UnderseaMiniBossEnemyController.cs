/*
 * Drives a mini-boss that patrols until its controller reports the player in range, then lands and
 * runs three attack routines picked at random, never the same one twice in a row, until the player
 * leaves. Action starts one StatesLoop coroutine, guarded by _working. OnControllerExit only
 * clears _playerInRange, which the loop reads during the pause between attacks. Each attack
 * coroutine sets movement speed, animator status and feedbacks, and raises the _laserState and
 * _lookAtPlayer flags that Update reads to stretch the laser to its raycast hit and to turn toward
 * the player. Death stops every coroutine and resets those shared flags two frames later.
 */
using System;
using System.Collections;
using System.Linq;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;
using Random = UnityEngine.Random;

public class UnderseaMiniBossEnemyController : IController
{
    /// <summary>
    /// Seconds StatesLoop pauses after each attack before choosing the next; the pause ends early
    /// as soon as _playerInRange turns false.
    /// </summary>
    [Header("Other Settings")] [SerializeField]
    private float timeBetweenAttacks;
    
    [Header("Settings")]
    [SerializeField, BoxGroup("Patrol")] private float patrolSpeed;
    [SerializeField, BoxGroup("Patrol")] private MMFeedbacks patrolFeedbacks;
    [SerializeField, BoxGroup("Patrol")] private MMFeedbacks landingFeedbacks;
    [SerializeField, BoxGroup("Patrol")] private MMFeedbacks takeOffFeedbacks;
    
    [Header("Settings")]
    [SerializeField, BoxGroup("Laser Settings")] private float laserMoveSpeed;
    [SerializeField, BoxGroup("Laser Settings")] private float laserPointingDuration;
    [SerializeField, BoxGroup("Laser Settings")] private float laserShotDuration;
    [SerializeField, BoxGroup("Laser Settings")] private float laserDisappearDuration;
    [SerializeField, BoxGroup("Laser Settings")] private float laserMaxDistance;
    [SerializeField, BoxGroup("Laser Settings")] private LayerMask laserHitLayers;
    
    [Header("References")]
    [SerializeField, BoxGroup("Laser Settings")] private SpriteRenderer laserSprite;
    [SerializeField, BoxGroup("Laser Settings")] private Animator laserAnimator;
    [SerializeField, BoxGroup("Laser Settings")] private BoxCollider2D laserCollider;
    [SerializeField, BoxGroup("Laser Settings")] private Transform laserImpact;
    
    [Header("Feedbacks")]
    [SerializeField, BoxGroup("Laser Settings")] private MMFeedbacks laserStartFeedbacks;
    [SerializeField, BoxGroup("Laser Settings")] private MMFeedbacks laserPointingFeedbacks;
    [SerializeField, BoxGroup("Laser Settings")] private MMFeedbacks laserShotFeedbacks;
    [SerializeField, BoxGroup("Laser Settings")] private MMFeedbacks laserDisappearFeedbacks;
    
    [Header("Settings")]
    [SerializeField, BoxGroup("Rays Settings")] float raysMoveSpeed;
    [SerializeField, BoxGroup("Rays Settings")] float raysTimeBefore;
    [SerializeField, BoxGroup("Rays Settings")] float raysTimeAfter;
    
    [Header("Feedbacks")]
    [SerializeField, BoxGroup("Rays Settings")] MMFeedbacks raysLoadFeedbacks;
    [SerializeField, BoxGroup("Rays Settings")] MMFeedbacks raysUnloadFeedbacks;
    
    [Header("Settings")]
    [SerializeField, BoxGroup("BulletHell Settings")] private float bhMoveSpeed;
    [SerializeField, BoxGroup("BulletHell Settings")] private float bhTimeBeforeShooting;
    [SerializeField, BoxGroup("BulletHell Settings")] private float bhTimeAfterShooting;
    [SerializeField, BoxGroup("BulletHell Settings")] private float bhBurstDuration;
    /// <summary>
    /// Only read in this class, by BulletsHellState: every change from false to true spawns one
    /// bullet, so this works as a per-shot trigger driven from elsewhere.
    /// </summary>
    [SerializeField, BoxGroup("BulletHell Settings")] private bool shoot;
    
    [Header("References")]
    [SerializeField, BoxGroup("BulletHell Settings")] private Transform bhShotSpawner;
    
    [Header("Prefabs")]
    [SerializeField, BoxGroup("BulletHell Settings")] private GameObject bhBulletPrefab;
    
    [Header("Feedbacks")]
    [SerializeField, BoxGroup("BulletHell Settings")] private MMFeedbacks bhStartBurstFeedbacks;
    [SerializeField, BoxGroup("BulletHell Settings")] private MMFeedbacks bhBackBurstFeedbacks;
    [SerializeField, BoxGroup("BulletHell Settings")] private MMFeedbacks bhShotFeedbacks;

    private bool _playerInRange;
    /// <summary>
    /// True from the start of StatesLoop until it ends normally or OnDeathDelayed clears it; it
    /// stops Action from starting a second loop.
    /// </summary>
    private bool _working;
    private CharacterSoulContainer _characterSoulContainer;
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorDeath = Animator.StringToHash("death");

    /// <summary>
    /// While true, Update re-casts the laser ray every frame and resizes the beam.
    /// </summary>
    private bool _laserState;
    /// <summary>
    /// Impact particles may play only while this is true, which covers the shot and disappear
    /// phases of LasersState.
    /// </summary>
    private bool _laserShooting;
    private ParticleSystem[] _laserImpactParticles;
    /// <summary>
    /// Transform hit on the previous frame; particles play only when the same transform is hit on
    /// two frames in a row, so they stop for a frame whenever the beam moves onto a new surface.
    /// </summary>
    private Transform _lastPlatformHit;
    private bool _lookAtPlayer;
    /// <summary>
    /// One slot, so RaycastNonAlloc keeps only a single hit, the first along the ray, with no
    /// allocation per frame.
    /// </summary>
    private readonly RaycastHit2D[] _hits2D = new RaycastHit2D[1];

    /// <summary>
    /// Same parameter name as AnimatorStatus, but used on laserAnimator: 0 idle, 1 pointing, 2
    /// shot, 3 disappear, as LasersState and OnDeath set them.
    /// </summary>
    private static readonly int LaserAnimatorStatus = Animator.StringToHash("status");

    protected override void Awake()
    {
        base.Awake();
        // Children are searched first, inactive ones included, then parents; the container found
        // is attached to every bullet fired.
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        if (_characterSoulContainer == null)
        {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }

        // Particle systems under the laser animator, inactive ones included, cached for
        // LaserImpactParticlesEnabled.
        _laserImpactParticles = laserAnimator.GetComponentsInChildren<ParticleSystem>(true);
    }

    protected IEnumerator Start()
    {
        base.Start();
        health.OnDeath += OnDeath;
        patrolFeedbacks?.PlayFeedbacks();
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        // Unity runs an IEnumerator Start as a coroutine, so the particles are stopped one frame
        // after patrol begins.
        yield return null;
        LaserImpactParticlesEnabled(false);
    }

    private void OnDeath()
    {
        StopFeedbacks();
        // This also ends StatesLoop mid-run, which would leave _working true; OnDeathDelayed
        // clears it so a later Action can start a fresh loop.
        StopAllCoroutines();
        laserAnimator.SetInteger(LaserAnimatorStatus, 0);
        StartCoroutine(OnDeathDelayed());
    }

    private IEnumerator OnDeathDelayed()
    {
        // Death animation is set a frame after the stop, and the laser is hidden and the flags
        // cleared one frame after that.
        yield return null;
        
        characterAnimator.SetInteger(AnimatorStatus, 0);
        characterAnimator.SetBool(AnimatorDeath, true);

        yield return null;

        LaserImpactParticlesEnabled(false);
        
        laserSprite.enabled = false;
        laserCollider.enabled = false;
        
        character.FlipModelOnDirectionChange = true;
        _playerInRange = false;
        _working = false;
        _laserState = false;
        _laserShooting = false;
        _lookAtPlayer = false;
        
        if (autoRespawn != null)
        {
            autoRespawn.Kill();
        }
    }

    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        characterAnimator.SetBool(AnimatorDeath, false);

        laserSprite.enabled = true;
        // The sprite is shown again, but the collider stays off until the shot phase of
        // LasersState.
        laserCollider.enabled = false;
        
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        
        LaserImpactParticlesEnabled(false);
    }

    protected override void Update()
    {
        base.Update();

        if (_laserState)
        {
            // Ray starts at the laser animator and runs along facingDirection for at most
            // laserMaxDistance, filtered by laserHitLayers.
            if (Physics2D.RaycastNonAlloc(laserAnimator.transform.position, facingDirection, _hits2D, laserMaxDistance,
                    laserHitLayers) > 0)
            {
                if (laserHitLayers.Match(_hits2D[0].transform))
                {
                    if (_laserShooting)
                    {
                        if (_hits2D[0].transform == _lastPlatformHit)
                        {
                            LaserImpactParticlesEnabled(true);
                        }
                        else
                        {
                            LaserImpactParticlesEnabled(false);
                        }
                    }

                    _lastPlatformHit = _hits2D[0].transform;
                    
                    // World hit distance is converted to sprite units by the world X scale, e.g. a
                    // hit 6 units away with lossyScale.x of 2 gives a sprite width of 3.
                    var newLaserDistance = _hits2D[0].distance / laserSprite.transform.lossyScale.x;
                    var newSize = (Vector3) laserSprite.size;
                    newSize.x = newLaserDistance;
                    laserSprite.size = newSize;
                    
                    // Centering the sprite halfway to the hit makes it span from its origin to the
                    // hit point.
                    laserSprite.transform.localPosition = facingDirection * (newLaserDistance / 2f);
                    laserImpact.transform.position = _hits2D[0].point;
                }
            }
            else
            {
                // With no hit, the beam is drawn at full laserMaxDistance, the impact marker goes
                // to its far end and particles stop.
                LaserImpactParticlesEnabled(false);
                
                var newSize = (Vector3) laserSprite.size;
                newSize.x = laserMaxDistance;
                laserSprite.size = newSize;

                laserSprite.transform.localPosition = Vector3.right * (laserMaxDistance / 2f);
                laserImpact.transform.position = laserSprite.transform.position + facingDirection * (laserMaxDistance / 2f);
            }
        }

        if (_lookAtPlayer)
        {
            // Throttled by the override below, so at most one turn every 0.2 seconds.
            LookAtPlayer();
        }
    }

    public override void Action()
    {
        _playerInRange = true;

        // Called while the player is in range; once the loop runs, further calls only refresh
        // _playerInRange.
        if (!_working)
        {
            StartCoroutine(StatesLoop());
        }
    }

    public override void OnControllerExit()
    {
        _playerInRange = false;
    }

    /// <summary>
    /// Enum.GetValues returns these in declaration order; StatesLoop picks randomly from them.
    /// </summary>
    private enum State
    {
        Lasers,
        Rays,
        BulletsHell
    }

    private IEnumerator StatesLoop()
    {
        _working = true;
        // Zero speed and fixed facing while fighting; facing then changes only through
        // LookAtPlayer.
        characterHorizontalMovement.MovementSpeed = 0;
        character.FlipModelOnDirectionChange = false;
        LookAtPlayer();

        patrolFeedbacks?.StopFeedbacks();
        takeOffFeedbacks?.StopFeedbacks();
        landingFeedbacks?.PlayFeedbacks();
        
        characterAnimator.SetInteger(AnimatorStatus, 1);
        // Fixed 1.1 second delay after switching to status 1 before the first attack.
        yield return new WaitForSeconds(1.1f);
        
        var states = (State[]) Enum.GetValues(typeof(State));
        // Starting with BulletsHell as the last state makes the first attack Lasers or Rays.
        var lastState = State.BulletsHell;
        while (true)
        {
            // Always two candidates; Random.Range with int bounds excludes the upper one, so index
            // 0 or 1, e.g. after Rays it picks Lasers or BulletsHell at even odds.
            State[] availableStates = states.Where(s => s != lastState).ToArray();
            var randomIndex = Random.Range(0, availableStates.Length);
            var state = availableStates[randomIndex];
            lastState = state;
            
            switch (state)
            {
                case State.Lasers:
                    // Each attack is awaited in full; the player leaving during an attack is
                    // noticed only in the pause that follows.
                    yield return StartCoroutine(LasersState());
                    break;
                case State.Rays:
                    yield return StartCoroutine(RaysState());
                    break;
                case State.BulletsHell:
                    yield return StartCoroutine(BulletsHellState());
                    break;
            }

            _lookAtPlayer = true;
            
            var endTime = Time.time + timeBetweenAttacks;
            // Waits while the player stays and the time has not passed, e.g. timeBetweenAttacks 2
            // at Time.time 10 resumes once time passes 12.
            yield return new WaitWhile(() => _playerInRange && endTime >= Time.time);
            
            _lookAtPlayer = false;

            // The only exit from the loop, so the boss always finishes its current attack and
            // pause first.
            if (!_playerInRange)
            {
                break;
            }
        }
        
        landingFeedbacks?.StopFeedbacks();
        takeOffFeedbacks?.PlayFeedbacks();
        
        // Take-off: status 0 is set through the helper and awaited before flipping and patrol
        // speed are restored.
        yield return AnimatorUtilities.SetIntAndWait(characterAnimator, 0, AnimatorStatus, 0);
        character.FlipModelOnDirectionChange = true;
        
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        _working = false;
    }

    private IEnumerator LasersState()
    {
        _laserState = true;
        // Tracking lasts only one frame, so the beam keeps the facing it had when the laser
        // started.
        _lookAtPlayer = true;
        
        characterHorizontalMovement.MovementSpeed = laserMoveSpeed;
        laserStartFeedbacks?.PlayFeedbacks();
        
        characterAnimator.SetInteger(AnimatorStatus, 4);
        LaserImpactParticlesEnabled(false);
        yield return null;

        _lookAtPlayer = false;
        
        yield return new WaitForSeconds(0.4f);
        
        laserAnimator.SetInteger(LaserAnimatorStatus, 1);
        laserPointingFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(laserPointingDuration);

        // Damage begins here: collider on and impact particles allowed until the disappear phase
        // ends.
        _laserShooting = true;

        laserCollider.enabled = true;
        laserAnimator.SetInteger(LaserAnimatorStatus, 2);
        laserPointingFeedbacks?.StopFeedbacks();
        laserShotFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(laserShotDuration);
        
        laserAnimator.SetInteger(LaserAnimatorStatus, 3);
        laserShotFeedbacks?.StopFeedbacks();
        laserDisappearFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(laserDisappearDuration);

        _laserShooting = false;
        laserCollider.enabled = false;
        LaserImpactParticlesEnabled(false);
        yield return null;
        
        yield return AnimatorUtilities.SetIntAndWait(characterAnimator, 0, AnimatorStatus, 1);

        // Cleared only after the character is back at status 1, so Update keeps sizing the beam
        // through the whole sequence.
        _laserState = false;
    }
    
    private IEnumerator RaysState()
    {
        characterHorizontalMovement.MovementSpeed = raysMoveSpeed;
        
        // Tracks the player before and after the rays animation, but not while status 3 plays.
        _lookAtPlayer = true;
        yield return new WaitForSeconds(raysTimeBefore);
        _lookAtPlayer = false;

        raysLoadFeedbacks?.PlayFeedbacks();
        yield return AnimatorUtilities.SetIntAndWait(characterAnimator, 0, AnimatorStatus, 3);

        raysLoadFeedbacks?.StopFeedbacks();
        raysUnloadFeedbacks?.PlayFeedbacks();
        yield return AnimatorUtilities.SetIntAndWait(characterAnimator, 0, AnimatorStatus, 1);
        
        _lookAtPlayer = true;
        yield return new WaitForSeconds(raysTimeAfter);
        _lookAtPlayer = false;
    }
    
    private IEnumerator BulletsHellState()
    {
        characterHorizontalMovement.MovementSpeed = bhMoveSpeed;
        
        _lookAtPlayer = true;
        yield return new WaitForSeconds(bhTimeBeforeShooting);
        bhStartBurstFeedbacks?.PlayFeedbacks();
        // Tracking stays on while status 2 is set and awaited, and stops once shooting begins.
        yield return AnimatorUtilities.SetIntAndWait(characterAnimator, 0, AnimatorStatus, 2);
        _lookAtPlayer = false;
        
        // Burst time counts from the end of the start animation.
        var startTime = Time.time;
        
        do
        {
            if (shoot)
            {
                var shot =
                    Instantiate(bhBulletPrefab, bhShotSpawner.position,
                        character.IsFacingRight ? bhShotSpawner.rotation : Quaternion.AngleAxis(180, Vector3.forward) * bhShotSpawner.rotation);

                if (_characterSoulContainer != null)
                {
                    // Bullets carry the boss's soul container when one was found in Awake.
                    shot.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;
                }
                
                bhShotFeedbacks?.PlayFeedbacks();
                
                // Waits for the trigger to drop before the next bullet; this wait is not bounded
                // by bhBurstDuration, so a burst can run past it.
                yield return new WaitWhile(() => shoot);
            }
            else
            {
                yield return null;
            }
        } while ((Time.time - startTime) < bhBurstDuration);

        bhBackBurstFeedbacks?.PlayFeedbacks();
        yield return AnimatorUtilities.SetIntAndWait(characterAnimator, 0, AnimatorStatus, 1);
        
        _lookAtPlayer = true;
        yield return new WaitForSeconds(bhTimeAfterShooting);
        _lookAtPlayer = false;
    }

    private void LaserImpactParticlesEnabled(bool particlesEnabled)
    {
        // Play or Stop is applied to every cached system; an empty array does nothing.
        foreach (var particle in _laserImpactParticles)
        {
            if (particlesEnabled)
            {
                particle.Play();
            }
            else
            {
                particle.Stop();
            }
        }
    }

    private float _nextTimeLookAtPlayer;

    public override void LookAtPlayer()
    {
        if (Time.time > _nextTimeLookAtPlayer)
        {
            // Strict comparison: a call at 1.00 sets the next allowed time to 1.20, and calls up
            // to and including 1.20 are ignored.
            _nextTimeLookAtPlayer = Time.time + .2f;
            base.LookAtPlayer();
        }
    }

    private void StopFeedbacks()
    {
        // Stops only patrol, landing, take-off and the first three laser feedbacks; laser
        // disappear, rays and bullet-hell feedbacks are left as they are.
        patrolFeedbacks?.StopFeedbacks();
        landingFeedbacks?.StopFeedbacks();
        takeOffFeedbacks?.StopFeedbacks();
        
        laserStartFeedbacks?.StopFeedbacks();
        laserPointingFeedbacks?.StopFeedbacks();
        laserShotFeedbacks?.StopFeedbacks();
    }
}
