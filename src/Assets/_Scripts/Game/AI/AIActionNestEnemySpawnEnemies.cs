/*
 * Spawns random enemy prefabs at a spawn point while this AI state is active, and keeps a running
 * count of spawned enemies that are alive and inside a tracking radius around that point.
 * OnEnterState starts the Spawn coroutine. The coroutine waits while the count is at the cap, then
 * waits a cooldown, spawns one enemy and registers it as counted. PerformAction rechecks every
 * registered enemy and moves the count up or down as enemies die, leave the radius or come back
 * into it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class AIActionNestEnemySpawnEnemies : AIActionBrarolio
{
	[SerializeField]
	private float maxEnemiesAlive;

	[SerializeField]
	private float spawnCoolDown;

	[SerializeField]
	private float trackingRadius;

	[SerializeField]
	private Transform spawnPoint;

	[SerializeField]
	private Health[] enemies;

	[Header("Feedbacks")]
	[SerializeField]
	private MMFeedbacks spawnEnemyFeedbacks;

	private int _enemiesAlive;
	private Coroutine _spawnCoroutine;
	/// <summary>
	/// Maps each spawned enemy to whether it currently adds to _enemiesAlive. Dead enemies are
	/// removed, while enemies outside the radius stay in the map as false so they can be counted
	/// again.
	/// </summary>
	private readonly Dictionary<Health, bool> _enemiesTracking = new Dictionary<Health, bool>();

	public override void OnEnterState()
	{
		base.OnEnterState();
		_spawnCoroutine = StartCoroutine(Spawn());
	}

	public override void OnExitState()
	{
		base.OnExitState();

		if (_spawnCoroutine != null)
		{
			StopCoroutine(_spawnCoroutine);
		}
	}

	public override void PerformAction()
	{
		// The loop iterates over a ToList snapshot because its body removes entries and reassigns
		// values.
		foreach (KeyValuePair<Health, bool> enemyDic in _enemiesTracking.ToList())
		{
			if (enemyDic.Value)
			{
				if (!enemyDic.Key.IsAlive)
				{
					_enemiesAlive--;
					_enemiesTracking.Remove(enemyDic.Key);
				}
				else if(Vector2.Distance(spawnPoint.position, enemyDic.Key.transform.position) > trackingRadius)
				{
					_enemiesAlive--;
					_enemiesTracking[enemyDic.Key] = false;
				}
			}
			else if(Vector2.Distance(spawnPoint.position, enemyDic.Key.transform.position) < trackingRadius)
			{
				_enemiesAlive++;
				_enemiesTracking[enemyDic.Key] = true;
			}
		}
	}

	private IEnumerator Spawn()
	{
		do
		{
			// For example, with maxEnemiesAlive 3 and three counted enemies, this blocks until
			// PerformAction drops the count by a death or a departure.
			yield return new WaitWhile(() => _enemiesAlive >= maxEnemiesAlive);

			yield return new WaitForSeconds(spawnCoolDown);
			Health enemy = Instantiate(enemies[Random.Range(0, enemies.Length)], spawnPoint.position, Quaternion.identity);
			_enemiesTracking[enemy] = true;
			_enemiesAlive++;

            spawnEnemyFeedbacks?.PlayFeedbacks();
        } while (isActiveAndEnabled);
	}

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawSphere(spawnPoint.position, 0.2f);
        Gizmos.DrawWireSphere(spawnPoint.position, trackingRadius);
    }
}
