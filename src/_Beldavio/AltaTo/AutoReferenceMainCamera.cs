/*
 * Binds this Canvas's world camera to the object tagged "MainCamera" during Awake.
 */
using UnityEngine;

public class AutoReferenceMainCamera : MonoBehaviour
{
    private void Awake()
    {
        GetComponent<Canvas>().worldCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
    }
}
