/*
 * Flying alarm enemy that, when the player is in range and no counted enemy from its last wave is
 * alive, stops moving, plays alarm feedbacks and summons a wave through portals, then follows
 * fleePath until that wave is dead. SpawnEnemies loops while the component is active and enabled;
 * GetEnemy picks each enemy by weight and GetSpawnPoint finds a clear spot in a ring around the
 * alarm. The count _enemiesAlive, lowered by each spawned enemy's Health.OnDeath, gates both the
 * next wave and the return to the default path. The alarm's own revive, or the player's total
 * death, destroys the wave and restarts the loop.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.DevTools.Extensions;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;

public class UnderseaAlarmEnemyController : IController
{
    /// <summary>
    /// Weighted spawn entry; bigPortal entries use the large portal prefab, and once one has
    /// spawned in a wave GetEnemy passes over further ones.
    /// </summary>
    [System.Serializable]
    private class EnemyChance
    {
        public GameObject enemy;
        public float chance;
        public bool bigPortal;
    }
    
    [SerializeField]
    private float enemiesCount;

    [SerializeField]
    private float timeBeforeStartSpawn;

    [SerializeField]
    private float timeBeforeSpawn;

    [SerializeField]
    private float timeBetweenSpawns;

    [SerializeField]
    [MinMaxSlider(0f, 200f)]
    private Vector2 spawnRadiusRange;

    [SerializeField]
    private LayerMask avoidLayers;

    [SerializeField]
    private EnemyChance[] enemies;

    [Header("References")]
    [SerializeField]
    private MMPath fleePath;

    [Header("Prefabs")]
    [SerializeField]
    private GameObject portalPrefab;
    [SerializeField]
    private GameObject bigPortalPrefab;

    [SerializeField]
    [BoxGroup("FeedBacks")]
    private MMFeedbacks spawnEnemyFeedbacks;

    [SerializeField]
    [BoxGroup("FeedBacks")]
    private MMFeedbacks alarmInEnemyFeedbacks;

    [SerializeField]
    [BoxGroup("FeedBacks")]
    private MMFeedbacks alarmOutEnemyFeedbacks;

    private bool _playerInRange;
    private int _enemiesAlive;
    private MMPath _defaultPath;
    private float _patrolSpeed;
    private bool _resetAlarmStarted;
    private List<GameObject> _enemyList = new();
    private Collider2D[] _hits = new Collider2D[1];
    
    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    private bool _bigPortalEnemySpawned;
    
    protected override void Start()
    {
        base.Start();
        health.OnRevive += OnRevive;
        // The patrol path and fly speed are saved so that the wave, revive and reset logic can
        // restore them.
        _defaultPath = aiActionFlyPatrol.MmPath != null ? aiActionFlyPatrol.MmPath : aiActionFlyPatrol.GetComponent<MMPath>();
        _patrolSpeed = characterFly.FlySpeed;
        StartCoroutine(SpawnEnemies());
    }
    
    protected override void Update()
    {
        base.Update();

        // Watches for the player's total death; the flag makes ResetAlarm start once per death and
        // clears when the player is no longer in that state.
        if (CharacterStates.CharacterConditions.Dead == KingVariables._Character.ConditionState.CurrentState && KingVariables._Character.TotalDie)
        {
            if (!_resetAlarmStarted)
            {
                _resetAlarmStarted = true;
                StartCoroutine(ResetAlarm());
            }
        }
        else
        {
            _resetAlarmStarted = false;
        }
    }

    private void OnRevive()
    {
        StopAllCoroutines();
        aiBrain.enabled = true;
        characterFly.FlySpeed = _patrolSpeed;
        aiActionFlyPatrol.MmPath = _defaultPath;
        _playerInRange = false;
        foreach (var projectile in GameObject.FindGameObjectsWithTag("EnemyProjectile"))
        {
            Destroy(projectile);
        }
        foreach (var enemy in _enemyList)
        {
            Destroy(enemy);
        }
        _enemyList.Clear();
        _enemiesAlive = 0;
        _bigPortalEnemySpawned = false;
        StartCoroutine(SpawnEnemies());
    }

    private IEnumerator ResetAlarm()
    {
        yield return null;
        
        // The brain stays disabled for three seconds before the wave is cleared and the spawn loop
        // restarts.
        aiBrain.enabled = false;

        yield return new WaitForSeconds(3f);

        StopAllCoroutines();
        aiBrain.enabled = true;
        characterFly.FlySpeed = _patrolSpeed;
        aiActionFlyPatrol.MmPath = _defaultPath;
        _playerInRange = false;
        foreach (var enemy in _enemyList)
        {
            Destroy(enemy);
            foreach (var projectile in GameObject.FindGameObjectsWithTag("EnemyProjectile"))
            {
                projectile.Destroy();
            }
        }
        _enemyList.Clear();
        _enemiesAlive = 0;
        _bigPortalEnemySpawned = false;
        StartCoroutine(SpawnEnemies());
    }

    public override void OnControllerEnter()
    {
        _playerInRange = true;
    }

    public override void OnControllerExit()
    {
        _playerInRange = false;
    }

    private IEnumerator SpawnEnemies()
    {
        do
        {
            // A new wave waits until the player is in range and every counted enemy from the last
            // wave has died.
            yield return new WaitWhile(() => !_playerInRange || _enemiesAlive > 0);

            _bigPortalEnemySpawned = false;
            aiActionFlyPatrol.MmPath = _defaultPath;
            // Fly speed zero holds the alarm in place while it summons.
            characterFly.FlySpeed = 0;
            alarmOutEnemyFeedbacks?.StopFeedbacks();
            alarmInEnemyFeedbacks?.PlayFeedbacks();

            yield return new WaitForSeconds(timeBeforeStartSpawn);
            yield return characterAnimator.SetIntAndWait(0, AnimatorStatus, 1);
            
            for (var i = 0; i < enemiesCount; i++)
            {
                // Spawning stops early if the alarm dies or is disabled mid-wave.
                if (!health.IsAlive || !isActiveAndEnabled)
                    break;
                var enemyChance = GetEnemy();

                Vector3 spawnPoint = default;
                // GetSpawnPoint is retried every frame until it finds a free spot; the portal and
                // the enemy then share that point, timeBeforeSpawn apart.
                yield return new WaitUntil(() => GetSpawnPoint(enemyChance, out spawnPoint));
                Instantiate(enemyChance.bigPortal ? bigPortalPrefab : portalPrefab, spawnPoint, Quaternion.identity);
                if (enemyChance.bigPortal)
                {
                    _bigPortalEnemySpawned = true;
                }
            
                yield return new WaitForSeconds(timeBeforeSpawn);
            
                var newEnemy = Instantiate(enemyChance.enemy, spawnPoint, Quaternion.identity);
                _enemyList.Add(newEnemy);
                // Only enemies with a Health component are counted, so enemies without one never
                // hold back the next wave or the path restore.
                var enemyHealth = newEnemy.GetComponentInChildren<Health>();
                if (enemyHealth)
                {
                    enemyHealth.OnDeath += () => _enemiesAlive--;
                    _enemiesAlive++;
                }

                var enemyAutoRespawn = newEnemy.GetComponentInChildren<AutoRespawn>();
                if (enemyAutoRespawn != null)
                {
                    enemyAutoRespawn.enabled = false;
                    enemyAutoRespawn.Initialize();
                }

                spawnEnemyFeedbacks?.PlayFeedbacks();
            
                yield return new WaitForSeconds(timeBetweenSpawns);
            }
            
            alarmInEnemyFeedbacks?.StopFeedbacks();
            if (health.IsAlive)
            {
                alarmOutEnemyFeedbacks?.PlayFeedbacks();
            }

            yield return characterAnimator.SetIntAndWait(0, AnimatorStatus, 0);
            // After the wave the alarm moves along fleePath at patrol speed; RestoreDefaultPath
            // switches back once every counted enemy is dead.
            aiActionFlyPatrol.MmPath = fleePath;
            characterFly.FlySpeed = _patrolSpeed;
            
            StartCoroutine(RestoreDefaultPath());
        } while (isActiveAndEnabled);
    }

    private IEnumerator RestoreDefaultPath()
    {
        yield return new WaitWhile(() => _enemiesAlive > 0);
        aiActionFlyPatrol.MmPath = _defaultPath;
    }
    
    private EnemyChance GetEnemy()
    {
        // Weighted roll over running sums of chance. Example: chances 1 and 3 give a total of 4; a
        // roll of 2.5 exceeds the first sum of 1 but not 4, so the second entry is returned. A
        // big-portal entry rolled after one already spawned this wave is passed over for the next
        // entry, and enemies[0] is the fallback, so the array needs at least one entry.
        var rand = Random.Range(0, enemies.Sum(e => e.chance));
        var actualChance = 0f;

        foreach (var enemyChance in enemies)
        {
            actualChance += enemyChance.chance;
            if (rand > actualChance)
            {
                continue;
            }

            if (!_bigPortalEnemySpawned || _bigPortalEnemySpawned && !enemyChance.bigPortal)
            {
                return enemyChance;
            }
        }

        return enemies[0];
    }

    private bool GetSpawnPoint(EnemyChance enemyChance, out Vector3 spawnPoint)
    {
        Vector2 size;
        // The clearance box is the enemy prefab's BoxCollider2D size, otherwise 5 by 5 for big
        // portals or 3 by 3.
        if (enemyChance.enemy.TryGetComponent<BoxCollider2D>(out var collider))
        {
            size = collider.size;
        }
        else if (enemyChance.bigPortal)
        {
            size = new Vector2(5, 5);
        }
        else
        {
            size = new Vector2(3, 3);
        }
        
        for (var i = 0; i < 100; i++)
        {
            // A random direction scaled to a distance between the slider's min and max radius,
            // with up to 100 tries per call, each rejected if the box overlaps avoidLayers; the
            // one-slot _hits buffer is enough because only whether anything overlaps matters.
            var aux = transform.position + new Vector3(Random.Range(-100f, 100f), Random.Range(-100f, 100f)).normalized * Random.Range(spawnRadiusRange.x, spawnRadiusRange.y);

            if (Physics2D.OverlapBoxNonAlloc(aux, size, 0, _hits, avoidLayers) > 0)
            {
                continue;
            }

            spawnPoint = aux;

            return true;
        }

        spawnPoint = default;
        return false;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, spawnRadiusRange.x);
        Gizmos.DrawWireSphere(transform.position, spawnRadiusRange.y);
    }
}
