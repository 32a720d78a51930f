// Stand-in for Unity's UnityEngine.Input (the legacy input manager) and KeyCode. The keyboard and axes are a state that the
// host or a test sets with the stand-in's own PressKey/ReleaseKey/SetAxis; a key pressed is "down" in the next frame only.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public static class Input
    {
        static readonly Dictionary<KeyCode, int> held = new Dictionary<KeyCode, int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        static Input()
        {
            EngineLoop.ResetHooks.Add(() => { held.Clear(); axes.Clear(); });
        }

        // Input is read at the start of a frame: a change made now is seen by the next frame.
        static int NextFrame => Time.frameCount + 1;

        public static void PressKey(KeyCode key)
        {
            if (!held.ContainsKey(key)) held[key] = NextFrame;
        }

        public static void ReleaseKey(KeyCode key) => held.Remove(key);

        public static void SetAxis(string axisName, float value) => axes[axisName] = Mathf.Clamp(value, -1f, 1f);

        public static bool GetKey(KeyCode key) => held.TryGetValue(key, out int frame) && frame <= Time.frameCount;
        public static bool GetKeyDown(KeyCode key) => held.TryGetValue(key, out int frame) && frame == Time.frameCount;

        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
    }
}
