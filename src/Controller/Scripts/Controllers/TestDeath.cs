/*
 * Sets up a level so the King's death can be replayed. It reloads the level on death, stores point
 * of entry 3 facing right, and seeds saved health from the heart count. It then applies each
 * scripted health value in turn, each after its own delay.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TestDeath : MonoBehaviour
{
    [SerializeField] private List<DelayDamage> _delayDamages;

    void Start()
    {
        Singleton<LevelManager>.Instance.ReloadLevelOnPlayerDeath = true;
        PersistentSingleton<GameManager>.Instance.StorePointsOfEntry(SceneManager.GetActiveScene().name, 3, Character.FacingDirections.Right);
        // Example: 3 saved hearts store 90, and no saved value stores 0.
        ESAsync.Save("currentHealth",ESAsync.Load<int>("nHearts",0) * 30);
       StartCoroutine(Death());
    } 
    // Update is called once per frame
    void Update()
    {
        
    }

    IEnumerator Death()
    {
        foreach (DelayDamage delayDamage in _delayDamages)
        {
            yield return new WaitForSeconds(delayDamage.delay);
            KingVariables._health.CurrentHealth = delayDamage.newCurrentHealt;
        }
    }
}
