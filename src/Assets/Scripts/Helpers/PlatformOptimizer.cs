/*
 * Holds per-console settings for PS4, XBOne and Switch, and ApplyConfig applies one of them across
 * the loaded scene. It can deactivate every VolumetricLight object and scale emission rates and
 * burst counts on every ParticleSystem, inactive ones included, found through
 * FindObjectsOfType(true). Any object carrying PlatformOptimizerOverride is skipped, since that
 * component applies its own per-object settings.
 */
using System;
using VolumetricLights;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class PlatformOptimizer : MonoBehaviour
{
    [Serializable]
    public enum Platform
    {
        None,
        PS4,
        XBOne,
        Switch
    }

    [Serializable]
    public class PlatformConfig
    {
        public bool disableVolumetricLights;
        public bool reduceParticles;
        [Range(0, 1)] public float rateOverTimeMultiplier = 1;
        [Range(0, 1)] public float rateOverDistanceMultiplier = 1;
        [Range(0, 1)] public float burstMultiplier = 1;
    }

    [SerializeField] Platform previewInEditor;

    [SerializeField] PlatformConfig PS4Config;

    [SerializeField] PlatformConfig XBOneConfig;

    [SerializeField] PlatformConfig SwitchConfig;

    public Platform PreviewInEditor => previewInEditor;

    void Awake()
    {
    }

    void ApplyConfig(PlatformConfig config)
    {
        if (config.disableVolumetricLights)
        {
            var actives = FindObjectsOfType<VolumetricLight>(true);

            for (var index = 0; index < actives.Length; index++)
            {
                // Forces a garbage collection before the first object and then before every tenth
                // one (indices 0, 10, 20...) while walking the array.
                if (index % 10 == 0)
                {
                    GC.Collect();
                }

                var activeObj = actives[index];

                // Objects with a PlatformOptimizerOverride are left alone so their own
                // per-platform settings take over.
                if (!activeObj.TryGetComponent(out PlatformOptimizerOverride _))
                {
                    activeObj.gameObject.SetActive(false);
                }
            }
        }

        if (config.reduceParticles)
        {
            var particles = FindObjectsOfType<ParticleSystem>(true);

            for (var index = 0; index < particles.Length; index++)
            {
                if (index % 10 == 0)
                {
                    GC.Collect();
                }

                var particle = particles[index];

                if (!particle.TryGetComponent(out PlatformOptimizerOverride _))
                {
                    var emission = particle.emission;

                    // MinMaxCurve is a value type, so each curve is copied, changed and assigned
                    // back to the emission module for the change to take effect.
                    var rateOverTime = emission.rateOverTime;
                    // The constant is multiplied, so a rate of 40 with multiplier 0.5 becomes 20,
                    // while curveMultiplier is overwritten with the multiplier for curve modes.
                    rateOverTime.constant *= config.rateOverTimeMultiplier;
                    rateOverTime.curveMultiplier = config.rateOverTimeMultiplier;

                    var rateOverDistance = emission.rateOverDistance;
                    rateOverDistance.constant *= config.rateOverDistanceMultiplier;
                    rateOverDistance.curveMultiplier = config.rateOverDistanceMultiplier;

                    emission.rateOverTime = rateOverTime;
                    emission.rateOverDistance = rateOverDistance;

                    // Bursts go through the same copy, scale and write-back by index; a burst
                    // count of 10 with multiplier 0.3 becomes 3.
                    for (var burstIndex = 0; burstIndex < emission.burstCount; burstIndex++)
                    {
                        var burst = emission.GetBurst(burstIndex);
                        var count = burst.count;
                        count.constant *= config.burstMultiplier;
                        count.curveMultiplier = config.burstMultiplier;
                        burst.count = count;
                        emission.SetBurst(burstIndex, burst);
                    }
                }
            }
        }
    }
}
