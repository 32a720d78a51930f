/*
 * Destroys this object's Light2D on Awake when the global lightsEnabled key exists and holds
 * false, unless neverDisableLights is set. A missing key keeps the light.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class LightController : MonoBehaviour
{
    public bool neverDisableLights;
    private Light2D _light2D;

    private void Awake()
    {
        _light2D = GetComponent<Light2D>();

        if (ESAsync.KeyExistsGlobal("lightsEnabled") && !neverDisableLights && !ESAsync.LoadGlobal("lightsEnabled", false))
            Destroy(_light2D);
    }
}
