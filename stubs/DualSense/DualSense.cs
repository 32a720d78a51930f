// Stand-in for the DualSense gamepad plugin that the game calls (light bar and haptics): it keeps what is set on each
// gamepad so that it can be read back; nothing reaches a device.
using System.Collections.Generic;
using UnityEngine;

public static class DualSense
{
    internal static readonly Dictionary<int, (int r, int g, int b)> m_Lights = new Dictionary<int, (int, int, int)>();
    internal static readonly Dictionary<int, (AudioClip clip, bool loop, float intensity)> m_Haptics =
        new Dictionary<int, (AudioClip, bool, float)>();

    static DualSense()
    {
        EngineLoop.ResetHooks.Add(() => { m_Lights.Clear(); m_Haptics.Clear(); });
    }

    public static void SetLight(int gamepadIndex, int r, int g, int b) => m_Lights[gamepadIndex] = (r, g, b);

    // Haptics played from an audio clip's waveform.
    public static void AdvancedVibration(int gamepadIndex, AudioClip clip, bool loop, float intensity) =>
        m_Haptics[gamepadIndex] = (clip, loop, intensity);
}

// The DualSense stand-in's own read-back (not the plugin's API), for the host and the tests.
public static class DualSenseDevice
{
    // The light bar colour last set on a gamepad (black when none was).
    public static (int r, int g, int b) Light(int gamepadIndex) =>
        DualSense.m_Lights.TryGetValue(gamepadIndex, out var c) ? c : (0, 0, 0);

    // The clip of the last haptics played on a gamepad (null when none was).
    public static AudioClip LastHapticsClip(int gamepadIndex) =>
        DualSense.m_Haptics.TryGetValue(gamepadIndex, out var h) ? h.clip : null;
}
