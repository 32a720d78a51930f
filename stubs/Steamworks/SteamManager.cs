// Stand-in for Steamworks.NET's SteamManager script: the Steam client counts as running once this component is awake.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    static SteamManager s_Instance;

    static SteamManager()
    {
        EngineLoop.ResetHooks.Add(() => s_Instance = null);
    }

    // True while an awake SteamManager lives (a destroyed one compares equal to null).
    public static bool Initialized => s_Instance != null;

    protected virtual void Awake()
    {
        if (s_Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        s_Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    protected virtual void OnDestroy()
    {
        if (s_Instance == this) s_Instance = null;
    }
}
