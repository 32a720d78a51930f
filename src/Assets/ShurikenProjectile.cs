/*
 * Limits how many damageable targets a bouncing shuriken can hit before its life ends, counting
 * each hit reported by DamageOnTouch. Each of the two extra-hit perks raises the limit by one.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class ShurikenProjectile : BouncingMissileController
{
    [Header("Hits")] [SerializeField] private DamageOnTouch damageOnTouch;
    [SerializeField] private int maxHits;
    private int _currentHits;


    protected override void Awake()
    {
        base.Awake();
        damageOnTouch.onHitDamageable += OnHitDamageable;
        if (KingPerks.Perks[KingPerks.PerkId.ShurikenExtraHit1].Acquired)
        {
            maxHits += 1;
        }

        if (KingPerks.Perks[KingPerks.PerkId.ShurikenExtraHit2].Acquired)
        {
            maxHits += 1;
        }
    }

    private void OnHitDamageable(Health health, int damage)
    {
        if (health.Invulnerable || health.TemporaryInvulnerable)
        {
            return;
        }

        // Invulnerable targets are not counted. For example, maxHits 2 plus both perks means the
        // fourth counted hit ends the shuriken.
        _currentHits++;
        if (_currentHits >= maxHits)
        {
            LifeOver();
        }
    }
}
