/*
 * Adds a LightController to the object of every loaded Light2D that lacks one, including inactive
 * objects found by FindObjectsOfTypeAll.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class AddComponentLightController : MonoBehaviour
{
    void Start()
    {
        foreach (var VARIABLE in Resources.FindObjectsOfTypeAll(typeof(Light2D)))
        {
            if (((Light2D) VARIABLE).gameObject.GetComponent<LightController>() == null)
            {
               ((Light2D) VARIABLE).gameObject.AddComponent(typeof(LightController));
            }
        }
    }
}
