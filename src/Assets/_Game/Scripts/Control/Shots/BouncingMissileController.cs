/*
 * Drives a 2D projectile that moves itself each physics step, can steer toward a target, bounce
 * off chosen layers, explode on others, split into clones, and time out. Start reads the
 * serialized settings and schedules the timed LifeOver, EnableImpact and Divide calls, then starts
 * the FindTarget coroutine, which feeds _foundTarget to the steering code in FixedUpdate.
 * Collisions route to Bounce or Impact. All end paths (Impact variants, LifeOver) set _exploded so
 * only the first one runs, then go through DestroyObject, which plays a destroy feedback, hands
 * the object back to its pool or destroys it. When pooled, PoolGet and PoolRelease re-arm and park
 * the object between uses.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;
using NaughtyAttributes;
using System.Linq;
using UnityEngine.Pool;
using DG.Tweening;
using Unity.Mathematics;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(Collider2D))]
public class BouncingMissileController : MonoBehaviour
{
    /// <summary>
    /// Units per second; FixedUpdate multiplies it by the fixed step, and BounceSpeed overwrites it
    /// temporarily after each bounce.
    /// </summary>
    [SerializeField, MinValue(0)]
    private float speed = 0f;
    public float Speed
    {
        get => this.speed;
        set => this.speed = value;
    }

    /// <summary>
    /// Seconds until LifeOver runs; zero or less means the missile never times out on its own.
    /// </summary>
    [SerializeField]
    private float timeAlive = 0f;
    public float TimeAlive
    {
        get => this.timeAlive;
        // Cancels any pending LifeOver before rescheduling, so setting this restarts the countdown
        // rather than adding a second one; PoolGet relies on this to re-arm the timer.
        set
        {
            this.timeAlive = value;
            this.CancelInvoke("LifeOver");
            if (this.timeAlive > 0)
            {
                this.Invoke("LifeOver", this.timeAlive);
            }
        }
    }

    [SerializeField]
    private bool destroyInFeedbacks = false;

    [Header("Chasing Target")]

    [SerializeField]
    protected bool canChaseTarget = false;
    public bool CanChaseTarget
    {
        get => this.canChaseTarget;
        set => this.canChaseTarget = value;
    }

    [SerializeField, MinValue(0.001f), ShowIf("canChaseTarget")]
    private float rotationSpeed = 0f;
    public float RotationSpeed
    {
        get => this.rotationSpeed;
        set => this.rotationSpeed = value;
    }
    /// <summary>
    /// Extra turn rate per unit of distance to the target, added to rotationSpeed; for example
    /// rotationSpeed 90, distance 5 and multiplier 2 give 100 degrees per second, about 2 degrees
    /// per 0.02 s step.
    /// </summary>
    [SerializeField, ShowIf("canChaseTarget")]
    private float rotationDistanceMultiplier;

    /// <summary>
    /// Purely visual: Update turns this transform to face the move direction, while movement itself
    /// never reads rotation.
    /// </summary>
    [SerializeField, ShowIf("canChaseTarget")]
    private Transform rotateBody;
    public Transform RotateBody
    {
        get => this.rotateBody;
        set => this.rotateBody = value;
    }

    [Header("Bouncing")]

    [SerializeField]
    private bool canBounce = false;
    public bool CanBounce
    {
        get => this.canBounce;
        set => this.canBounce = value;
    }

    /// <summary>
    /// Negative means unlimited bounces; otherwise the hit that brings the count up to the limit
    /// becomes an impact instead of a bounce.
    /// </summary>
    [SerializeField, ShowIf("canBounce")]
    private int bounceCountLimit = 1;
    public int BounceCountLimit
    {
        get => this.bounceCountLimit;
        set => this.bounceCountLimit = value;
    }

    [SerializeField, ShowIf("canBounce")]
    private LayerMask bounceLayers;
    public LayerMask BounceLayers
    {
        get => this.bounceLayers;
        set => this.bounceLayers = value;
    }
    /// <summary>
    /// Seconds over which speed eases from the boosted or damped bounce speed back to the initial
    /// speed.
    /// </summary>
    [SerializeField, ShowIf("canBounce")]
    private float bounceRecoverVelocityDuration;
    [SerializeField, ShowIf("canBounce")]
    private float bounceVelocityMultiplier = 1f;

    [Header("Impacting")]

    [SerializeField]
    private bool canImpact = false;
    public bool CanImpact
    {
        get => this.canImpact;
        set => this.canImpact = value;
    }

    /// <summary>
    /// Seconds after Start during which canImpact is held off; see EnableImpact and
    /// OnCollisionStay2D.
    /// </summary>
    [SerializeField, ShowIf("canImpact")]
    private float canImpactDelay = 0f;

    [SerializeField, ShowIf("canImpact")]
    private LayerMask impactLayers;
    public LayerMask ImpactLayers
    {
        get => this.impactLayers;
        set => this.impactLayers = value;
    }

    /// <summary>
    /// When set, the collision overload of Impact returns early and the missile keeps flying
    /// through impact layers.
    /// </summary>
    [SerializeField, ShowIf("canImpact")]
    protected bool continueWhenImpact = false;

    [Header("Targeting")]

    [SerializeField]
    private bool canFindTarget = false;

    [SerializeField, MinValue(0.001f), ShowIf("canFindTarget")]
    private float findTargetRadius;
    public float FindTargetRadius
    {
        get => this.findTargetRadius;
        set => this.findTargetRadius = value;
    }

    /// <summary>
    /// Read once when FindTarget starts, so changing it later does not affect an already running
    /// search loop.
    /// </summary>
    [SerializeField, MinValue(0), ShowIf("canFindTarget")]
    private float findTargetLoopTime;
    public float FindTargetLoopTime
    {
        get => this.findTargetLoopTime;
        set => this.findTargetLoopTime = value;
    }

    [SerializeField, ShowIf("canFindTarget")]
    private LayerMask findTargetLayers;
    public LayerMask FindTargetLayers
    {
        get => this.findTargetLayers;
        set => this.findTargetLayers = value;
    }

    private Transform _target;

    public Transform Target
    {
        get => this._target;
        set => this._target = value;
    }

    /// <summary>
    /// Nearest collider from the last successful search; it is kept when a later search finds
    /// nothing.
    /// </summary>
    private Collider2D _foundTarget;

    [Header("Dividing")]


    [SerializeField]
    private bool canDivide = false;
    public bool CanDivide
    {
        get => this.canDivide;
        set => this.canDivide = value;
    }

    [SerializeField, ShowIf("canDivide")]
    private float divideTime = 0f;
    public float DivideTime
    {
        get => this.divideTime;
        set => this.divideTime = value;
    }

    /// <summary>
    /// Remaining generations of splitting; each clone gets one less, so 2 means children split once
    /// more and grandchildren do not.
    /// </summary>
    [SerializeField, ShowIf("canDivide")]
    private int divideAmount = 0;
    public int DivideAmount
    {
        get => this.divideAmount;
        set => this.divideAmount = value;
    }

    [SerializeField, ShowIf("canDivide")]
    private float divideAngle = 0f;
    public float DivideAngle
    {
        get => this.divideAngle;
        set => this.divideAngle = value;
    }

    /// <summary>
    /// Clones per split; an odd count adds one clone straight ahead, the rest are placed in
    /// mirrored pairs.
    /// </summary>
    [SerializeField, ShowIf("canDivide")]
    private int projectilesAmount;
    public int ProjectilesAmount
    {
        get => this.projectilesAmount;
        set => this.projectilesAmount = value;
    }
    [SerializeField, ShowIf("canDivide"), Range(0.1f, 1f)]
    private float projectilesScalePercent = 1f;
    public float ProjectilesScalePercent
    {
        get => this.projectilesScalePercent;
        set => this.projectilesScalePercent = value;
    }

    [SerializeField, ShowIf("canDivide")]
    private BouncingMissileController clonePrefab;
    public BouncingMissileController ClonePrefab
    {
        get => this.clonePrefab;
        set => this.clonePrefab = value;
    }

    [SerializeField, ShowIf("canDivide")]
    private bool canReduceVolume = false;
    [SerializeField, ShowIf("canReduceVolume")]
    private float factorReduceVolume = 1f;

    private Coroutine _bounceSpeedCoroutine;
    private Coroutine _findTargetCoroutine;

    /// <summary>
    /// A zero vector here makes Start fall back to the transform's right axis, so a spawner can
    /// preset the direction before Start.
    /// </summary>
    private Vector2 _moveDirection = Vector2.zero;
    public Vector2 MoveDirection {
        get => this._moveDirection;
        set => this._moveDirection = value.normalized;
    }

    /// <summary>
    /// False only while impacts are delayed; lets OnCollisionStay2D fire one impact for a contact
    /// that began during the delay.
    /// </summary>
    private bool _delayedImpactEnabled = false;

    /// <summary>
    /// Shared guard for every end path: once true, movement stops and further impacts, timeouts and
    /// splits are ignored.
    /// </summary>
    private bool _exploded = false;
    public bool Exploded
    {
        get => this._exploded;
        set => this._exploded = value;
    }


    /// <summary>
    /// Set by Start when the pierce perk applies; makes impacts skip the enemy layers.
    /// </summary>
    [HideInInspector]
    public bool _goThroughEnemies = false;

    /// <summary>
    /// Counts bounces since spawn; nothing in this class resets it, including PoolGet.
    /// </summary>
    private int _bounceCount = 0;
    public int BounceCount {
        get => this._bounceCount;
        set => this._bounceCount = value;
    }
    /// <summary>
    /// Captured in Start as the cruising speed that BounceSpeed returns to.
    /// </summary>
    private float _initialSpeed = 0f;

    [Header("Feedbacks")]

    [SerializeField]
    private  MMFeedbacks startFlightFeedbacks;
    [SerializeField, ShowIf("canDivide")]
    private MMFeedbacks lastStartFlightFeedbacks;
    [SerializeField]
    private MMFeedbacks lifeOverFeedbacks;
    [SerializeField]
    private bool bounceFeedbacksInPoint = false;
    [SerializeField]
    private MMFeedbacks bounceFeedbacks;
    [SerializeField]
    private bool impactFeedbacksInPoint = false;
    [SerializeField]
    private MMFeedbacks impactFeedbacks;
    [SerializeField]
    private MMFeedbacks newTargetFeedbacks;
    [SerializeField]
    private MMFeedbacks divideFeedbacks;
    [SerializeField]
    private MMFeedbacks destroyFeedbacks;
    [SerializeField]
    private MMFeedbacks poolCrateFeedbacks;
    [SerializeField]
    private MMFeedbacks poolGetFeedbacks;
    [SerializeField]
    private MMFeedbacks poolReleaseFeedbacks;

    protected ObjectPool<BouncingMissileController> _pool;
    public ObjectPool<BouncingMissileController> Pool
    {
        get => this._pool;
        set => this._pool = value;
    }

    /// <summary>
    /// Builds a fresh list on each read; entries may be null when a feedback slot is unassigned,
    /// which ReduceVolume skips.
    /// </summary>
    private System.Collections.Generic.List<MMFeedbacks> ReduceListMemberFeedbacks
    {
        get
        {
            var trad = new System.Collections.Generic.List<MMFeedbacks>();
            trad.Add(startFlightFeedbacks);
            trad.Add(lifeOverFeedbacks);
            trad.Add(bounceFeedbacks);
            trad.Add(impactFeedbacks);
            trad.Add(newTargetFeedbacks);
            trad.Add(divideFeedbacks);
            trad.Add(destroyFeedbacks);
            return trad;
        }
    }

    protected Rigidbody2D _rigidbody2D;
    public Rigidbody2D Rigidbody2D => this._rigidbody2D;
    protected Collider2D _collider2D;
    public Collider2D Collider2D => this._collider2D;

    protected virtual void Awake()
    {
        this._rigidbody2D = GetComponent<Rigidbody2D>();
        this._collider2D = GetComponent<Collider2D>();
    }

    protected virtual void Start()
    {
        // Perks
        if (gameObject.layer == LayerMask.NameToLayer("PlayerProjectiles"))
        {
            // Pierce only applies to projectiles on the player projectile layer, checked once at
            // Start.
            if (KingPerks.Perks[KingPerks.PerkId.PierceArrow].Acquired)
            {
                _goThroughEnemies = true;
            }
        }

        if (this._moveDirection == Vector2.zero)
        {
            this._moveDirection = transform.right;
        }
        this._initialSpeed = this.speed;

        if (this.timeAlive > 0)
        {
            // Schedules directly on the field instead of through TimeAlive, since no earlier
            // invoke exists yet.
            this.Invoke("LifeOver", this.timeAlive);
        }

        // Impact is switched off and re-enabled by a delayed call, with _delayedImpactEnabled left
        // false until then.
        if (this.canImpact && this.canImpactDelay > 0)
        {
            this.canImpact = false;
            this.Invoke("EnableImpact", this.canImpactDelay);
        }
        else
        {
            this._delayedImpactEnabled = true;
        }

        // The Divide call is only scheduled while generations remain; a clone of the last
        // generation (divideAmount 0) plays the last-flight feedback instead of the normal one.
        if (this.canDivide && this.divideAmount > 0)
        {
            this.Invoke("Divide", this.divideTime);
        }
        else if (this.canDivide && this.divideAmount == 0 && this.lastStartFlightFeedbacks)
        {
            this.lastStartFlightFeedbacks?.Initialization();
            this.lastStartFlightFeedbacks?.PlayFeedbacks();
        }
        else
        {
            this.startFlightFeedbacks?.PlayFeedbacks();
        }

        // Guard avoids a second search loop if PoolGet already started one before Start ran.
        if (this._findTargetCoroutine == null)
        {
            this._findTargetCoroutine = StartCoroutine(FindTarget());
        }
    }

    protected void Update()
    {
        if (rotateBody != null)
        {
            rotateBody.transform.rotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, this._moveDirection), Vector3.forward);
        }
    }

    protected virtual void FixedUpdate()
    {
        if (this._exploded)
        {
            return;
        }

        // Moves by writing the body position each fixed step rather than using velocity; for
        // example speed 10 at a 0.02 s step moves 0.2 units.
        this._rigidbody2D.position += this._moveDirection * (this.speed * Time.fixedDeltaTime);


        if (this.canChaseTarget)
        {
            // An explicitly assigned Target takes priority over the collider found by the search.
            if (this._target != null || this._foundTarget != null)
            {
                Vector3 diff = (Vector2)((this._target != null) ? this._target.position : this._foundTarget.bounds.center) - this._rigidbody2D.position;
                Quaternion currentRotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, this._moveDirection), Vector3.forward);
                Quaternion targetRotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, diff), Vector3.forward);
                float multiplier = diff.magnitude * this.rotationDistanceMultiplier;
                // Turns the current heading toward the target by at most the computed degrees this
                // step, then rebuilds a unit direction from that rotation.
                this._moveDirection = Quaternion.RotateTowards(currentRotation, targetRotation, (this.rotationSpeed + multiplier) * Time.fixedDeltaTime) * Vector2.right;
            }
        }
    }

    protected void OnCollisionStay2D(Collision2D other)
    {
        // When EnableImpact turns impacts on while the missile is already touching something, no
        // new enter event arrives, so this replays the enter logic once.
        if (this.canImpact && !this._delayedImpactEnabled)
        {
            OnCollisionEnter2D(other);
            this._delayedImpactEnabled = true;
        }
    }

    protected virtual void OnCollisionEnter2D(Collision2D collision)
    {
        // Bounce layers are checked first, so a layer in both masks bounces until the limit is
        // reached.
        if (this.canBounce && bounceLayers.Match(collision.gameObject))
        {
            // Pre-increment: with limit 3 the first two hits bounce and the third impacts; with
            // limit 1 the first hit impacts.
            if (this.bounceCountLimit < 0 || ++this._bounceCount < this.bounceCountLimit)
            {
                Bounce(collision);
            }
            else
            {
                Impact(collision);
            }
        }
        else if (this.canImpact && impactLayers.Match(collision.gameObject))
        {
            // With pierce active, enemy and flying enemy layers are ignored here, while other
            // impact layers still explode the missile.
            if (!_goThroughEnemies || (collision.gameObject.layer != LayerMask.NameToLayer("Enemies") && collision.gameObject.layer != LayerMask.NameToLayer("FlyingEnemies")))
                Impact(collision);
        }
    }

    protected virtual void OnTriggerEnter2D(Collider2D other)
    {

    }

    private void EnableImpact()
    {
        this.canImpact = true;
    }

    protected virtual IEnumerator FindTarget()
    {
        // These wait objects are built once and reused each loop pass to avoid allocating per
        // iteration.
        WaitUntil waitUntilCanFindTarget = new WaitUntil(() => this.canFindTarget);
        WaitForSeconds waitForSecondsLoop = new WaitForSeconds(this.findTargetLoopTime);
        WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

        // Only the first 10 overlapping colliders are considered each search.
        Collider2D[] results = new Collider2D[10];
        while (this.isActiveAndEnabled)
        {
            // Pauses without exiting while target finding is off, then waits for a physics step so
            // the body position is current.
            yield return waitUntilCanFindTarget;
            yield return waitForFixedUpdate;

            int count = Physics2D.OverlapCircleNonAlloc(_rigidbody2D.position, this.findTargetRadius, results, this.findTargetLayers);
            if (count > 0)
            {
                // Picks the closest result by bounds center; the feedback only plays when the
                // chosen collider differs from the previous one.
                var trad = results.Take(count).OrderBy(enemy => Vector2.Distance(enemy.bounds.center, this.transform.position)).First();
                if (this.newTargetFeedbacks != null && this._foundTarget != trad)
                    this.newTargetFeedbacks.PlayFeedbacks();
                this._foundTarget = trad;
            }

            yield return waitForSecondsLoop;
        }
    }

    protected virtual void Bounce(Collision2D collision)
    {
        // Averages the angles of all contact normals to get one surface normal; the reflection
        // keeps the angle between the reversed heading and the normal but mirrors it to the other
        // side. Example: heading at 45 degrees against a normal at 180 leaves at 135.
        float normalAngle = collision.contacts.Average(cp => Vector2.SignedAngle(Vector2.right, cp.normal));
        float differenceAngle = Vector2.SignedAngle(Quaternion.AngleAxis(normalAngle, Vector3.forward) * Vector2.right, -this._moveDirection);
        Quaternion rotation = Quaternion.AngleAxis(normalAngle - differenceAngle, Vector3.forward);

        this._moveDirection = rotation * Vector3.right;

        // Restarting the speed curve on every bounce keeps one coroutine in control of speed.
        if (_bounceSpeedCoroutine != null)
        {
            StopCoroutine(_bounceSpeedCoroutine);
        }
        _bounceSpeedCoroutine = StartCoroutine(BounceSpeed());

        if (this.bounceFeedbacksInPoint)
        {
            var trad = (Vector3)GetCentroid(collision.contacts);
            trad.z = this.bounceFeedbacks.transform.position.z;
            this.bounceFeedbacks.transform.position = trad;
        }

        this.bounceFeedbacks?.PlayFeedbacks();
    }

    protected IEnumerator BounceSpeed()
    {
        // With initial speed 10 and multiplier 2, speed starts at 20 and eases back to 10; a zero
        // duration makes the step infinite, so the loop runs once and ends on the initial speed.
        var bounceSpeed = _initialSpeed * this.bounceVelocityMultiplier;
        for (float i = 0; i <= 1; i += Time.deltaTime / this.bounceRecoverVelocityDuration)
        {
            speed = math.lerp(bounceSpeed, _initialSpeed, i);
            yield return null;
        }
        // Sets the exact value because the loop stops before i reaches 1.
        speed = _initialSpeed;
    }

    /// <summary>
    /// Mean of the contact points; the array needs at least one point or the division is by zero.
    /// </summary>
    protected Vector2 GetCentroid(ContactPoint2D[] contactPoints)
    {
        Vector2 centroid = Vector2.zero;
        foreach (ContactPoint2D contactPoint in contactPoints)
        {
            centroid += contactPoint.point;
        }
        centroid /= contactPoints.Length;
        return centroid;
    }

    public virtual void Impact(Collision2D collision)
    {
        if (this._exploded)
        {
            return;
        }
        else if (this.continueWhenImpact)
        {
            return;
        }
        // The collider is disabled and speed zeroed at once so no further collisions or movement
        // happen before removal.
        this._exploded = true;
        this._collider2D.enabled = false;
        this.speed = 0f;

        this.lastStartFlightFeedbacks?.StopFeedbacks();
        this.startFlightFeedbacks?.StopFeedbacks();


        // Moves the impact feedback object to the contact centroid, keeping its own depth, before
        // playing it there.
        if (this.impactFeedbacks)
        {
            var trad = (Vector3)GetCentroid(collision.contacts);
            trad.z = this.impactFeedbacks.transform.position.z;
            impactFeedbacks.transform.position = trad;
            this.impactFeedbacks?.PlayFeedbacks(trad, 1);
        }
        else
        {
            this.impactFeedbacks?.PlayFeedbacks(this._rigidbody2D.position, 1);
        }

        this.DestroyObject();
    }

    /// <summary>
    /// Trigger-based counterpart without collision data, so the impact feedback plays at the body
    /// position.
    /// </summary>
    public virtual void ImpactOnTriggerWall()
    {
        if (this._exploded)
        {
            return;
        }
        this._exploded = true;
        this._collider2D.enabled = false;
        this.speed = 0f;

        this.lastStartFlightFeedbacks?.StopFeedbacks();
        this.startFlightFeedbacks?.StopFeedbacks();

        this.impactFeedbacks?.PlayFeedbacks(this._rigidbody2D.position, 1);

        this.DestroyObject();
    }

    /// <summary>
    /// Same shutdown as the other impacts but plays no impact feedback.
    /// </summary>
    public virtual void ImpactOnTriggerEnemy()
    {
        if (this._exploded)
        {
            return;
        }
        this._exploded = true;
        this._collider2D.enabled = false;
        this.speed = 0f;

        this.lastStartFlightFeedbacks?.StopFeedbacks();
        this.startFlightFeedbacks?.StopFeedbacks();

        this.DestroyObject();
    }

    public virtual void Impact()
    {
        if (this._exploded)
        {
            return;
        }
        this._exploded = true;
        this._collider2D.enabled = false;
        this.speed = 0f;

        this.lastStartFlightFeedbacks?.StopFeedbacks();
        this.startFlightFeedbacks?.StopFeedbacks();

        if (this.impactFeedbacks)
        {
            this.impactFeedbacks?.PlayFeedbacks();
        }
        else
        {
            this.impactFeedbacks?.PlayFeedbacks(this._rigidbody2D.position, 1);
        }

        this.DestroyObject();
    }

    /// <summary>
    /// Runs from the TimeAlive timer; plays the life-over feedback instead of the impact one.
    /// </summary>
    public virtual void LifeOver()
    {
        if (this._exploded)
        {
            return;
        }
        this._exploded = true;
        this._collider2D.enabled = false;
        this.speed = 0f;
        this.startFlightFeedbacks?.StopFeedbacks();
        this.lifeOverFeedbacks?.PlayFeedbacks();
        this.DestroyObject();
    }

    /// <summary>
    /// Scales volumes on the clone's feedbacks by the factor; only exact single and random audio
    /// feedback types are matched, not subclasses.
    /// </summary>
    private void ReduceVolume(BouncingMissileController missile)
    {
        if (this.canReduceVolume)
        {
            missile.ReduceListMemberFeedbacks.ForEach(
                memberFeedbacks =>
                {
                    if (memberFeedbacks)
                    {
                        memberFeedbacks.Feedbacks.ForEach(feedback =>
                        {
                            if (feedback.GetType().Equals(typeof(SingleAudioFeedback)))
                                ((SingleAudioFeedback)(feedback)).Volume *= factorReduceVolume;
                            else if (feedback.GetType().Equals(typeof(RandomAudioFeedback)))
                                ((RandomAudioFeedback)feedback).Volume *= factorReduceVolume;

                        });
                    }
                }
            );

        }
    }

    /// <summary>
    /// The parent is not removed here and keeps flying. Instantiate runs Awake immediately but
    /// Start only later, so direction and divideAmount written right after cloning are in place
    /// before the clone's Start schedules its own split.
    /// </summary>
    public virtual void Divide()
    {
        if (this._exploded)
        {
            return;
        }
        var trad = projectilesAmount;
        this.startFlightFeedbacks?.StopFeedbacks();
        // Example: 5 projectiles at 15 degrees give one straight clone plus pairs at plus and
        // minus 15 and 30; 4 give only the two pairs.
        if (projectilesAmount % 2 != 0)
        {
            trad--;
            var missile = Instantiate(clonePrefab, this.transform.position, Quaternion.identity);
            missile._moveDirection = this._moveDirection;
            missile.divideAmount = this.divideAmount - 1;
            // Scales the prefab's own scale, not the parent's, so sizes do not compound across
            // generations through this line.
            missile.transform.localScale *= projectilesScalePercent;
            this.ReduceVolume(missile);
        }
        for (int i = 1; i <= trad / 2; i++)
        {
            var missile = Instantiate(clonePrefab, this.transform.position, Quaternion.identity);
            missile._moveDirection = Quaternion.AngleAxis(this.divideAngle * i, Vector3.forward) * this._moveDirection;
            missile.divideAmount = this.divideAmount - 1;
            missile.transform.localScale *= projectilesScalePercent;
            this.ReduceVolume(missile);
            var missile2 = Instantiate(clonePrefab, this.transform.position, Quaternion.identity);
            missile2._moveDirection = Quaternion.AngleAxis(this.divideAngle * -i, Vector3.forward) * this._moveDirection;
            missile2.divideAmount = this.divideAmount - 1;
            missile2.transform.localScale *= projectilesScalePercent;
            this.ReduceVolume(missile2);
        }
        this.divideFeedbacks?.PlayFeedbacks();
    }

    public virtual void DestroyObject()
    {
        // Stops a pending split so a removed missile cannot spawn clones.
        this.CancelInvoke("Divide");
        // Three exits: the destroy feedback handles removal itself, else the pool takes the object
        // back, else it is destroyed.
        if (destroyInFeedbacks && this.destroyFeedbacks != null)
        {
            this.destroyFeedbacks.Play(true);
        }
        else if (_pool != null)
        {
            this.PoolDelayedRelease();
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    public virtual void PoolDelayedRelease()
    {
        StartCoroutine(this.PoolDelayedReleaseCoroutine());
    }

    /// <summary>
    /// Waits three frames before returning to the pool, giving feedbacks started this frame time to
    /// run first.
    /// </summary>
    protected virtual IEnumerator PoolDelayedReleaseCoroutine()
    {
        yield return null;
        yield return null;
        yield return null;
        this._pool.Release(this);
    }

    public virtual void PoolCreate(ObjectPool<BouncingMissileController> objectPool)
    {
        this._pool = objectPool;
        this.poolCrateFeedbacks.Play(true);
    }

    /// <summary>
    /// Re-arms a pooled missile: clears the exploded flag, unfreezes the body, re-enables every
    /// Behaviour, restarts the life timer through the TimeAlive setter and restarts the target
    /// search.
    /// </summary>
    public virtual void PoolGet()
    {
        this.Exploded = false;
        this.Rigidbody2D.constraints = RigidbodyConstraints2D.None;
        this.Collider2D.enabled = true;
        foreach (var behaviour in GetComponents<Behaviour>())
        {
            behaviour.enabled = true;
        }
        this.TimeAlive = timeAlive;
        if (this._findTargetCoroutine != null)
        {
            StopCoroutine(this._findTargetCoroutine);
        }
        this._findTargetCoroutine = StartCoroutine(FindTarget());
        this.poolGetFeedbacks.Play(true);
    }

    /// <summary>
    /// Parks the missile: freezing and disabling all Behaviours, including this one, stops Update,
    /// FixedUpdate and coroutine activity until PoolGet.
    /// </summary>
    public virtual void PoolRelease()
    {
        this.Speed = 0f;
        this.Exploded = false;
        this.Rigidbody2D.constraints = RigidbodyConstraints2D.FreezeAll;
        this.Collider2D.enabled = false;
        foreach (var behaviour in GetComponents<Behaviour>())
        {
            behaviour.enabled = false;
        }
        this.CancelInvoke("LifeOver");
        this.poolReleaseFeedbacks.Play(true);
    }

    /// <summary>
    /// Editor-only helper showing the search radius when the object is selected.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (!this.canFindTarget) return;

        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(this.transform.position, this.findTargetRadius);
    }
}
