/*
 * Runs a swimming enemy that tilts its body with its horizontal forces and, while the player stays
 * in range, repeatedly aims a turret and fires a laser prefab. OnControllerEnter and
 * OnControllerExit keep _playerInRange current. Action starts the Attack coroutine unless _working
 * is set. Attack toggles _aim so that Update turns the turret toward KingVariables._theKing during
 * each aim window. When the player leaves, Attack closes the turret and restores patrol speed.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class UnderseaLaserEnemyController : IController
{
    [Header("Settings")]
    [SerializeField, BoxGroup("Patrol")] private float patrolSpeed;
    [SerializeField, BoxGroup("Patrol")] private Transform body;
    
    [Header("Settings")]
    [SerializeField, BoxGroup("Laser Attack")] private float moveSpeed;
    [SerializeField, BoxGroup("Laser Attack")] private float timeBeforeAim;
    [SerializeField, BoxGroup("Laser Attack")] private float aimDuration;
    [SerializeField, BoxGroup("Laser Attack")] private float aimRotationSpeed;
    [SerializeField, BoxGroup("Laser Attack")] private float timeBeforeLaser;
    /// <summary>
    /// Degrees per second at which Update turns the turret base back to zero while _disableTurret
    /// is set.
    /// </summary>
    [SerializeField, BoxGroup("Laser Attack")] private float disableTurretRotationSpeed;
    [Header("References")]
    [SerializeField, BoxGroup("Laser Attack")] private Transform turretBase;
    [SerializeField, BoxGroup("Laser Attack")] private Transform turret;
    [Header("Prefabs")]
    [SerializeField, BoxGroup("Laser Attack")] private GameObject laser;
    [SerializeField, BoxGroup("FeedBacks")] private MMFeedbacks attackLoadFeedbacks;
    [SerializeField, BoxGroup("FeedBacks")] private MMFeedbacks attackFeedbacks;
    [SerializeField, BoxGroup("FeedBacks")] private MMFeedbacks openTurretFeedbacks;
    [SerializeField, BoxGroup("FeedBacks")] private MMFeedbacks closeTurretFeedbacks;

    private CharacterSoulContainer _characterSoulContainer;
    
    private bool _playerInRange;
    private bool _working;
    private bool _aim;
    private bool _disableTurret;

    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorShoot = Animator.StringToHash("Shoot");

    protected override void Awake()
    {
        base.Awake();
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        if (_characterSoulContainer == null)
        {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }
    }

    protected override void Start()
    {
        base.Start();
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
    }

    protected override void Update()
    {
        // The lerp factor is 10 × deltaTime, about 0.167 at 60 fps, so each frame the body covers
        // roughly a sixth of the remaining gap toward a 10° tilt, signed by ForcesApplied.x, or
        // toward upright when the force is zero.
        var deltaAngle = 10f * Time.deltaTime;
        if (corgiController.ForcesApplied.x > 0f)
        {
            body.localRotation =
                Quaternion.Lerp(body.localRotation, Quaternion.Euler(0f, 0f, 10f), deltaAngle);
        }
        else if (corgiController.ForcesApplied.x < 0f)
        {
            body.localRotation =
                Quaternion.Lerp(body.localRotation, Quaternion.Euler(0f, 0f, -10f), deltaAngle);
        }
        else
        {
            body.localRotation =
                Quaternion.Lerp(body.localRotation, Quaternion.Euler(0f, 0f, 0f), deltaAngle);
        }
        
        if (_aim)
        {
            var previousAngle = turretBase.localRotation;

            Vector3 vectorToTarget = KingVariables._theKing.transform.position - turretBase.position;
            // The signed angle from the enemy's up to the target about z is clamped just inside
            // ±90°, which keeps the turret on the up side; a target straight below (180°) clamps
            // to 89.9°.
            var targetAngle = Quaternion.AngleAxis(
                Mathf.Clamp(Vector3.SignedAngle(transform.up, vectorToTarget, Vector3.forward), -89.9f, 89.9f),
                Vector3.forward);

            // RotateTowards caps each frame's turn at aimRotationSpeed × deltaTime degrees, so a
            // fast-moving target can outrun the turret.
            turretBase.localRotation = Quaternion.RotateTowards(previousAngle, targetAngle,
                aimRotationSpeed * Time.deltaTime);
        }

        if (_disableTurret)
        {
            var previousAngle = turretBase.localRotation;
            var targetAngle = Quaternion.AngleAxis(0f, Vector3.forward);
            turretBase.localRotation = Quaternion.RotateTowards(previousAngle, targetAngle,
                disableTurretRotationSpeed * Time.deltaTime);
        }
    }

    public override void OnControllerEnter()
    {
        _playerInRange = true;
    }

    public override void OnControllerExit()
    {
        _playerInRange = false;
    }

    public override void Action()
    {
        if (_working) return;
        StartCoroutine(Attack());
    }

    protected override void OnEnemyDeath()
    {
        // Only stops the coroutines; _working, _aim and the other flags keep their values until
        // OnEnemyRevive resets them.
        StopAllCoroutines();
    }

    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        _playerInRange = false;
        _working = false;
        _aim = false;
        _disableTurret = false;
    }

    private IEnumerator Attack()
    {
        _working = true;
        characterHorizontalMovement.MovementSpeed = moveSpeed;
        yield return EnableTurret();

        // The condition is checked only before each shot; the aim wait ends early when the player
        // leaves, but the charge and shot that follow still run.
        while (_playerInRange)
        {
            yield return new WaitForSeconds(timeBeforeAim);
            _aim = true;
            
            var time = Time.time;
            yield return new WaitWhile(() => _playerInRange && Time.time - time <= aimDuration);

            _aim = false;

            // Plays the charge feedback 0.5 s before the shot: with timeBeforeLaser 1.2 it waits
            // 0.5, plays, then waits 0.7; with exactly 0.5 it plays at once and waits 0.5; below
            // 0.5 it logs a warning, plays nothing and waits the full value.
            if (timeBeforeLaser == .5f)
            {
                attackLoadFeedbacks?.PlayFeedbacks();
            }
            else if (timeBeforeLaser > .5f)
            {
                yield return new WaitForSeconds(.5f);
                attackLoadFeedbacks?.PlayFeedbacks();
            }
            else
            {
                Debug.LogWarning("TimeBeforeLaser out audioRange");
            }
            
            yield return new WaitForSeconds(timeBeforeLaser - (timeBeforeLaser > .5f ? .5f : 0f));
            
            characterAnimator.SetTrigger(AnimatorShoot);
            attackFeedbacks?.PlayFeedbacks();

            // One frame passes between the Shoot trigger and the laser spawn.
            yield return null;
            
            // The laser is spawned at the turret, rotated 90° about z from the turret's rotation.
            var laserInstance = Instantiate(laser, turret.position, Quaternion.AngleAxis(90f, Vector3.forward) * turret.rotation);
            if (_characterSoulContainer != null)
            {
                laserInstance.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;
            }
        }

        // Attack yields on DisableTurret, so closing the turret takes one frame before patrol
        // speed and _working are restored.
        yield return DisableTurret();
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        _working = false;
    }

    private IEnumerator EnableTurret()
    {
        closeTurretFeedbacks?.StopFeedbacks();
        openTurretFeedbacks?.PlayFeedbacks();
        characterAnimator.SetInteger(AnimatorStatus, 1);
        yield return null;
    }

    private IEnumerator DisableTurret()
    {
        openTurretFeedbacks?.StopFeedbacks();
        closeTurretFeedbacks?.PlayFeedbacks();
        characterAnimator.SetInteger(AnimatorStatus, 0);
        yield return null;
    }
}
