/*
 * Reacts to physics contacts by working out, from the first contact normal, which side of this
 * object was hit. For that side it can play feedbacks, spawn a prefab and destroy itself after a
 * delay. Each side has its own enable flag, and its settings only appear in the Inspector when
 * that flag is on. Start gives an object with a Rigidbody2D one random impulse. A trigger entered
 * by the object named "The King" can play separate feedbacks and destroy this one.
 */
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class InstantiateOnCollision : MonoBehaviour
{
    [Header("Impulse at start (RigidBody2D is needed)")]
    [SerializeField]
    private bool applyImpulse = false;
    /// <summary>
    /// MinMaxSlider stores the chosen minimum in x and the maximum in y, and Start picks a random
    /// value between them.
    /// </summary>
    [MinMaxSlider(-100f, 100f)]
    [SerializeField]
    Vector2 impulseForceX;
    [MinMaxSlider(-100f, 100f)]
    [SerializeField]
    Vector2 impulseForceY;
    Vector2 impulseForce;

    [Header("On Left Collision")]
    [SerializeField]
    private bool leftCollisionEnable = false;
    [SerializeField, ShowIf(nameof(leftCollisionEnable))]
    private bool onLeftDestroy = false;
    [SerializeField, ShowIf(nameof(leftCollisionEnable))]
    private bool onleftDoFeedback = false;
    [SerializeField, ShowIf(EConditionOperator.And, nameof(leftCollisionEnable), nameof(onLeftDestroy))]
    private float onLeftDelay = 0;
    [SerializeField, ShowIf(nameof(leftCollisionEnable))]
    private Transform onLeftInstantiatePoint;
    [SerializeField, ShowIf(nameof(leftCollisionEnable))]
    private GameObject onLeftInstantiatePrefab;
    [SerializeField, ShowIf(nameof(leftCollisionEnable))]
    private MMFeedbacks onLeftFeedbacks;

    [Header("On Right Collision")]
    [SerializeField]
    private bool rightCollisionEnable = false;
    [SerializeField, ShowIf(nameof(rightCollisionEnable))]
    private bool onRightDestroy = false;
    [SerializeField, ShowIf(nameof(rightCollisionEnable))]
    private bool onRightDoFeedback = false;
    [SerializeField, ShowIf(EConditionOperator.And, nameof(rightCollisionEnable), nameof(onRightDestroy))]
    private float onRightDelay = 0;
    [SerializeField, ShowIf(nameof(rightCollisionEnable))]
    private Transform onRightInstantiatePoint;
    [SerializeField, ShowIf(nameof(rightCollisionEnable))]
    private GameObject onRightInstantiatePrefab;
    [SerializeField, ShowIf(nameof(rightCollisionEnable))]
    private MMFeedbacks onRightFeedbacks;

    [Header("On Top Collision")]
    [SerializeField]
    private bool topCollisionEnable = false;
    [SerializeField, ShowIf(nameof(topCollisionEnable))]
    private bool onTopDestroy = false;
    [SerializeField, ShowIf(nameof(topCollisionEnable))]
    private bool onTopDoFeedback = false;
    [SerializeField, ShowIf(EConditionOperator.And, nameof(topCollisionEnable), nameof(onTopDestroy))]
    private float onTopDelay = 0;
    [SerializeField, ShowIf(nameof(topCollisionEnable))]
    private Transform onTopInstantiatePoint;
    [SerializeField, ShowIf(nameof(topCollisionEnable))]
    private GameObject onTopInstantiatePrefab;
    [SerializeField, ShowIf(nameof(topCollisionEnable))]
    private MMFeedbacks onTopFeedbacks;

    [Header("On Bottom Collision")]
    [SerializeField]
    private bool bottomCollisionEnable = false;
    [SerializeField, ShowIf(nameof(bottomCollisionEnable))]
    private bool onBottomDestroy = false;
    [SerializeField, ShowIf(nameof(bottomCollisionEnable))]
    private bool onBottomDoFeedback = false;
    [SerializeField, ShowIf(EConditionOperator.And, nameof(bottomCollisionEnable), nameof(onBottomDestroy))]
    private float onBottomDelay = 0;
    [SerializeField, ShowIf(nameof(bottomCollisionEnable))]
    private Transform onBottomInstantiatePoint;
    [SerializeField, ShowIf(nameof(bottomCollisionEnable))]
    private GameObject onBottomInstantiatePrefab;
    [SerializeField, ShowIf(nameof(bottomCollisionEnable))]
    private MMFeedbacks onBottomFeedbacks;

    [SerializeField]
    private bool destroyOnKingCollision;
    
    
    [SerializeField]
    private bool feedbackOnKingCollision;

    [SerializeField]
    private MMFeedbacks onKingCollisionFeedbacks;

    void Start()
    {
        if (TryGetComponent<Rigidbody2D>(out Rigidbody2D rb))
        {
            // Each axis is drawn from its own range. For example, X in (-5,5) and Y in (10,20)
            // might give (2.3,14.1). AddRelativeForce applies it once, in local space, as an
            // instant impulse.
            impulseForce = new Vector2(Random.Range(impulseForceX.x, impulseForceX.y), Random.Range(impulseForceY.x, impulseForceY.y));
            rb.AddRelativeForce(impulseForce, ForceMode2D.Impulse);
        }
    }

    protected void OnTriggerEnter2D(Collider2D collider)
    {
        // The match is on the exact GameObject name. The destroy check sits inside this block, so
        // the object is destroyed only when feedbackOnKingCollision is also set.
        if (feedbackOnKingCollision && collider.gameObject.name == "The King")
        {
            onKingCollisionFeedbacks?.PlayFeedbacks();
            if (destroyOnKingCollision)
                Destroy(this.gameObject);
        }
    }
    
    private void OnCollisionEnter2D(Collision2D other)
    {
        // Takes the angle of the negated normal, counter-clockwise from +x, and folds it into
        // 0..360. For example, -90 becomes 270.
        float _Angle = Vector2.SignedAngle(Vector2.right, -other.contacts[0].normal);
        if (_Angle < 0)
        {
            _Angle = 360 + _Angle;
        }

        // Check Left
        if (leftCollisionEnable && _Angle >= 135 && _Angle <= 225)
        {
            // For left, right and top, feedbacks and prefab exclude each other: the prefab is only
            // spawned when the feedback flag is off.
            if (onleftDoFeedback)
            {
                onLeftFeedbacks?.PlayFeedbacks();
            }
            else if (onLeftInstantiatePrefab)
            {
                // When no instantiate point is assigned, the prefab spawns at this object's own
                // position.
                Instantiate(onLeftInstantiatePrefab, onLeftInstantiatePoint?.position ?? transform.position, Quaternion.identity);
            }

            if (onLeftDestroy)
            {
                // The object keeps colliding until the delay ends, so further contacts in that
                // time can run this branch again.
                Destroy(this.gameObject, onLeftDelay);
            }
        }
        else
        {
            // Check Right
            if (rightCollisionEnable && (_Angle <= 45 || _Angle >= 315))
            {
                if (onRightDoFeedback)
                {
                    onRightFeedbacks?.PlayFeedbacks();
                }
                else if (onRightInstantiatePrefab)
                {
                    Instantiate(onRightInstantiatePrefab, onRightInstantiatePoint?.position ?? transform.position, Quaternion.identity);
                }

                if (onRightDestroy)
                {
                    Destroy(this.gameObject, onRightDelay);
                }
            }
            else
            {
                // Check Top
                if (topCollisionEnable && _Angle > 45 && _Angle < 135)
                {
                    if (onTopDoFeedback)
                    {
                        onTopFeedbacks?.PlayFeedbacks();
                    }
                    else if (onTopInstantiatePrefab)
                    {
                        Instantiate(onTopInstantiatePrefab, onTopInstantiatePoint?.position ?? transform.position, Quaternion.identity);
                    }

                    if (onTopDestroy)
                    {
                        Destroy(this.gameObject, onTopDelay);
                    }
                }
                else
                {
                    // Check Bottom
                    if (bottomCollisionEnable && _Angle > 225 && _Angle < 315)
                    {
                        if (onBottomDoFeedback)
                        {
                            onBottomFeedbacks?.PlayFeedbacks();
                        }

                        // Unlike the other sides, bottom checks the prefab on its own, so it can
                        // play feedbacks and spawn the prefab on the same hit.
                        if (onBottomInstantiatePrefab)
                        {
                            Instantiate(onBottomInstantiatePrefab, onBottomInstantiatePoint?.position ?? transform.position, Quaternion.identity);
                        }

                        if (onBottomDestroy)
                        {
                            if (TryGetComponent<Rigidbody2D>(out Rigidbody2D rb))
                            {
                                // Freezing the body stops it sliding or bouncing while it waits
                                // out onBottomDelay.
                                rb.constraints = RigidbodyConstraints2D.FreezeAll;
                            }

                            Destroy(this.gameObject, onBottomDelay);
                        }

                    }
                }
            }
        }
    }
}
