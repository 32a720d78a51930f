/*
 * Drives a ground enemy that patrols and, while the player is in range, either charges
 * horizontally or attacks upward, depending on the player's angle above it. Action starts one of
 * two coroutines, Charge or UpAttack, and the _working flag stops another from starting while one
 * runs. _canTurn lets Action keep the knight facing the player only during the wind-up and
 * cooldown windows. Patrol wall and hole events raise flags that end a charge early. Update maps
 * the current horizontal speed onto an IK transform and the wheel animation speed. Death stops
 * every coroutine, freezes movement and hands off to autoRespawn after a delay.
 */
using System;
using System.Collections;
using DG.Tweening;
using FluffyUnderware.DevTools.Extensions;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using Rewired;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

public class HolyKnightEnemyController : IController
{
    [Header("Settings")]
    [SerializeField] private float timeBeforeCharge;
    [SerializeField] private float chargeSpeed;
    /// <summary>
    /// Straight-line distance from the charge start point after which the charge ends if no wall or
    /// hole was hit first.
    /// </summary>
    [SerializeField] private float chargeMaxDistance;
    [SerializeField] private float chargeCooldown;
    /// <summary>
    /// Half-angle in degrees either side of straight up; PlayerInUpZone compares the angle to the
    /// player against it, and the gizmo draws both edges.
    /// </summary>
    [SerializeField] private float upAttackDetectionAngle;
    [SerializeField] private float upAttackDuration;
    [SerializeField] private float upAttackCooldown;
    /// <summary>
    /// Scales the clamped absolute horizontal speed into the animator's wheel speed parameter each
    /// frame.
    /// </summary>
    [SerializeField] private float wheelSpeedMultiplier;
    /// <summary>
    /// Half-range of the IK target's local x: speeds from -_defaultSpeed to +_defaultSpeed map
    /// linearly onto -IKMovementMaxX..IKMovementMaxX.
    /// </summary>
    [SerializeField] private float IKMovementMaxX;
    
    [Header("References")]
    [SerializeField] private Transform IKMovement;
    /// <summary>
    /// Touch-damage components, disabled on death and re-enabled on revive.
    /// </summary>
    [SerializeField] private DamageOnTouch[] damages;
    /// <summary>
    /// Renderers that get deathPos's world position written into their _Pos shader property at
    /// death.
    /// </summary>
    [SerializeField] private SpriteRenderer[] enemyDeathSprites;
    [SerializeField] private Transform deathPos;
    
    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks patrolFeedbacks;
    [SerializeField] private MMFeedbacks horizontalAttackFeedbacks;
    [SerializeField] private MMFeedbacks horizontalAttackEndFeedbacks;
    [SerializeField] private MMFeedbacks horizontalAttackWallHitFeedbacks;
    [SerializeField] private MMFeedbacks horizontalAttackCliffFeedbacks;
    [SerializeField] private MMFeedbacks upAttackFeedbacks;
    [SerializeField] private MMFeedbacks upAttackRecoverFeedbacks;
    
    private static readonly int ShaderPosition = Shader.PropertyToID("_Pos");
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorDeath = Animator.StringToHash("Death");
    private static readonly int AnimatorWheelSpd = Animator.StringToHash("WheelSpdMod");

    private DefenseTowerBeanShield _beanShield;
    private CharacterSoulContainer _characterSoulContainer;
    
    /// <summary>
    /// True while Charge or UpAttack owns the behaviour, so Action starts nothing new and NoAction
    /// leaves flipping alone.
    /// </summary>
    private bool _working;
    private bool _canTurn;
    /// <summary>
    /// Both detection flags are raised by patrol events and cleared by Charge before and after each
    /// charge run.
    /// </summary>
    private bool _wallDetected;
    private bool _holeDetected;
    /// <summary>
    /// Patrol speed, cached one frame after Start; while it is still 0 Update skips the IK remap,
    /// and Charge reads it again.
    /// </summary>
    private float _defaultSpeed;
    
    private MaterialPropertyBlock _properties;
    
