/*
 * Makes a bouncing missile behave as an arrow. Start turns on target chasing from the SnipedArrow
 * perk. For a dark arrow with the PierceArrow perk, Start also takes the enemy layers out of the
 * impact mask. A dark arrow ignores any contact with a light-layer object that carries either
 * light border component when its own collider is outside that border. Other collisions go to the
 * base class, and triggers are sorted into enemy or wall impacts.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

public class ArrowBouncingMissileController : BouncingMissileController
{
    [SerializeField] private bool darkArrow;
    private LayerMask _lightLayer;
    private LayerMask _enemiesLayer;

    protected override void Start()
    {
        base.Start();

        canChaseTarget = KingPerks.Perks[KingPerks.PerkId.SnipedArrow].Acquired;
        _lightLayer = LayerMask.GetMask("Light");
        _enemiesLayer = LayerMask.GetMask("Enemies", "FlyingEnemies");

        if(darkArrow && KingPerks.Perks[KingPerks.PerkId.PierceArrow].Acquired)
        {
            // Taking the enemy layers out of ImpactLayers makes the later ImpactLayers.Match check
            // in OnTriggerEnter2D fail for enemies, so a piercing dark arrow never runs an enemy
            // impact.
            ImpactLayers -= _enemiesLayer;
        }
    }

    protected override void OnCollisionEnter2D(Collision2D collision)
    {
        // Returning early drops the whole contact, including the base handling, so a dark arrow
        // passes through a light while it is outside that light's border.
        if(darkArrow && _lightLayer.Match(collision.gameObject))
        {
            if(collision.gameObject.TryGetComponent<CosmosMiniChaosLight>(out CosmosMiniChaosLight miniChaosLight) && !miniChaosLight.CheckInsideBorder(_collider2D) ||
                collision.gameObject.TryGetComponent<QueenBossLightRing>(out QueenBossLightRing queenBossLightRing) && !queenBossLightRing.CheckInsideBorder(_collider2D))
            {
                return;
            }
        }

        base.OnCollisionEnter2D(collision);
    }

    protected override void OnTriggerEnter2D(Collider2D other)
    {
        if(darkArrow && _lightLayer.Match(other))
        {
            if(other.TryGetComponent<CosmosMiniChaosLight>(out CosmosMiniChaosLight miniChaosLight) && !miniChaosLight.CheckInsideBorder(_collider2D) ||
               other.TryGetComponent<QueenBossLightRing>(out QueenBossLightRing queenBossLightRing) && !queenBossLightRing.CheckInsideBorder(_collider2D))
            {
                return;
            }
        }

        if(CanImpact && ImpactLayers.Match(other.gameObject))
        {
            // When _goThroughEnemies is set, an enemy hit is handled as a wall impact instead.
            if(_enemiesLayer.Match(other.gameObject) && !_goThroughEnemies)
            {
                ImpactOnTriggerEnemy();
            }
            else
            {
                ImpactOnTriggerWall();
            }
        }
    }
}
