// Stand-in for the Corgi Engine's CorgiController: a ray-cast character body. Forces and gravity make its speed; each
// frame it casts rays through the stand-in Physics2D against the platform layers, stops at walls, floors and ceilings,
// keeps its collision state, moves its transform and rides what it stands on.
using System;
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    [Serializable]
    public class CorgiControllerParameters
    {
        public float Gravity = -30f;
        public Vector2 MaxVelocity = new Vector2(100f, 100f);
        public float SpeedAccelerationOnGround = 20f;
        public float SpeedAccelerationInAir = 5f;
        public float SpeedFactor = 1f;
    }

    public class CorgiControllerState
    {
        public bool IsCollidingRight { get; set; }
        public bool IsCollidingLeft { get; set; }
        public bool IsCollidingAbove { get; set; }
        public bool IsCollidingBelow { get; set; }
        public bool HasCollisions => IsCollidingRight || IsCollidingLeft || IsCollidingAbove || IsCollidingBelow;
        public bool IsGrounded => IsCollidingBelow;
        public bool IsFalling { get; set; }
        public bool IsJumping { get; set; }
        public bool WasGroundedLastFrame { get; set; }
        public bool WasTouchingTheCeilingLastFrame { get; set; }
        public bool JustGotGrounded { get; set; }
        public bool OnAMovingPlatform { get; set; }
        public bool ColliderResized { get; set; }

        public virtual void Reset()
        {
            IsCollidingLeft = IsCollidingRight = IsCollidingAbove = IsCollidingBelow = false;
            IsFalling = JustGotGrounded = OnAMovingPlatform = false;
        }
    }

    public class CorgiController : MonoBehaviour
    {
        public CorgiControllerParameters DefaultParameters = new CorgiControllerParameters();
        // Platforms, OneWayPlatforms, MovingPlatforms, MovingOneWayPlatforms and Ground; the one-way ones (the project's layers).
        public LayerMask PlatformMask = (1 << 8) | (1 << 9) | (1 << 10) | (1 << 11) | (1 << 23);
        public LayerMask OneWayPlatformMask = (1 << 9) | (1 << 11);
        public int NumberOfHorizontalRays = 8;
        public int NumberOfVerticalRays = 8;
        public float RayOffset = 0.05f;

        // This game's ice floor in the Cradle boss rush fight: the body keeps sliding on the ground.
        public bool FreezeCradleBossRush;

        public CorgiControllerState State { get; protected set; } = new CorgiControllerState();
        /// <summary>
        /// Always the default parameters in this stub, whereas Corgi hands back the parameters
        /// given to SetOverrideParameters for as long as they are set.
        /// </summary>
        public CorgiControllerParameters Parameters => DefaultParameters;
        public Vector2 Speed => _speed;
        public Vector2 ForcesApplied { get; set; }
        public GameObject StandingOn { get; protected set; }
        public BoxCollider2D BoxCollider => _boxCollider != null ? _boxCollider : _boxCollider = GetComponent<BoxCollider2D>();
        public Vector2 ColliderSize
        {
            get
            {
                if (BoxCollider == null) return Vector2.zero;
                var s = transform.lossyScale;
                return new Vector2(BoxCollider.size.x * Mathf.Abs(s.x), BoxCollider.size.y * Mathf.Abs(s.y));
            }
        }
        public Vector3 ColliderCenterPosition => BoxCollider != null ? BoxCollider.bounds.center : transform.position;

        protected BoxCollider2D _boxCollider;
        protected Vector2 _speed;
        protected Vector2 _newPosition;
        protected bool _gravityActive = true;
        protected bool _collisionsOn = true;
        protected Transform _standingOnLastFrame;
        protected Vector3 _standingOnLastPosition;

        public float Width() => ColliderSize.x;
        public float Height() => ColliderSize.y;

        protected virtual void Awake()
        {
            _boxCollider = GetComponent<BoxCollider2D>();
        }

        #region Forces

        public virtual void SetForce(Vector2 force)
        {
            _speed = force;
        }

        public virtual void SetHorizontalForce(float x)
        {
            _speed.x = x;
        }

        public virtual void SetVerticalForce(float y)
        {
            _speed.y = y;
        }

        public virtual void AddForce(Vector2 force)
        {
            _speed += force;
        }

        public virtual void AddHorizontalForce(float x)
        {
            _speed.x += x;
        }

        public virtual void AddVerticalForce(float y)
        {
            _speed.y += y;
        }

        public virtual void GravityActive(bool state)
        {
            _gravityActive = state;
        }

        public virtual void CollisionsOn()
        {
            _collisionsOn = true;
        }

        public virtual void CollisionsOff()
        {
            _collisionsOn = false;
        }

        public virtual void Reset()
        {
            _speed = Vector2.zero;
            ForcesApplied = Vector2.zero;
            _gravityActive = true;
            _collisionsOn = true;
            State.Reset();
            StandingOn = null;
            _standingOnLastFrame = null;
        }

        #endregion

        #region Frame

        protected virtual void Update()
        {
            float dt = Time.deltaTime;
            if (dt <= 0f) return;

            FollowStandingOn();
            if (_gravityActive) _speed.y += Parameters.Gravity * dt;
            _speed.x = Mathf.Clamp(_speed.x, -Parameters.MaxVelocity.x, Parameters.MaxVelocity.x);
            _speed.y = Mathf.Clamp(_speed.y, -Parameters.MaxVelocity.y, Parameters.MaxVelocity.y);

            _newPosition = _speed * dt;
            State.WasGroundedLastFrame = State.IsCollidingBelow;
            State.WasTouchingTheCeilingLastFrame = State.IsCollidingAbove;
            State.Reset();
            StandingOn = null;

            if (_collisionsOn && BoxCollider != null && BoxCollider.enabled)
            {
                ComputeFrame();
                CastRaysToTheSides();
                CastRaysBelow();
                CastRaysAbove();
            }

            // The speed is in the body's frame: along its right and up axes.
            Vector2 right = ((Vector2)(transform.rotation * Vector3.right)).normalized, up = new Vector2(-right.y, right.x);
            transform.position += (Vector3)(right * _newPosition.x + up * _newPosition.y);

            // The speed is what the body really moved: it drops to zero against what it hit.
            if (State.IsCollidingLeft && _speed.x < 0f || State.IsCollidingRight && _speed.x > 0f) _speed.x = 0f;
            if (State.IsCollidingBelow && _speed.y < 0f || State.IsCollidingAbove && _speed.y > 0f) _speed.y = 0f;

            State.JustGotGrounded = !State.WasGroundedLastFrame && State.IsCollidingBelow;
            State.IsFalling = !State.IsCollidingBelow && _speed.y < 0f;
            if (State.IsCollidingBelow) State.IsJumping = false;
            ForcesApplied = _speed;

            _standingOnLastFrame = StandingOn != null ? StandingOn.transform : null;
            if (_standingOnLastFrame != null) _standingOnLastPosition = _standingOnLastFrame.position;
        }

        // What the body stood on last frame carries it along by the distance it moved since.
        protected virtual void FollowStandingOn()
        {
            if (_standingOnLastFrame == null) return;
            Vector3 delta = _standingOnLastFrame.position - _standingOnLastPosition;
            if (delta != Vector3.zero) transform.position += delta;
        }

        // The closest hit along a ray, skipping this body's own colliders and triggers.
        protected RaycastHit2D ClosestHit(Vector2 origin, Vector2 direction, float length, int mask, Func<RaycastHit2D, bool> accept = null)
        {
            RaycastHit2D best = default;
            foreach (var hit in Physics2D.RaycastAll(origin, direction, length, mask))
            {
                if (hit.collider.isTrigger || hit.collider.transform.IsChildOf(transform)) continue;
                if (accept != null && !accept(hit)) continue;
                if (best.collider == null || hit.distance < best.distance) best = hit;
            }
            return best;
        }

        // The body's frame: its rotation (a CharacterGravity turns it) gives the axes, the collider gives the extents.
        protected Vector2 _right, _up, _center;
        protected float _halfWidth, _halfHeight;

        protected virtual void ComputeFrame()
        {
            _right = ((Vector2)(transform.rotation * Vector3.right)).normalized;
            _up = new Vector2(-_right.y, _right.x);
            _center = BoxCollider.bounds.center;
            var size = ColliderSize;
            _halfWidth = size.x * 0.5f;
            _halfHeight = size.y * 0.5f;
        }

        protected Vector2 Point(float x, float y) => _center + _right * x + _up * y;

        protected virtual void CastRaysToTheSides()
        {
            int solidMask = PlatformMask & ~OneWayPlatformMask;
            int rays = Mathf.Max(2, NumberOfHorizontalRays);
            for (int side = -1; side <= 1; side += 2)
            {
                float move = Mathf.Sign(_newPosition.x) == side ? Mathf.Abs(_newPosition.x) : 0f;
                float length = _halfWidth + move + RayOffset;
                float closest = float.MaxValue;
                for (int i = 0; i < rays; i++)
                {
                    float y = Mathf.Lerp(-_halfHeight + RayOffset, _halfHeight - RayOffset, i / (float)(rays - 1));
                    var hit = ClosestHit(Point(0f, y), _right * side, length, solidMask);
                    if (hit.collider != null && hit.distance < closest) closest = hit.distance;
                }
                if (closest == float.MaxValue) continue;
                if (side < 0) State.IsCollidingLeft = true; else State.IsCollidingRight = true;
                if (move > 0f) _newPosition.x = side * Mathf.Max(0f, Mathf.Min(move, closest - _halfWidth));
            }
        }

        protected virtual void CastRaysBelow()
        {
            if (_newPosition.y > 0f) return;
            float length = _halfHeight + Mathf.Abs(_newPosition.y) + RayOffset;
            RaycastHit2D best = default;
            int rays = Mathf.Max(2, NumberOfVerticalRays);
            for (int i = 0; i < rays; i++)
            {
                float x = Mathf.Lerp(-_halfWidth + RayOffset, _halfWidth - RayOffset, i / (float)(rays - 1)) + _newPosition.x;
                // A one-way platform holds the body only when its top is at or under the feet.
                var hit = ClosestHit(Point(x, 0f), -_up, length, PlatformMask,
                    h => (OneWayPlatformMask & (1 << h.collider.gameObject.layer)) == 0
                         || h.distance > 0f && Vector2.Dot(h.point - _center, _up) <= -_halfHeight + RayOffset);
                if (hit.collider != null && (best.collider == null || hit.distance < best.distance)) best = hit;
            }
            if (best.collider == null) return;
            State.IsCollidingBelow = true;
            StandingOn = best.collider.gameObject;
            State.OnAMovingPlatform = StandingOn.GetComponentInParent<MovingPlatform>() != null;
            _newPosition.y = -(best.distance - _halfHeight);
        }

        protected virtual void CastRaysAbove()
        {
            float move = Mathf.Max(0f, _newPosition.y);
            float length = _halfHeight + move + RayOffset;
            int solidMask = PlatformMask & ~OneWayPlatformMask;
            float closest = float.MaxValue;
            int rays = Mathf.Max(2, NumberOfVerticalRays);
            for (int i = 0; i < rays; i++)
            {
                float x = Mathf.Lerp(-_halfWidth + RayOffset, _halfWidth - RayOffset, i / (float)(rays - 1)) + _newPosition.x;
                var hit = ClosestHit(Point(x, 0f), _up, length, solidMask);
                if (hit.collider != null && hit.distance < closest) closest = hit.distance;
            }
            if (closest == float.MaxValue) return;
            State.IsCollidingAbove = true;
            if (move > 0f) _newPosition.y = Mathf.Max(0f, Mathf.Min(move, closest - _halfHeight));
        }

        #endregion
    }
}
