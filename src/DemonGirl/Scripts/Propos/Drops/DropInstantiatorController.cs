/*
 * Spawns a copy of drop at this object's position one second after start, and then every spawnTime
 * seconds.
 */
using UnityEngine;


public class DropInstantiatorController : MonoBehaviour
{
    public GameObject drop;
    
    public float spawnTime;
    
    void Start()
    {
        InvokeRepeating(nameof(InstantiateDrop), 1f, spawnTime);
    }

    void InstantiateDrop()
    {
        Instantiate(drop, transform.position, Quaternion.identity);
    }

}
