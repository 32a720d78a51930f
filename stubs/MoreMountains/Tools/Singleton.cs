// Stand-in for MoreMountains Tools' Singleton and PersistentSingleton: one MonoBehaviour per type, found or created on demand;
// the persistent one survives scene loads and a later copy of it destroys itself.
using UnityEngine;

namespace MoreMountains.Tools
{
    static class SingletonLookup
    {
        // The live instance; looked up in the loaded objects, or made on a new GameObject when there is none.
        internal static T FindOrCreate<T>() where T : Component =>
            Object.FindObjectOfType<T>() ?? new GameObject(typeof(T).Name + "_AutoCreated").AddComponent<T>();
    }

    public class Singleton<T> : MonoBehaviour where T : Component
    {
        protected static T _instance;

        static Singleton() => EngineLoop.ResetHooks.Add(() => _instance = null);

        public static bool HasInstance => _instance != null;

        public static T Instance => _instance != null ? _instance : _instance = SingletonLookup.FindOrCreate<T>();

        protected virtual void Awake()
        {
            InitializeSingleton();
        }

        // The newest one takes over (a new scene's manager replaces the one of the scene before).
        protected virtual void InitializeSingleton()
        {
            _instance = this as T;
        }
    }

    public class PersistentSingleton<T> : MonoBehaviour where T : Component
    {
        protected static T _instance;
        protected bool _enabled;

        static PersistentSingleton() => EngineLoop.ResetHooks.Add(() => _instance = null);

        public static bool HasInstance => _instance != null;

        public static T Instance => _instance != null ? _instance : _instance = SingletonLookup.FindOrCreate<T>();

        protected virtual void Awake()
        {
            InitializeSingleton();
        }

        // The first one is kept across scene loads; any later one destroys its own object.
        protected virtual void InitializeSingleton()
        {
            if (_instance == null || _instance == this)
            {
                _instance = this as T;
                // The whole root object is kept across scene loads; the real PersistentSingleton
                // by default unparents itself first and keeps only its own object.
                DontDestroyOnLoad(transform.root.gameObject);
                _enabled = true;
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
