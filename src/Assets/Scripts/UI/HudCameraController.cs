/*
 * Detaches this object to the scene root on start, keeping its world position.
 */
using UnityEngine;

public class HudCameraController : MonoBehaviour
{
    private void Start()
    {
        transform.parent = null;
    }
}
