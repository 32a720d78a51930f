// Stand-in for the Corgi Engine's CharacterJump (as this game had it): jumps from the Rewired jump button or JumpStart, to
// JumpHeight against the controller's gravity, with a number of jumps that the game's extra-jump sources raise, refilled
// on landing; a released button cuts the rise short.
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class CharacterJump : CharacterAbility
    {
        public const int JumpAction = 5;

        public float JumpHeight = 3f;
        public int NumberOfJumps = 1;
        public bool JumpIsProportionalToThePressTime = true;
        public float JumpReleaseForceFactor = 2f;
        public MMFeedbacks JumpFeedbacks;
        public MMFeedbacks JustGroundedFeedbacks;

        public int NumberOfJumpsLeft { get; set; }
        public bool JumpHappenedThisFrame { get; protected set; }

        protected int _baseNumberOfJumps;
        protected readonly HashSet<string> _extraJumps = new HashSet<string>();
        protected bool _jumpButtonPressed;
        protected bool _jumpButtonReleased;
        protected float _jumpButtonPressTime;
        protected bool _wasGrounded;

        protected override void Initialization()
        {
            base.Initialization();
            _baseNumberOfJumps = NumberOfJumps;
            ResetNumberOfJumps();
        }

        /// <summary>
        /// Reads the jump from an action of Rewired's first player, where Corgi's own ability reads
        /// the jump button of its InputManager.
        /// </summary>
        protected override void HandleInput()
        {
            if (player.GetButtonDown(JumpAction)) JumpStart();
            if (player.GetButtonUp(JumpAction)) JumpStop();
        }

        protected virtual bool JumpAuthorized()
        {
            if (!AbilityPermitted || _condition == null || _controller == null) return false;
            if (_condition.CurrentState != CharacterStates.CharacterConditions.Normal) return false;
            var state = _movement.CurrentState;
            if (state == CharacterStates.MovementStates.Dashing || state == CharacterStates.MovementStates.WallClinging
                || state == CharacterStates.MovementStates.WallJumping) return false;
            return NumberOfJumpsLeft > 0;
        }

        public virtual void JumpStart()
        {
            if (!JumpAuthorized()) return;
            bool grounded = _controller.State.IsGrounded;
            NumberOfJumpsLeft--;
            _movement.ChangeState(grounded || NumberOfJumpsLeft == NumberOfJumps - 1
                ? CharacterStates.MovementStates.Jumping : CharacterStates.MovementStates.DoubleJumping);
            _controller.State.IsJumping = true;
            _controller.SetVerticalForce(Mathf.Sqrt(2f * JumpHeight * Mathf.Abs(_controller.Parameters.Gravity)));
            SetJumpFlags();
            JumpHappenedThisFrame = true;
            JumpFeedbacks?.PlayFeedbacks();
        }

        // A released button ends the rise early when the jump follows the press time.
        public virtual void JumpStop()
        {
            _jumpButtonPressed = false;
            _jumpButtonReleased = true;
            if (!JumpIsProportionalToThePressTime || _controller == null) return;
            if (_controller.Speed.y > 0f && (_movement.CurrentState == CharacterStates.MovementStates.Jumping
                                             || _movement.CurrentState == CharacterStates.MovementStates.DoubleJumping))
                _controller.SetVerticalForce(_controller.Speed.y / JumpReleaseForceFactor);
        }

        public virtual void SetJumpFlags()
        {
            _jumpButtonPressTime = Time.time;
            _jumpButtonPressed = true;
            _jumpButtonReleased = false;
        }

        public virtual void ResetNumberOfJumps()
        {
            NumberOfJumpsLeft = NumberOfJumps;
        }

        public virtual void SetNumberOfJumps(int newNumberOfJumps)
        {
            NumberOfJumps = newNumberOfJumps;
            _baseNumberOfJumps = newNumberOfJumps - _extraJumps.Count;
            NumberOfJumpsLeft = Mathf.Min(NumberOfJumpsLeft, NumberOfJumps);
        }

        public virtual void SetNumberOfJumpsLeft(int newNumberOfJumpsLeft)
        {
            NumberOfJumpsLeft = newNumberOfJumpsLeft;
        }

        // This game's extra jumps: each named source (the double jump skill, a gem) adds one jump while it is on.
        public virtual void SetTotalJump(string source, bool enabled)
        {
            if (!AbilityInitialized) _baseNumberOfJumps = NumberOfJumps - _extraJumps.Count;
            if (enabled) _extraJumps.Add(source); else _extraJumps.Remove(source);
            NumberOfJumps = _baseNumberOfJumps + _extraJumps.Count;
            NumberOfJumpsLeft = Mathf.Min(NumberOfJumpsLeft, NumberOfJumps);
        }

        public override void ProcessAbility()
        {
            base.ProcessAbility();
            if (_controller == null) return;
            bool grounded = _controller.State.IsGrounded;
            if (grounded && !JumpHappenedThisFrame && _controller.Speed.y <= 0f)
            {
                ResetNumberOfJumps();
                if (!_wasGrounded) JustGroundedFeedbacks?.PlayFeedbacks();
            }
            // Leaving the ground without jumping uses up the ground jump.
            if (!grounded && _wasGrounded && !JumpHappenedThisFrame && NumberOfJumpsLeft == NumberOfJumps)
                NumberOfJumpsLeft = NumberOfJumps - 1;
            _wasGrounded = grounded;
        }

        public override void LateProcessAbility()
        {
            JumpHappenedThisFrame = false;
        }

        public override void UpdateAnimator()
        {
            _character.SetAnimatorBool("Jumping", _movement.CurrentState == CharacterStates.MovementStates.Jumping);
            _character.SetAnimatorBool("DoubleJumping", _movement.CurrentState == CharacterStates.MovementStates.DoubleJumping);
        }

        public override void ResetAbility()
        {
            ResetNumberOfJumps();
            _jumpButtonPressed = false;
        }
    }
}
