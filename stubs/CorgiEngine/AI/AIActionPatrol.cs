// Stand-in for the Corgi Engine's AIActionPatrol (as this game had it): walks the character one way until a wall or, when
// it avoids falling, a hole ahead turns it around; the game's hooks tell when it turns and what it found.
using System;
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class AIActionPatrol : AIAction
    {
        public bool ChangeDirectionOnWall = true;
        public bool AvoidFalling;
        public Vector3 HoleDetectionOffset = new Vector3(1f, 0f, 0f);
        public float HoleDetectionRaycastLength = 1f;
        public bool CanMove = true;

        public Vector2 Direction { get; set; } = Vector2.right;

        public Action OnChangeDirection;
        public Action<Vector2> OnBeginDirectionChange;
        public Action OnWallDetected;
        public Action OnHoleDetected;

        protected Character _character;
        protected CorgiController _controller;
        protected CharacterHorizontalMovement _characterHorizontalMovement;

        protected override void Initialization()
        {
            base.Initialization();
            _character = GetComponentInParent<Character>();
            _controller = GetComponentInParent<CorgiController>();
            _characterHorizontalMovement = _character != null ? _character.GetComponent<CharacterHorizontalMovement>() : null;
            Direction = _character == null || _character.IsFacingRight ? Vector2.right : Vector2.left;
        }

        public override void PerformAction()
        {
            if (_characterHorizontalMovement == null || _controller == null) return;
            if (!CanMove)
            {
                _characterHorizontalMovement.SetHorizontalMove(0f);
                return;
            }
            CheckForWalls();
            CheckForHoles();
            _characterHorizontalMovement.SetHorizontalMove(Direction.x);
        }

        protected virtual void CheckForWalls()
        {
            if (!ChangeDirectionOnWall) return;
            if (Direction.x < 0f && _controller.State.IsCollidingLeft || Direction.x > 0f && _controller.State.IsCollidingRight)
            {
                OnWallDetected?.Invoke();
                ChangeDirection();
            }
        }

        // Ahead of the feet, by the offset, a ray down that finds no platform means a hole.
        protected virtual void CheckForHoles()
        {
            if (!AvoidFalling || !_controller.State.IsGrounded) return;
            var bounds = _controller.BoxCollider != null ? _controller.BoxCollider.bounds : new Bounds(transform.position, Vector3.zero);
            Vector2 origin = new Vector2(bounds.center.x + Direction.x * (bounds.extents.x + HoleDetectionOffset.x),
                bounds.min.y + HoleDetectionOffset.y + 0.05f);
            var hit = Physics2D.Raycast(origin, Vector2.down, HoleDetectionRaycastLength, _controller.PlatformMask);
            if (hit.collider != null) return;
            OnHoleDetected?.Invoke();
            ChangeDirection();
        }

        public virtual void ChangeDirection()
        {
            Direction = -Direction;
            OnBeginDirectionChange?.Invoke(Direction);
            OnChangeDirection?.Invoke();
        }

        public virtual void GoLeft()
        {
            Direction = Vector2.left;
        }

        public virtual void GoRight()
        {
            Direction = Vector2.right;
        }

        public virtual void GoOpposite()
        {
            ChangeDirection();
        }

        public override void OnExitState()
        {
            base.OnExitState();
            if (_characterHorizontalMovement != null) _characterHorizontalMovement.SetHorizontalMove(0f);
        }
    }
}
