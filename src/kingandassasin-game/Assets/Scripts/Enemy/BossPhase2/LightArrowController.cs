/*
 * Moves an arrow projectile, can make it home in on a target, and sends it through teleporters.
 * FixedUpdate advances the rigidbody along a unit direction. When chasing is on, it also turns
 * that direction toward the explicit target or toward the nearest collider that the FindTarget
 * coroutine picks on a timer. Update raycasts for teleporters and jumps the arrow to their
 * destination. Trigger contacts, or the lifetime timer, end in DestroyObject. That method sets
 * _destroyed, which all per-frame logic checks first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.AI;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;

public class LightArrowController : MonoBehaviour
{
    [SerializeField]
    private float speed;

    [SerializeField]
    private float lifeTime;

    // portal
    private readonly RaycastHit2D[] _portalHits = new RaycastHit2D[5];
    [Header("References")]
    [SerializeField]
    private Transform portalRaycastOrigin;

    private scrMaterialArrowMaskUpdater _materialMaskUpdater;
    /// <summary>
    /// Destination of the last teleport. Hits on it are skipped, so the arrow is not sent straight
    /// back through the portal it arrived at.
    /// </summary>
    private Transform _lastTp;
    private bool _destroyed;

    [Header("Feedbacks")]

    [SerializeField]
    private MMFeedbacks impactFeedbacks;

    [SerializeField]
    private MMFeedbacks destroyFeedbacks;

    [SerializeField]
    private MMFeedbacks newTargetFeedbacks;

    [Header("Chasing Target")]

    [SerializeField]
    private bool canChaseTarget;

    [SerializeField, MinValue(0.001f), ShowIf(nameof(canChaseTarget))]
    private float rotationSpeed;

    [SerializeField, ShowIf(nameof(canChaseTarget))]
    private float rotationDistanceMultiplier;

    [SerializeField, ShowIf(nameof(canChaseTarget))]
    private Transform rotateBody;

    [Header("Targeting")]

    [SerializeField]
    private bool canFindTarget;

    [SerializeField, MinValue(0.001f), ShowIf(nameof(canFindTarget))]
    private float findTargetRadius;

    [SerializeField, MinValue(0), ShowIf(nameof(canFindTarget))]
    private float findTargetLoopTime;

    [SerializeField, ShowIf(nameof(canFindTarget))]
    private LayerMask findTargetLayers;

    private bool _canGoThrough;

    private Transform _target;

    private Collider2D _foundTarget;

    public bool CanChaseTarget
    {
        get => canChaseTarget;
        set => canChaseTarget = value;
    }

    /// <summary>
    /// The setter normalizes, e.g. (3,4) becomes (0.6,0.8), so speed alone sets the distance per
    /// step. A zero vector stays zero, and Start then replaces it.
    /// </summary>
    public Vector2 MoveDirection
    {
        get => _moveDirection;
        set => _moveDirection = value.normalized;
    }

    public Transform RotateBody
    {
        get => rotateBody;
        set => rotateBody = value;
    }

    private Vector2 _moveDirection = Vector2.zero;

    protected Rigidbody2D _rigidbody2D;

    private void Awake()
    {
        _materialMaskUpdater = GetComponentInChildren<scrMaterialArrowMaskUpdater>();
        _rigidbody2D = GetComponent<Rigidbody2D>();
    }

    /// <summary>
    /// Perks are read here, after Awake. Any CanChaseTarget value set before Start, whether in the
    /// inspector or right after spawning, is overwritten by the SnipedArrow perk.
    /// </summary>
    private void Start()
    {
        //Pega a seta perfurante caso seja necessario
        if (KingPerks.Perks[KingPerks.PerkId.PierceArrow].Acquired)
        {
            _canGoThrough = true;
        }

        canChaseTarget = KingPerks.Perks[KingPerks.PerkId.SnipedArrow].Acquired;

        // The arrow ends itself after lifeTime seconds if nothing hits it first.
        Invoke(nameof(DestroyObject), lifeTime);

        if (_moveDirection == Vector2.zero)
        {
            _moveDirection = transform.right;
        }

        StartCoroutine(FindTarget());
    }

    //isso aqui ajuda a movimentar as setas
    private void Update()
    {
        if (_destroyed) return;

        // Points the body along the travel direction, e.g. (0,1) gives a 90° turn around Z.
        if (rotateBody != null) rotateBody.transform.rotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, _moveDirection), Vector3.forward);

        // Casts 1.5 units along transform.right, not along _moveDirection, and only against the
        // SecretZone layer.
        var portalHitCount = Physics2D.RaycastNonAlloc(portalRaycastOrigin.position, transform.right, _portalHits, 1.5f, LayerMask.GetMask("SecretZone"));

        for (var i = 0; i < Mathf.Min(portalHitCount, _portalHits.Length); i++)
        {
            var portalHit = _portalHits[i];

            if (portalHit.transform == _lastTp) continue;

            if (portalHit.transform.TryGetComponent<Teleporter>(out var teleporter))
            {
                _lastTp = teleporter.Destination.transform;
                transform.position = teleporter.Destination.transform.position;
                return;
            }
        }
    }

    private void FixedUpdate()
    {
        if (_destroyed) return;

        // Example: speed 10 with a 0.02 s fixed step moves the arrow 0.2 units per step.
        _rigidbody2D.position += _moveDirection * (speed * Time.fixedDeltaTime);

        if (canChaseTarget && (_target != null || _foundTarget != null))
        {
            var origin = _rigidbody2D.position;
            // An explicit _target wins over the collider picked by FindTarget.
            var bodyTargetDir = (Vector2) (_target != null ? _target.position : _foundTarget.bounds.center) - origin;
            
            var currentRotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, _moveDirection), Vector3.forward);
            var desireRotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, bodyTargetDir), Vector3.forward);

            var magnitude = bodyTargetDir.magnitude;
            // The turn rate grows with distance. With rotationSpeed 90, a distance of 5 and a
            // multiplier of 10, the arrow turns at 140°/s, so at most 2.8° in a 0.02 s step.
            var distanceMultiplier = magnitude * rotationDistanceMultiplier;
            
            _moveDirection = Quaternion.RotateTowards(currentRotation, desireRotation,
                (rotationSpeed + distanceMultiplier) * Time.fixedDeltaTime) * Vector2.right;
        }
    }

    /// <summary>
    /// Scans only while canFindTarget is true, and waits for a physics step so the overlap uses
    /// current positions. It keeps the nearest of up to 10 hits, measured from bounds center to the
    /// arrow. New-target feedbacks play only when the pick changes. With no hits, the previous pick
    /// is kept.
    /// </summary>
    protected virtual IEnumerator FindTarget()
    {
        WaitUntil waitCanFindTarget = new WaitUntil(() => canFindTarget);
        WaitForSeconds waitForFindTargetLoopTime = new WaitForSeconds(findTargetLoopTime);
        WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

        var results = new Collider2D[10];

        while (isActiveAndEnabled)
        {
            yield return waitCanFindTarget;
            yield return waitForFixedUpdate;

            var hits = Physics2D.OverlapCircleNonAlloc(_rigidbody2D.position, findTargetRadius, results, findTargetLayers);

            if (hits > 0)
            {
                var enemy = results.Take(hits)
                    .OrderBy(enemy => Vector2.Distance(enemy.bounds.center, transform.position))
                    .First();

                if (newTargetFeedbacks != null && _foundTarget != enemy)
                {
                    newTargetFeedbacks.PlayFeedbacks();
                }
                
                _foundTarget = enemy;
            }

            yield return waitForFindTargetLoopTime;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (_destroyed) return;
        // Tagged colliders are ignored entirely.
        if (other.CompareTag("NoArrowCollision")) return;
        
        // Turns a layer index into a mask bit, e.g. layer 8 gives 256, so it can be tested against
        // GetMask.
        var otherMask = 1 << other.gameObject.layer;

        // Light-layer colliders never stop the arrow.
        if ((otherMask & LayerMask.GetMask("Light")) != 0)
        {
            return;
        }
        
        // Enemies end the arrow without impact feedbacks, and only when the pierce perk is absent.
        // Any other layer plays both feedback sets before the arrow ends.
        if ((otherMask & LayerMask.GetMask("Enemies", "FlyingEnemies")) != 0)
        {
            if (!_canGoThrough)
                    DestroyObject();
        }
        else
        {
            impactFeedbacks?.PlayFeedbacks();
            destroyFeedbacks?.PlayFeedbacks();
            DestroyObject();
        }
    }

    /// <summary>
    /// Sets _destroyed first, so any Update, FixedUpdate or trigger call before Unity removes the
    /// object at the end of the frame does nothing.
    /// </summary>
    public void DestroyObject()
    {
        _destroyed = true;
        _materialMaskUpdater?.StartMaskLerp(1, -1);
        _materialMaskUpdater.DestroyObject();
        Destroy(gameObject);
    }
}
