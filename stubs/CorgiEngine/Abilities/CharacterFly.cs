// Stand-in for the Corgi Engine's CharacterFly (as this game had it): while flying, gravity is off and the character moves
// on both axes at FlySpeed from SetHorizontalMove/SetVerticalMove/SetMove (the flying enemies' AI), facing where it goes.
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class CharacterFly : CharacterAbility
    {
        public float FlySpeed = 8f;
        public float MovementSpeedMultiplier = 1f;
        public bool AlwaysFlying = true;
        public bool StartFlyingOnStart = true;

        public bool IsFlying { get; protected set; }
        public float HorizontalMovement => _horizontalMovement;
        public float VerticalMovement => _verticalMovement;

        protected float _horizontalMovement;
        protected float _verticalMovement;

        protected override void Initialization()
        {
            base.Initialization();
            if (AlwaysFlying || StartFlyingOnStart) StartFlight();
        }

        // This game's public entry to the initialization, for a fly ability switched on after Start.
        public virtual void InitPublic()
        {
            Initialization();
        }

        /// <summary>
        /// This stub reads no input: unlike the Corgi Engine's CharacterFly, whose HandleInput
        /// takes the fly button and the movement axes from the player, it moves only through these
        /// Set calls.
        /// </summary>
        public virtual void SetHorizontalMove(float value)
        {
            _horizontalMovement = value;
        }

        public virtual void SetVerticalMove(float value)
        {
            _verticalMovement = value;
        }

        public virtual void SetMove(Vector2 value)
        {
            _horizontalMovement = value.x;
            _verticalMovement = value.y;
        }

        public virtual void StartFlight()
        {
            if (!AbilityPermitted || _controller == null) return;
            IsFlying = true;
            _controller.GravityActive(false);
            _movement.ChangeState(CharacterStates.MovementStates.Flying);
        }

        public virtual void StopFlight()
        {
            if (!IsFlying) return;
            IsFlying = false;
            if (_controller != null) _controller.GravityActive(true);
            if (_movement.CurrentState == CharacterStates.MovementStates.Flying)
                _movement.ChangeState(CharacterStates.MovementStates.Idle);
        }

        public override void ProcessAbility()
        {
            base.ProcessAbility();
            if (!IsFlying || !AbilityPermitted || _controller == null) return;
            if (_condition.CurrentState != CharacterStates.CharacterConditions.Normal) return;
            if (_horizontalMovement > 0.1f) _character.Face(Character.FacingDirections.Right);
            else if (_horizontalMovement < -0.1f) _character.Face(Character.FacingDirections.Left);
            float speed = FlySpeed * MovementSpeedMultiplier;
            _controller.GravityActive(false);
            _controller.SetForce(new Vector2(_horizontalMovement * speed, _verticalMovement * speed));
        }

        public override void UpdateAnimator()
        {
            _character.SetAnimatorBool("Flying", IsFlying);
        }

        public override void ResetAbility()
        {
            _horizontalMovement = _verticalMovement = 0f;
            if (AlwaysFlying) StartFlight();
        }
    }
}
