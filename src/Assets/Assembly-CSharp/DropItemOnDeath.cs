/*
 * Subscribes three independent handlers to this object's death: an itemPrefab burst, a potion drop
 * and a dark portal drop, each with its own chance roll. Awake first removes other DropItemOnDeath
 * components on the same object that use the same prefab. The burst runs as a coroutine on the
 * LevelManager instance. It is skipped when healing is not permitted or in a Mythic boss rush, and
 * its count falls as the player's health ratio rises. The potion and portal drops each spawn one
 * GameManager prefab at once, with a random impulse and spin.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using NaughtyAttributes;
using Random = UnityEngine.Random;

public class DropItemOnDeath : MonoBehaviour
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
    
    [SerializeField]
    Vector2 dropAmountsRange = new(2f, 4f);
    
    [SerializeField]
    Transform spawnPoint;

    public Health _health;

    [Header("Potion")]
    [SerializeField]
    bool cantDropPotion = false;
    [SerializeField, Range(0f, 100f)]
    float dropChancePercentPotions = 10f;
    
    [Header("Potion")]
    [SerializeField]
    bool cantDropDarkPortal = false;
    [SerializeField, Range(0f, 100f)]
    float dropChancePercentDarkPortal = 0.1f;

    void Awake()
    {
        // Any other component here with the same itemPrefab is destroyed immediately, leaving one
        // component per prefab to subscribe in Start.
        var drops = GetComponents<DropItemOnDeath>()
            .Where(drop => drop != this && drop.itemPrefab == itemPrefab);
        
        foreach (var dropItemOnDeath in drops)
        {
            DestroyImmediate(dropItemOnDeath, false);
        }

        if (_health == null)
        {
            _health = GetComponent<Health>();
        }
    }
    
    void Start()
    {
        // All three handlers roll separately, so a single death can yield any combination of the
        // three drops.
        _health.OnDeath += Drop;
        _health.OnDeath += DropPotion;
        _health.OnDeath += DropDarkPortal;
    }

    void Drop()
    {
        LevelManager.Instance.StartCoroutine(DropCoroutine());
    }

    IEnumerator DropCoroutine() 
    {
        if (!KingVariables._characterHealing.AbilityPermitted)
        {
            yield break;
        }
        
        if (LevelManager.Instance.IsBossRushScene 
            && 
            GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            yield break;
        }

        // Random.value lies in [0, 1], so with dropChancePercent at 30 the drop goes ahead when
        // the scaled roll is 30 or less.
        if (Random.value * 100f > dropChancePercent)
        {
            yield break;
        }

        Vector3 spawn = spawnPoint == null ? transform.position : spawnPoint.position;
        
        float currentHealPercent = (float)KingVariables._health.CurrentHealth / KingVariables._health.MaximumHealth;

        // Bands by health ratio: 0.8 gives 0.10, 0.6 gives 0.25, 0.3 gives 0.50, and anything
        // below 0.25 gives 0.75. The lower the player's health, the nearer the count moves to the
        // top of the range.
        var amountRangeBound = currentHealPercent switch
        {
            >= 0.75f => 0.10f,
            >= 0.50f => 0.25f,
            >= 0.25f => 0.50f,
            _ => 0.75f
        };

        // With the default range of 2..4, a value of 0.75 gives Lerp 3.5, truncated to 3; a value
        // of 0.10 gives 2.2, truncated to 2.
        int dropAmount = (int)Mathf.Lerp(dropAmountsRange.x, dropAmountsRange.y, amountRangeBound);
        
        // The BloodOnDeath perk adds two items on top of dropAmount; the bound is re-evaluated on
        // every iteration.
        for (var i = 0; i < dropAmount + (KingPerks.Perks[KingPerks.PerkId.BloodOnDeath].Acquired ? 2 : 0); i++)
        {
            yield return null;

            // A spawned item without a Rigidbody2D stays where it spawned, with no impulse.
            if (!Instantiate(itemPrefab, spawn, Quaternion.identity).TryGetComponent(out Rigidbody2D rb)) 
                continue;
            
            var direction = i % 2 == 0 ? Vector2.up.Rotate(Random.Range(0f, 60f)) : Vector2.up.Rotate(Random.Range(-60f, 0f));
            
            rb.AddForce(direction.normalized * Random.Range(10f, 15f), ForceMode2D.Impulse);
        }
    }
    
    [Button(enabledMode: EButtonEnableMode.Always)]
    void DropPotion()
    {
        if (cantDropPotion)
        {
            return;
        }

        // The PotionsChance perk triples the threshold, so the default 10 percent becomes 30.
        if (Random.value * 100f > dropChancePercentPotions * (KingPerks.Perks[KingPerks.PerkId.PotionsChance].Acquired ? 3 : 1))
        {
            return;
        }

        // When potion loads are already full, a further coin flip must also pass, which halves the
        // remaining chance.
        if (KingVariables._skillController.potionCurrentLoads == KingVariables._skillController.potionMaxLoads
            && Random.value * 100f > 50f)
        {
            return;
        }

        Vector3 spawn = spawnPoint == null ? transform.position : spawnPoint.position;

        if (Instantiate(GameManager.Instance.potionPrefab, spawn, Quaternion.identity).TryGetComponent(out Rigidbody2D rb))
        {
            // A coin flip picks the side; the two angle ranges overlap between -10 and 10 degrees.
            var direction = Random.value > 0.5 ? Vector2.up.Rotate(Random.Range(10f, 60f)) : Vector2.up.Rotate(Random.Range(-60f, 10f));
            
            rb.AddForce(direction.normalized * Random.Range(10f, 15f), ForceMode2D.Impulse);
            // The torque is given the opposite sign to the horizontal part of the launch
            // direction.
            rb.AddTorque(direction.x > 0 ? Random.Range(-1, -3) : Random.Range(1, 3), ForceMode2D.Impulse);
        }
    }
    
    [Button(enabledMode: EButtonEnableMode.Always)]
    void DropDarkPortal()
    {
        if (cantDropDarkPortal)
        {
            return;
        }

        // The portal chance is tripled by the same PotionsChance perk, so 0.1 percent becomes 0.3.
        if (Random.value * 100f > dropChancePercentDarkPortal * (KingPerks.Perks[KingPerks.PerkId.PotionsChance].Acquired ? 3 : 1))
        {
            return;
        }

        // No portal drops while dark portal loads are at their maximum.
        if (KingVariables._skillController.darkPortalCurrentLoads == KingVariables._skillController.darkPortalMaxLoads)
        {
            return;
        }

        Vector3 spawn = spawnPoint == null ? transform.position : spawnPoint.position;

        if (Instantiate(GameManager.Instance.darkPortalPrefab, spawn, Quaternion.identity).TryGetComponent(out Rigidbody2D rb))
        {
            var direction = Random.value > 0.5 ? Vector2.up.Rotate(Random.Range(10f, 60f)) : Vector2.up.Rotate(Random.Range(-60f, 10f));
            
            rb.AddForce(direction.normalized * Random.Range(10f, 15f), ForceMode2D.Impulse);
            rb.AddTorque(direction.x > 0 ? Random.Range(-1, -3) : Random.Range(1, 3), ForceMode2D.Impulse);
        }
    }
}
