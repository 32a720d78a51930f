/*
 * Spawns healing blood droplets when any DamageOnTouch under this object hits a damageable target.
 * Awake gathers the child damage components, including inactive ones, and Start subscribes Drop to
 * their hit events. Drop rolls the chance, turns the player's health fraction into a factor, lerps
 * the droplet count across the amount range (widened by a perk), then spawns and scatters the
 * droplets.
 */
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;

public class ScytheBloodDrop : MonoBehaviour
{
    /// <summary>
    /// Maps health-fraction thresholds to lerp factors; lower health gives a larger factor and so
    /// more droplets.
    /// </summary>
    private static readonly Dictionary<float, float> DropRanges = new()
    {
        {0f, 0.75f},
        {0.25f, 0.5f},
        {0.5f, 0.25f},
        {0.75f, 0.1f}
    };

    [SerializeField] private GameObject bloodPrefab;
    [SerializeField] [Range(0, 100)] private float dropChancePercent;
    [SerializeField] [MinMaxSlider(0, 100)] private Vector2 dropAmountRange;
    [SerializeField] [MinMaxSlider(0, 100)] private Vector2 dropAddWithItem;
    [SerializeField] private int healingResourceAmount = 15;

    public int HealingResourceAmount
    {
        get => healingResourceAmount;
        set => healingResourceAmount = value;
    }

    private DamageOnTouch[] _damages;

    private void Awake()
    {
        _damages = GetComponentsInChildren<DamageOnTouch>(true);
    }

    private void Start()
    {
        foreach (var d in _damages)
        {
            d.onHitDamageable += Drop;
        }
    }

    private void Drop(Health health, int damage)
    {
        if (health.TemporaryInvulnerable || health.Invulnerable)
        {
            return;
        }

        // Random.value lies in [0,1], so with dropChancePercent 30 about 30% of hits continue.
        if (Random.value * 100 > dropChancePercent)
        {
            return;
        }

        var currentHealPercent = (float) KingVariables._health.CurrentHealth /
                                 KingVariables._health.MaximumHealth;
        // Takes the value of the highest key strictly below the health fraction: 0.3 gives 0.5,
        // exactly 0.25 gives 0.75, and 0 matches no key, so FirstOrDefault yields 0.
        var dropFactor = DropRanges.Where(pair => pair.Key < currentHealPercent)
            .OrderByDescending(pair => pair.Key)
            .Select(pair => pair.Value)
            .FirstOrDefault();
        var amountRange = dropAmountRange;
        if (KingPerks.Perks[KingPerks.PerkId.ScytheMoreBlood].Acquired)
        {
            amountRange += dropAddWithItem;
        }
        
        // With range (2, 10) and factor 0.5 the count is 6; the int cast truncates any fraction.
        var dropAmount = (int)Mathf.Lerp(amountRange.x, amountRange.y, dropFactor);
        for (var i = 0; i < dropAmount; i++)
        {
            var droplet = Instantiate(bloodPrefab, health.transform.position, Quaternion.identity);
            if (droplet.TryGetComponent<HealingShardItem>(out var shardItem))
            {
                shardItem.HealingResourceAmount = healingResourceAmount;
            }
            if (droplet.TryGetComponent<Rigidbody2D>(out var rb))
            {
                // Even and odd indices tilt to opposite sides of up, within 60 degrees, so
                // droplets spread both ways.
                var rVector = i % 2 == 0
                    ? Vector2.up.Rotate(Random.Range(0f, 60f))
                    : Vector2.up.Rotate(Random.Range(-60f, 0f));
            
                rb.AddForce(rVector.normalized * Random.Range(10f, 15f), ForceMode2D.Impulse);
            }
        }
    }
}
