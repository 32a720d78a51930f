/*
 * On start, applies the saved global antialiasing setting to the main camera's URP data: SMAA at
 * low quality when enabled, and none otherwise.
 */
using UnityEngine;

public class CheckAntialiasing : MonoBehaviour
{
    private void Start()
    {
        // Without a main camera, the camera's antialiasing setting is left as it is.
        if(Camera.main != null)
        {
            if(ESAsync.LoadGlobal<bool>("HaveAntialiasing"))
            {
                Camera.main.GetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>().antialiasing = UnityEngine.Rendering.Universal.AntialiasingMode.SubpixelMorphologicalAntiAliasing;
                Camera.main.GetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>().antialiasingQuality = UnityEngine.Rendering.Universal.AntialiasingQuality.Low;
            }
            else
            {
                Camera.main.GetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>().antialiasing = UnityEngine.Rendering.Universal.AntialiasingMode.None;
            }
        }
    }
}
