/*
 * Turret trap that, once Action is called, drops its shield, aims its cannon at the player and
 * fires homing missiles until the player is beyond detectMaxDistance, then recentres the cannon
 * and closes up again. The Shoot coroutine drives the sequence: it sets the _aiming and
 * _recoverCannon flags, which Update reads each frame to rotate cannonFather, and steps the
 * animator "status" integer. The turret is invulnerable except while a volley is running.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class TurretEnemy : IController
{
    /// <summary>
    /// Read only after each shot to decide whether the volley continues; also drawn as the yellow
    /// gizmo.
    /// </summary>
    [SerializeField]
    private float detectMaxDistance;

    [SerializeField]
    private float waitTimeBeforeShot;

    [SerializeField]
    private float preShootTime;

    [SerializeField]
    private float shootTime;

    [SerializeField]
    private float recoverShootTime;

    [SerializeField]
    private float waitTimeAfterShot;

    [SerializeField]
    private float waitTimeBetweenShots;

    [SerializeField]
    private float aimRotationSpeed;

    [Header("References")]
    [SerializeField]
    private MissileController missilePrefab;

    [SerializeField]
    private Transform missileInstantiatePoint;

    [SerializeField]
    private Transform cannonFather;

    [SerializeField]
    private MecDefensorShield shield;

    [Header("Feedbacks")]
    [SerializeField]
    private MMFeedbacks openFeedbacks;

    [SerializeField]
    private MMFeedbacks shotFeedbacks;

    [SerializeField]
    private MMFeedbacks closeFeedbacks;

    /// <summary>
    /// Animator "status" values written here: 0 on revive, 1 when opening, 2 before a shot, 4 after
    /// a missile spawns, 3 when closing, -1 on death.
    /// </summary>
    private static readonly int Status = Animator.StringToHash("status");
    private Animator _animator;
    private CharacterSoulContainer _characterSoulContainer;
    private bool _inRange;
    /// <summary>
    /// Guards Shoot so that Action calls during a volley do not start a second sequence.
    /// </summary>
    private bool _shooting;
    private bool _aiming;
    private bool _recoverCannon;

    /// <summary>
    /// Looks for the soul container on children, including inactive ones, then on parents; if it
    /// stays null, missiles get no soul extension.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _animator = GetComponent<Animator>();
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        if (_characterSoulContainer == null)
        {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }
    }

    protected override void Start()
    {
        base.Start();
        // Shoot clears this only for the length of a volley.
        health.Invulnerable = true;
    }

    protected override void Update()
    {
        base.Update();
        if (_aiming)
        {
            var actualRot = cannonFather.localRotation;
            var aimTo = KingVariables._theKing.transform.position - cannonFather.position;
            // The target is the signed angle around Z from the body's up axis to the player,
            // clamped to ±75 degrees and applied as local rotation. Example: a player straight to
            // the side (90 degrees) leaves the cannon at 75.
            var destinyRot = Quaternion.AngleAxis(Mathf.Clamp(Vector3.SignedAngle(enemyBody.transform.up, aimTo, Vector3.forward), -75, 75), Vector3.forward);
            cannonFather.localRotation = Quaternion.RotateTowards(actualRot, destinyRot, aimRotationSpeed * Time.deltaTime);
        }

        // Turns the cannon back to local zero at the aim speed; Shoot waits for this before
        // closing.
        if (_recoverCannon)
        {
            var actualRot = cannonFather.localRotation;
            var destinyRot = Quaternion.AngleAxis(0, Vector3.forward);
            cannonFather.localRotation = Quaternion.RotateTowards(actualRot, destinyRot, aimRotationSpeed * Time.deltaTime);
        }
    }

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
        // Stopping the coroutine and clearing _shooting lets the first Action after revive start a
        // fresh volley; otherwise the guard in Shoot would keep blocking it.
        StopAllCoroutines();
        _animator.SetInteger(Status, -1);
        _animator.enabled = false;
        shield.gameObject.SetActive(false);
        _inRange = false;
        _shooting = false;
        _aiming = false;
        _recoverCannon = false;
        openFeedbacks?.StopFeedbacks();
        shotFeedbacks?.StopFeedbacks();
        closeFeedbacks?.StopFeedbacks();
    }

    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        _animator.SetInteger(Status, 0);
        _animator.enabled = true;
        health.Invulnerable = true;
        shield.gameObject.SetActive(true);
        shield.OpenShield();
    }

    public override void Action()
    {
        StartCoroutine(Shoot());
    }

    private IEnumerator Shoot()
    {
        if (_shooting)
        {
            yield break;
        }

        health.Invulnerable = false;
        _inRange = true;
        _shooting = true;
        _animator.SetInteger(Status, 1);
        shield.CloseShield();
        closeFeedbacks?.StopFeedbacks();
        openFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(preShootTime);
        _aiming = true;
        yield return new WaitForSeconds(waitTimeBeforeShot);
        _aiming = false;
        yield return null;
        _animator.SetInteger(Status, 2);

        do
        {
            shotFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(shootTime);
            _animator.SetInteger(Status, 4);
            // Missile rotation is the cannon's local Z angle plus the body's world Z angle, turned
            // a further 90 degrees.
            var missile = Instantiate(missilePrefab, missileInstantiatePoint.position, Quaternion.AngleAxis(cannonFather.localEulerAngles.z + enemyBody.transform.eulerAngles.z + 90, Vector3.forward));
            missile.CanImpactEnemies = false;
            if (_characterSoulContainer != null)
            {
                missile.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;
            }

            // The homing target is assigned 0.1 seconds after the missile is created.
            yield return new WaitForSeconds(0.1f);
            missile.Target = KingVariables._theKing.transform;
            yield return new WaitForSeconds(waitTimeAfterShot);
            // This only ever clears _inRange, so the loop keeps firing until some check finds the
            // player beyond detectMaxDistance.
            CheckPlayerInRange();
            if (_inRange)
            {
                _aiming = true;
                yield return new WaitForSeconds(waitTimeBetweenShots);
                _aiming = false;
                _animator.SetInteger(Status, 2);
            }
        } while (_inRange);

        _recoverCannon = true;
        // Closing feedbacks, status 3 and the shield wait until the cannon's local Z angle is
        // approximately zero.
        yield return new WaitUntil(() => Mathf.Approximately(cannonFather.localEulerAngles.z, 0));
        _recoverCannon = false;
        closeFeedbacks?.PlayFeedbacks();
        _animator.SetInteger(Status, 3);
        shield.OpenShield();
        yield return new WaitForSeconds(recoverShootTime);
        // Invulnerability and the _shooting guard return only after recoverShootTime, so Action
        // calls while closing are ignored.
        health.Invulnerable = true;
        _shooting = false;
    }

    private void CheckPlayerInRange()
    {
        if (Vector2.Distance(transform.position, KingVariables._theKing.transform.position) > detectMaxDistance)
        {
            _inRange = false;
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, detectMaxDistance);
    }
}
