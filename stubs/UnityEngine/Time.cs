// Stand-in for Unity's UnityEngine.Time: time advances by a fixed step per frame (EngineLoop.FrameTime), scaled by timeScale.
namespace UnityEngine
{
    public static class Time
    {
        static float m_DeltaTime, m_UnscaledDeltaTime, m_Time, m_UnscaledTime, m_LevelLoadTime, m_FixedTime;
        internal static bool inFixedStep;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }

        public static float deltaTime => inFixedStep ? fixedDeltaTime : m_DeltaTime;
        public static float unscaledDeltaTime => m_UnscaledDeltaTime;
        /// <summary>
        /// Not smoothed here, whereas Unity averages recent frame times.
        /// </summary>
        public static float smoothDeltaTime => m_DeltaTime;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float time => inFixedStep ? m_FixedTime : m_Time;
        public static float fixedTime => m_FixedTime;
        public static float unscaledTime => m_UnscaledTime;
        /// <summary>
        /// This is the sum of fixed frame steps, not wall-clock time as in Unity, so it stands
        /// still within a frame.
        /// </summary>
        public static float realtimeSinceStartup => m_UnscaledTime;
        public static double realtimeSinceStartupAsDouble => m_UnscaledTime;
        public static double timeAsDouble => m_Time;
        public static float timeSinceLevelLoad => m_Time - m_LevelLoadTime;

        internal static void Advance(float frameTime)
        {
            frameCount++;
            m_UnscaledDeltaTime = frameTime;
            m_UnscaledTime += frameTime;
            m_DeltaTime = frameTime * timeScale;
            m_Time += m_DeltaTime;
        }

        internal static void FixedAdvance(float step) => m_FixedTime += step;

        internal static void LevelLoaded() => m_LevelLoadTime = m_Time;

        internal static void Reset()
        {
            m_DeltaTime = m_UnscaledDeltaTime = m_Time = m_UnscaledTime = m_LevelLoadTime = m_FixedTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            inFixedStep = false;
        }
    }
}
