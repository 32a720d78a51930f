// Stand-in for Steamworks.NET (namespace Steamworks): the local user, and achievements kept in memory. No Steam client here.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong id)
        {
            m_SteamID = id;
        }

        public override string ToString() => m_SteamID.ToString();
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }

        public static explicit operator AppId_t(uint value) => new AppId_t(value);
    }

    // The stand-in's own state and its calls for tests (not a Steamworks API).
    public static class SteamStandIn
    {
        internal const ulong LocalSteamId = 76561197960265729UL;
        internal const string LocalPersonaName = "Player";
        internal static readonly HashSet<string> Achievements = new HashSet<string>();
        static readonly HashSet<uint> owned = new HashSet<uint>();

        static SteamStandIn()
        {
            EngineLoop.ResetHooks.Add(() =>
            {
                Achievements.Clear();
                owned.Clear();
            });
        }

        // For tests only: makes the local user own (or not) an app or DLC. Nothing else ever makes content owned.
        public static void SetOwned(uint appId, bool isOwned)
        {
            if (isOwned) owned.Add(appId);
            else owned.Remove(appId);
        }

        internal static bool IsOwned(AppId_t app) => owned.Contains(app.m_AppId);

        // Steamworks.NET throws when it is called before the Steam API is up.
        internal static void CheckInitialized()
        {
            if (!SteamManager.Initialized) throw new InvalidOperationException("Steamworks is not initialized.");
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            SteamStandIn.CheckInitialized();
            return new CSteamID(SteamStandIn.LocalSteamId);
        }
    }

    public static class SteamFriends
    {
        // Only the local user is known here; Steam answers "[unknown]" for users it doesn't know.
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            SteamStandIn.CheckInitialized();
            return steamIDFriend.m_SteamID == SteamStandIn.LocalSteamId ? SteamStandIn.LocalPersonaName : "[unknown]";
        }
    }

    public static class SteamUserStats
    {
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            SteamStandIn.CheckInitialized();
            pbAchieved = pchName != null && SteamStandIn.Achievements.Contains(pchName);
            return !string.IsNullOrEmpty(pchName);
        }

        public static bool SetAchievement(string pchName)
        {
            SteamStandIn.CheckInitialized();
            if (string.IsNullOrEmpty(pchName)) return false;
            SteamStandIn.Achievements.Add(pchName);
            return true;
        }

        // Sends the stats and achievements set to the server: here they are already kept in memory.
        public static bool StoreStats()
        {
            SteamStandIn.CheckInitialized();
            return true;
        }
    }

    // App and DLC ownership: nothing is owned unless a test called SteamStandIn.SetOwned.
    public static class SteamApps
    {
        public static bool BIsDlcInstalled(AppId_t appID)
        {
            SteamStandIn.CheckInitialized();
            return SteamStandIn.IsOwned(appID);
        }

        public static bool BIsSubscribedApp(AppId_t appID)
        {
            SteamStandIn.CheckInitialized();
            return SteamStandIn.IsOwned(appID);
        }
    }
}
