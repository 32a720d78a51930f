// Stand-in for the Corgi Engine's CharacterWallClinging: in the air, pushing against a wall while going down makes the
// character cling to it and slide down slowly.
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Caps the fall while clinging at |Gravity| × (1 − WallClingingSlowFactor) × 0.1, so 1.2 for
    /// Gravity −30 and factor 0.6, where the engine slows the fall through the controller's
    /// SlowFall.
    /// </summary>
    public class CharacterWallClinging : CharacterAbility
    {
        public float WallClingingSlowFactor = 0.6f;
        public float InputThreshold = 0.2f;

        public bool IsClinging => _movement != null && _movement.CurrentState == CharacterStates.MovementStates.WallClinging;
        public float WallDirection { get; protected set; }

        public override void ProcessAbility()
        {
            base.ProcessAbility();
            if (_controller == null || _characterHorizontalMovement == null) return;
            float input = _characterHorizontalMovement.GetHorizontalMovement();
            bool againstRight = _controller.State.IsCollidingRight && input > InputThreshold;
            bool againstLeft = _controller.State.IsCollidingLeft && input < -InputThreshold;
            bool can = AbilityPermitted && _condition.CurrentState == CharacterStates.CharacterConditions.Normal
                       && !_controller.State.IsGrounded && _controller.Speed.y <= 0f && (againstRight || againstLeft);
            if (can)
            {
                WallDirection = againstRight ? 1f : -1f;
                if (!IsClinging) _movement.ChangeState(CharacterStates.MovementStates.WallClinging);
                float maxFall = Mathf.Abs(_controller.Parameters.Gravity) * (1f - WallClingingSlowFactor) * 0.1f;
                if (_controller.Speed.y < -maxFall) _controller.SetVerticalForce(-maxFall);
            }
            else if (IsClinging)
            {
                _movement.ChangeState(_controller.State.IsGrounded ? CharacterStates.MovementStates.Idle : CharacterStates.MovementStates.Falling);
            }
        }

        public override void UpdateAnimator()
        {
            _character.SetAnimatorBool("WallClinging", IsClinging);
        }
    }
}
