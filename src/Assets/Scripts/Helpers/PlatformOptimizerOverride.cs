using System;
using VolumetricLights;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class PlatformOptimizerOverride : MonoBehaviour
{
    [Serializable]
    public class PlatformConfig
    {
        public bool disableObject;
        public bool enableChildren;
        public bool reduceParticles;
        public bool volumetricLight;
        [Range(1, 256)] public int raymarchQuality;
        public float jittering = 0f;
        public float brightness;
        public ShadowResolution shadowResolution;
        [Range(0, 1)] public float rateOverTimeMultiplier = 1;
        [Range(0, 1)] public float rateOverDistanceMultiplier = 1;
        [Range(0, 1)] public float burstMultiplier = 1;
    }

    [SerializeField] PlatformConfig PS4Config = new PlatformConfig();

    [SerializeField] PlatformConfig XBOneConfig = new PlatformConfig();

    [SerializeField] PlatformConfig SwitchConfig = new PlatformConfig();

    void Awake()
    {
        if (PS4Config.enableChildren || XBOneConfig.enableChildren || SwitchConfig.enableChildren)
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }
        }
#if UNITY_GAMECORE
        ApplyConfig(PlatformOptimizer.Platform.XBOne, XBOneConfig);
#elif UNITY_SWITCH
        ApplyConfig(PlatformOptimizer.Platform.Switch, SwitchConfig);
#elif UNITY_PS4
       ApplyConfig(PlatformOptimizer.Platform.PS4, PS4Config);
#endif
    }

    void ApplyConfig(PlatformOptimizer.Platform platform, PlatformConfig config)
    {
        if (config.disableObject)
        {
            gameObject.SetActive(false);
        }
        else if (config.enableChildren)
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(true);
            }
        }
        else if (config.reduceParticles)
        {
            if (TryGetComponent(out ParticleSystem particle))
            {
                var emission = particle.emission;

                var rateOverTime = emission.rateOverTime;
                rateOverTime.constant *= config.rateOverTimeMultiplier;
                rateOverTime.curveMultiplier = config.rateOverTimeMultiplier;

                var rateOverDistance = emission.rateOverDistance;
                rateOverDistance.constant *= config.rateOverDistanceMultiplier;
                rateOverDistance.curveMultiplier = config.rateOverDistanceMultiplier;

                emission.rateOverTime = rateOverTime;
                emission.rateOverDistance = rateOverDistance;

                for (var index = 0; index < emission.burstCount; index++)
                {
                    var burst = emission.GetBurst(index);
                    var count = burst.count;
                    count.constant *= config.burstMultiplier;
                    count.curveMultiplier = config.burstMultiplier;
                    burst.count = count;
                    emission.SetBurst(index, burst);
                }
            }
        }
        else if (config.volumetricLight)
        {
            if (TryGetComponent(out VolumetricLight volumetricLight))
            {
                if (volumetricLight.profileSync)
                {
                    volumetricLight.CheckProfile();
                    volumetricLight.profileSync = false;
                }

                volumetricLight.raymarchQuality = config.raymarchQuality;
                volumetricLight.jittering = config.jittering;
                volumetricLight.brightness = config.brightness;
                volumetricLight.shadowResolution = config.shadowResolution;
            }
        }

        if (config.enableChildren)
        {
            return;
        }

        if (platform == PlatformOptimizer.Platform.PS4)
        {
            if (XBOneConfig.enableChildren || SwitchConfig.enableChildren)
            {
                foreach (Transform child in transform)
                {
                    child.gameObject.SetActive(false);
                }
            }
        }

        if (platform == PlatformOptimizer.Platform.XBOne)
        {
            if (PS4Config.enableChildren || SwitchConfig.enableChildren)
            {
                foreach (Transform child in transform)
                {
                    child.gameObject.SetActive(false);
                }
            }
        }

        if (platform == PlatformOptimizer.Platform.Switch)
        {
            if (PS4Config.enableChildren || XBOneConfig.enableChildren)
            {
                foreach (Transform child in transform)
                {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }
}
