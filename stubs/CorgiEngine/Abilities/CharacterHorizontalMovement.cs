// Stand-in for the Corgi Engine's CharacterHorizontalMovement (as this game had it): walks the character from the Rewired
// horizontal axis (the player) or from SetHorizontalMove (scripts and AI), turns it to face where it goes, and sets the
// controller's horizontal force; walking and idle states.
using MoreMountains.Feedbacks;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Takes the player's horizontal input straight from Rewired action 0 (negated when InvertInput
    /// is set), where the engine's ability reads the primary movement of its InputManager.
    /// </summary>
    public class CharacterHorizontalMovement : CharacterAbility
    {
        public const int HorizontalAction = 0;

        public float MovementSpeed = 8f;
        public float MovementSpeedMultiplier = 1f;
        public float InputThreshold = 0.1f;
        public bool InvertInput;
        public bool OnlyForwardWalk;
        public MMFeedbacks runFootStepFeedbackLeft;
        public MMFeedbacks runFootStepFeedbackRight;
        public MMFeedbacks stopRunFeedback;

        public float _horizontalMovement;

        protected bool _controllerEnabled = true;

        protected override void HandleInput()
        {
            float axis = player.GetAxis(HorizontalAction);
            _horizontalMovement = InvertInput ? -axis : axis;
        }

        public virtual void SetHorizontalMove(float value)
        {
            _horizontalMovement = value;
        }

        public virtual float GetHorizontalMovement() => _horizontalMovement;

        // Hands the horizontal movement back to the ability after a script froze it.
        public virtual void EnableHorizontalMovementController()
        {
            _controllerEnabled = true;
        }

        // Stops the ability from moving the character at all, and drops the movement it had.
        public virtual void FullyDisableHorizontalMovementController()
        {
            _controllerEnabled = false;
            _horizontalMovement = 0f;
            if (_controller != null) _controller.SetHorizontalForce(0f);
        }

        public override void ProcessAbility()
        {
            base.ProcessAbility();
            if (!_controllerEnabled || !AbilityPermitted || _condition == null || _controller == null) return;
            if (_condition.CurrentState != CharacterStates.CharacterConditions.Normal) return;
            if (_movement.CurrentState == CharacterStates.MovementStates.Dashing
                || _movement.CurrentState == CharacterStates.MovementStates.WallJumping) return;

            float move = _horizontalMovement;
            if (Mathf.Abs(move) < InputThreshold) move = 0f;

            if (move != 0f && !OnlyForwardWalk)
                _character.Face(move > 0f ? Character.FacingDirections.Right : Character.FacingDirections.Left);
            if (OnlyForwardWalk && move != 0f && (move > 0f) != _character.IsFacingRight) move = 0f;

            bool grounded = _controller.State.IsGrounded;
            UpdateAirState(grounded);
            if (grounded)
            {
                if (move != 0f && _movement.CurrentState == CharacterStates.MovementStates.Idle)
                    _movement.ChangeState(CharacterStates.MovementStates.Walking);
                else if (move == 0f && (_movement.CurrentState == CharacterStates.MovementStates.Walking
                                        || _movement.CurrentState == CharacterStates.MovementStates.Running))
                    _movement.ChangeState(CharacterStates.MovementStates.Idle);
            }

            var parameters = _controller.Parameters;
            float target = move * MovementSpeed * MovementSpeedMultiplier * parameters.SpeedFactor;
            float acceleration = grounded ? parameters.SpeedAccelerationOnGround : parameters.SpeedAccelerationInAir;
            if (grounded && _controller.FreezeCradleBossRush) acceleration = 1f;
            float force = Mathf.Lerp(_controller.Speed.x, target, Mathf.Clamp01(acceleration * Time.deltaTime));
            if (Mathf.Abs(force - target) < 0.01f) force = target;
            _controller.SetHorizontalForce(force);
        }

        // Falling when the body goes down in the air, idle again when it lands.
        protected virtual void UpdateAirState(bool grounded)
        {
            var state = _movement.CurrentState;
            if (!grounded && _controller.Speed.y < 0f && (state == CharacterStates.MovementStates.Idle || state == CharacterStates.MovementStates.Walking
                    || state == CharacterStates.MovementStates.Running || state == CharacterStates.MovementStates.Jumping
                    || state == CharacterStates.MovementStates.DoubleJumping))
                _movement.ChangeState(CharacterStates.MovementStates.Falling);
            else if (grounded && _controller.Speed.y <= 0f && (state == CharacterStates.MovementStates.Falling
                    || state == CharacterStates.MovementStates.Jumping || state == CharacterStates.MovementStates.DoubleJumping))
                _movement.ChangeState(CharacterStates.MovementStates.Idle);
        }

        public override void UpdateAnimator()
        {
            _character.SetAnimatorFloat("Speed", Mathf.Abs(_horizontalMovement));
            _character.SetAnimatorBool("Walking", _movement.CurrentState == CharacterStates.MovementStates.Walking);
        }

        public override void ResetAbility()
        {
            _horizontalMovement = 0f;
            _controllerEnabled = true;
        }
    }
}
