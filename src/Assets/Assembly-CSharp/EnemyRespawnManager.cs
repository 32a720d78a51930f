/*
 * Offers static entry points that let enemies respawn. Each sets every other scene's
 * "EnemyRespawn." flag, so those scenes clear their death records the next time they load. It then
 * calls the matching EnemyRespawn method on every instance, inactive ones included. SceneKeys is
 * filled from GameManager's scene list at the end of the first frame in which a manager starts;
 * until then the flag loop does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class EnemyRespawnManager : MonoBehaviour
{
    static readonly List<string> SceneKeys = new();
    
    public static void EnemiesCanRespawnFromThrone(string currentScene)
    {
        foreach (var sceneKey in SceneKeys)
        {
            // This is a substring test, so the current scene "Cave" also skips a key such as
            // "EnemyRespawn.Cave2".
            if (!sceneKey.Contains(currentScene))
            {
                ESAsync.Save(sceneKey, true);
            }
        }
        
        // Passing true includes inactive objects, which covers dead enemies that Awake
        // deactivated.
        var enemyRespawns = FindObjectsOfType<EnemyRespawn>(true);

        foreach (var enemyRespawn in enemyRespawns)
        {
            enemyRespawn.CanRespawnFromThrone();
        }
    }
    
    public static void EnemiesCanRespawnFromDead(string currentScene)
    {
        foreach (var sceneKey in SceneKeys)
        {
            if (!sceneKey.Contains(currentScene))
            {
                ESAsync.Save(sceneKey, true);
            }
        }

        var enemyRespawns = FindObjectsOfType<EnemyRespawn>(true);
        
        foreach (var enemyRespawn in enemyRespawns)
        {
            enemyRespawn.CanRespawnFromDead();
        }
    }

    IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        
        // The static list is shared by all managers and is filled only while empty, so later
        // managers add no duplicates.
        if (SceneKeys.Count <= 0)
        {
            foreach (SceneConfig sceneConfig in GameManager.Instance.SceneConfigs)
            {
                SceneKeys.Add("EnemyRespawn." + sceneConfig.sceneName);
            }
        }
    }
}
