// Stand-in for Unity's scene management. A scene holds no objects of its own here: loading one unloads the objects of the
// scene before (not those kept with DontDestroyOnLoad), makes the new scene active and raises sceneLoaded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int m_Handle;

        public int handle => m_Handle;
        public string name => SceneManager.NameOf(m_Handle);
        /// <summary>
        /// The path is always built from the name under Assets/Scenes in this stub, whereas Unity
        /// gives the scene's real asset path.
        /// </summary>
        public string path => "Assets/Scenes/" + name + ".unity";
        public int buildIndex => SceneManager.BuildIndexOf(name);
        public bool isLoaded => SceneManager.IsLoaded(m_Handle);
        public bool IsValid() => m_Handle != 0;
        public int rootCount => GetRootGameObjects().Length;

        public GameObject[] GetRootGameObjects()
        {
            int handle = m_Handle;
            return Engine.SceneObjects().Where(g => g.transform.parent == null && g.m_SceneHandle == handle).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal const int DontDestroyHandle = -1;
        static readonly Dictionary<int, string> loaded = new Dictionary<int, string>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        static int nextHandle;
        internal static int ActiveHandle { get; private set; }

        // The scenes of the build, in build order; a scene loaded by a name not in the list is added to its end.
        public static List<string> BuildScenes { get; } = new List<string>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager() => Reset();

        internal static void Reset()
        {
            loaded.Clear();
            pending.Clear();
            nextHandle = 1;
            ActiveHandle = nextHandle++;
            // With no build scenes listed, this stub gives the first scene the fixed name
            // SampleScene, whereas Unity starts with the first scene of the build.
            loaded[ActiveHandle] = BuildScenes.Count > 0 ? BuildScenes[0] : "SampleScene";
        }

        internal static string NameOf(int handle) => handle == DontDestroyHandle ? "DontDestroyOnLoad" : loaded.TryGetValue(handle, out var n) ? n : "";
        internal static bool IsLoaded(int handle) => loaded.ContainsKey(handle);
        internal static Scene SceneOf(int handle) => new Scene { m_Handle = handle };
        internal static int BuildIndexOf(string name) => BuildScenes.IndexOf(name);

        public static int sceneCount => loaded.Count;
        public static int sceneCountInBuildSettings => BuildScenes.Count;

        public static Scene GetActiveScene() => SceneOf(ActiveHandle);
        public static Scene GetSceneAt(int index) => SceneOf(loaded.Keys.ElementAt(index));
        public static Scene GetSceneByName(string name) => SceneOf(loaded.FirstOrDefault(p => p.Value == name).Key);
        public static Scene GetSceneByBuildIndex(int buildIndex) => GetSceneByName(NameAt(buildIndex));

        public static bool SetActiveScene(Scene scene)
        {
            if (!loaded.ContainsKey(scene.m_Handle)) return false;
            var old = GetActiveScene();
            ActiveHandle = scene.m_Handle;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }

        /// <summary>
        /// An index outside the build list gives a made-up name that then loads here, whereas Unity
        /// reports an error and loads nothing.
        /// </summary>
        static string NameAt(int buildIndex) => buildIndex >= 0 && buildIndex < BuildScenes.Count ? BuildScenes[buildIndex] : "Scene" + buildIndex;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameAt(sceneBuildIndex), LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameAt(sceneBuildIndex), mode);

        // Unity finishes a load at the end of the frame.
        public static void LoadScene(string sceneName, LoadSceneMode mode) => pending.Add((sceneName, mode, null));

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameAt(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameAt(sceneBuildIndex), mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            pending.Add((sceneName, mode, op));
            return op;
        }

        /// <summary>
        /// The scene is unloaded at once here and the operation comes back already finished,
        /// whereas Unity unloads over later frames.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            var handle = loaded.FirstOrDefault(p => p.Value == sceneName).Key;
            if (handle != 0) Unload(handle);
            op.Complete();
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene.name);

        // Each frame an asynchronous load moves on: it reaches 0.9, then waits for allowSceneActivation.
        internal static void Progress()
        {
            foreach (var p in pending.Where(p => p.op != null))
                if (p.op.progress < 0.9f) p.op.progress = 0.9f;
        }

        internal static void ProcessPendingLoads()
        {
            foreach (var p in pending.ToArray())
            {
                if (p.op != null && (p.op.progress < 0.9f || !p.op.allowSceneActivation)) continue;
                pending.Remove(p);
                Load(p.name, p.mode);
                p.op?.Complete();
            }
        }

        static void Unload(int handle)
        {
            foreach (var go in Engine.SceneObjects().Where(g => g.transform.parent == null && g.m_SceneHandle == handle).ToList())
                Object.DestroyImmediate(go);
            string name = loaded[handle];
            loaded.Remove(handle);
            sceneUnloaded?.Invoke(new Scene { m_Handle = handle });
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            // Unity refuses to load a scene that is not in the build settings and logs an error;
            // this stub adds the name to the list and loads it.
            if (!BuildScenes.Contains(sceneName)) BuildScenes.Add(sceneName);
            var old = GetActiveScene();
            int handle = nextHandle++;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var h in loaded.Keys.ToList()) Unload(h);
                loaded[handle] = sceneName;
                ActiveHandle = handle;
                Time.LevelLoaded();
                // Unity logs nothing when a scene loads; this stub does.
                Debug.Log($"Scene loaded: {sceneName}");
                activeSceneChanged?.Invoke(old, GetActiveScene());
            }
            else loaded[handle] = sceneName;
            sceneLoaded?.Invoke(new Scene { m_Handle = handle }, mode);
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) =>
            buildIndex >= 0 && buildIndex < SceneManager.BuildScenes.Count ? "Assets/Scenes/" + SceneManager.BuildScenes[buildIndex] + ".unity" : "";
    }
}
