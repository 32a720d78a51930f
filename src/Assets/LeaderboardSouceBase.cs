/*
 * Holds the shared state of a leaderboard source: the cached rows, the player's own row, the
 * config and version, and the initializing, ready and refresh-timing flags. Subclasses drive these
 * flags from their coroutines and report results through the callback delegates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// Manages a leaderboard from a source, everything should be async
/// </summary>
public abstract class LeaderboardSourceBase
{
    /// <summary>
    /// Filled by subclasses on refresh; callers receive it only as a read-only view.
    /// </summary>
    protected readonly List<LeaderboardDataEntry> entries = new List<LeaderboardDataEntry>();
    protected LeaderboardConfig config;

    protected bool initialized;
    protected bool initializing;

    protected LeaderboardDataEntry currentUserEntry;
    protected LeaderboardManager manager;
    protected bool latest;

    /// <summary>
    /// Cleared while a request is in flight, so overlapping refreshes and updates wait for it.
    /// </summary>
    protected bool ready;
    protected float refreshNextTime;
    protected bool refreshError;
    protected int version;

    public virtual LeaderboardConfig Config => config;
    public virtual int Version => version;
    public virtual bool Latest => latest;
    public bool Initializing => initializing;
    public virtual bool Initialized => initialized;
    public virtual bool IsReady => ready;

    protected LeaderboardSourceBase(LeaderboardManager manager, LeaderboardConfig config, int version = -1)
    {
        this.manager = manager;
        this.config = config;
        this.version = version;
        // Starts one interval in the past, so the first refresh is never throttled. For example,
        // an interval of 30 gives -30, which Time.time, never negative, has already passed.
        refreshNextTime = -config.refreshInterval;
        // Any negative version marks this source as the latest rather than as a fixed past
        // version.
        latest = version < 0;
    }

    public abstract void Initialize();
    public abstract void Refresh();
    public abstract void GetEntries(GetEntriesDelegate getEntriesCallback);
    public delegate void GetEntriesDelegate(ReadOnlyCollection<LeaderboardDataEntry> entries, bool error);
    public abstract void GetPlayerEntry(GetPlayerEntryDelegate getPlayerEntryCallback);
    public delegate void GetPlayerEntryDelegate(LeaderboardDataEntry entry, bool error);
    public abstract void UpdatePlayerEntry(int score, GetPlayerEntryDelegate getPlayerEntryCallback);
}
