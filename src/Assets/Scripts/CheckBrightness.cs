/*
 * Applies the saved brightness on start to a LiftGammaGain override taken from the first component
 * of the volume profile. It keeps that override in a static field so the static ChangeBrightness
 * can be called from elsewhere.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class CheckBrightness : MonoBehaviour
{
    private Volume _volume;
    private static LiftGammaGain _liftGammaGain;

    private void Start()
    {
        _volume = GetComponent<Volume>();
        _liftGammaGain = (LiftGammaGain) _volume.profile.components[0];
        ChangeBrightness(ESAsync.LoadGlobal("brightness", 5f));
    }

    public static void ChangeBrightness(float value)
    {
        if(!_liftGammaGain)
        {
            return;
        }

        // Maps the setting to the gain's W component: the default 5 gives (8 - 8) / 10 = 0, 10
        // gives 0.8, and 0 gives -0.8.
        _liftGammaGain.gain.Override(new Vector4(1f, 1f, 1f, (value * 1.6f - 8) / 10f));
    }
}
