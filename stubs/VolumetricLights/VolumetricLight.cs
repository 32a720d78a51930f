// Stand-in for Kronnect's Volumetric Lights: the light component only holds its settings (nothing is drawn).
using UnityEngine;

namespace VolumetricLights
{
    public class VolumetricLight : MonoBehaviour
    {
        // With profile sync on, the settings come from a shared profile; the stand-in keeps no profiles, so the
        // light's own settings are always the ones in force.
        public bool profileSync;
        public int raymarchQuality;
        public float jittering;
        public float brightness;
        public ShadowResolution shadowResolution;

        public void CheckProfile() { }
    }
}
