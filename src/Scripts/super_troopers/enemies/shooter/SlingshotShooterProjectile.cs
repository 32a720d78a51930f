/*
 * Moves a projectile in a straight line at speed along its local right, pointed at Target when one
 * is set. With a positive divideTime it splits into three copies fanned at +30, 0 and -30 degrees
 * that do not split again; otherwise it times out after destroyTime. Contact with layer 8 or 18
 * ends it early.
 */
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

public class SlingshotShooterProjectile : MonoBehaviour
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

    private FeedbacksUtils _feedbacksUtils;

    private Vector3 _target;

    #endregion

    public float DivideTime
    {
        get => divideTime;
        set => divideTime = value;
    }

    public Vector3 Target
    {
        get => _target;
        set => _target = value;
    }

    private void Awake()
    {
        _feedbacksUtils = GetComponent<FeedbacksUtils>();
    }

    private void Start()
    {
        // A target at exactly the origin counts as unset and leaves the spawn rotation. Divide
        // never copies _target to its clones, so they keep their fanned heading.
        if (_target != default)
        {
            transform.right = (_target - transform.position).normalized;
        }

        if (divideTime > 0)
        {
            Invoke(nameof(Divide), divideTime);
        }
        else
        {
            Invoke(nameof(DestroyObject), destroyTime);
        }
    }

    private void Update()
    {
        // Moves by transform rather than physics, so speed is in units per second: speed 8 at 60
        // fps advances about 0.133 per frame.
        transform.position += Time.deltaTime * speed * transform.right;
    }

    private void Divide()
    {
        if (divideFeedbacks != null)
        {
            divideFeedbacks.PlayFeedbacks();
        }

        SlingshotShooterProjectile projectileToRight = Instantiate(this, transform.position,
            transform.rotation * Quaternion.AngleAxis(30, Vector3.forward));
        // Zeroing the copied divideTime makes each copy arm the timeout instead of splitting
        // again.
        projectileToRight.DivideTime = 0;

        SlingshotShooterProjectile projectile = Instantiate(this, transform.position, transform.rotation);
        projectile.DivideTime = 0;

        SlingshotShooterProjectile projectileToLeft = Instantiate(this, transform.position,
            transform.rotation * Quaternion.AngleAxis(-30, Vector3.forward));
        projectileToLeft.DivideTime = 0;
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
        // Only the pending split is cancelled here, and the object is destroyed 2 s later.
        CancelInvoke(nameof(Divide));
        _feedbacksUtils.DeactivateItems();
        Destroy(gameObject, 2);
    }
}
