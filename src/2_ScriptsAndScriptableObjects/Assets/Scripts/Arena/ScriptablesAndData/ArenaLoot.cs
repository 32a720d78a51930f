/*
 * Holds one loot entry of a wave: the prefab, how many copies to spawn and where to spawn them.
 */
using UnityEngine;

[System.Serializable]
public class ArenaLoot
{
  [SerializeField] GameObject lootPrefab;
  [SerializeField] int lootAmount;
  [SerializeField] Transform lootSpawnPoint;

  public GameObject LootPrefab { get => lootPrefab; set => lootPrefab = value; }
  public int LootAmount { get => lootAmount; set => lootAmount = value; }
  public Transform LootSpawnPoint { get => lootSpawnPoint; set => lootSpawnPoint = value; }
}
