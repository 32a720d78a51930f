/*
 * Moves a laser along its right axis each physics step. Whenever it enters a trigger, it reflects
 * off any platform a short raycast finds. Each bounce uses up one of bounceAmount, records the
 * point and restarts the destroyTime timer; with no bounces left, or when the timer runs out, the
 * object is destroyed.
 */
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using UnityEngine;

public class CradleBossBouncingLaserController : MonoBehaviour
{
    [SerializeField]
    private float speed;

    [SerializeField]
    private int bounceAmount;

    [SerializeField]
    private float destroyTime;

    [SerializeField]
    private Transform rayCastLimit;

    [SerializeField]
    private MMFeedbacks bounceLaserFeedbacks;

    /// <summary>
    /// Holds the start position and then each bounce point, which OnDrawGizmos draws as a cyan
    /// path.
    /// </summary>
    private List<Vector3> _bouncePoints = new List<Vector3>();

    // Start is called before the first frame update
    private void Start()
    {
        _bouncePoints.Add(transform.position);

        Invoke(nameof(DestroyMe), destroyTime);
    }

    private void FixedUpdate()
    {
        transform.position += transform.right * (speed * Time.fixedDeltaTime);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // The ray reaches as far as rayCastLimit; a trigger entry with no platform in that range
        // changes nothing.
        var hit = Physics2D.Raycast(transform.position, transform.right,
            Vector3.Distance(transform.position, rayCastLimit.position), LayerMask.GetMask("Platforms"));

        if (hit)
        {
            _bouncePoints.Add(transform.position);

            bounceLaserFeedbacks?.PlayFeedbacks();

            if (bounceAmount > 0)
            {
                // Reflects the heading. Moving at 30 degrees toward a surface whose inverse normal
                // points at 0, angle is -30, so the laser turns 180 - 60 = 120 and leaves at 150
                // degrees; head-on, it simply reverses.
                var angle = Vector2.SignedAngle(transform.right, -hit.normal);

                var rotation = Quaternion.AngleAxis(180, Vector3.forward) * Quaternion.AngleAxis(2 * angle, Vector3.forward);

                transform.rotation *= rotation;

                bounceAmount--;

                CancelInvoke(nameof(DestroyMe));
                Invoke(nameof(DestroyMe), destroyTime);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    private void DestroyMe()
    {
        Destroy(gameObject);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawLine(transform.position,
            transform.position + transform.right * Vector3.Distance(transform.position, rayCastLimit.position));

        if (_bouncePoints.Count > 0)
        {
            Gizmos.color = Color.cyan;

            Gizmos.DrawLine(_bouncePoints[_bouncePoints.Count - 1], transform.position);

            if (_bouncePoints.Count > 1)
            {
                for (var i = 1; i < _bouncePoints.Count; i++)
                {
                    Gizmos.DrawLine(_bouncePoints[i - 1], _bouncePoints[i]);
                }
            }
        }
    }
}
