/*
 * Flying laser enemy that patrols until OnControllerEnter, then alternates an aim phase and a shot
 * phase for as long as the player stays within aimMaxDistance. Aim and Shoot are coroutines that
 * chain into each other and set the _aim and _shoot flags. Update reads these every frame to turn
 * the barrel toward the player, raycast the beam and size the laser sprite to its first hit. When
 * the player is out of range after a shot, the enemy returns to patrol speed and levitation.
 */
using System;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class UnderLaserController : IController
{
    [Header("Patrol Settings")]
    [SerializeField]
    private float patrolFlySpeed;

    [Header("Aim Settings")]
    [SerializeField]
    private float fastSpeedaimDuration;
    [SerializeField]
    private float slowSpeedaimDuration;

    [SerializeField]
    private float aimFlySpeed;

    [SerializeField]
    private float aimMaxDistance;

    [SerializeField]
    private float aimRotationSpeed;

    [SerializeField]
    private float fastAimRotationSpeed;

    [Header("Shot Settings")]
    [SerializeField]
    private float DissapearTime;

    [SerializeField]
    private float timeToStartDisappear;

    [SerializeField]
    private float shotRotationSpeed;

    [SerializeField]
    private float shotMaxDistance;

    [SerializeField]
    private LayerMask shotHitLayers;

    [Header("References")]
    [SerializeField]
    private Transform barrel;

    [SerializeField]
    private SpriteRenderer laser;
    
    [SerializeField]
    private Animator laserAnim;

    [SerializeField]
    private Transform shotImpact;

    [Header("Feedbacks")]
    [SerializeField]
    private MMFeedbacks startPatrolFeedbacks;

    [SerializeField]
    private MMFeedbacks startAimFeedbacks;

    [SerializeField]
    private MMFeedbacks startShotFeedbacks;

    [SerializeField]
    private MMFeedbacks finishShotFeedbacks;

    private static readonly int Status = Animator.StringToHash("status");
    private static readonly int Levitate = Animator.StringToHash("levitate");

    private bool _aim;
    private Animator _animator;
    private CharacterSoulContainer _characterSoulContainer;
    private bool _inRange;
    private BoxCollider2D _laserCollider;
    private Transform _lastPlatformHit;

    private LayerMask _playerLayerMask;
    private bool _shoot;
    private ParticleSystem[] _shotImpactParticles;

    protected override void Awake()
    {
        base.Awake();
        _animator = GetComponent<Animator>();
        _laserCollider = laser.GetComponent<BoxCollider2D>();
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        if (_characterSoulContainer == null)
        {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }
        _shotImpactParticles = GetComponentsInChildren<ParticleSystem>(true);
        _playerLayerMask = LayerMask.GetMask("Player");
    }

    protected override void Start()
    {
        base.Start();
        health.OnDeath += OnDeath;
        health.OnRevive += OnRevive;
        characterFly.FlySpeed = patrolFlySpeed;
        startPatrolFeedbacks?.PlayFeedbacks();
    }

    protected override void Update()
    {
        base.Update();
        // This tests the quaternion's z component, not an angle; while neither phase runs, the
        // barrel eases back to identity at three times the aim speed.
        if (!_aim && !_shoot && Math.Abs(barrel.rotation.z) > 0)
        {
            barrel.rotation =
                Quaternion.RotateTowards(barrel.rotation, Quaternion.identity, aimRotationSpeed * 3 * Time.deltaTime);
        }

        // Out of range, both flags are cleared and the beam is no longer updated.
        if (!_inRange)
        {
            _aim = false;
            _shoot = false;
            return;
        }

        if (_aim || _shoot)
        {
            var actualRot = barrel.rotation;
            var aimTo = KingVariables._theKing.transform.position - barrel.position;
            var destinyRot = Quaternion.AngleAxis(Vector3.SignedAngle(Vector3.up, aimTo, Vector3.forward), Vector3.forward);
            // The cast mask combines shotHitLayers with the Player layer, and on Mythic difficulty
            // the ray follows the laser sprite's up axis instead of the barrel's; only two hits
            // fit in _hit2D.
            var rayDistance = Physics2D.RaycastNonAlloc(barrel.position, GameManager.Instance.BossDifficulty == BossDifficulty.Mythic ? laser.transform.up : barrel.up, _hit2D, shotMaxDistance, shotHitLayers.Combine(_playerLayerMask));
            
            var i = 0;
            for (; i < rayDistance; i++)
            {
	            // Hits not in shotHitLayers, such as the player, are passed over, so the beam ends
	            // at the first matching surface.
	            if (shotHitLayers.Match(_hit2D[i].transform))
	            {
		            if (_hit2D[i].transform != _lastPlatformHit)
		            {
			            // Stopping the particles when the struck surface changes lets the shot
			            // branch below start them again at the new impact point.
			            ShotParticlesEnabled(false);
		            }
		            _lastPlatformHit = _hit2D[i].transform;
		            // The hit distance is divided by the laser's world X scale to get sprite units
		            // and doubled on Mythic; the sprite is then offset by half that along local
		            // right. Example: a hit at 6 units with scale 2 gives size 3 and offset 1.5,
		            // or 6 and 3 on Mythic.
		            var distance = _hit2D[i].distance / laser.transform.lossyScale.x;
		            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
		            {
			            distance *= 2;
		            }
		            laser.size = new Vector2(distance, laser.size.y);
		            laser.transform.localPosition = Vector3.right * (distance / 2);
		            shotImpact.transform.position = _hit2D[i].point;
		            break;
	            }
            }

            // If no returned hit matched, the beam is drawn at the full shotMaxDistance.
            if (i >= rayDistance)
            {
	            laser.size = new Vector2(shotMaxDistance, laser.size.y);
	            laser.transform.localPosition = Vector3.right * (shotMaxDistance / 2);
	            shotImpact.transform.position = laser.transform.position + laser.transform.right * shotMaxDistance / 2;
            }

            // Aiming turns at aimRotationSpeed with no impact particles; shooting turns at
            // shotRotationSpeed and plays them.
            if (_aim)
            {
                barrel.rotation = Quaternion.RotateTowards(actualRot, destinyRot, aimRotationSpeed * Time.deltaTime);
                ShotParticlesEnabled(false);
            }
            else
            {
                barrel.rotation = Quaternion.RotateTowards(actualRot, destinyRot, shotRotationSpeed * Time.deltaTime);
                ShotParticlesEnabled(true);
            }
        }
        else
        {
            ShotParticlesEnabled(false);
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, aimMaxDistance);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, shotMaxDistance);
    }

    private void OnRevive()
    {
        _animator.SetInteger(Status, 0);
        _animator.enabled = true;
    }

    /// <summary>
    /// Subscribed to health.OnDeath in Start; clearing _inRange lets a later OnControllerEnter
    /// start a new Aim.
    /// </summary>
    private void OnDeath()
    {
        StopAllCoroutines();
        _inRange = false;
        ShotParticlesEnabled(false);
        characterFly.FlySpeed = patrolFlySpeed;
        _laserCollider.enabled = false;
        _animator.enabled = false;
        startAimFeedbacks?.StopFeedbacks();
        startShotFeedbacks?.StopFeedbacks();
        finishShotFeedbacks?.StopFeedbacks();
        startPatrolFeedbacks?.StopFeedbacks();
    }
    
    /// <summary>
    /// Ignored while already in range, so only one Aim/Shoot chain runs at a time.
    /// </summary>
    public override void OnControllerEnter()
    {
        if (_inRange)
        {
            return;
        }

        _inRange = true;
        startPatrolFeedbacks?.StopFeedbacks();
        _animator.SetBool(Levitate, false);
        StartCoroutine(Aim());
    }

    private System.Collections.IEnumerator Aim()
    {
        if (_aim)
        {
            yield break;
        }

        // aimRotationSpeed is raised to fastAimRotationSpeed for fastSpeedaimDuration, then set
        // back to the saved value for slowSpeedaimDuration, so Update tracks the player quickly at
        // first and slowly just before firing.
        var actualSpeed = aimRotationSpeed;
        _aim = true;
        characterFly.FlySpeed = aimFlySpeed;
        _animator.SetInteger(Status, 1);
        laserAnim.SetInteger("status", 1);
        startAimFeedbacks?.PlayFeedbacks();
        aimRotationSpeed = fastAimRotationSpeed;
        yield return new WaitForSeconds(fastSpeedaimDuration);
        aimRotationSpeed = actualSpeed;
        yield return new WaitForSeconds(slowSpeedaimDuration);
        startAimFeedbacks?.StopFeedbacks();
        _aim = false;
        // Aim hands over to Shoot, which ends in CheckPlayerInRange, which either starts Aim again
        // or ends the chain.
        StartCoroutine(Shoot());
    }

    private System.Collections.IEnumerator Shoot()
    {
        if (_shoot)
        {
            yield break;
        }
        laserAnim.SetInteger("status", 2);
        _shoot = true;
        // The laser collider is enabled only from here until DissapearTime has passed.
        _laserCollider.enabled = true;
        _animator.SetInteger(Status, 2);
        startShotFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(timeToStartDisappear);
        laserAnim.SetInteger("status", 3);
        finishShotFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(DissapearTime);
        startShotFeedbacks?.StopFeedbacks();
        _laserCollider.enabled = false;
        _shoot = false;
        CheckPlayerInRange();
    }

    private void CheckPlayerInRange()
    {
        // Beyond aimMaxDistance the enemy returns to patrol: levitate on, status 0, patrol speed
        // and patrol feedbacks.
        if (Vector2.Distance(transform.position, KingVariables._theKing.transform.position) > aimMaxDistance)
        {
            StopAllCoroutines();
            _inRange = false;
            ShotParticlesEnabled(false);
            characterFly.FlySpeed = patrolFlySpeed;
            _animator.SetBool(Levitate, true);
            _animator.SetInteger(Status, 0);
            startPatrolFeedbacks?.PlayFeedbacks();
        }
        else
        {
            StartCoroutine(Aim());
        }
    }

    private void ShotParticlesEnabled(bool particlesEnabled)
    {
        foreach (var t in _shotImpactParticles)
        {
            if (particlesEnabled)
            {
                t.Play();
            }
            else
            {
                t.Stop();
            }
        }
    }

    /// <summary>
    /// The raycast records at most two hits, so a third collider along the beam is never seen.
    /// </summary>
    private readonly RaycastHit2D[] _hit2D = new RaycastHit2D[2];
}
