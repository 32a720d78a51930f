/*
 * Stores one wave's settings and the runtime counters that ArenaSystem's waits poll. Kills,
 * split-off enemies and pickups are counted through handlers that ArenaSystem subscribes. Restore
 * zeroes the counters so the wave can run again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class ArenaWave
{
  [Header("Timing")]
  [SerializeField] float waitTime;
  /// <summary>
  /// Seconds after the wave's spawning starts before closePortals fires.
  /// </summary>
  [SerializeField] float closePortalsTime;
  [SerializeField] WaitTimeType waitFrom;
  
  [Header("Enemies")]
  [SerializeField] List<ArenaEnemy> enemies;
  
  [Header("Loots")]
  [SerializeField] List<ArenaLoot> loots;

  [Header("Events")]
  public UnityEvent<ArenaWave> onStartIndividualWave;
  public UnityEvent<ArenaWave> closePortals;
  public UnityEvent<ArenaWave> onAllEnemiesDead;
  public UnityEvent<ArenaWave> onAllLootPicked;

  int _addEnemies;
  int _enemiesKilled;
  int _lootsPicked;

  public float WaitTime { get => waitTime; set => waitTime = value; }
  public WaitTimeType WaitFrom { get => waitFrom; set => waitFrom = value; }
  public List<ArenaEnemy> Enemies { get => enemies; set => enemies = value; }
  public List<ArenaLoot> Loot { get => loots; set => loots = value; }

  public void Restore()
  {
    _addEnemies = 0;
    _enemiesKilled = 0;
    _lootsPicked = 0;
  }

  public bool AllEnemiesAreDead()
  {
    // Example: entries of 3 and 2 enemies with one split give a target of 6 kills. The event fires
    // on every call that returns true.
    bool done = _enemiesKilled >= enemies.Sum(enemy => enemy.EnemiesAmount) + _addEnemies;
    if (done)
      onAllEnemiesDead.Invoke(this);
    return done;
  }

  public void onStartIndividualWaveMethod()
  {
    onStartIndividualWave.Invoke(this);
  }

  public IEnumerator closePortalsCoroutine()
  {
    yield return new WaitForSeconds(closePortalsTime);
    closePortals.Invoke(this);
  }

  public bool AllLootsArePicked()
  {
    // With no loot entries the sum is 0, so this is true from the start.
    bool done = _lootsPicked >= loots.Sum(loot => loot.LootAmount);
    if (done)
      onAllLootPicked.Invoke(this);
    return done;
  }

  public void AddEnemySpawn(Health enemy)
  {
    _addEnemies++;
  }

  public void EnemyKilled()
  {
    _enemiesKilled++;
  }

  public void LootPicked()
  {
    _lootsPicked++;
  }
}
