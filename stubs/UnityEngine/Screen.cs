// Stand-in for Unity's UnityEngine.Screen, Resolution, Cursor, QualitySettings and SystemInfo: a 1920x1080 display whose
// settings hold what is set on them.
using System;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum CursorLockMode { None, Locked, Confined }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() => $"{width} x {height}";
    }

    public static class Screen
    {
        static int m_Width = 1920, m_Height = 1080;
        static FullScreenMode m_Mode = FullScreenMode.FullScreenWindow;

        static Screen()
        {
            EngineLoop.ResetHooks.Add(() => { m_Width = 1920; m_Height = 1080; m_Mode = FullScreenMode.FullScreenWindow; });
        }

        public static int width => m_Width;
        public static int height => m_Height;

        // The display's modes, smallest first.
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720 }, new Resolution { width = 1600, height = 900 }, new Resolution { width = 1920, height = 1080 }
        };

        // The display's own mode, whatever the window's size.
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

        public static FullScreenMode fullScreenMode { get => m_Mode; set => m_Mode = value; }

        public static bool fullScreen
        {
            get => m_Mode != FullScreenMode.Windowed;
            set => m_Mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }

        /// <summary>
        /// The new size takes effect at once here, whereas Unity applies a resolution change only
        /// from the next frame.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            m_Width = width;
            m_Height = height;
            m_Mode = fullscreenMode;
        }
    }

    public static class Cursor
    {
        static Cursor()
        {
            EngineLoop.ResetHooks.Add(() => { lockState = CursorLockMode.None; visible = true; });
        }

        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static partial class QualitySettings
    {
        static QualitySettings()
        {
            EngineLoop.ResetHooks.Add(() => vSyncCount = 1);
        }

        public static int vSyncCount { get; set; } = 1;
    }
}
