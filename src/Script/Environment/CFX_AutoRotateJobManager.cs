/*
 * Keeps one persistent object, made once by Create, whose Update turns every entry of the shared
 * RotateConfigs list; entries are added by other code and dropped here once their transform is
 * gone.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns every registered transform from one component, as CFX_AutoRotate does for its own object.
/// </summary>
public class CFX_AutoRotateJobManager : MonoBehaviour
{
    public static readonly List<RotationConfig> RotateConfigs = new List<RotationConfig>();

    private static CFX_AutoRotateJobManager _instance;

    public static void Create()
    {
        if (_instance != null) return;

        _instance = new GameObject(nameof(CFX_AutoRotateJobManager)).AddComponent<CFX_AutoRotateJobManager>();
        DontDestroyOnLoad(_instance.gameObject);
    }

    private void Update()
    {
        // Walks backward so RemoveAt doesn't skip the entry that slides into the freed index.
        for (var i = RotateConfigs.Count - 1; i >= 0; i--)
        {
            var config = RotateConfigs[i];
            if (config.Transform == null)
            {
                RotateConfigs.RemoveAt(i);
                continue;
            }

            var deltaTime = config.ScaledTime ? Time.deltaTime : Time.unscaledDeltaTime;
            // Rotation is radians per second, so Rad2Deg times the frame time gives degrees: 3.14
            // rad/s over 0.02 s turns about 3.6°.
            config.Transform.Rotate(config.Rotation * (Mathf.Rad2Deg * deltaTime), config.SelfSpace ? Space.Self : Space.World);
        }
    }
}
