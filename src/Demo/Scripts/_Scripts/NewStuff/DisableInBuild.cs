/*
 * Deactivates its game object on wake, in the editor and in builds alike.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

    public class DisableInBuild : MonoBehaviour
    {
        private void Awake()
        {
            gameObject.SetActive(false);
        }
    }
