/*
 * Spawns prefab at this position, with no rotation or parent, on every enable unless
 * noInstantiateOnEnable is set; InstantiateNow and InstantiateNow2 spawn prefab or prefab2 on
 * demand.
 */
using UnityEngine;

public class InstantiateGameobject : MonoBehaviour
{
    public GameObject prefab;
    public GameObject prefab2;
    public bool noInstantiateOnEnable;

    void OnEnable()
    {
        if (!noInstantiateOnEnable)
        Instantiate(prefab, transform.position, Quaternion.identity);

    }
    
    
    public void InstantiateNow()
    {
        Instantiate(prefab, transform.position, Quaternion.identity);
    }
    public void InstantiateNow2()
    {
        Instantiate(prefab2, transform.position, Quaternion.identity);
    }
}
