/*
 * Projectile that moves along its right axis at speed and, when a target is set, turns toward it
 * at a rate scaled by distance. It explodes on a CorgiController collision, on a trigger contact
 * the impact flags allow, after timeAlive, or in hard mode when within one unit of the king
 * horizontally. Explode runs once: it turns off colliders, swaps flight feedbacks for impact ones,
 * hides the flame and zeroes speed, which halts the movement and homing in Update. Other scripts
 * can change speed, target and impact flags through the properties.
 */
using MoreMountains.Feedbacks;
using MoreMountains.CorgiEngine;
using NaughtyAttributes;
using UnityEngine;

public class MissileController : MonoBehaviour
{
    [SerializeField]
    [MinValue(0)]
    private float speed;

    [SerializeField]
    [MinValue(0)]
    private float rotationSpeed;

    [SerializeField]
    [MinValue(0)]
    private float speedMultiplierDistance = 80;

    [SerializeField]
    private float timeAlive;

    [SerializeField]
    private Transform target;

    [SerializeField]
    private bool canImpact = true;

    [SerializeField]
    private bool canImpactEnemies;

    [Header("Feedbacks")] [SerializeField]
    private MMFeedbacks startFlightFeedbacks;

    [SerializeField]
    private MMFeedbacks impactFeedbacks;

    // Corgi
    private CorgiController _corgiController;

    // Layer masks
    private LayerMask _enemiesLayerMask;

    // Others
    protected bool _exploded;

    [SerializeField]
    private GameObject flameMotor;

    [SerializeField]
    private float animTime;

    [SerializeField]
    private bool maceWaveHardMode;

    // Getters y setters
    public float Speed
    {
        get => speed;
        set => speed = value;
    }

    public float RotationSpeed
    {
        get => rotationSpeed;
        set => rotationSpeed = value;
    }

    public Transform Target
    {
        get => target;
        set => target = value;
    }

    public bool CanImpact
    {
        get => canImpact;
        set => canImpact = value;
    }

    public bool CanImpactEnemies
    {
        get => canImpactEnemies;
        set => canImpactEnemies = value;
    }

    private void Awake()
    {
        _corgiController = GetComponent<CorgiController>();
        _enemiesLayerMask = LayerMask.GetMask("Enemies", "FlyingEnemies");
    }

    private void Start()
    {
        // A timeAlive of zero or less means no timed explosion.
        if (timeAlive > 0)
            Invoke(nameof(Explode), timeAlive);
        startFlightFeedbacks?.PlayFeedbacks();
    }

    private void Update()
    {
        if (speed > 0)
        {
            transform.position += transform.right * (speed * Time.deltaTime);
            if (target)
            {
                // With speedMultiplierDistance 80, a target 40 units away halves the turn rate and
                // one 160 away doubles it, so the missile turns hard from afar and gently up
                // close.
                var multiplier = Vector3.Distance(transform.position, target.position) / speedMultiplierDistance;

                var origRotation = transform.rotation;
                // Measures the angle from +x to the target around the z axis and builds the
                // rotation that points the missile's right axis at the target.
                var lookAtTarget =
                    Quaternion.AngleAxis(
                        Vector3.SignedAngle(Vector3.right, target.position - transform.position, Vector3.forward),
                        Vector3.forward);
                // RotateTowards caps each frame's turn at the given degrees and does not overshoot
                // the target rotation.
                transform.rotation =
                    Quaternion.RotateTowards(origRotation, lookAtTarget,
                        rotationSpeed * multiplier * Time.deltaTime);
            }
        }

        // The null check lets missiles without a CorgiController skip collision-based explosions.
        if (canImpact && _corgiController && _corgiController.State.HasCollisions)
        {
            Explode();
        }

        if (maceWaveHardMode && System.Math.Abs(transform.position.x - KingVariables._theKing.transform.position.x) < 1)
        {
            // This may be invoked on every frame in range; calls after the first explosion return
            // early on _exploded.
            Invoke(nameof(Explode), 0.05f);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // If is not allowed to impact enemies
        if (!canImpactEnemies && _enemiesLayerMask.Match(other)) return;

        // If is allowed to impact
        if (!canImpact) return;

        Explode();
    }


    /// <summary>
    /// Virtual, and _exploded is protected, so subclasses can extend the explosion while keeping
    /// its once-only guard.
    /// </summary>
    public virtual void Explode()
    {
        if (_exploded) return;
        // Colliders are disabled so no further trigger contacts register after the blast.
        GetComponent<Collider2D>().enabled = false;

        if (GetComponent<CircleCollider2D>())
        {
            GetComponent<CircleCollider2D>().enabled = false;
        }

        startFlightFeedbacks?.StopFeedbacks();
        impactFeedbacks?.PlayFeedbacks();

        _exploded = true;

        if (flameMotor)
        {
            flameMotor.SetActive(false);
        }

        // Zero speed also skips the homing branch in Update, freezing the missile where it
        // exploded.
        speed = 0;
    }
    
}
