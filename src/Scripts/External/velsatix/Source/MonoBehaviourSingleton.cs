/*
 * Generic base that gives each T one shared instance. Instance returns the registered component,
 * or creates a hidden GameObject that persists across scene loads and adds T to it. Awake
 * registers the first instance and keeps it across loads. Later duplicates lose either their whole
 * GameObject or just the component, depending on destroyGameObjectIfDuplicate.
 */
using UnityEngine;

// Singleton base class
public class MonoBehaviourSingleton<T> : MonoBehaviour where T : Component {
    /// <summary>
    /// Static fields are per closed generic type, so each T has its own slot.
    /// </summary>
    static T m_instance;
    public static T Instance {
        get {
            if (m_instance == null) // create an instance if you have not created it yet
            {
                GameObject obj = new GameObject(typeof(T).Name + " Instance");
                DontDestroyOnLoad(obj);
                obj.hideFlags = HideFlags.HideInInspector;
                m_instance = obj.AddComponent<T>();
            }
            return m_instance;
        }
    }

    void Awake ()
    {
        if (m_instance == null) // assign an instance
        {
            m_instance = GetComponent<T>();
            // DontDestroyOnLoad on a component applies to its GameObject, which must be a root
            // object.
            DontDestroyOnLoad(m_instance);
        }
        else
        {
            if (m_instance != GetComponent<T>())
            {
                if (!destroyGameObjectIfDuplicate)
                {
                    Destroy(GetComponent<T>());
                }
                else
                {
                    Destroy(gameObject);
                }
            }
        }
    }

    [Header("Singleton Setting")]
    [SerializeField] bool destroyGameObjectIfDuplicate = true;
}
