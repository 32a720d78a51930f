/*
 * Implements a leaderboard source on the PlayFab client API, running every operation as a
 * coroutine on the manager. Initialize waits for PlayFabManager to come up, then marks the source
 * ready. GetEntries and GetPlayerEntry wait out initialization and any request in flight, call
 * Refresh, and return the cached data with the refresh error flag. Refresh sends the top-rows and
 * around-player requests together and is throttled by refreshInterval after a successful run.
 * UpdatePlayerEntry posts a new statistic value only when it differs from the cached score.
 */
using System.Collections;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Time = UnityEngine.Time;

public class LeaderboardSourcePlayFab : LeaderboardSourceBase
{
    public LeaderboardSourcePlayFab(LeaderboardManager manager, LeaderboardConfig config, int version = -1) : base(
        manager, config, version)
    {
    }

    public override void Initialize()
    {
        if (initializing)
        {
            return;
        }

        // Clears initialized before the coroutine starts, so waiters see the new attempt instead
        // of a stale success.
        initialized = false;
        manager.StartCoroutine(InitializeCoroutine());
    }

    private IEnumerator InitializeCoroutine()
    {
        initializing = true;

        // If PlayFab is not up, starts it and waits. If it still fails, the source stays
        // uninitialized and not ready.
        if (!PlayFabManager.Initialized)
        {
            PlayFabManager.Instance.Initialize();
            yield return new WaitWhile(() => PlayFabManager.Initializing);
            if (!PlayFabManager.Initialized)
            {
                initializing = false;
                initialized = false;
                ready = false;
                yield break;
            }
        }

        initializing = false;
        initialized = true;
        ready = true;
    }

    public override void Refresh()
    {
        // Skips the refresh when the source is not initialized, a request is in flight (ready is
        // false), or the interval since the last successful refresh has not passed.
        if (!initialized || !ready || refreshNextTime > Time.time)
        {
            return;
        }

        manager.StartCoroutine(RefreshCoroutine());
    }

    private IEnumerator RefreshCoroutine()
    {
        // Marks a refresh as in flight; ready goes back to true only after both requests have
        // answered.
        ready = false;

        bool globalEnd = false;
        bool globalError = false;
        bool currentUserEnd = false;
        bool currentUserError = false;
        // The row count is lastRow - firstRow, capped at 100. For example, rows 0 to 250 request
        // 100 rows starting at position 0.
        GetLeaderboardRequest globalRequest = new GetLeaderboardRequest
        {
            StatisticName = config.leaderboardId.ToString(),
            StartPosition = config.firstRow,
            MaxResultsCount = Mathf.Min(config.lastRow - config.firstRow, 100)
        };
        // Only a fixed, positive version is sent; latest sources and version 0 leave Version
        // unset.
        if (!latest && version > 0)
        {
            globalRequest.Version = version;
        }

        PlayFabClientAPI.GetLeaderboard(globalRequest, leaderboardResult =>
        {
            // Rows are replaced only in the success callback, so an error keeps the previous rows.
            entries.Clear();
            foreach (PlayerLeaderboardEntry entry in leaderboardResult.Leaderboard)
            {
                LeaderboardDataEntry lbEntry = new LeaderboardDataEntry
                {
                    nickName = entry.DisplayName,
                    rank = entry.Position,
                    score = entry.StatValue,
                    leaderboardId = config.leaderboardId
                };
                entries.Add(lbEntry);
            }

            // Stores the version the server answered with; UpdatePlayerEntry later sends it with
            // the statistic.
            version = leaderboardResult.Version;
            ESAsync.Save("PLAYFAB-OK", 1);
            globalEnd = true;
        }, playFabError =>
        {
            // The error code is appended to the saved key, giving one key per kind of error.
            ESAsync.Save("PLAYFAB-KO-" + playFabError.Error.ToString(), 1);
            globalError = true;
            globalEnd = true;
        });

        GetLeaderboardAroundPlayerRequest currentUserRequest = new GetLeaderboardAroundPlayerRequest
        {
            StatisticName = config.leaderboardId.ToString(),
            MaxResultsCount = 1
        };
        if (!latest && version > 0)
        {
            currentUserRequest.Version = version;
        }

        PlayFabClientAPI.GetLeaderboardAroundPlayer(currentUserRequest, leaderboardResult =>
        {
            // No row for the player counts as success and leaves currentUserEntry unchanged.
            if (leaderboardResult.Leaderboard.Count <= 0)
            {
                currentUserEnd = true;
                return;
            }

            PlayerLeaderboardEntry entry = leaderboardResult.Leaderboard[0];

            LeaderboardDataEntry lbEntry = new LeaderboardDataEntry
            {
                nickName = entry.DisplayName,
                rank = entry.Position,
                score = entry.StatValue,
                leaderboardId = config.leaderboardId
            };

            version = leaderboardResult.Version;
            currentUserEntry = lbEntry;
            currentUserEnd = true;
        }, playFabError =>
        {
            currentUserError = true;
            currentUserEnd = true;
        });

        // Both requests were sent before this wait, so they run at the same time.
        yield return new WaitUntil(() => globalEnd && currentUserEnd);

        refreshError = globalError || currentUserError;
        if (!refreshError)
        {
            // The throttle moves forward only on success, so after an error the next call can
            // refresh at once.
            refreshNextTime = Time.time + config.refreshInterval;
        }

        ready = true;
    }

