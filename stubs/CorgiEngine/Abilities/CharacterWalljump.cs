// Stand-in for the Corgi Engine's CharacterWalljump: the jump button while clinging to a wall throws the character up and
// away from it.
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Reads the jump press from Rewired through CharacterJump.JumpAction, where the engine's
    /// ability reads the jump button of its InputManager.
    /// </summary>
    public class CharacterWalljump : CharacterAbility
    {
        public Vector2 WallJumpForce = new Vector2(10f, 4f);
        public float WallJumpDuration = 0.15f;

        public bool WallJumpHappenedThisFrame { get; protected set; }

        protected float _wallJumpedAt = float.NegativeInfinity;

        protected override void HandleInput()
        {
            if (player.GetButtonDown(CharacterJump.JumpAction)) Walljump();
        }

        public virtual void Walljump()
        {
            if (!AbilityPermitted || _controller == null || _movement.CurrentState != CharacterStates.MovementStates.WallClinging) return;
            if (_condition.CurrentState != CharacterStates.CharacterConditions.Normal) return;
            var clinging = GetComponent<CharacterWallClinging>();
            float away = clinging != null && clinging.WallDirection != 0f ? -clinging.WallDirection : (_character.IsFacingRight ? -1f : 1f);
            _movement.ChangeState(CharacterStates.MovementStates.WallJumping);
            _character.Face(away > 0f ? Character.FacingDirections.Right : Character.FacingDirections.Left);
            _controller.SetForce(new Vector2(away * WallJumpForce.x, Mathf.Sqrt(2f * WallJumpForce.y * Mathf.Abs(_controller.Parameters.Gravity))));
            _wallJumpedAt = Time.time;
            WallJumpHappenedThisFrame = true;
        }

        public override void ProcessAbility()
        {
            base.ProcessAbility();
            if (_movement == null || _movement.CurrentState != CharacterStates.MovementStates.WallJumping) return;
            if (Time.time - _wallJumpedAt >= WallJumpDuration || _controller.State.IsGrounded)
                _movement.ChangeState(_controller.State.IsGrounded ? CharacterStates.MovementStates.Idle : CharacterStates.MovementStates.Jumping);
        }

        public override void LateProcessAbility()
        {
            WallJumpHappenedThisFrame = false;
        }
    }
}
