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
        // Critical hits of the player's attacks follow the King's crit rate and damage (percent) unless set here.
        public float CritChance = -1f;
        public float CritDamagePercent = -1f;
        public GameObject Owner;
        public MMFeedbacks HitDamageableFeedback;
        public MMFeedbacks HitNonDamageableFeedback;

        // This game's damage numbers: the popup is the game's own DamagePopup (in src/), so it is typed dynamic here and
        // its Initialize(damage, isCritic, health) reached by name.
        [SerializeField] MonoBehaviour damagePopupPrefab;
        public dynamic DamagePopupPrefab { get => damagePopupPrefab; set => damagePopupPrefab = value; }

        public Action<Health, int> onHitDamageable;
        public Action<GameObject, int> onHitNoDamageable;

        public bool IsCritAttack { get; protected set; }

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

        // The damage of one hit: the base damage raised by the game's increases (the full-blood one while the King's
        // healing resource is full), by the critical multiplier for the player's attacks, and by the game's enemy damage
        // multiplier (mythic bosses) for hits on the player.
        protected virtual int ComputeDamage(Health target)
        {
            var owner = OwnerCharacter;
            bool ownerIsPlayer = owner != null && owner.CharacterType == Character.CharacterTypes.Player;
            float percent = DamageCausedIncreasePercent;
            if (ownerIsPlayer && DamageCausedIncreasePercentWhenFullBlood != 0f
                && GameLink.GetOn(GameLink.ComponentNamed(owner.gameObject, "CharacterHealing"), "IsFull", false))
                percent += DamageCausedIncreasePercentWhenFullBlood;
            float damage = DamageCaused * (1f + percent / 100f);

            IsCritAttack = alwaysCrit;
            if (!IsCritAttack && ownerIsPlayer)
            {
                float chance = CritChance >= 0f ? CritChance : GameLink.Static("KingVariables", "_critRate", 0);
                IsCritAttack = chance > 0f && UnityEngine.Random.value * 100f < chance;
            }
            if (IsCritAttack)
                damage *= (CritDamagePercent >= 0f ? CritDamagePercent : GameLink.Static("KingVariables", "_critDamage", 110)) / 100f;

            var targetCharacter = target.GetComponent<Character>();
            if (!ownerIsPlayer && targetCharacter != null && targetCharacter.CharacterType == Character.CharacterTypes.Player)
                damage *= GameLink.Get("enemyDamageMultiplier", 1);
            return Mathf.Max(0, Mathf.RoundToInt(damage));
        }

        protected Character OwnerCharacter => Owner != null ? Owner.GetComponentInParent<Character>() : null;

        protected virtual void OnCollideWithDamageable(Health health)
        {
            var owner = OwnerCharacter;
            if (owner != null && owner.CharacterType == Character.CharacterTypes.Player) onKingHitDamageable?.Invoke();
            int damage = ComputeDamage(health);
            bool vulnerable = !(health.Invulnerable || health.TemporaryInvulnerable || health.TotalInvulnerable);
            onHitDamageable?.Invoke(health, damage);
            if (vulnerable) ApplyKnockback(health);
            health.Damage(damage, Owner, InvincibilityDuration, InvincibilityDuration);
            if (!vulnerable) return;
            HitDamageableFeedback?.PlayFeedbacks(transform.position);
            ShowDamagePopup(health, damage);
        }

        // A damage number over the target, when the game's options show them.
        protected virtual void ShowDamagePopup(Health health, int damage)
        {
            if (damagePopupPrefab == null || !GameLink.Get("haveDamageNumbers", true)) return;
            var popup = Instantiate(damagePopupPrefab, health.transform.position, Quaternion.identity);
            GameLink.CallOn(popup, "Initialize", damage, IsCritAttack, health);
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
