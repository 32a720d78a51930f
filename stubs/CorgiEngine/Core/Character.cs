// Stand-in for the Corgi Engine's Character (as this game had changed it): movement and condition state machines, facing
// and model flip, the abilities found on the object and run each frame, freeze, reset and respawn, and the game's TotalDie.
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class CharacterStates
    {
        /// <summary>
        /// This stub lists only some of Corgi's movement states; Corgi's own enum has more, such as
        /// Crouching and LadderClimbing, so the order and numeric values here need not match it.
        /// </summary>
        public enum MovementStates
        {
            Null,
            Idle,
            Walking,
            Running,
            Jumping,
            DoubleJumping,
            Falling,
            Dashing,
            WallClinging,
            WallJumping,
            Flying,
            Dangling,
            InverseDangling
        }

        public enum CharacterConditions
        {
            Normal,
            ControlledMovement,
            Frozen,
            Paused,
            Dead,
            Stunned
        }
    }

    public class Character : MonoBehaviour
    {
        public enum CharacterTypes { Player, AI }
        public enum FacingDirections { Left, Right }
        public enum SpawnFacingDirections { Default, Left, Right }

        public CharacterTypes CharacterType = CharacterTypes.AI;
        public FacingDirections InitialFacingDirection = FacingDirections.Right;
        public SpawnFacingDirections DirectionOnSpawn = SpawnFacingDirections.Default;
        public bool FlipModelOnDirectionChange = true;
        public GameObject CharacterModel;
        public GameObject CameraTarget;
        public MMFeedbacks highFallStartFeedbacks;

        // Set when the character truly died (its health ran out), as opposed to a respawn after touching blades.
        public bool TotalDie;

        public Animator _animator;
        public CorgiController _controller;

        public bool IsFacingRight { get; set; } = true;
        public MMStateMachine<CharacterStates.MovementStates> MovementState;
        public MMStateMachine<CharacterStates.CharacterConditions> ConditionState;
        public float WindForce { get; protected set; }

        protected Health _health;
        protected CharacterAbility[] _characterAbilities = new CharacterAbility[0];
        protected bool _initialized;
        protected Vector3 _modelScale;
        protected Transform _modelTransform;
        protected CharacterStates.CharacterConditions _conditionBeforeFreeze;

        protected virtual void Awake()
        {
            Initialization();
        }

        public virtual void Initialization()
        {
            MovementState = new MMStateMachine<CharacterStates.MovementStates>(gameObject, true);
            ConditionState = new MMStateMachine<CharacterStates.CharacterConditions>(gameObject, true);
            MovementState.ChangeState(CharacterStates.MovementStates.Idle);
            _controller = GetComponent<CorgiController>();
            _health = GetComponent<Health>();
            if (_animator == null) _animator = GetComponent<Animator>();
            if (_animator == null && CharacterModel != null) _animator = CharacterModel.GetComponent<Animator>();
            _modelTransform = CharacterModel != null ? CharacterModel.transform : transform;
            _modelScale = _modelTransform.localScale;
            _modelScale.x = Mathf.Abs(_modelScale.x);
            IsFacingRight = InitialFacingDirection == FacingDirections.Right;
            ApplyModelFacing();
            _initialized = true;
        }

        // The abilities on the object, looked up again so that abilities added at run time take part.
        public virtual T FindAbility<T>() where T : CharacterAbility => GetComponent<T>();

        protected virtual void Update()
        {
            // Looked up again on every frame in this stub, whereas Corgi caches the abilities at
            // initialization and sees ones added later only after CacheAbilities is called.
            _characterAbilities = GetComponents<CharacterAbility>();
            foreach (var ability in _characterAbilities)
                if (ability.enabled && ability.AbilityInitialized) ability.EarlyProcessAbility();
            foreach (var ability in _characterAbilities)
                if (ability.enabled && ability.AbilityInitialized) ability.ProcessAbility();
            foreach (var ability in _characterAbilities)
                if (ability.enabled && ability.AbilityInitialized) ability.LateProcessAbility();
            UpdateAnimators();
        }

        /// <summary>
        /// Only these four parameters are set here, plus whatever each ability sets; Corgi's
        /// Character also sets others, such as its collision parameters.
        /// </summary>
        protected virtual void UpdateAnimators()
        {
            if (_animator == null) return;
            bool grounded = _controller != null && _controller.State.IsGrounded;
            SetAnimatorBool("Grounded", grounded);
            SetAnimatorBool("Alive", ConditionState.CurrentState != CharacterStates.CharacterConditions.Dead);
            if (_controller != null)
            {
                SetAnimatorFloat("xSpeed", _controller.Speed.x);
                SetAnimatorFloat("ySpeed", _controller.Speed.y);
            }
            foreach (var ability in _characterAbilities)
                if (ability.enabled && ability.AbilityInitialized) ability.UpdateAnimator();
        }

        // Corgi's standard animator parameters (the stand-in Animator holds any parameter it is given).
        internal void SetAnimatorBool(string name, bool value)
        {
            if (_animator != null) _animator.SetBool(name, value);
        }

        internal void SetAnimatorFloat(string name, float value)
        {
            if (_animator != null) _animator.SetFloat(name, value);
        }

        #region Facing

        public virtual void Face(FacingDirections facingDirection)
        {
            if (facingDirection == FacingDirections.Right && !IsFacingRight) Flip();
            if (facingDirection == FacingDirections.Left && IsFacingRight) Flip();
        }

        public virtual void Flip(bool IgnoreFlipOnDirectionChange = false)
        {
            // With the model flip off, the character keeps its facing (enemies lock it this way during attacks).
            if (!FlipModelOnDirectionChange && !IgnoreFlipOnDirectionChange) return;
            IsFacingRight = !IsFacingRight;
            ApplyModelFacing(true);
        }

        public virtual void FlipModel()
        {
            ApplyModelFacing(true);
        }

        // The model's x scale follows the facing: positive to the right, negative to the left.
        protected virtual void ApplyModelFacing(bool force = false)
        {
            if (_modelTransform == null || !FlipModelOnDirectionChange && !force) return;
            var scale = _modelTransform.localScale;
            float x = Mathf.Abs(scale.x);
            if (x == 0f) x = _modelScale.x;
            scale.x = IsFacingRight ? x : -x;
            _modelTransform.localScale = scale;
        }

        #endregion

        #region Freeze, wind, reset and respawn

        public virtual void Freeze()
        {
            if (ConditionState.CurrentState != CharacterStates.CharacterConditions.Frozen)
                _conditionBeforeFreeze = ConditionState.CurrentState;
            if (_controller != null)
            {
                _controller.SetForce(Vector2.zero);
                _controller.GravityActive(false);
            }
            ConditionState.ChangeState(CharacterStates.CharacterConditions.Frozen);
        }

        public virtual void UnFreeze()
        {
            if (_controller != null) _controller.GravityActive(true);
            if (ConditionState.CurrentState == CharacterStates.CharacterConditions.Frozen)
                ConditionState.ChangeState(_conditionBeforeFreeze == CharacterStates.CharacterConditions.Frozen
                    ? CharacterStates.CharacterConditions.Normal : _conditionBeforeFreeze);
        }

        // This game's wind push, held so that animations can read it back.
        public virtual void ApplyWind(float force)
        {
            WindForce = force;
        }

        public virtual void StopWind()
        {
            WindForce = 0f;
        }

        public virtual void Reset()
        {
            if (!_initialized) return;
            MovementState.ChangeState(CharacterStates.MovementStates.Idle);
            ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
            WindForce = 0f;
            if (_controller != null) _controller.Reset();
            foreach (var ability in GetComponents<CharacterAbility>())
                if (ability.AbilityInitialized) ability.ResetAbility();
        }

        // Puts the character back in play at a position, alive, with its health reset (the level manager's respawn).
        public virtual void RespawnAt(Transform spawnPoint, FacingDirections facingDirection)
        {
            if (!gameObject.activeInHierarchy) gameObject.SetActive(true);
            TotalDie = false;
            if (_controller != null)
            {
                _controller.CollisionsOn();
                _controller.enabled = true;
            }
            Reset();
            transform.position = spawnPoint.position;
            if (DirectionOnSpawn == SpawnFacingDirections.Left) Face(FacingDirections.Left);
            else if (DirectionOnSpawn == SpawnFacingDirections.Right) Face(FacingDirections.Right);
            else Face(facingDirection);
            if (_health != null) _health.Revive();
        }

        #endregion
    }
}