    public override void GetEntries(GetEntriesDelegate getEntriesCallback)
    {
        manager.StartCoroutine(GetEntriesCoroutine(getEntriesCallback));
    }

    private IEnumerator GetEntriesCoroutine(GetEntriesDelegate getEntriesCallback)
    {
        if (initializing)
        {
            yield return new WaitWhile(() => initializing);
        }

        if (!initialized)
        {
            getEntriesCallback?.Invoke(entries.AsReadOnly(), true);
            yield break;
        }

        if (!ready)
        {
            yield return new WaitUntil(() => ready);
        }

        // May do nothing when throttled. In that case ready stays true and the cached rows are
        // returned without waiting.
        Refresh();

        if (!ready)
        {
            yield return new WaitUntil(() => ready || refreshError);
        }

        getEntriesCallback?.Invoke(entries.AsReadOnly(), refreshError);
        // Reset once reported, so a later call does not repeat an earlier error.
        refreshError = false;
    }

    public override void GetPlayerEntry(GetPlayerEntryDelegate getPlayerEntryCallback)
    {
        manager.StartCoroutine(GetPlayerEntryCoroutine(getPlayerEntryCallback));
    }

    private IEnumerator GetPlayerEntryCoroutine(GetPlayerEntryDelegate getPlayerEntryCallback)
    {
        if (initializing)
        {
            yield return new WaitWhile(() => initializing);
        }

        if (!initialized)
        {
            getPlayerEntryCallback?.Invoke(currentUserEntry, true);
            yield break;
        }

        if (!ready)
        {
            yield return new WaitUntil(() => ready);
        }

        Refresh();

        if (!ready)
        {
            yield return new WaitUntil(() => ready || refreshError);
        }

        getPlayerEntryCallback?.Invoke(currentUserEntry, refreshError);
        refreshError = false;
    }

    public override void UpdatePlayerEntry(int score, GetPlayerEntryDelegate getPlayerEntryCallback)
    {
        manager.StartCoroutine(UpdateCurrentUserEntryCoroutine(score, getPlayerEntryCallback));
    }

    private IEnumerator UpdateCurrentUserEntryCoroutine(int score, GetPlayerEntryDelegate getPlayerEntryCallback)
    {
        if (initializing)
        {
            yield return new WaitWhile(() => initializing);
        }

        if (!initialized)
        {
            getPlayerEntryCallback?.Invoke(currentUserEntry, true);
            yield break;
        }

        if (!ready)
        {
            yield return new WaitUntil(() => ready);
        }

        // Blocks refreshes and other waiters while the statistic is being posted.
        ready = false;

        // An unchanged score skips the request and reports the last refresh's error state.
        if (currentUserEntry.score != score)
        {
            bool updateEnd = false;
            bool updateError = false;
            UpdatePlayerStatisticsRequest updatePlayerScoreRequest = new UpdatePlayerStatisticsRequest
            {
                Statistics = new System.Collections.Generic.List<StatisticUpdate>
                {
                    new StatisticUpdate
                    {
                        StatisticName = config.leaderboardId.ToString(),
                        Version = version >= 0 ? (uint?)version : null,
                        Value = score
                    }
                }
            };

            PlayFabClientAPI.UpdatePlayerStatistics(updatePlayerScoreRequest, updateResult => { updateEnd = true; },
                playFabError =>
                {
                    updateError = true;
                    updateEnd = true;
                });

            yield return new WaitUntil(() => updateEnd);
            if (updateError)
            {
                ready = true;
                getPlayerEntryCallback(currentUserEntry, updateError);
                yield break;
            }
        }

        ready = true;
        // currentUserEntry is not changed here, so the callback receives the row from the last
        // refresh, not the new score.
        getPlayerEntryCallback(currentUserEntry, refreshError);
    }
}
