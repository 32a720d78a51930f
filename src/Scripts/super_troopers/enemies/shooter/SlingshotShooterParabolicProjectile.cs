/*
 * Launches a rigidbody projectile along its own facing at the speed needed to arc through Target,
 * falling back to a fixed speed when no such speed exists. If divideTime is positive, it later
 * splits into three copies fanned at +30, 0 and -30 degrees, and these do not split again;
 * otherwise it times out after destroyTime. Contact with layer 8 or 18, a split or the timeout all
 * end in DestroyObject.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

public class SlingshotShooterParabolicProjectile : MonoBehaviour
{
    #region Serialized fields

    [SerializeField] private float speed;
    [SerializeField] private float divideTime;
    [SerializeField] private float destroyTime;

    [Header("Feedbacks")] 
    [SerializeField] private MMFeedbacks divideFeedbacks;
    [SerializeField] private MMFeedbacks impactFeedbacks;

    #endregion

    #region Private variables

    private Rigidbody2D _rigidbody2D;
    private FeedbacksUtils _feedbacksUtils;

    /// <summary>
    /// Private and not serialized, so Instantiate does not copy it; Divide sets it on each copy by
    /// hand.
    /// </summary>
    private Vector3 _target;

    #endregion

    public Vector3 Target
    {
        get => _target;
        set => _target = value;
    }

    private void Awake()
    {
        _rigidbody2D = GetComponent<Rigidbody2D>();
        _feedbacksUtils = GetComponent<FeedbacksUtils>();
    }

    private void Start()
    {
        // Exactly one timer is armed: either the split or the timeout.
        if (divideTime > 0)
        {
            Invoke(nameof(Divide), divideTime);
        }
        else
        {
            Invoke(nameof(DestroyObject), destroyTime);
        }

        // Launch speed comes from v² = 30·dx² / (dx·sin2θ − 2·dy·cos²θ), where θ is the z
        // rotation. Example: θ of 45°, dx of 3 and dy of 0 give 30·9/3 = 90, so a speed of about
        // 9.49.
        float velocity = Mathf.Sqrt(Mathf.Pow(_target.x - transform.position.x, 2) * 30 /
                                    ((_target.x - transform.position.x) *
                                     Mathf.Sin(2 * transform.rotation.eulerAngles.z * Mathf.Deg2Rad) -
                                     2 * (_target.y - transform.position.y) *
                                     Mathf.Pow(
                                         Mathf.Cos(transform.rotation.eulerAngles.z * Mathf.Deg2Rad), 2)));

        // A negative denominator means the target is unreachable at this angle and gives NaN; a
        // zero denominator gives infinity. Both cases use speed instead.
        if (float.IsNaN(velocity) || float.IsInfinity(velocity))
        {
            velocity = speed;
        }

        _rigidbody2D.velocity = velocity * transform.right;
    }

    private void Divide()
    {
        if (divideFeedbacks != null)
        {
            divideFeedbacks.PlayFeedbacks();
        }

        // Each copy's Start recomputes its launch speed from its own fanned rotation.
        SlingshotShooterParabolicProjectile projectileToRight = Instantiate(this, transform.position,
            transform.rotation * Quaternion.AngleAxis(30, Vector3.forward));
        projectileToRight._target = _target;
        // divideTime is serialized and would be copied as positive, so zeroing it makes the copy
        // arm the timeout instead of splitting again.
        projectileToRight.divideTime = 0;

        SlingshotShooterParabolicProjectile projectile = Instantiate(this, transform.position, transform.rotation);
        projectile._target = _target;
        projectile.divideTime = 0;

        SlingshotShooterParabolicProjectile projectileToLeft = Instantiate(this, transform.position,
            transform.rotation * Quaternion.AngleAxis(-30, Vector3.forward));
        projectileToLeft._target = _target;
        projectileToLeft.divideTime = 0;
        DestroyObject();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.layer.Equals(8) || other.gameObject.layer.Equals(18))
        {
            if (impactFeedbacks != null)
            {
                impactFeedbacks.PlayFeedbacks();
            }

            DestroyObject();
        }
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.layer.Equals(8) || other.gameObject.layer.Equals(18))
        {
            if (impactFeedbacks != null)
            {
                impactFeedbacks.PlayFeedbacks();
            }

            DestroyObject();
        }
    }

    private void DestroyObject()
    {
        // Cancelling all pending invokes stops a split or timeout from firing after impact. The
        // object lingers 2 s before it is destroyed.
        CancelInvoke();
        _feedbacksUtils.DeactivateItems();
        Destroy(gameObject, 2);
    }
}
