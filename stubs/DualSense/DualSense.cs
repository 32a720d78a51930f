// Stand-in for the DualSense gamepad plugin that the game calls (light bar and haptics): it keeps what is set on each
// gamepad so that it can be read back; nothing reaches a device.
using System.Collections.Generic;
using UnityEngine;

public static class DualSense
{
    internal static readonly Dictionary<int, (int r, int g, int b)> m_Lights = new Dictionary<int, (int, int, int)>();

    static DualSense()
    {
        EngineLoop.ResetHooks.Add(() => m_Lights.Clear());
    }

    public static void SetLight(int gamepadIndex, int r, int g, int b) => m_Lights[gamepadIndex] = (r, g, b);
}

// The DualSense stand-in's own read-back (not the plugin's API), for the host and the tests.
public static class DualSenseDevice
{
    // The light bar colour last set on a gamepad (black when none was).
    public static (int r, int g, int b) Light(int gamepadIndex) =>
        DualSense.m_Lights.TryGetValue(gamepadIndex, out var c) ? c : (0, 0, 0);
}
