/*
 * Holds one spawn entry of a wave: which prefab to spawn, how many copies and where. ArenaSystem
 * prefers EnemyPrefab when both prefabs are set.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

[System.Serializable]
public class ArenaEnemy
{
  [SerializeField] Health enemyPrefab;
  [SerializeField] GameObject enemyPrefabGameObject;
  [SerializeField] int enemiesAmount;
  [SerializeField] Transform enemiesSpawnPoint;

  public Health EnemyPrefab { get => enemyPrefab; set => enemyPrefab = value; }
  public GameObject EnemyPrefabGameObject { get => enemyPrefabGameObject; set => enemyPrefabGameObject = value; }
  public int EnemiesAmount { get => enemiesAmount; set => enemiesAmount = value; }
  public Transform EnemiesSpawnPoint { get => enemiesSpawnPoint; set => enemiesSpawnPoint = value; }
}
