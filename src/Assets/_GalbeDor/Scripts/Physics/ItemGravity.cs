/*
 * Pulls a Rigidbody2D item toward the nearest gravity point in the king's CharacterGravity list.
 * Each Update picks the closest point whose DistanceOfEffect covers the item, sets gravityScale to
 * 0 and turns the direction to it into a unit vector _dir. Each FixedUpdate then adds _dir*60 as
 * force while a point is in range. Once set, gravityScale stays 0, because nothing here sets it
 * back.
 */
using UnityEngine;
using MoreMountains.Tools;
using MoreMountains.CorgiEngine;
using TMPro;
using MoreMountains.Feedbacks;

public class ItemGravity : MonoBehaviour
{
    Rigidbody2D _rb2d;
    protected GravityPoint _closestGravityPoint;
    protected GravityPoint _lastGravityPoint;
    protected GravityPoint _newGravityPoint;
    protected Vector2 _gravityPointDirection = Vector2.zero;
    public GravityPoint ClosestGravityPoint
    {
        get { return _closestGravityPoint; }
    }

    Vector3 _dir;

    void Start()
    {
        _rb2d = GetComponent<Rigidbody2D>();
    }

    void Update()
    {
        ComputeGravityPoints();
    }

    private void FixedUpdate()
    {
        if(_closestGravityPoint != null)
        {
            // _dir is unit length, so 60 is the full force magnitude applied every physics step.
            _rb2d.AddForce(_dir * 60f);
        }
    }

    protected virtual GravityPoint GetClosestGravityPoint()
    {
        if (KingVariables._characterGravity.GravityPoints.Count == 0)
        {
            return null;
        }
        GravityPoint closestPoint = null;
        float distanceToClosestPoint = float.PositiveInfinity;
        Vector3 position = this.transform.position;

        foreach (GravityPoint point in KingVariables._characterGravity.GravityPoints)
        {
            if (point == null)
            {
                continue;
            }

            Vector3 distance = point.transform.position - position;
            // Squared length is enough to rank points; the real length is used for the range check
            // against DistanceOfEffect.
            float distanceMagnitude = distance.sqrMagnitude;

            if (distance.magnitude > point.DistanceOfEffect)
            {
                continue;
            }

            if (distanceMagnitude < distanceToClosestPoint)
            {
                distanceToClosestPoint = distanceMagnitude;
                closestPoint = point;
            }
        }
        return closestPoint;
    }
    protected virtual void ComputeGravityPoints()
    {
        _closestGravityPoint = GetClosestGravityPoint();
        if (_closestGravityPoint != null)
        {
            _rb2d.gravityScale = 0;
            if (_lastGravityPoint == null)
            {
                _newGravityPoint = _closestGravityPoint;
            }
            else
            {
                _newGravityPoint = _lastGravityPoint;
            }
            // Within this class _lastGravityPoint is only ever set to null, so this always ends
            // with _newGravityPoint equal to the closest point.
            if (((_lastGravityPoint != _closestGravityPoint) && _lastGravityPoint != null) || (_lastGravityPoint == null))
            {
                _newGravityPoint = _closestGravityPoint;
            }

            _gravityPointDirection = _newGravityPoint.transform.position - this.transform.position;
            // For a point straight above, AngleBetween gives 0, angle becomes 90, and right
            // rotated by 90° points up, so _dir matches the direction to the point.
            float angle = 90 - MMMaths.AngleBetween(Vector2.up, _gravityPointDirection);
            _dir = (Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.right);
            _lastGravityPoint = null;
        }
       
    }
}