    protected override void Awake()
    {
        base.Awake();
        _beanShield = GetComponentInChildren<DefenseTowerBeanShield>(true);
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        if (_characterSoulContainer == null)
        {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }
        _properties = new MaterialPropertyBlock();
    }

    protected override void Start()
    {
        base.Start();
        
        // The handlers only raise flags; Charge decides what a wall or a hole means.
        aiActionPatrol.OnWallDetected += () => _wallDetected = true;
        aiActionPatrol.OnHoleDetected += () => _holeDetected = true;
        
        // Status 1 is the value restored whenever the knight goes back to patrolling.
        characterAnimator.SetInteger(AnimatorStatus, 1);
        
        StartCoroutine(DelayedInitializer());
    }

    /// <summary>
    /// Waits one frame before caching the patrol speed.
    /// </summary>
    private IEnumerator DelayedInitializer()
    {
        yield return null;
        _defaultSpeed = characterHorizontalMovement.MovementSpeed;
    }

    protected override void Update()
    {
        base.Update();
        
        if (_defaultSpeed != 0)
        {
            // Example: _defaultSpeed 4, IKMovementMaxX 0.5, Speed.x -2 gives min(-2, 4) = -2,
            // which remaps to -0.25; Speed.x 6 is clamped to 4 and gives 0.5. Only the upper side
            // is clamped by Mathf.Min.
            Vector3 ikPos = IKMovement.localPosition;
            ikPos.x = math.remap(-_defaultSpeed, _defaultSpeed,
                -IKMovementMaxX, IKMovementMaxX, Mathf.Min(corgiController.Speed.x, characterHorizontalMovement.MovementSpeed));
            IKMovement.localPosition = ikPos;
        }
        
        // Uses the absolute speed, so the wheel speed is the same in both directions.
        characterAnimator.SetFloat(AnimatorWheelSpd, Mathf.Min(Mathf.Abs(corgiController.Speed.x), characterHorizontalMovement.MovementSpeed) * wheelSpeedMultiplier);
    }

    private void LateUpdate()
    {
        
    }

    public override void Action()
    {
        base.Action();
        
        // Turning runs before the _working check, so the knight keeps tracking the player during
        // the waits of a running Charge.
        if (_canTurn)
        {
            LookAtPlayer();
        }
        
        if (_working || !health.IsAlive) return;

        // The up-zone test picks the attack: player above within the angle gets UpAttack, anything
        // else gets Charge.
        if (PlayerInUpZone())
        {
            StartCoroutine(UpAttack(false));
        }
        else
        {
            StartCoroutine(Charge());
        }
    }

    public override void NoAction()
    {
        base.NoAction();

        // Charge turns flipping off to lock the facing, so it is restored only when no attack
        // coroutine is running.
        if (_working) return;
        character.FlipModelOnDirectionChange = true;
    }

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
        // This halts Charge or UpAttack mid-step without their cleanup, so the flags are reset
        // here by hand.
        StopAllCoroutines();
        
        _working = false;
        _canTurn = false;

        foreach (var d in damages)
        {
            d.enabled = false;
        }

        foreach (var r in enemyDeathSprites)
        {
            // Reads the existing block first so other per-renderer properties are kept; only _Pos
            // is overwritten.
            r.GetPropertyBlock(_properties);
            _properties.SetVector(ShaderPosition, deathPos.position);
            r.SetPropertyBlock(_properties);
        }

        characterHorizontalMovement.MovementSpeed = 0;
        corgiController.GravityActive(false);
        corgiController.SetForce(Vector2.zero);
        
        characterAnimator.SetBool(AnimatorDeath, true);

        if (_beanShield != null && _beanShield.BeamController != null)
        {
            _beanShield.BeamController.ClearShield();
        }
        
        // Null entries in the feedback array are skipped by the ?. call.
        HolyKnightEnemyFeedbacks.ForEach(feedbacks => feedbacks?.StopFeedbacks());

