/*
 * When the owner dies, throws coins of one prefab in three independent rolls: a base amount, an
 * amount scaled by the zone level, and a bonus from the king's coin perks. The prefab's value
 * picks the tier, with 50 as gold, 10 as silver and anything else as bronze, and each tier sets
 * its own chances and ranges. The drop coroutines run on LevelManager's instance, so their
 * lifetime is tied to that manager rather than to this object.
 */
using System.Collections;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class DropCoinsOnDeath : MonoBehaviour
{
    [SerializeField] private CoinItem coinItemPrefab;
    [SerializeField] private Transform spawnPoint;
    public Health _health;
    private int _baseAmount;
    private int _levelAmount;
    private int _perksAmount;
    private bool isGold, isSilver, isBronze;

    private void Awake()
    {
        // Removes the other copies on this object that use the same prefab, so only one per prefab
        // stays to subscribe to OnDeath.
        foreach (var drop in GetComponents<DropCoinsOnDeath>().Where(drop => drop != this && drop.coinItemPrefab == coinItemPrefab))
        {
            DestroyImmediate(drop, false);
        }

        // A health assigned in the inspector takes priority over the one on this object.
        if (_health == null)
        {
            _health = GetComponent<Health>();
        }
    }

    private void Start()
    {
        // Subscribes in Start, after Awake has resolved _health.
        _health.OnDeath += Drop;
        if (coinItemPrefab.value == 50)
        {
            isGold = true;
        }
        else if (coinItemPrefab.value == 10)
        {
            isSilver = true;
        }
        else
        {
            isBronze = true;
        }
    }

    private void Drop()
    {
        // A disabled component still receives OnDeath but drops nothing.
        if (!enabled) return;
        DropBaseAmount();
        DropLevelAmount();
        DropKingPerksAmount();
    }

    private void DropBaseAmount()
    {
        float chance = 0;
        if (isGold)
        {
            chance = 5;
            // Integer Random.Range excludes its maximum: (1,1) returns 1, silver's (1,3) gives 1
            // or 2, and bronze gets 3 to 5.
            _baseAmount = UnityEngine.Random.Range(1, 1);
        }
        else if (isSilver)
        {
            chance = 50;
            _baseAmount = UnityEngine.Random.Range(1, 3);
        }
        else
        {
            chance = 100;
            _baseAmount = UnityEngine.Random.Range(3, 6);
        }
        LevelManager.Instance.StartCoroutine(DropCoins(chance, _baseAmount));
    }

    private void DropLevelAmount()
    {
        float chance = 0;
        if (isGold)
        {
            chance = 100;
            // Gold gets exactly zoneLevel/5, cut down to a whole number; level 12 gives 2.
            var amount = GameManager.Instance.CurrentSceneConfig2.zoneLevel / 5f;
            _levelAmount = (int) UnityEngine.Random.Range(amount, amount);
        }
        else if (isSilver)
        {
            chance = 100;
            var amount = GameManager.Instance.CurrentSceneConfig2.zoneLevel / 3f;
            // Each coin perk widens the float maximum by 2; at level 9 with one perk the range is
            // 3 to 5, which becomes 3 or 4 unless the roll is exactly 5.
            _levelAmount = (int)UnityEngine.Random.Range(amount, amount + 2 * KingVariables._moreCoinsPerks);
        }
        else
        {
            chance = 100;
            var amount = GameManager.Instance.CurrentSceneConfig2.zoneLevel / 2f;
            _levelAmount = (int)UnityEngine.Random.Range(amount, amount + 2 * KingVariables._moreCoinsPerks);
        }
        
        LevelManager.Instance.StartCoroutine(DropCoins(chance, _levelAmount));
    }
    
    private void DropKingPerksAmount()
    {
        float chance = 0;
        // Only gold and silver set a perk amount; bronze leaves the chance at 0.
        if (KingVariables._moreCoinsPerks > 0)
        {
            if (isGold)
            {
                chance = 5;
                // With the maximum excluded, one perk gives gold 1 coin and three perks give 1 or
                // 2.
                _perksAmount = UnityEngine.Random.Range(1, KingVariables._moreCoinsPerks);
            }
            else if (isSilver)
            {
                chance = 50;
                _perksAmount = UnityEngine.Random.Range(KingVariables._moreCoinsPerks, 3 * KingVariables._moreCoinsPerks);
            }

            LevelManager.Instance.StartCoroutine(DropCoins(chance, _perksAmount));
        }
    }

    private IEnumerator DropCoins(float dropChance, int amount)
    {
        // A single roll decides the whole batch: with chance 50, about half of the calls drop
        // every coin and the rest drop none.
        if (UnityEngine.Random.value * 100 > dropChance) yield break;
        // The spawn point is read once, so every coin in the batch starts from the same place.
        var spawn = spawnPoint == null ? transform.position : spawnPoint.position;

        for (var i = 0; i < amount; i++)
        {
            // One coin per frame, with the wait coming before each spawn.
            yield return null;
            if (Instantiate(coinItemPrefab, spawn, Quaternion.identity).TryGetComponent<Rigidbody2D>(out Rigidbody2D rg))
            {
                var direction = (i % 2 == 0
                    ? ExtensionMethods.Rotate(Vector2.up, UnityEngine.Random.Range(0f, 60f))
                    : ExtensionMethods.Rotate(Vector2.up, UnityEngine.Random.Range(-60f, 0f)));
                rg.AddForce(direction.normalized * UnityEngine.Random.Range(10f, 15f), ForceMode2D.Impulse);
            }
        }
    }
}
