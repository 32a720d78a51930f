/*
 * Binds this Canvas's world camera to the object tagged "HUDCamera" at Start.
 */
using UnityEngine;

public class AutoReferenceCameraHUD : MonoBehaviour
{
    private void Start()
    {
        GetComponent<Canvas>().worldCamera = GameObject.FindGameObjectWithTag("HUDCamera").GetComponent<Camera>();
    }
}
