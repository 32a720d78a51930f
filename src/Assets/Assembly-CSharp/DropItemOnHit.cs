/*
 * Spawns copies of itemPrefab each time this object's Health reports a hit, limited to one drop
 * attempt per coolDown seconds. The number of copies falls as the player's current health ratio
 * rises. All items of one drop are spawned in the same frame. Each gets an upward impulse, either
 * from MinCustomForce..MaxCustomForce or from the fixed 10..15. ExecuteStart lets other code run
 * the OnHit subscription again.
 */
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using NaughtyAttributes;
using Random = UnityEngine.Random;

public class DropItemOnHit : MonoBehaviour
{
    static readonly Dictionary<float, float> DropRanges = new()
    {
        {0.00f, 0.75f},
        {0.25f, 0.50f},
        {0.50f, 0.25f},
        {0.75f, 0.10f},
    };

    [SerializeField]
    GameObject itemPrefab;
    
    [SerializeField, Range(0f, 100f)]
    float dropChancePercent;

    [SerializeField] [MinMaxSlider(0f, 100f)]
    Vector2 dropAmountRange;

    [SerializeField]
    Transform spawnPoint;

    [SerializeField]
    float coolDown = 0.2f;
    
    public Health _health;

    public bool bloodOnReceiveHit;

    //Custom forces
    public float MinCustomForce, MaxCustomForce;
    public bool CustomForce;

    /// <summary>
    /// Holds the game time of the last hit that passed the cooldown; it starts at 0, so with the
    /// default coolDown, hits in the first 0.2 seconds of play are ignored.
    /// </summary>
    float _lastDropTime;

    void Awake()
    {
        if (_health == null)
        {
            _health = GetComponent<Health>();
        }
    }
    
    void Start()
    {
        _health.OnHit += Drop;
    }
    
    void Drop()
    {
        if (Time.time - _lastDropTime < coolDown)
        {
            return;
        }
        // The timestamp is updated before the perk and chance checks, so a hit rejected by those
        // checks still starts a new cooldown.
        _lastDropTime = Time.time;

        if (bloodOnReceiveHit)
        {
            // When bloodOnReceiveHit is set, a drop needs both the BloodOnReceiveHit perk and
            // permission to heal.
            if (!KingPerks.Perks[KingPerks.PerkId.BloodOnReceiveHit].Acquired || !KingVariables._characterHealing.AbilityPermitted)
            {
                return;
            }
        }

        if (Random.value * 100f > dropChancePercent)
        {
            return;
        }

        Vector3 spawn = spawnPoint == null ? transform.position : spawnPoint.position;

        float currentHealPercent = (float)KingVariables._health.CurrentHealth / KingVariables._health.MaximumHealth;
        
        // Picks the highest key strictly below the ratio: at exactly 0.25 only key 0 qualifies,
        // giving 0.75.
        var amountRangeBound = DropRanges
            .Where(pair => pair.Key < currentHealPercent)
            .OrderByDescending(pair => pair.Key)
            .Select(pair => pair.Value)
            .FirstOrDefault();
        
        // A range of 0..4 with 0.5 gives Lerp 2, so two items spawn.
        int dropAmount = (int)Mathf.Lerp(dropAmountRange.x, dropAmountRange.y, amountRangeBound);
        
        for (var i = 0; i < dropAmount; i++)
        {
            if (!Instantiate(itemPrefab, spawn, Quaternion.identity).TryGetComponent(out Rigidbody2D rb))
            {
                continue;
            }
            var direction = i % 2 == 0 ? Vector2.up.Rotate(Random.Range(0f, 60f)) : Vector2.up.Rotate(Random.Range(-60f, 0f));

            if (CustomForce)
            {
                rb.AddForce(direction.normalized * Random.Range(MinCustomForce, MaxCustomForce),
               ForceMode2D.Impulse);
            }
            else
            {
                rb.AddForce(direction.normalized * Random.Range(10f, 15f),
                   ForceMode2D.Impulse);
            }
        }
    }

    /// <summary>
    /// Each call adds one more Drop handler to OnHit.
    /// </summary>
    public void ExecuteStart()
    {
        Start();
    }
}
