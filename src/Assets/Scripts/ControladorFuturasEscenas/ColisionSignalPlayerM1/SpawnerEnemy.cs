using System.Collections;
using UnityEngine;

/// <summary>
/// Base de los controladores que hacen aparecer enemigos: CargarEnemigos los instancia uno tras otro en sus puntos.
/// </summary>
public class SpawnerEnemy : MonoBehaviour
{
    [Header("Enemigos")]
    [SerializeField] protected GameObject[] enemies;
    [SerializeField] protected Transform[] spawnPoints;
    [SerializeField] protected float timeBetweenEnemies = 0.5f;

    protected IEnumerator CargarEnemigos()
    {
        for (var i = 0; i < enemies.Length; i++)
        {
            var point = spawnPoints != null && spawnPoints.Length > 0 ? spawnPoints[i % spawnPoints.Length] : transform;
            Instantiate(enemies[i], point.position, point.rotation);

            if (i < enemies.Length - 1)
                yield return new WaitForSeconds(timeBetweenEnemies);
        }
    }
}
