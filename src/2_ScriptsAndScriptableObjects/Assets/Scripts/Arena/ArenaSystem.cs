/*
 * Runs a wave-based combat encounter. StartArena, called directly or when a Player-tagged collider
 * enters the trigger, starts the Waves coroutine. Waves closes the doors, waits for each
 * ArenaWave's start condition, spawns its enemies through the Enemy and EnemyFreeze coroutines,
 * and spawns its loot through Loots. Spawned enemies, loot and portals are kept in lists so
 * RestoreArena can destroy them and reset every finished wave. Finishing the arena opens doors
 * and, when saving is on, stores a flag that Start reads to skip an arena already won.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class ArenaSystem : MonoBehaviour
{
  public delegate void OnEnemyDeath(Health enemy);
  public delegate void OnEnemySpawn(Health enemy);

  /// <summary>
  /// Hashed once so every door and portal SetBool call reuses the same parameter id.
  /// </summary>
  static readonly int AnimatorOpen = Animator.StringToHash("open");

  /// <summary>
  /// Only read in Start, where it erases an existing save entry instead of loading it.
  /// </summary>
  [SerializeField] bool deleteSave;
  [Header("Save Settings")]
  [SerializeField] bool enableSave = true;
  [SerializeField] bool startOnEnterCollider = true;

  [Header("Doors Settings")]
  [SerializeField] bool openDoorsOnPickLoot;

  [SerializeField] List<Animator> doorsToClose;
  [SerializeField] List<Animator> doorsToOpen;

  [Header("Enemies Spawn Settings")]
  [SerializeField] float spawnDelay;
  [SerializeField] float enemyFreezeDuration;
  [SerializeField] float spawnDelayBetweenEnemies;
  [SerializeField] bool disableEnemiesDrops;
  [SerializeField] Animator spawnPortal;

  [Header("Events")]
  public UnityEvent<ArenaSystem> onStartArena;
  public UnityEvent<ArenaSystem> onEndArena;
  public UnityEvent<ArenaSystem, ArenaWave> onStartWave;
  public UnityEvent<ArenaSystem, ArenaWave> onEndWave;
  public UnityEvent onKingDeath;

  [Header("Waves Settings")]
  [SerializeField] List<ArenaWave> waves;

  public OnEnemySpawn onEnemySpawn;
  public OnEnemyDeath onEnemyDeath;

  /// <summary>
  /// Waves are added here only after their enemies were launched, so RestoreArena resets just the
  /// waves that actually ran.
  /// </summary>
  readonly List<ArenaWave> _finishedWaves = new();
  readonly List<GameObject> _enemiesSpawned = new();
  readonly List<GameObject> _lootsSpawned = new();
  readonly List<GameObject> _portalsSpawned = new();

  /// <summary>
  /// Set once per run so a second trigger entry cannot start a parallel Waves coroutine;
  /// RestoreArena clears it to allow a rerun.
  /// </summary>
  bool _triggered;

  bool _ended;
  public bool Ended => _ended;

  bool _paused;
  public bool Paused => _paused;

  /// <summary>
  /// The wave the previous loop iteration started, used by the "LastWave" wait modes and the final
  /// exit condition.
  /// </summary>
  ArenaWave _lastWave;

  AudioSource _backgroundMusic;

  public void StartArena()
  {
    if (!_triggered)
    {
      _triggered = true;
      StartCoroutine(Waves());
    }
  }

  public float EnemiesSurvivedPercent()
  {
    // Destroyed Unity objects compare equal to null, so this counts the enemies still alive, e.g.
    // 3 of 4 alive gives 0.75. With an empty list 0/0 is NaN, which is mapped to 0.
    float percent = _enemiesSpawned.Count(enemy => enemy != null) / (float) _enemiesSpawned.Count;
    return float.IsNaN(percent) ? 0 : percent;
  }

  /// <summary>
  /// Pause is only checked at the two checkpoints in Waves; spawning and loot coroutines already
  /// running keep going.
  /// </summary>
  public void PauseArena()
  {
    _paused = true;
  }

  public void ResumeArena()
  {
    _paused = false;
  }

  /// <summary>
  /// Enemies with a Health component die through Kill so their death handlers and wave counters
  /// run; others are just destroyed. After the list is cleared, EnemiesSurvivedPercent returns 0.
  /// </summary>
  public void KillEnemies()
  {
    foreach (GameObject enemy in _enemiesSpawned.Where(enemy => enemy != null))
    {
      Health enemyHealth = enemy.GetComponentInChildren<Health>();
      if (enemyHealth != null)
      {
        enemyHealth.Kill();
      }
      else
      {
        Destroy(enemy);
      }
    }
    _enemiesSpawned.Clear();
  }

  public void RestoreArena()
  {
    // Stops Waves, every Enemy, EnemyFreeze and Loots coroutine, and the wave portal timers,
    // before their objects are destroyed below.
    StopAllCoroutines();
    _finishedWaves.ForEach(wave => wave.Restore());
    _finishedWaves.Clear();
    
    foreach (GameObject enemy in _enemiesSpawned.Where(enemy => enemy != null))
      Destroy(enemy);
    _enemiesSpawned.Clear();
    
    foreach (GameObject loot in _lootsSpawned.Where(item => item != null))
      Destroy(loot);
    _lootsSpawned.Clear();
    
    
    foreach (GameObject portal in _portalsSpawned.Where(portal => portal != null))
      Destroy(portal);
    _portalsSpawned.Clear();
    
    
    // Returns the doors to their pre-fight state: doors the fight closes stand open again, and
    // doors it opens are shut.
    doorsToClose.ForEach(door => door.SetBool(AnimatorOpen, true));
    doorsToOpen.ForEach(door => door.SetBool(AnimatorOpen, false));

    onKingDeath.Invoke();
    // Clearing both flags lets StartArena or the trigger run the arena again and lets Update
    // detect the next death.
    _triggered = false;
    _ended = false;
  }

  private void Start()
  {
    if (enableSave)
    {
      // The key is the object name followed by the scene name, e.g. "Arena1" in scene "Level2"
      // gives "Arena1Level2".
      if (ESAsync.KeyExists(gameObject.name + SceneManager.GetActiveScene().name))
      {
        if (deleteSave)
        {
          ESAsync.DeleteKey(gameObject.name + SceneManager.GetActiveScene().name);
        }
        else if (ESAsync.Load(gameObject.name + SceneManager.GetActiveScene().name, false))
        {
          // A loaded true marks the arena as already won: it cannot be triggered, and the doors
          // are set to their final state.
          _triggered = true;
          _ended = true;
          doorsToClose.ForEach(door => door.SetBool(AnimatorOpen, false));
          doorsToOpen.ForEach(door => door.SetBool(AnimatorOpen, true));
        }
      }
    }
  }

  void Update () 
  {
    // Checked every frame; setting _ended right away schedules only one delayed RestoreArena per
    // death.
    if (_triggered && !_ended && KingVariables._Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Dead && KingVariables._Character.TotalDie)
    {
      Invoke(nameof(RestoreArena), 3f);

      _ended = true;
    }
  }

  void OnTriggerEnter2D(Collider2D other)
  {
    if(startOnEnterCollider && other.CompareTag("Player"))
    {
      StartArena();
    }
  }

  IEnumerator Waves()
  {
    onStartArena.Invoke(this);

    doorsToClose.ForEach(door => door.SetBool(AnimatorOpen, false));
    
    // Waits one frame between closing the doors and the first wave.
    yield return null;
    
    foreach (ArenaWave wave in waves)
    {
      // Handle pause
      if (_paused) yield return new WaitWhile(() => _paused);
      // Wait timings
      switch (wave.WaitFrom)
      {
        // Waits WaitTime counted from when the previous wave launched its spawn coroutines, which
        // is already 2 seconds after its onStartWave.
        case WaitTimeType.FromStartLastWave:
        {
          yield return new WaitForSeconds(wave.WaitTime);
          break;
        }
        case WaitTimeType.FromEnemiesKilledLastWave:
        {
          // For the first wave _lastWave is still null, so only WaitTime is waited.
          if (_lastWave != null)
            yield return new WaitUntil(_lastWave.AllEnemiesAreDead);
          yield return new WaitForSeconds(wave.WaitTime);
          break;
        }
        case WaitTimeType.FromEnemiesKilledAllLastWave:
        {
          // Waits until every wave started so far reports all enemies dead; this is the only mode
          // that invokes onEndWave.
          if (_finishedWaves.Count > 0)
            yield return new WaitUntil(() => _finishedWaves.All(aEvent => aEvent.AllEnemiesAreDead()));
          onEndWave.Invoke(this, wave);
          yield return new WaitForSeconds(wave.WaitTime);
          break;
        }
        case WaitTimeType.FromLootsPickedLastWave:
        {
          if (_lastWave != null)
            yield return new WaitUntil(_lastWave.AllLootsArePicked);
          yield return new WaitForSeconds(wave.WaitTime);
          break;
        }
        case WaitTimeType.FromLootsPickedAllLastWave:
        {
          if (_finishedWaves.Count > 0)
            yield return new WaitUntil(() => _finishedWaves.All(aEvent => aEvent.AllLootsArePicked()));
          yield return new WaitForSeconds(wave.WaitTime);
          break;
        }
      }
      // Start wave
      if (_paused) 
        yield return new WaitWhile(() => _paused);
      onStartWave.Invoke(this, wave);
      wave.onStartIndividualWaveMethod();
      // Fixed gap between the start events and any enemy spawning.
      yield return new WaitForSeconds(2f);

      foreach (ArenaEnemy enemies in wave.Enemies)
      {
        // Entries with neither prefab set are skipped, so they get no portal and no coroutine.
        if (enemies.EnemyPrefab != null || enemies.EnemyPrefabGameObject != null)
        {
          Animator portal = null;
          if (spawnPortal)
          {
            portal = Instantiate(spawnPortal, enemies.EnemiesSpawnPoint.position, Quaternion.identity);
            _portalsSpawned.Add(portal.gameObject);
          }
          StartCoroutine(Enemy(wave, enemies, portal));
        }
      }
      // Loots waits for this wave's enemies to die before spawning, while the loop carries on to
      // the next wave.
      StartCoroutine(wave.closePortalsCoroutine());
      StartCoroutine(Loots(wave));

      _finishedWaves.Add(wave);
      _lastWave = wave;
    }
    
    // With an empty waves list _lastWave stays null here. When openDoorsOnPickLoot is set, the
    // arena ends after the last wave's loot is picked up; otherwise it ends once the last wave's
    // enemies are dead.
    yield return new WaitUntil(() => openDoorsOnPickLoot ? _lastWave.AllLootsArePicked() : _lastWave.AllEnemiesAreDead());
    
    doorsToOpen.ForEach(door => door.SetBool(AnimatorOpen, true));
    
    _ended = true;
    if (enableSave)
    {
      ESAsync.Save(gameObject.name + SceneManager.GetActiveScene().name, true);
    }

    onEndArena.Invoke(this);
  }

  IEnumerator Enemy(ArenaWave arenaWave, ArenaEnemy arenaEnemy, Animator portal)
  {
    // Timeline example: spawnDelay 1, spawnDelayBetweenEnemies 0.5 and EnemiesAmount 3 spawn at 1,
    // 1.5 and 2 seconds. The portal starts closing at 2.5 seconds and is destroyed 3 seconds
    // later.
    yield return new WaitForSeconds(spawnDelay);
  
    for (int i = 0; i < arenaEnemy.EnemiesAmount; i++)
    {
      Health enemy;
      // The Health prefab takes priority; otherwise the GameObject prefab is spawned and its
      // Health is searched for in its children.
      if (arenaEnemy.EnemyPrefab != null)
      {
        enemy = Instantiate(arenaEnemy.EnemyPrefab, arenaEnemy.EnemiesSpawnPoint.position, Quaternion.identity);
      }
      else
      {
        var enemyInstance = Instantiate(arenaEnemy.EnemyPrefabGameObject, arenaEnemy.EnemiesSpawnPoint.position, Quaternion.identity);
        enemy = enemyInstance.GetComponentInChildren<Health>();
      }
      
      if (disableEnemiesDrops)
      {
        // Passing true also finds drop components on inactive children.
        foreach (var dropCoinsOnDeath in enemy.GetComponentsInChildren<DropCoinsOnDeath>(true))
        {
          dropCoinsOnDeath.enabled = false;
        }
        foreach (var damageOnTouch in enemy.GetComponentsInChildren<DropDarkMatterOnDeath>(true))
        {
          damageOnTouch.enabled = false;
        }
        
      }

      onEnemySpawn?.Invoke(enemy);

      StartCoroutine(EnemyFreeze(enemy));

      // Kills feed the wave's counter that AllEnemiesAreDead compares against.
      enemy.OnDeath += arenaWave.EnemyKilled;
      enemy.OnDeath += () => onEnemyDeath?.Invoke(enemy);

      // Each enemy created by onDivide raises the wave's kill target and is tracked by the arena
      // too.
      enemy.onDivide += arenaWave.AddEnemySpawn;
      enemy.onDivide += AddEnemySpawn;
      
      // Removes the AutoRespawn component from the object that holds Health.
      Destroy(enemy.GetComponent<AutoRespawn>());

      _enemiesSpawned.Add(enemy.gameObject);

      yield return new WaitForSeconds(spawnDelayBetweenEnemies);
    }

    if (portal)
    {
      portal.SetBool(AnimatorOpen, false);
      yield return new WaitForSeconds(3f);
      Destroy(portal.gameObject);
    }
  }

  /// <summary>
  /// The brain is looked up first in children, inactive ones included, then in parents. Enemies
  /// without one are not frozen.
  /// </summary>
  IEnumerator EnemyFreeze(Health enemy)
  {
    AIBrain enemyBrain = enemy.GetComponentInChildren<AIBrain>(true);
    
    if (enemyBrain == null)
    {
      enemyBrain = enemy.GetComponentInParent<AIBrain>();
    }
    
    if (enemyBrain == null)
    {
      yield break;
    }
    
    enemyBrain.DecisionsEnabled = false;
    
    yield return new WaitForSeconds(enemyFreezeDuration);

    enemyBrain.DecisionsEnabled = true;
  }

  IEnumerator Loots(ArenaWave arenaWave)
  {
    // This condition is polled each frame, so onAllEnemiesDead may fire many times while the wait
    // is satisfied.
    yield return new WaitUntil(arenaWave.AllEnemiesAreDead);
    
    foreach (var loot in arenaWave.Loot)
    {
      if (loot.LootPrefab)
      {
        for (int i = 0; i < loot.LootAmount; i++)
        {
          GameObject lootGameObject = Instantiate(loot.LootPrefab, loot.LootSpawnPoint.position, Quaternion.identity);
        
          var pickableItem = lootGameObject.GetComponent<PickableItem>();
          var itemPicker = lootGameObject.GetComponent<MoreMountains.InventoryEngine.ItemPicker>();

          // Loot with neither pickup component can never be counted, so the arena falls back to
          // ending on enemy deaths.
          if (pickableItem)
            pickableItem.onPick += arenaWave.LootPicked;
          
          else if (itemPicker)
            itemPicker.onPick += arenaWave.LootPicked;
          
          else
            openDoorsOnPickLoot = false;
          
          _lootsSpawned.Add(lootGameObject);
        }
      }
    }
  }

  /// <summary>
  /// Handles split-off enemies the same way as regular spawns, so KillEnemies and RestoreArena
  /// reach them.
  /// </summary>
  void AddEnemySpawn(Health enemy)
  {
    Destroy(enemy.GetComponent<AutoRespawn>());
    _enemiesSpawned.Add(enemy.gameObject);
  }
}
