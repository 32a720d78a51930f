/*
 * Runs one crystal arrow: it flies straight, passes through SecretZone teleporters, is destroyed
 * by enemy layers and otherwise nails into what it hits. A companion body, tpRigidbody2D, is
 * turned toward the nearest gravity point and tested each physics step with a box the size of the
 * King's collider; this sets CanTeleport and TeleportDestination. The static CrystalArrows list
 * destroys the oldest arrow when a fourth registers. Each arrow claims a free HUD indicator and,
 * with true vision, a mask slot on scrMaterialArrowTrueVision. DestroyObject runs once per arrow,
 * whichever path reaches it, and releases both.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Scripts.Controller;
using UnityEngine;
using UnityEngine.Assertions;

public class NewCrystalArrowController : MonoBehaviour
{
    /// <summary>
    /// Shared by all arrows in creation order. Entries are added in Awake and removed in OnDestroy,
    /// so a destroyed arrow stays listed until Unity runs its OnDestroy.
    /// </summary>
    public static readonly List<NewCrystalArrowController> CrystalArrows = new();
    private static readonly int Status = Animator.StringToHash("status");
    private static readonly int IsActive = Animator.StringToHash("isActive");
    private static readonly int TimeClose = Animator.StringToHash("timeClose");
    private static readonly int Teleport = Animator.StringToHash("canTeleport");

    public delegate void UpdateTeleportPositionDelegate(Vector3 teleportPosition);

    [Header("Params")] [SerializeField] private float speed;
    [SerializeField] private float lifeTime;
    [SerializeField] private float lifeTimeNailed;
    /// <summary>
    /// Largest distance allowed between the arrow and the teleport body; beyond it,
    /// CheckTeleportJoint snaps the body back to the arrow and teleporting is off.
    /// </summary>
    [SerializeField] private float tpMaxOffset;
    [SerializeField] private bool trueVision;
    [SerializeField] private float trueVisionOpenDuration;
    [SerializeField] private float trueVisionCloseDuration;

    [Header("References")] [SerializeField]
    private Transform portalRaycastOrigin;
    [SerializeField] private Rigidbody2D tpRigidbody2D;
    [SerializeField] private BoxCollider2D tpCollider;
    [SerializeField] private GameObject cantTeleportIndicator;

    [Header("Feedbacks")] [SerializeField] private MMFeedbacks impactFeedbacks;
    [SerializeField] private MMFeedbacks destroyFeedbacks;
    [SerializeField] private MMFeedbacks trueVisionImpactFeedbacks;
    [SerializeField] private MMFeedbacks trueVisionDestroyFeedbacks;
    public MMFeedbacks cantTeleportFeedbacks;

    /// <summary>
    /// Called from CheckTeleportJoint with each free destination found, before the King's collider
    /// offset is taken off.
    /// </summary>
    public UpdateTeleportPositionDelegate OnUpdateTeleportPosition;
    
    public float Speed => speed;
    /// <summary>
    /// Takes the King's collider offset off the stored destination, while OnUpdateTeleportPosition
    /// receives it unshifted.
    /// </summary>
    public Vector3 TeleportDestination => _teleportDestination - (Vector3)_kingOffset;
    public bool CanTeleport => _canTeleport;
    public bool IsNailed => _isNailed;
    public bool IsDestroyed => _isDestroyed;
    public bool SubjectToGravityPoints { get; set; }
    public GameObject NailedOn { get; private set; }

    private GameObject _player;
    private GameObject _indicator1, _indicator2, _indicator3;
    private Animator _indicatorArrow1, _indicatorArrow2, _indicatorArrow3;
    private GameObject _indicatorActive;

    private Rigidbody2D _rigidbody2D;
    private BoxCollider2D _boxCollider2D;
    private Animator _indicatorAnimatorActive;

    private SkillController _skillController;

    private scrMaterialArrowMaskUpdater _materialMaskUpdater;

    private List<GravityPoint> _gravityPoints;
    private Vector2 _gravityDirection;
    private Quaternion _gravityRotation;
    private RelativeJoint2D _tpJoint;
    private Vector3 _angleIndicator;
    private Vector3 _teleportDestination;

    private Vector2 _kingSize;
    private Vector2 _kingOffset;
    private LayerMask _layerMask;

    private float _rotationIndicatorZ;
    private float _distanceToArrow;
    private float _shootTime;
    private bool _isNailed;
    private bool _isIndicator1Active;
    private bool _isIndicator2Active;
    private bool _isIndicator3Active;
    private bool _canTeleport;
    private bool _isDestroyed;

    /// <summary>
    /// Which mask slot this arrow holds, 1 to 3. A value of 0 means none, so FixedUpdate and
    /// CloseTrueVisionMask leave every slot alone.
    /// </summary>
    private int _trueVisionMaskIndex;
    private MovingPlatform _movingPlatformNailed;
    /// <summary>
    /// Destination of the last teleporter used, so a portal sitting at that destination is not
    /// taken straight back.
    /// </summary>
    private Transform _lastTp;
    private Bounds _overlapBox1, _overlapBox2;

    /// <summary>
    /// Reused buffers for the NonAlloc queries; hits beyond 10 overlaps or 5 ray hits are not seen.
    /// </summary>
    private readonly Collider2D[] _tpOverlapColliders = new Collider2D[10];
    private readonly RaycastHit2D[] _portalHits = new RaycastHit2D[5];

    /// <summary>
    /// DestroyObject only calls Destroy, and Unity runs OnDestroy (which removes the arrow from the
    /// list) later. The list is therefore not changed while this loop walks it, and Clear then
    /// empties it at once.
    /// </summary>
    public static void DestroyAllCrystalArrows()
    {
        foreach (var arrow in CrystalArrows)
        {
            if (arrow != null)
            {
                arrow.DestroyObject();
            }
        }
        CrystalArrows.Clear();
    }

    private void Awake()
    {
        _layerMask = LayerMask.GetMask("Platforms", "MovingPlatforms", "MovingOneWayPlatforms", "OneWayPlatforms");
        _rigidbody2D = GetComponent<Rigidbody2D>();
        _boxCollider2D = GetComponent<BoxCollider2D>();

        CrystalArrows.Add(this);
        // A fourth arrow destroys the oldest; the old arrow's list entry goes only when its
        // OnDestroy runs.
        if (CrystalArrows.Count > 3)
        {
            CrystalArrows[0].DestroyObject();
        }

        _player = KingVariables._theKing;
        _indicator1 = GameObject.Find("Indicator1");
        _indicator2 = GameObject.Find("Indicator2");
        _indicator3 = GameObject.Find("Indicator3");
        // A missing indicator object gives a null animator here, and ActivateIndicator skips it.
        _indicatorArrow1 = GameObject.Find("IndArrow1")?.GetComponent<Animator>();
        _indicatorArrow2 = GameObject.Find("IndArrow2")?.GetComponent<Animator>();
        _indicatorArrow3 = GameObject.Find("IndArrow3")?.GetComponent<Animator>();

        _skillController = KingVariables._skillController;

        _materialMaskUpdater = GetComponentInChildren<scrMaterialArrowMaskUpdater>();
        // Shot time, from which CalculateIndicatorAngle times the closing warning.
        _shootTime = Time.time;

        _gravityPoints = KingVariables._characterGravity.GravityPoints;
        _kingSize = KingVariables._boxCollider2D.size;
        _kingOffset = KingVariables._boxCollider2D.offset;
        _layerMask = LayerMask.GetMask("Platforms", "MovingPlatforms", "MovingOneWayPlatforms", "OneWayPlatforms");
        // The joint lives on the teleport body, whose GameObject DestroyObject destroys
        // separately.
        _tpJoint = tpRigidbody2D.GetComponent<RelativeJoint2D>();

        ActivateIndicator();

        // Lifetime in flight; Collide replaces it with lifeTimeNailed when the arrow nails.
        Invoke(nameof(DestroyObject), lifeTime);
    }

    private void Start()
    {
        // The bow controller's permission overrides the serialized value, and the mask slot is
        // claimed here, after Awake has run.
        trueVision = KingVariables._bowController.trueVisionArrowPermitted;
        if (trueVision) OpenTrueVisionMask();
    }

    private void Update()
    {
        if (_isDestroyed) return;

        CalculateIndicatorAngle();

        // The can't-teleport marker shows whenever the last CheckTeleportJoint found no room.
        cantTeleportIndicator.SetActive(!_canTeleport);

        // The arrow is destroyed as soon as the King is dead.
        if (KingVariables._Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Dead)
        {
            DestroyObject();
        }
    }

    private void FixedUpdate()
    {
        if (!_isNailed && !_isDestroyed)
        {
            // Speed is reapplied along the arrow's facing each physics step, so it keeps flying
            // straight.
            _rigidbody2D.velocity = transform.right * speed;
            
            // Looks one unit ahead on the SecretZone layer. The first hit that carries a
            // Teleporter and is not the last destination moves the arrow to that teleporter's
            // destination; its velocity is left as it was.
            var count = Physics2D.RaycastNonAlloc(portalRaycastOrigin.position, transform.right, _portalHits, 1f, LayerMask.GetMask("SecretZone"));
            for (var i = 0; i < Mathf.Min(count, _portalHits.Length); i++)
            {
                if (_portalHits[i].transform == _lastTp || !_portalHits[i].transform.TryGetComponent(out Teleporter tp)) continue;
                _lastTp = tp.Destination.transform;
                _rigidbody2D.position = tp.Destination.transform.position;
                break;
            }
        }
        else
        {
            // Nailed or destroyed arrows have their velocity zeroed and all motion frozen.
            _rigidbody2D.velocity = Vector2.zero;
            _rigidbody2D.constraints = RigidbodyConstraints2D.FreezeAll;
        }

        if (trueVision)
        {
            // Feeds the arrow's position to its claimed shader mask slot every physics step.
            if (_trueVisionMaskIndex == 1) scrMaterialArrowTrueVision.maskPosition1 = _rigidbody2D.position;
            else if (_trueVisionMaskIndex == 2) scrMaterialArrowTrueVision.maskPosition2 = _rigidbody2D.position;
            else if (_trueVisionMaskIndex == 3) scrMaterialArrowTrueVision.maskPosition3 = _rigidbody2D.position;
        }

        // Runs whether the arrow is flying or nailed, so the teleport check follows it throughout.
        CheckTeleportJoint();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        Collide(other.gameObject);
    }

    private void OnCollisionEnter2D(Collision2D collision2D)
    {
        Collide(collision2D.gameObject);
    }

    /// <summary>
    /// Tagged objects and the Light layer are passed through, while enemy, flying, fixed and Dark
    /// layers destroy the arrow at once. Anything else nails it: the collider is switched off and
    /// the lifetime restarts as lifeTimeNailed. The exception is static ground with a Light
    /// collider overlapping the King-sized box at the teleport body, where the arrow is destroyed
    /// instead. Impact feedbacks play in every case past the first two returns, including the enemy
    /// hit.
    /// </summary>
    private void Collide(GameObject other)
    {
        if (other.CompareTag("NoArrowCollision") || other.CompareTag("NoCrystalArrowCollision")) return;

        // One-bit mask of the hit object's layer: layer 9 gives 512, which is then tested against
        // the GetMask results.
        var hitLayer = 1 << other.layer;
        if ((hitLayer & LayerMask.GetMask("Light")) != 0) return;
        if ((hitLayer & LayerMask.GetMask("Enemies", "FlyingEnemies", "FixedEnemies", "Dark")) != 0)
        {
            CancelInvoke(nameof(DestroyObject));
            DestroyObject();
        }
        else
        {
            _isNailed = true;
            NailedOn = other;
            _boxCollider2D.enabled = false;

            if ((hitLayer & LayerMask.GetMask("MovingPlatforms", "MovingOneWayPlatforms")) != 0)
            {
                // The teleport body leaves the arrow's hierarchy, keeping its world position,
                // before the arrow is parented to the platform so it moves with it.
                _tpJoint.transform.SetParent(null, true);
                transform.SetParent(other.transform, true);
                _movingPlatformNailed = other.GetComponentInParent<MovingPlatform>();

                CancelInvoke(nameof(DestroyObject));
                Invoke(nameof(DestroyObject), lifeTimeNailed);
            }
            else
            {
                var count = Physics2D.OverlapBoxNonAlloc(tpRigidbody2D.position + _kingOffset, _kingSize, tpRigidbody2D.rotation, _tpOverlapColliders, LayerMask.GetMask("Light"));
                // Colliders with either ignore tag do not count as blocking light.
                count = _tpOverlapColliders.Take(count).Count(c => !c.CompareTag("NoArrowCollision") && !c.CompareTag("NoCrystalArrowCollision"));
                if (count > 0)
                {
                    DestroyObject();
                }
                else
                {
                    CancelInvoke(nameof(DestroyObject));
                    Invoke(nameof(DestroyObject), lifeTimeNailed);
                }
            }
        }

        if (trueVision)
        {
            trueVisionImpactFeedbacks?.PlayFeedbacks();
        }
        else
        {
            impactFeedbacks?.PlayFeedbacks();
        }
    }

    /// <summary>
    /// Takes the first indicator whose animator is not yet isActive. With all three taken the arrow
    /// gets none, and CalculateIndicatorAngle and DestroyObject then skip indicator work.
    /// </summary>
    private void ActivateIndicator()
    {
        if (_indicatorArrow1 && !_indicatorArrow1.GetBool(IsActive))
        {
            _indicatorActive = _indicator1;
            _indicatorAnimatorActive = _indicatorArrow1;
        }
        else if (_indicatorArrow2 && !_indicatorArrow2.GetBool(IsActive))
        {
            _indicatorActive = _indicator2;
            _indicatorAnimatorActive = _indicatorArrow2;
        }
        else if (_indicatorArrow3 && !_indicatorArrow3.GetBool(IsActive))
        {
            _indicatorActive = _indicator3;
            _indicatorAnimatorActive = _indicatorArrow3;
        }
        else _indicatorAnimatorActive = null;
    }

    /// <summary>
    /// Picks the nearest gravity point whose DistanceOfEffect reaches the arrow and points toward
    /// it, or straight down when none does. The rotation is the signed angle from down to that
    /// direction: a point directly above gives 180 degrees, one to the right gives 90.
    /// </summary>
    private void CheckGravity()
    {
        _gravityDirection = _gravityPoints
            .Where(gp => Vector3.Distance(gp.transform.position, transform.position) <= gp.DistanceOfEffect)
            .Select(gp => (gp.transform.position - transform.position))
            .OrderBy(dir => dir.magnitude)
            .DefaultIfEmpty(Vector3.down)
            .FirstOrDefault().normalized;
        _gravityRotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.down, _gravityDirection), Vector3.forward);
    }

    /// <summary>
    /// Turns the teleport body to the local gravity. If it is within tpMaxOffset of the arrow, a
    /// King-sized box at its position plus the King's collider offset is tested against every layer
    /// its own layer collides with. No overlap apart from NoArrowCollision objects makes the spot
    /// the teleport destination and reports it. Otherwise teleporting is off, and a body that is
    /// too far away is snapped back onto the arrow.
    /// </summary>
    private void CheckTeleportJoint()
    {
        CheckGravity();
        tpRigidbody2D.transform.rotation = Quaternion.AngleAxis(_gravityRotation.eulerAngles.z, Vector3.forward);
        tpRigidbody2D.rotation = _gravityRotation.eulerAngles.z;

        if (Vector2.Distance(_rigidbody2D.position, tpRigidbody2D.position) <= tpMaxOffset)
        {
            var count = Physics2D.OverlapBoxNonAlloc(tpRigidbody2D.position + _kingOffset, _kingSize, tpRigidbody2D.rotation, _tpOverlapColliders,
                Physics2D.GetLayerCollisionMask(tpRigidbody2D.gameObject.layer));
            count = _tpOverlapColliders.Take(count).Count(c => !c.CompareTag("NoArrowCollision"));
            if (count <= 0)
            {
                _teleportDestination = tpRigidbody2D.transform.position;
                if (_movingPlatformNailed != null)
                {
                    // On a moving platform, the destination is moved on by CurrentSpeed times the
                    // step time; inside FixedUpdate, Time.deltaTime is the fixed step.
                    _teleportDestination += _movingPlatformNailed.CurrentSpeed * Time.deltaTime;
                }
                OnUpdateTeleportPosition?.Invoke(_teleportDestination);
                _canTeleport = true;
            }
            else
            {
                _canTeleport = false;
            }
        }
        else
        {
            _canTeleport = false;
            tpRigidbody2D.position = _rigidbody2D.position;
        }
    }

    private void CalculateIndicatorAngle()
    {
        if (_indicatorAnimatorActive == null) return;
        
        _indicatorAnimatorActive.SetBool(IsActive, true);
        _indicatorAnimatorActive.SetBool(Teleport, _canTeleport);
        _distanceToArrow = Vector3.Distance(KingVariables._bowController.transform.position, transform.position);
        // The indicator points from the King toward the arrow, while the status below uses the
        // distance from the bow.
        _angleIndicator = transform.position - _player.transform.position;
        _rotationIndicatorZ = Mathf.Atan2(_angleIndicator.y, _angleIndicator.x) * Mathf.Rad2Deg;
        _indicatorActive.transform.rotation = Quaternion.AngleAxis(_rotationIndicatorZ, Vector3.forward);
        // Distance from the bow picks the status: 10 units gives 1, 20 gives 2, 40 gives 3.
        if (_distanceToArrow <= 18.7083f)
        {
            _indicatorAnimatorActive.SetInteger(Status, 1);
        }
        else if (_distanceToArrow <= 31.6228f)
        {
            _indicatorAnimatorActive.SetInteger(Status, 2);
        }
        else
        {
            _indicatorAnimatorActive.SetInteger(Status, 3);
        }

        // Counted from the shot, not from the nail: with lifeTimeNailed 5, the warning shows 4
        // seconds after shooting.
        if (Time.time - _shootTime > lifeTimeNailed - 1f)
        {
            _indicatorAnimatorActive.SetBool(TimeClose, true);
        }
    }

    public void DestroyObject()
    {
        // Makes every later call do nothing, which the call from OnDestroy relies on after a
        // Destroy from here.
        if (_isDestroyed) return;
        
        _isDestroyed = true;
        
        if (_indicatorAnimatorActive != null)
        {
            // Status 4 with isActive false frees the indicator for the next arrow.
            _indicatorAnimatorActive.SetInteger(Status, 4);
            _indicatorAnimatorActive.SetBool(TimeClose, false);
            _indicatorAnimatorActive.SetBool(IsActive, false);
            _indicatorAnimatorActive.SetBool(Teleport, true);
        }

        if (trueVision)
        {
            // Starts the fade and frees the mask slot at once, so a new arrow can claim it while
            // the fade runs.
            CloseTrueVisionMask();
            trueVisionDestroyFeedbacks?.PlayFeedbacks();
        }
        else
        {
            destroyFeedbacks?.PlayFeedbacks();
        }
        
        _materialMaskUpdater?.DestroyObject();
        
        // The teleport body may have been unparented in Collide, so it is destroyed on its own.
        Destroy(_tpJoint.gameObject);
        Destroy(gameObject);
    }

    /// <summary>
    /// Same indicator reset as DestroyObject but with status 0, and the arrow is left alive.
    /// </summary>
    public void HideIndicatorInstant()
    {
        if (_indicatorAnimatorActive != null)
        {
            _indicatorAnimatorActive.SetInteger(Status, 0);
            _indicatorAnimatorActive.SetBool(TimeClose, false);
            _indicatorAnimatorActive.SetBool(IsActive, false);
            _indicatorAnimatorActive.SetBool(Teleport, true);
        }
    }

    /// <summary>
    /// Claims the first free static slot of three; with none free, the index stays 0. Killing the
    /// slot's tween with completion first ends any fade left by a previous arrow and runs its
    /// OnComplete. Only then does the mask open from 0.01 to 1.
    /// </summary>
    private void OpenTrueVisionMask()
    {
        if (scrMaterialArrowTrueVision.arrow1 == null)
        {
            _trueVisionMaskIndex = 1;
            scrMaterialArrowTrueVision.arrow1 = this;
            DOTween.Kill("TrueVisionMask1", true);
            DOVirtual.Float(0.01f, 1, trueVisionOpenDuration, value => scrMaterialArrowTrueVision.maskStatus1 = value).SetId("TrueVisionMask1");
        }
        else if (scrMaterialArrowTrueVision.arrow2 == null)
        {
            _trueVisionMaskIndex = 2;
            scrMaterialArrowTrueVision.arrow2 = this;
            DOTween.Kill("TrueVisionMask2", true);
            DOVirtual.Float(0.01f, 1, trueVisionOpenDuration, value => scrMaterialArrowTrueVision.maskStatus2 = value).SetId("TrueVisionMask2");
        }
        else if (scrMaterialArrowTrueVision.arrow3 == null)
        {
            _trueVisionMaskIndex = 3;
            scrMaterialArrowTrueVision.arrow3 = this;
            DOTween.Kill("TrueVisionMask3", true);
            DOVirtual.Float(0.01f, 1, trueVisionOpenDuration, value => scrMaterialArrowTrueVision.maskStatus3 = value).SetId("TrueVisionMask3");
        }
    }

    private void CloseTrueVisionMask()
    {
        if (_trueVisionMaskIndex == 1)
        {
            // The slot's position is parked at negative infinity only once the fade ends.
            DOVirtual.Float(1, 0.01f, trueVisionCloseDuration, value => scrMaterialArrowTrueVision.maskStatus1 = value).SetId("TrueVisionMask1")
                .OnComplete(() =>
                {
                    scrMaterialArrowTrueVision.maskPosition1 = Vector3.negativeInfinity;
                });
            scrMaterialArrowTrueVision.arrow1 = null;
        }
        else if (_trueVisionMaskIndex == 2)
        {
            DOVirtual.Float(1, 0.01f, trueVisionCloseDuration, value => scrMaterialArrowTrueVision.maskStatus2 = value).SetId("TrueVisionMask2")
                .OnComplete(() =>
                {
                    scrMaterialArrowTrueVision.maskPosition2 = Vector3.negativeInfinity;
                });
            scrMaterialArrowTrueVision.arrow2 = null;
        }
        else if (_trueVisionMaskIndex == 3)
        {
            DOVirtual.Float(1, 0.01f, trueVisionCloseDuration, value => scrMaterialArrowTrueVision.maskStatus3 = value).SetId("TrueVisionMask3")
                .OnComplete(() =>
                {
                    scrMaterialArrowTrueVision.maskPosition3 = Vector3.negativeInfinity;
                });
            scrMaterialArrowTrueVision.arrow3 = null;
        }
    }

    /// <summary>
    /// Removes the arrow from the shared list and also reaches DestroyObject when the object is
    /// destroyed some other way. If DestroyObject already ran, this call returns at once.
    /// </summary>
    private void OnDestroy()
    {
        CrystalArrows.Remove(this);
        DestroyObject();
    }

    private void OnDrawGizmos()
    {
        // Shows the King-sized test box without its rotation.
        Gizmos.DrawWireCube(tpRigidbody2D.position + _kingOffset, _kingSize);
    }
}