        StartCoroutine(DelayedDeath());
    }

    /// <summary>
    /// Repeats the freeze one frame later, then waits 1.8 s before autoRespawn.Kill.
    /// </summary>
    private IEnumerator DelayedDeath()
    {
        yield return null;
        corgiController.GravityActive(false);
        corgiController.SetForce(Vector2.zero);
        characterHorizontalMovement.MovementSpeed = 0;
        yield return new WaitForSeconds(1.8f);

        autoRespawn.Kill();
    }

    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();

        foreach (var d in damages)
        {
            d.enabled = true;
        }
        
        corgiController.GravityActive(true);
        // _defaultSpeed is still 0 if this runs before DelayedInitializer has cached it.
        characterHorizontalMovement.MovementSpeed = _defaultSpeed;
        
        characterAnimator.SetBool(AnimatorDeath, false);
        characterAnimator.SetInteger(AnimatorStatus, 1);
        characterAnimator.SetFloat(AnimatorWheelSpd, 1);
        
        patrolFeedbacks?.PlayFeedbacks();
    }

    /// <summary>
    /// Each pass of the loop is a wind-up, then either an up attack or a charge with its recovery,
    /// then a cooldown. The loop repeats while playerInRange is still true after the cooldown.
    /// </summary>
    private IEnumerator Charge()
    {
        _working = true;
        _canTurn = true;

        if (_defaultSpeed == 0)
        {
            _defaultSpeed = characterHorizontalMovement.MovementSpeed;
        }
        // Locks the sprite's facing so the charge direction decided below is not flipped by
        // movement.
        character.FlipModelOnDirectionChange = false;
        
        patrolFeedbacks?.StopFeedbacks();
        
        do
        {
            characterAnimator.SetInteger(AnimatorStatus, 0); // Idle
            // Brakes from patrol speed to 0 over 0.5 s; the wind-up wait below is at least as
            // long, so braking finishes before the charge.
            DOVirtual.Float(_defaultSpeed, 0, .5f, v => characterHorizontalMovement.MovementSpeed = v);

            var startTime = Time.time;
            var maxTime = Mathf.Max(.5f, timeBeforeCharge);
            // The wait also ends early as soon as the player enters the up zone.
            yield return new WaitUntil(() => Time.time - startTime > maxTime || PlayerInUpZone()); // Wait before charge
            _canTurn = false;
            
            if (PlayerInUpZone())
            {
                // Runs inline with fromCharge true, so UpAttack leaves _working set and Charge
                // stays in control.
                yield return UpAttack(true);
            } 
            else
            {
                // The charge goes in whatever direction the knight was facing when turning was
                // frozen.
                if (character.IsFacingRight)
                {
                    aiActionPatrol.GoRight();
                } 
                else
                {
                    aiActionPatrol.GoLeft();
                }
                
                horizontalAttackFeedbacks?.PlayFeedbacks();
                patrolFeedbacks?.PlayFeedbacks();

                characterAnimator.SetInteger(AnimatorStatus, 3); // Charge

                // Clears flags raised during patrol or the wind-up so that only hits during this
                // run end it.
                _wallDetected = false;
                _holeDetected = false;
                
                // Speed is 0 from the braking tween here, so the knight holds in the charge pose
                // for 1 s before jumping to chargeSpeed.
                yield return new WaitForSeconds(1); 
                characterHorizontalMovement.MovementSpeed = chargeSpeed;

                var chargeInitPos = transform.position;
                // Example: chargeMaxDistance 8 from a start at x 0 ends the run once the knight is
                // more than 8 units away, unless a flag ends it first.
                yield return new WaitUntil(() => Vector3.Distance(chargeInitPos, transform.position) > chargeMaxDistance || _wallDetected || _holeDetected); // Wait until distance or collision
                
                patrolFeedbacks?.StopFeedbacks();
                horizontalAttackFeedbacks?.StopFeedbacks();

                // If both flags are set, the wall branch wins.
                if (_wallDetected)
                {
                    horizontalAttackWallHitFeedbacks?.PlayFeedbacks();
                    characterHorizontalMovement.MovementSpeed = 0;
                    corgiController.SetHorizontalForce(0);

                    characterAnimator.SetInteger(AnimatorStatus, 4); // Wall stun
                    
                    _wallDetected = false;
                    _holeDetected = false;
                }
                else if (_holeDetected)
                {
                    horizontalAttackCliffFeedbacks?.PlayFeedbacks();
                    characterHorizontalMovement.MovementSpeed = 0;
                    corgiController.SetHorizontalForce(0);
                    
                    characterAnimator.SetInteger(AnimatorStatus, 5); // Cliff stun
                    
                    _wallDetected = false;
                    _holeDetected = false;
                }
                else
                {
                    horizontalAttackEndFeedbacks?.PlayFeedbacks();
                    characterHorizontalMovement.MovementSpeed = 0;
                    corgiController.SetHorizontalForce(0);
                    
                    characterAnimator.SetInteger(AnimatorStatus, 0); // Idle
                }
                
                // Fixed 2 s recovery after any charge ending, before turning is allowed again.
                yield return new WaitForSeconds(2);
            }
            
            _canTurn = true;

            yield return new WaitForSeconds(chargeCooldown);
        } while (playerInRange);
        
        // On exit the knight returns to patrol: flipping, patrol feedback, a 0.5 s tween back up
        // to _defaultSpeed, status 1, and release of _working.
        _canTurn = false;
        character.FlipModelOnDirectionChange = true;
        patrolFeedbacks?.PlayFeedbacks();
        DOVirtual.Float(0, _defaultSpeed, .5f, v => characterHorizontalMovement.MovementSpeed = v);
        characterAnimator.SetInteger(AnimatorStatus, 1);
        _working = false;
    }

    /// <summary>
    /// With fromCharge false it owns _working and releases it after upAttackCooldown; with true it
    /// leaves _working to Charge and only sets idle after a short pause.
    /// </summary>
    private IEnumerator UpAttack(bool fromCharge)
    {
        _working = true;

        upAttackFeedbacks?.PlayFeedbacks();
        
        characterAnimator.SetInteger(AnimatorStatus, 2);
        
        // Holds status 2 for as long as the player stays in the up zone, with no fixed duration.
        yield return new WaitWhile(PlayerInUpZone); // Up attack until player is not in up zone
        
        upAttackFeedbacks?.StopFeedbacks();
        
        upAttackRecoverFeedbacks?.PlayFeedbacks();
        
        characterAnimator.SetInteger(AnimatorStatus, 1);

        if (!fromCharge)
        {
            yield return new WaitForSeconds(upAttackCooldown);
            _working = false;
        }
        else
        {
            yield return null;
            characterAnimator.SetInteger(AnimatorStatus, 0);
            yield return new WaitForSeconds(0.25f);
        }
    }
    
    /// <summary>
    /// Vector2.Angle is unsigned, so the zone is symmetric. Example: angle 30 accepts a player
    /// straight above (0°) but rejects one at 45° up-right.
    /// </summary>
    private bool PlayerInUpZone()
    {
        var dirToPlayer = (Vector2)(KingVariables._theKing.transform.position - transform.position);
        return playerInRange && Vector2.Angle(Vector2.up,dirToPlayer) <= upAttackDetectionAngle;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        // Gizmo rays are 4 units long, rotated by plus and minus the detection angle around the z
        // axis.
        Vector3 forward = ((Vector2)Vector2.up) * 4;
        Gizmos.DrawLine(transform.position, transform.position + Quaternion.AngleAxis(upAttackDetectionAngle, Vector3.forward) * forward);
        Gizmos.DrawLine(transform.position, transform.position + Quaternion.AngleAxis(-upAttackDetectionAngle, Vector3.forward) * forward);
    }

    /// <summary>
    /// Builds a new array on each access; OnEnemyDeath uses it to stop these feedbacks.
    /// </summary>
    public MMFeedbacks[] HolyKnightEnemyFeedbacks => new[]
    {
        patrolFeedbacks,
        horizontalAttackFeedbacks,
        horizontalAttackWallHitFeedbacks,
        horizontalAttackCliffFeedbacks,
        upAttackFeedbacks,
        upAttackRecoverFeedbacks
    };
}
