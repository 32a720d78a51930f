/*
 * Keeps one list of leaderboard sources per leaderboard ID in a static dictionary and hands them
 * out asynchronously. The first instance becomes the singleton and, one frame after Awake, builds
 * a latest-version PlayFab source for each configured leaderboard. GetLeaderboard picks either the
 * latest source or the one for a requested version, creating and caching a new source when none
 * matches. It then waits for that source to initialize and reports it through a callback with an
 * error flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One leaderboard row. A default value has a null nickName, which IsEmpty uses to tell "no data"
/// apart from a real row.
/// </summary>
public struct LeaderboardDataEntry
{
    public string nickName;
    public int rank;
    public int score;
    public LeaderboardId leaderboardId;
    public int[] additionalData;

    public bool IsEmpty => nickName == null;
}

public class LeaderboardManager : MonoBehaviour
{
    /// <summary>
    /// Static, so the lists outlive the manager. Index 0 of each list is always the source built
    /// from the config.
    /// </summary>
    private static readonly Dictionary<LeaderboardId, List<LeaderboardSourceBase>> Leaderboards =
        new Dictionary<LeaderboardId, List<LeaderboardSourceBase>>();

    [SerializeField] private LeaderboardConfig[] leaderboards = Array.Empty<LeaderboardConfig>();

    [Header("Debug")] [SerializeField] private LeaderboardId debugId;

    [SerializeField] private int debugVersion = -1;
    [SerializeField] private int debugScore;

    private static bool _initializing;
    private static bool _initialized;
    public static LeaderboardManager Instance { get; private set; }
    public static bool Initializing => _initializing;
    public static bool Initialized => _initialized;

    private void Awake()
    {
        // A later duplicate removes only this component, not its GameObject, and skips
        // initialization.
        if (Instance != null)
        {
            Destroy(this);
            return;
        }

        Instance = this;

        StartCoroutine(InitializeCoroutine());
    }

    public void Initialize()
    {
        // Guards against a second run, which would call Add again with IDs already present in the
        // static dictionary.
        if (_initialized || _initializing)
        {
            return;
        }

        StartCoroutine(InitializeCoroutine());
    }

    private IEnumerator InitializeCoroutine()
    {
        _initializing = true;

        yield return null;

        foreach (LeaderboardConfig config in leaderboards)
        {
            List<LeaderboardSourceBase> versions = new List<LeaderboardSourceBase>();
            LeaderboardSourceBase sourceLatest = new LeaderboardSourcePlayFab(this, config);
            versions.Add(sourceLatest);
            // Each config needs a distinct leaderboardId, because Dictionary.Add throws on a
            // repeated key.
            Leaderboards.Add(config.leaderboardId, versions);
        }

        _initializing = false;
        _initialized = true;
    }

    public delegate void GetLeaderboardDelegate(LeaderboardSourceBase leaderboard, bool error);

    public static void GetLatestLeaderboard(LeaderboardId leaderboardId,
        GetLeaderboardDelegate getLeaderboardCallback)
    {
        GetLeaderboard(leaderboardId, -1, getLeaderboardCallback);
    }

    public static void GetLeaderboard(LeaderboardId leaderboardId, int version,
        GetLeaderboardDelegate getLeaderboardCallback)
    {
        // Requires Instance to be set, so this works only after a manager's Awake has run.
        Instance.StartCoroutine(GetLeaderboardCoroutine(leaderboardId, version, getLeaderboardCallback));
    }

    private static IEnumerator GetLeaderboardCoroutine(LeaderboardId leaderboardId, int version,
        GetLeaderboardDelegate getLeaderboardCallback)
    {
        if (!Leaderboards.TryGetValue(leaderboardId, out List<LeaderboardSourceBase> versions) ||
            versions.Count <= 0)
        {
            // An unknown ID or an empty list gives the callback a null source with error set to
            // true.
            getLeaderboardCallback?.Invoke(null, true);
            yield break;
        }

        LeaderboardSourceBase foundLeaderboard = null;
        if (version < 0)
        {
            // Latest version lb
            foundLeaderboard = versions.Find(lb => lb.Latest);
        }
        else
        {
            // Try find version wanted
            foundLeaderboard = versions.Find(lb => lb.Version == version);
        }

        // If not found create new lb with version and add to list
        if (foundLeaderboard == null)
        {
            // The new source is built from the first source's config. For example, asking for
            // version 3 when only the latest source exists adds a version-3 source to the list,
            // where later calls will find it.
            foundLeaderboard = new LeaderboardSourcePlayFab(Instance, versions[0].Config, version);
            versions.Add(foundLeaderboard);
        }

        // Initialize returns early on a source that is already initializing, so concurrent
        // requests for it share one attempt and all wait here.
        foundLeaderboard.Initialize();
        yield return new WaitWhile(() => foundLeaderboard.Initializing);
        // The error flag is simply the inverse of Initialized once the wait ends.
        getLeaderboardCallback?.Invoke(foundLeaderboard, !foundLeaderboard.Initialized);
    }
}
