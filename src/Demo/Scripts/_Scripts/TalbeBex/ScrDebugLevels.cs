/*
 * Holds empty Start and Update methods, so it adds no behavior.
 */
using UnityEngine;

public class ScrDebugLevels : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {

    }
}
