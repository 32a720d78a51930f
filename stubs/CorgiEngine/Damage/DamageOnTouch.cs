// Stand-in for the Corgi Engine's DamageOnTouch (as this game had changed it): a trigger that damages the Health of what it
// touches on its TargetLayerMask (with the game's damage increases and critical hits), knocks the target back unless it is
// immune, gives it invincibility for InvincibilityDuration, and tells the game's hooks what it hit.
using System;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class DamageOnTouch : MonoBehaviour
    {
        public enum KnockbackStyles { NoKnockback, SetForce, AddForce }

        // Fired when an attack of the player's character is about to hit something that has a Health.
        public static Action onKingHitDamageable;

        public LayerMask TargetLayerMask;
        public int DamageCaused = 10;
        public float DamageCausedIncreasePercent;
        public float DamageCausedIncreasePercentWhenFullBlood;
        public KnockbackStyles DamageCausedKnockbackType = KnockbackStyles.SetForce;
        public Vector2 DamageCausedKnockbackForce = new Vector2(10f, 2f);
        public float InvincibilityDuration = 0.5f;
        public bool alwaysCrit;
        public float CritChance;
        public float CritDamagePercent = 110f;
        public GameObject Owner;
        public MMFeedbacks HitDamageableFeedback;
        public MMFeedbacks HitNonDamageableFeedback;

        public Action<Health, int> onHitDamageable;
        public Action<GameObject, int> onHitNoDamageable;

        public bool IsCritAttack { get; protected set; }
        public bool FullBlood { get; set; }

        protected virtual void Awake()
        {
            if (Owner == null) Owner = gameObject;
        }

        protected virtual void OnTriggerEnter2D(Collider2D collider)
        {
            Colliding(collider);
        }

        protected virtual void OnTriggerStay2D(Collider2D collider)
        {
            Colliding(collider);
        }

        protected virtual void Colliding(Collider2D collider)
        {
            if (!isActiveAndEnabled || collider == null) return;
            if ((TargetLayerMask.value & (1 << collider.gameObject.layer)) == 0) return;
            if (Owner != null && collider.transform.IsChildOf(Owner.transform)) return;

            var health = collider.GetComponent<Health>();
            if (health == null) health = collider.GetComponentInParent<Health>();
            if (health != null && health.enabled && health.IsAlive) OnCollideWithDamageable(health);
            else OnCollideWithNonDamageable(collider.gameObject);
        }

        // The damage of one hit: the base damage raised by the game's increases, and by the critical multiplier.
        protected virtual int ComputeDamage()
        {
            float percent = DamageCausedIncreasePercent + (FullBlood ? DamageCausedIncreasePercentWhenFullBlood : 0f);
            float damage = DamageCaused * (1f + percent / 100f);
            IsCritAttack = alwaysCrit || CritChance > 0f && UnityEngine.Random.value * 100f < CritChance;
            if (IsCritAttack) damage *= CritDamagePercent / 100f;
            return Mathf.Max(0, Mathf.RoundToInt(damage));
        }

        protected bool OwnerIsPlayer
        {
            get
            {
                var character = Owner != null ? Owner.GetComponentInParent<Character>() : null;
                return character != null && character.CharacterType == Character.CharacterTypes.Player;
            }
        }

        protected virtual void OnCollideWithDamageable(Health health)
        {
            if (OwnerIsPlayer) onKingHitDamageable?.Invoke();
            int damage = ComputeDamage();
            bool vulnerable = !(health.Invulnerable || health.TemporaryInvulnerable || health.TotalInvulnerable);
            onHitDamageable?.Invoke(health, damage);
            if (vulnerable) ApplyKnockback(health);
            health.Damage(damage, Owner, InvincibilityDuration, InvincibilityDuration);
            if (vulnerable) HitDamageableFeedback?.PlayFeedbacks(transform.position);
        }

        protected virtual void OnCollideWithNonDamageable(GameObject other)
        {
            onHitNoDamageable?.Invoke(other, DamageCaused);
            HitNonDamageableFeedback?.PlayFeedbacks(transform.position);
        }

        // Pushes the target away from the attack, along the knockback force (mirrored to the side it stands on).
        protected virtual void ApplyKnockback(Health health)
        {
            if (DamageCausedKnockbackType == KnockbackStyles.NoKnockback || health.ImmuneToKnockback) return;
            var controller = health.GetComponent<CorgiController>();
            if (controller == null || DamageCausedKnockbackForce == Vector2.zero) return;
            Vector3 from = Owner != null ? Owner.transform.position : transform.position;
            float side = health.transform.position.x >= from.x ? 1f : -1f;
            var force = new Vector2(DamageCausedKnockbackForce.x * side, DamageCausedKnockbackForce.y);
            if (DamageCausedKnockbackType == KnockbackStyles.SetForce) controller.SetForce(force);
            else controller.AddForce(force);
            if (force.y > 0f) health.CanAerialRecover = true;
        }
    }
}
