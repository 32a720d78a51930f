/*
 * Spawns rewards in waves from fixed points: dark matter pebbles aimed roughly at the king, coins,
 * and healing shards. Each public method skips non-positive amount or waves unless force is set,
 * then starts a coroutine that places one item per spawn point per frame. The coroutine pauses
 * 0.18 seconds between waves. Dark matter and coins split the amount evenly over points and waves,
 * cutting each share down to a whole number.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DarkMatterSpawner : MonoBehaviour
{
    [SerializeField] Transform[] spawnPoints;
    [SerializeField] DarkMatterPebbleItem darkMatterPrefab;

    [SerializeField] Transform[] coinSpawnPoints;
    [SerializeField] CoinItem coinItemPrefab;

    [SerializeField] HealingShardItem bloodItem;

    public void SpawnDarkMatter(int amount, int waves, bool force = false)
    {
        // With force set, the coroutine starts anyway; waves of zero or less then spawn nothing,
        // because the loop never runs.
        if (!force)
        {
            if (amount <= 0 || waves <= 0) return;
        }
        StartCoroutine(SpawnCoroutine(amount, waves));
    }

    IEnumerator SpawnCoroutine(int amount, int waves)
    {
        // Example: an amount of 100 over 4 points and 3 waves gives 8.33, so each pebble holds 8
        // and 96 of the 100 are handed out.
        float amountPerItem = (float)amount / (float)spawnPoints.Length / waves;
        for (int i = 0; i < waves; i++)
        {
            foreach (var spawnPoint in spawnPoints)
            {
                // Aims each pebble from its point toward the king, then adds a random offset;
                // integer Random.Range excludes its maximum, so the offset runs from -20 to 19
                // degrees.
                float angle = Vector2.SignedAngle(Vector2.right, KingVariables._theKing.transform.position - spawnPoint.position);
                angle += UnityEngine.Random.Range(-20, 20);
                var dm = Instantiate(darkMatterPrefab, spawnPoint.position, Unity.Mathematics.quaternion.identity);
                dm.value = (int)amountPerItem;
                dm.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
                yield return null;
            }
            yield return new WaitForSeconds(0.18f);
        }
    }
    public void SpawnCoins(int amount, int waves, bool force = false)
    {
        if (!force)
        {
            if (amount <= 0 || waves <= 0)
                return;
        }
        StartCoroutine(SpawnCoinsCoroutine(amount, waves));
    }


    IEnumerator SpawnCoinsCoroutine(int amount, int waves)
    {
        float amountPerItem = (float)amount / (float)coinSpawnPoints.Length / waves;
        for (int i = 0; i < waves; i++)
        {
            foreach (var spawnPoint in coinSpawnPoints)
            {
                // Coins wait a frame before each spawn, whereas pebbles wait after.
                yield return null;
                var coin = Instantiate(coinItemPrefab, spawnPoint.position, Unity.Mathematics.quaternion.identity);
                coin.value = (int)amountPerItem;
            }
            yield return new WaitForSeconds(0.18f);
        }
    }

    public void SpawnBlood(int amount, int waves, bool force = false)
    {
        if (!force)
        {
            if (amount <= 0 || waves <= 0)
                return;
        }
        StartCoroutine(SpawnBloodCoroutine(amount, waves));
    }

    /// <summary>
    /// Spawns one shard per coin spawn point per wave; amount only decides whether the call runs.
    /// </summary>
    IEnumerator SpawnBloodCoroutine(int amount, int waves)
    {
        for (int i = 0; i < waves; i++)
        {
            foreach (var spawnPoint in coinSpawnPoints)
            {
                yield return null;
                Instantiate(bloodItem, spawnPoint.position, Unity.Mathematics.quaternion.identity);
            }
            yield return new WaitForSeconds(0.18f);
        }
    }
}
