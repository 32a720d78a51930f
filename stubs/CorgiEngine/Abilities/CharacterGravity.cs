// Stand-in for the Corgi Engine's CharacterGravity (as this game had it): the gravity angle turns the character (and so the
// controller's frame, whose rays and speed follow its rotation); gravity points within their distance of effect pull the
// character towards them, and a gravity point may be forced.
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class CharacterGravity : CharacterAbility
    {
        public float InitialGravityAngle;

        public float GravityAngle { get; protected set; }
        public Vector2 GravityDirectionVector => (Vector2)(Quaternion.Euler(0f, 0f, GravityAngle) * Vector3.down);
        public List<GravityPoint> GravityPoints { get; protected set; } = new List<GravityPoint>();
        public GravityPoint ClosestGravityPoint { get; protected set; }

        protected GravityPoint _overrideGravityPoint;
        protected bool _overrideSet;

        protected override void Initialization()
        {
            base.Initialization();
            GravityPoints = new List<GravityPoint>(FindObjectsOfType<GravityPoint>());
            SetGravityAngle(InitialGravityAngle);
        }

        public virtual void SetGravityAngle(float angle)
        {
            GravityAngle = angle;
            var euler = transform.eulerAngles;
            transform.rotation = Quaternion.Euler(euler.x, euler.y, angle);
        }

        public virtual GravityPoint GetClosestGravityPoint()
        {
            GravityPoint closest = null;
            float best = float.PositiveInfinity;
            foreach (var point in GravityPoints)
            {
                if (point == null || !point.isActiveAndEnabled) continue;
                float distance = (point.transform.position - transform.position).magnitude;
                if (distance > point.DistanceOfEffect || distance >= best) continue;
                best = distance;
                closest = point;
            }
            return closest;
        }

        // Pulls towards this point from now on, whatever the closest one is (null hands it back to the closest).
        public virtual void OverrideGravityPoint(GravityPoint gravityPoint)
        {
            _overrideGravityPoint = gravityPoint;
            _overrideSet = gravityPoint != null;
        }

        public override void ProcessAbility()
        {
            base.ProcessAbility();
            ClosestGravityPoint = _overrideSet ? _overrideGravityPoint : GetClosestGravityPoint();
            if (ClosestGravityPoint == null) return;
            Vector2 towards = ClosestGravityPoint.transform.position - transform.position;
            if (towards.sqrMagnitude < 1e-6f) return;
            SetGravityAngle(Vector2.SignedAngle(Vector2.down, towards));
        }
    }
}
