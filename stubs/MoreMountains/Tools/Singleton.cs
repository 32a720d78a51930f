// Stand-in for MoreMountains Tools' Singleton and PersistentSingleton: one MonoBehaviour per type, found or created on demand;
// the persistent one survives scene loads and a later copy of it destroys itself.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class Singleton<T> : MonoBehaviour where T : Component
    {
        protected static T _instance;

        static Singleton() => EngineLoop.ResetHooks.Add(() => _instance = null);

        public static bool HasInstance => _instance != null;

        // The live instance; looked up in the loaded objects, or made on a new GameObject when there is none.
        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                    if (_instance == null)
                    {
                        var go = new GameObject(typeof(T).Name + "_AutoCreated");
                        _instance = go.AddComponent<T>();
                    }
                }
                return _instance;
            }
        }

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

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                    if (_instance == null)
                    {
                        var go = new GameObject(typeof(T).Name + "_AutoCreated");
                        _instance = go.AddComponent<T>();
                    }
                }
                return _instance;
            }
        }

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
