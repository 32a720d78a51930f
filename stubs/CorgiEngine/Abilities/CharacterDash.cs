// Stand-in for the Corgi Engine's CharacterDash (as this game had it): dashes from the Rewired dash button, in the facing
// direction at DashForce until DashDistance is covered, with gravity off, then waits DashCooldown; this game's dodge
// perk makes the dash a dodge while it lasts.
using MoreMountains.Feedbacks;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class CharacterDash : CharacterAbility
    {
        public const int DashAction = 8;

        public float DashDistance = 3f;
        public float DashForce = 40f;
        public float DashCooldown = 1f;
        public bool DodgeAvailable;
        public MMFeedbacks DashFeedbacks;

        // When set, the dash's speed is kept as it ends instead of dropping to zero.
        public bool _shouldKeepDashing;

        public bool IsDashing { get; protected set; }
        public bool DodgeActive => DodgeAvailable && IsDashing;

        protected float _lastDashAt = float.NegativeInfinity;
        protected Vector3 _dashOrigin;
        protected float _dashDirection;

        protected override void HandleInput()
        {
            if (player.GetButtonDown(DashAction)) StartDash();
        }

        public virtual void StartDash()
        {
            if (!AbilityPermitted || IsDashing || _condition == null || _controller == null) return;
            if (_condition.CurrentState != CharacterStates.CharacterConditions.Normal) return;
            if (Time.time - _lastDashAt < DashCooldown) return;
            IsDashing = true;
            _lastDashAt = Time.time;
            _dashOrigin = transform.position;
            _dashDirection = _character.IsFacingRight ? 1f : -1f;
            _movement.ChangeState(CharacterStates.MovementStates.Dashing);
            _controller.GravityActive(false);
            _controller.SetForce(new Vector2(_dashDirection * DashForce, 0f));
            DashFeedbacks?.PlayFeedbacks();
        }

        public override void ProcessAbility()
        {
            base.ProcessAbility();
            if (!IsDashing) return;
            bool blocked = _dashDirection > 0f ? _controller.State.IsCollidingRight : _controller.State.IsCollidingLeft;
            if ((transform.position - _dashOrigin).magnitude >= DashDistance || blocked
                || _condition.CurrentState == CharacterStates.CharacterConditions.Dead)
            {
                StopDash();
                return;
            }
            _controller.SetForce(new Vector2(_dashDirection * DashForce, 0f));
        }

        public virtual void StopDash()
        {
            if (!IsDashing) return;
            IsDashing = false;
            DashFeedbacks?.StopFeedbacks();
            _controller.GravityActive(true);
            if (!_shouldKeepDashing) _controller.SetForce(Vector2.zero);
            _shouldKeepDashing = false;
            if (_movement.CurrentState == CharacterStates.MovementStates.Dashing)
                _movement.ChangeState(_controller.State.IsGrounded ? CharacterStates.MovementStates.Idle : CharacterStates.MovementStates.Falling);
        }

        public override void UpdateAnimator()
        {
            _character.SetAnimatorBool("Dashing", IsDashing);
        }

        public override void ResetAbility()
        {
            if (IsDashing) StopDash();
        }
    }
}
