// Stand-in for the Corgi Engine's Health (as this game had changed it): damage lowers the health unless the object is
// invulnerable (then the zero-damage hooks fire), the hit hooks and feedbacks fire, a hit gives temporary invincibility for
// its duration and flickers the sprite, zero health kills (death hooks, dead condition, player death event or the object
// put away), revive brings it back. This game's additions: the pre-damage hook, boss health figures, fixed damage,
// knockback and dark immunity, the aerial recovery window.
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class Health : MonoBehaviour
    {
        public delegate void OnHitDelegate();
        public delegate void OnHitDamageDelegate(Health receiver, GameObject instigator, int damage, float flickerDuration, float invincibilityDuration);
        public delegate void OnDeathDelegate();
        public delegate void OnReviveDelegate();
        public delegate void OnHealthDeathDelegate(Health health);

        // This game's perk that makes the King take double damage while it doubles his own.
        public static bool KingMaxDamageReceived;

        public int CurrentHealth;
        public int InitialHealth = 10;
        public int MaximumHealth = 10;
        public int BaseHealth;
        public int DamagepopupMinimumHealth;

        public bool Invulnerable;
        public bool TemporaryInvulnerable;
        public bool TotalInvulnerable;
        public bool ImmuneToKnockback;
        public bool ImmuneToDark;
        public bool SlimeDeath;
        public bool IgnoreDamagePopupInvulnerable;
        public bool ForceAim;
        public bool FixedDamage;
        public int FixedDamageAmount;

        public MMFeedbacks DamageFeedbacks;
        public MMFeedbacks DeathFeedbacks;
        public bool deathFeedbacksBothSides = true;
        public Color FlickerColor = new Color(1f, 0.2f, 0.2f, 1f);

        public bool DestroyOnDeath = true;
        public float DelayBeforeDestruction;
        public bool DisableCollisionsOnDeath = true;

        public OnHitDelegate OnHit;
        public OnHitDelegate OnHitZero;
        public OnHitDelegate OnHitPreDamage;
        public OnHitDamageDelegate OnHitDamage;
        public OnHitDamageDelegate OnHitZeroDamage;
        public OnDeathDelegate OnDeath;
        public OnReviveDelegate OnRevive;
        public OnHealthDeathDelegate OnHealthDeath;
        // This game's hook for an enemy that splits into new ones (the arenas count them); Health itself never splits.
        public System.Action<Health> onDivide;

        public bool IsAlive => CurrentHealth > 0;
        public bool IsRespawning { get; internal set; }
        public bool IsFlickering { get; protected set; }
        public bool CanAerialRecover { get; set; }
        public bool DoAerialRecover { get; set; }

        protected Character _character;
        protected CorgiController _controller;
        protected Animator _animator;
        protected SpriteRenderer _renderer;
        protected Color _initialColor = Color.white;
        protected Coroutine _invincibilityCoroutine;
        protected Coroutine _flickerCoroutine;
        protected bool _initialized;
        protected bool _dead;

        protected virtual void Awake()
        {
            Initialization();
        }

        public virtual void Initialization()
        {
            _character = GetComponent<Character>();
            _controller = GetComponent<CorgiController>();
            _animator = _character != null && _character._animator != null ? _character._animator : GetComponent<Animator>();
            _renderer = GetComponentInChildren<SpriteRenderer>();
            if (_renderer != null) _initialColor = _renderer.color;
            if (!_initialized) CurrentHealth = InitialHealth;
            _initialized = true;
        }

        protected virtual void Update()
        {
            // The aerial recovery window lasts while a knocked-back body is in the air.
            if (CanAerialRecover && (_controller == null || _controller.State.IsGrounded || DoAerialRecover))
            {
                CanAerialRecover = false;
                DoAerialRecover = false;
            }
        }

        protected bool IsPlayer => _character != null && _character.CharacterType == Character.CharacterTypes.Player;

        public virtual void Damage(int damage, GameObject instigator, float flickerDuration, float invincibilityDuration, bool feedbacks = true)
        {
            OnHitPreDamage?.Invoke();
            if (!gameObject.activeInHierarchy || !IsAlive) return;
            if (Invulnerable || TemporaryInvulnerable || TotalInvulnerable)
            {
                OnHitZero?.Invoke();
                OnHitZeroDamage?.Invoke(this, instigator, damage, flickerDuration, invincibilityDuration);
                return;
            }

            if (FixedDamage) damage = FixedDamageAmount;
            if (KingMaxDamageReceived && IsPlayer) damage *= 2;
            // Damage here changes only the number; Corgi's Health also refreshes its health bar at
            // this point, which this stub does not do.
            CurrentHealth = Mathf.Max(0, CurrentHealth - damage);

            OnHit?.Invoke();
            OnHitDamage?.Invoke(this, instigator, damage, flickerDuration, invincibilityDuration);
            if (feedbacks && DamageFeedbacks != null) DamageFeedbacks.PlayFeedbacks(transform.position, damage);
            SetAnimatorTrigger("Damage");

            if (CurrentHealth <= 0)
            {
                Kill();
                return;
            }

            if (invincibilityDuration > 0f && gameObject.activeInHierarchy)
            {
                if (_invincibilityCoroutine != null) StopCoroutine(_invincibilityCoroutine);
                TemporaryInvulnerable = true;
                _invincibilityCoroutine = StartCoroutine(EndInvincibility(invincibilityDuration));
            }
            if (flickerDuration > 0f) Flicker(flickerDuration);
        }

        protected virtual IEnumerator EndInvincibility(float delay)
        {
            yield return new WaitForSeconds(delay);
            TemporaryInvulnerable = false;
            _invincibilityCoroutine = null;
        }

        public virtual void Kill()
        {
            if (_dead && CurrentHealth <= 0) return;
            _dead = true;
            CurrentHealth = 0;
            TemporaryInvulnerable = false;
            ResetFlick();

            if (_character != null && _character.ConditionState != null)
            {
                _character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Dead);
                if (IsPlayer) _character.TotalDie = true;
            }
            if (_controller != null)
            {
                _controller.SetForce(Vector2.zero);
                if (DisableCollisionsOnDeath && !IsPlayer) _controller.CollisionsOff();
            }
            SetAnimatorTrigger("Death");

            OnDeath?.Invoke();
            OnHealthDeath?.Invoke(this);
            DeathFeedbacks?.PlayFeedbacks(transform.position);

            if (IsPlayer)
            {
                CorgiEngineEvent.Trigger(CorgiEngineEventTypes.PlayerDeath, _character);
                return;
            }
            if (!DestroyOnDeath) return;
            if (DelayBeforeDestruction > 0f && gameObject.activeInHierarchy) Invoke(nameof(DestroyObject), DelayBeforeDestruction);
            else DestroyObject();
        }

        // A dead object with an AutoRespawn waits for its respawn; any other one is put away.
        protected virtual void DestroyObject()
        {
            var autoRespawn = GetComponent<AutoRespawn>();
            if (autoRespawn != null && autoRespawn.enabled) autoRespawn.Kill();
            else gameObject.SetActive(false);
        }

        public virtual void Revive()
        {
            if (!_initialized) Initialization();
            CancelInvoke(nameof(DestroyObject));
            _dead = false;
            CurrentHealth = Mathf.Max(1, Mathf.Min(InitialHealth, MaximumHealth > 0 ? MaximumHealth : InitialHealth));
            TemporaryInvulnerable = false;
            IsRespawning = false;
            ResetFlick();
            if (_controller != null) _controller.CollisionsOn();
            if (_character != null && _character.ConditionState != null)
            {
                _character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
                _character.MovementState.ChangeState(CharacterStates.MovementStates.Idle);
            }
            SetAnimatorBool("Alive", true);
            OnRevive?.Invoke();
        }

        public virtual void GetHealth(int health, GameObject instigator)
        {
            // Only the value changes in this stub, while Corgi's GetHealth also refreshes the
            // health bar.
            CurrentHealth = Mathf.Min(CurrentHealth + health, MaximumHealth);
        }

        public virtual void SetHealth(int newValue)
        {
            CurrentHealth = Mathf.Clamp(newValue, 0, MaximumHealth);
        }

        public virtual void ResetHealthToMaxHealth()
        {
            CurrentHealth = MaximumHealth;
        }

        public virtual void DamageEnabled()
        {
            Invulnerable = false;
        }

        public virtual void DamageDisabled()
        {
            Invulnerable = true;
        }

        #region Flicker

        protected virtual void Flicker(float duration)
        {
            if (_renderer == null || !gameObject.activeInHierarchy) return;
            if (_flickerCoroutine != null) StopCoroutine(_flickerCoroutine);
            _flickerCoroutine = StartCoroutine(FlickerRoutine(duration, FlickerColor));
        }

        protected virtual IEnumerator FlickerRoutine(float duration, Color color)
        {
            IsFlickering = true;
            float end = Time.time + duration;
            bool on = false;
            while (Time.time < end)
            {
                on = !on;
                _renderer.color = on ? color : _initialColor;
                yield return new WaitForSeconds(0.05f);
            }
            _renderer.color = _initialColor;
            IsFlickering = false;
            _flickerCoroutine = null;
        }

        // Stops a flicker and puts the sprite's color back.
        public virtual void ResetFlick()
        {
            if (_flickerCoroutine != null) StopCoroutine(_flickerCoroutine);
            _flickerCoroutine = null;
            IsFlickering = false;
            if (_renderer != null) _renderer.color = _initialColor;
        }

        // This game's short grey flicker when the King cannot heal.
        public virtual void CantHealFlick()
        {
            if (_renderer == null || !gameObject.activeInHierarchy) return;
            if (_flickerCoroutine != null) StopCoroutine(_flickerCoroutine);
            _flickerCoroutine = StartCoroutine(FlickerRoutine(0.3f, Color.grey));
        }

        #endregion

        protected void SetAnimatorTrigger(string name)
        {
            if (_animator != null) _animator.SetTrigger(name);
        }

        protected void SetAnimatorBool(string name, bool value)
        {
            if (_animator != null) _animator.SetBool(name, value);
        }
    }
}
