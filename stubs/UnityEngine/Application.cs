// Stand-in for Unity's UnityEngine.Application. persistentDataPath is the folder that the environment variable
// UNITY_PERSISTENT_DATA_PATH names (tests point it at a fresh temporary folder).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer = 2, LinuxPlayer = 13, PS5 = 44 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void LowMemoryCallback();

        public static event LogCallback logMessageReceived;
        public static event LowMemoryCallback lowMemory;
        public static event Action quitting;

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "KingGame");
                Directory.CreateDirectory(path);
                return path.Replace('\\', '/');
            }
        }

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static bool isPlaying => true;
        public static bool isEditor => false;
        /// <summary>
        /// This stub reports a Linux player outside the editor on any system, unlike Unity, which
        /// reports where it actually runs.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        // The language that the system reports: the environment variable UNITY_SYSTEM_LANGUAGE, English when unset.
        public static SystemLanguage systemLanguage =>
            Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE"), out SystemLanguage l) ? l : SystemLanguage.English;

        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static string version => "1.0";
        public static string productName => "KingGame";

        public static void Quit()
        {
            EngineLoop.QuitRequested = true;
            quitting?.Invoke();
        }

        /// <summary>
        /// The exit code is ignored in this stub, unlike Unity, which returns it when the player
        /// exits.
        /// </summary>
        public static void Quit(int exitCode) => Quit();

        /// <summary>
        /// Only logs the request in this stub, unlike Unity, which opens it with the system.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);

        internal static void RaiseLog(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);
        internal static void RaiseLowMemory() => lowMemory?.Invoke();
    }
}
