// Stand-in for the Corgi Engine's CharacterAbility: the base of the abilities, with the lifecycle hooks that the Character
// calls each frame (input, early/normal/late process, animator) and the components they work on; input comes from Rewired.
using MoreMountains.Tools;
using Rewired;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class CharacterAbility : MonoBehaviour
    {
        public bool AbilityPermitted = true;

        public bool AbilityInitialized { get; protected set; }

        protected Character _character;
        protected CorgiController _controller;
        protected Health _health;
        protected Animator _animator;
        protected CharacterGravity _characterGravity;
        protected CharacterHorizontalMovement _characterHorizontalMovement;
        protected MMStateMachine<CharacterStates.MovementStates> _movement;
        protected MMStateMachine<CharacterStates.CharacterConditions> _condition;
        protected Player player;

        protected virtual void Start()
        {
            Initialization();
        }

        protected virtual void Initialization()
        {
            _character = GetComponent<Character>();
            _controller = GetComponent<CorgiController>();
            _health = GetComponent<Health>();
            _characterGravity = GetComponent<CharacterGravity>();
            _characterHorizontalMovement = GetComponent<CharacterHorizontalMovement>();
            if (_character != null)
            {
                if (_character.MovementState == null) _character.Initialization();
                _animator = _character._animator;
                _movement = _character.MovementState;
                _condition = _character.ConditionState;
            }
            if (_animator == null) _animator = GetComponent<Animator>();
            player = ReInput.players.GetPlayer(0);
            AbilityInitialized = true;
        }

        // Whether this character reads the device: the player's character does, AI characters are driven by their brain.
        protected bool ReadsInput => _character != null && _character.CharacterType == Character.CharacterTypes.Player && player != null;

        public virtual void EarlyProcessAbility()
        {
            if (ReadsInput) HandleInput();
        }

        protected virtual void HandleInput() { }

        public virtual void ProcessAbility() { }

        public virtual void LateProcessAbility() { }

        public virtual void UpdateAnimator() { }

        public virtual void ResetAbility() { }

        public virtual void PermitAbility(bool abilityPermitted)
        {
            AbilityPermitted = abilityPermitted;
        }

        // The states in which an ability may act: alive, not frozen or paused, and permitted.
        protected bool CanAct =>
            AbilityPermitted && _condition != null && _condition.CurrentState == CharacterStates.CharacterConditions.Normal;
    }
}
