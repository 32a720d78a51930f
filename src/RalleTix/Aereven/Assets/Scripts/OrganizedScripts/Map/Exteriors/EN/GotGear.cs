/*
 * An empty component whose Start and Update methods do nothing.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class GotGear : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
