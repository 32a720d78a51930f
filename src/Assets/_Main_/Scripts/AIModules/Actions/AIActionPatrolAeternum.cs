using MoreMountains.CorgiEngine;
using UnityEngine;

// The game's patrol: it walks in its direction (against it with GoOpositeSide), turns at walls and, when it avoids
// falling, where a ray ahead of its feet, at HoleDetectionOffset, finds no ground. With the gravity turned up (a slime
// walking on the ceiling) its feet and the ground it looks for are above it.
public class AIActionPatrolAeternum : AIActionPatrol
{
    public bool GoOpositeSide;

    protected float MoveDirection => GoOpositeSide ? -Direction.x : Direction.x;

    public override void PerformAction()
    {
        if (_characterHorizontalMovement == null || _controller == null)
        {
            return;
        }

        if (!CanMove)
        {
            _characterHorizontalMovement.SetHorizontalMove(0f);
            return;
        }

        CheckForWalls();
        CheckForHoles();
        _characterHorizontalMovement.SetHorizontalMove(MoveDirection);
    }

    protected override void CheckForWalls()
    {
        if (!ChangeDirectionOnWall)
        {
            return;
        }

        float move = MoveDirection;
        if (move < 0f && _controller.State.IsCollidingLeft || move > 0f && _controller.State.IsCollidingRight)
        {
            OnWallDetected?.Invoke();
            ChangeDirection();
        }
    }

    protected override void CheckForHoles()
    {
        bool onCeiling = _controller.Parameters.Gravity > 0f;
        if (!AvoidFalling || (onCeiling ? !_controller.State.IsCollidingAbove : !_controller.State.IsGrounded))
        {
            return;
        }

        var bounds = _controller.BoxCollider != null ? _controller.BoxCollider.bounds : new Bounds(transform.position, Vector3.zero);
        Vector2 down = onCeiling ? Vector2.up : Vector2.down;
        float feet = onCeiling ? bounds.max.y : bounds.min.y;
        Vector2 origin = new Vector2(bounds.center.x + MoveDirection * (bounds.extents.x + HoleDetectionOffset.x),
            feet - down.y * 0.05f + HoleDetectionOffset.y);
        if (Physics2D.Raycast(origin, down, HoleDetectionRaycastLength, _controller.PlatformMask).collider != null)
        {
            return;
        }

        OnHoleDetected?.Invoke();
        ChangeDirection();
    }
}
