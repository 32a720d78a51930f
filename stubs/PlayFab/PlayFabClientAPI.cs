// Stand-in for the PlayFab SDK's PlayFabClientAPI: the game's server kept in memory (players, display names,
// statistics and leaderboards). Each call is answered through its callbacks on the next frame of the stand-in engine.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        class Player
        {
            public string PlayFabId;
            public string CustomId;
            public string DisplayName;
        }

        class Score
        {
            public Player Player;
            public int Value;
            public long Stamp;
        }

        // The stand-in keeps one version (0) of each statistic: it is never reset.
        const int CurrentVersion = 0;

        static readonly List<Player> players = new List<Player>();
        static readonly Dictionary<string, List<Score>> statistics = new Dictionary<string, List<Score>>();
        static readonly List<(int frame, Action answer)> pending = new List<(int, Action)>();
        static Player loggedIn;
        static long stamp;

        static PlayFabClientAPI()
        {
            EngineLoop.AfterUpdate.Add(AnswerPending);
            EngineLoop.ResetHooks.Add(() =>
            {
                players.Clear();
                statistics.Clear();
                pending.Clear();
                loggedIn = null;
                stamp = 0;
            });
        }

        public static bool IsClientLoggedIn() => loggedIn != null;

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback,
            Action<PlayFabError> errorCallback)
        {
            Queue(() =>
            {
                if (string.IsNullOrEmpty(request.CustomId))
                    return Fail(errorCallback, PlayFabErrorCode.InvalidParams, "CustomId is required.");
                var player = players.Find(p => p.CustomId == request.CustomId);
                bool created = false;
                if (player == null)
                {
                    if (request.CreateAccount != true)
                        return Fail(errorCallback, PlayFabErrorCode.AccountNotFound, "User not found.");
                    player = new Player { PlayFabId = (0x1000 + players.Count).ToString("X16"), CustomId = request.CustomId };
                    players.Add(player);
                    created = true;
                }
                loggedIn = player;
                var result = new LoginResult { PlayFabId = player.PlayFabId, NewlyCreated = created };
                if (request.InfoRequestParameters != null)
                {
                    result.InfoResultPayload = new GetPlayerCombinedInfoResultPayload();
                    if (request.InfoRequestParameters.GetUserAccountInfo)
                        result.InfoResultPayload.AccountInfo = AccountInfo(player);
                }
                return () => resultCallback?.Invoke(result);
            });
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request,
            Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Queue(() =>
            {
                if (loggedIn == null) return NotLoggedIn(errorCallback);
                string name = request.DisplayName;
                if (name == null || name.Length < 3 || name.Length > 25)
                    return Fail(errorCallback, PlayFabErrorCode.InvalidParams, "DisplayName must be 3 to 25 characters.");
                // This stub accepts any name of the right length, even one another player already
                // holds. PlayFab refuses a display name that is already taken in the title.
                loggedIn.DisplayName = name;
                return () => resultCallback?.Invoke(new UpdateUserTitleDisplayNameResult { DisplayName = name });
            });
        }

        // Each update replaces the player's value (the "last" aggregation). The sent Version is not checked.
        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request,
            Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Queue(() =>
            {
                if (loggedIn == null) return NotLoggedIn(errorCallback);
                if (request.Statistics == null || request.Statistics.Count == 0 ||
                    request.Statistics.Any(s => string.IsNullOrEmpty(s.StatisticName)))
                    return Fail(errorCallback, PlayFabErrorCode.InvalidParams, "Statistics with names are required.");
                foreach (var update in request.Statistics)
                {
                    if (!statistics.TryGetValue(update.StatisticName, out var scores))
                        statistics[update.StatisticName] = scores = new List<Score>();
                    var score = scores.Find(s => s.Player == loggedIn);
                    if (score == null) scores.Add(score = new Score { Player = loggedIn, Value = update.Value, Stamp = ++stamp });
                    else if (score.Value != update.Value)
                    {
                        score.Value = update.Value;
                        score.Stamp = ++stamp;
                    }
                }
                return () => resultCallback?.Invoke(new UpdatePlayerStatisticsResult());
            });
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback,
            Action<PlayFabError> errorCallback)
        {
            Queue(() =>
            {
                if (loggedIn == null) return NotLoggedIn(errorCallback);
                int count = request.MaxResultsCount ?? 10;
                if (string.IsNullOrEmpty(request.StatisticName) || request.StartPosition < 0 || count < 0 || count > 100)
                    return Fail(errorCallback, PlayFabErrorCode.InvalidParams, "Invalid leaderboard request.");
                if (request.Version.HasValue && request.Version.Value != CurrentVersion) return NoVersion(errorCallback);
                var board = Ranked(request.StatisticName).Skip(request.StartPosition).Take(count).ToList();
                return () => resultCallback?.Invoke(new GetLeaderboardResult { Leaderboard = board, Version = CurrentVersion });
            });
        }

        // The entries around the logged-in player, centred on it; empty when the player has no value yet.
        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request,
            Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Queue(() =>
            {
                if (loggedIn == null) return NotLoggedIn(errorCallback);
                int count = request.MaxResultsCount ?? 10;
                if (string.IsNullOrEmpty(request.StatisticName) || count < 0 || count > 100)
                    return Fail(errorCallback, PlayFabErrorCode.InvalidParams, "Invalid leaderboard request.");
                if (request.Version.HasValue && request.Version.Value != CurrentVersion) return NoVersion(errorCallback);
                var ranked = Ranked(request.StatisticName);
                var board = new List<PlayerLeaderboardEntry>();
                int index = ranked.FindIndex(e => e.PlayFabId == loggedIn.PlayFabId);
                if (index >= 0)
                {
                    int start = Math.Max(0, Math.Min(index - count / 2, ranked.Count - count));
                    board = ranked.Skip(start).Take(count).ToList();
                }
                return () => resultCallback?.Invoke(new GetLeaderboardAroundPlayerResult { Leaderboard = board, Version = CurrentVersion });
            });
        }

        // Highest value first; equal values in the order they were reached. Positions start at 0.
        static List<PlayerLeaderboardEntry> Ranked(string statisticName)
        {
            if (!statistics.TryGetValue(statisticName, out var scores)) return new List<PlayerLeaderboardEntry>();
            return scores.OrderByDescending(s => s.Value).ThenBy(s => s.Stamp)
                .Select((s, i) => new PlayerLeaderboardEntry
                {
                    PlayFabId = s.Player.PlayFabId,
                    DisplayName = s.Player.DisplayName,
                    Position = i,
                    StatValue = s.Value
                }).ToList();
        }

        // A copy, as a server's answer is: later changes on the server don't show in it.
        static UserAccountInfo AccountInfo(Player player) => new UserAccountInfo
        {
            PlayFabId = player.PlayFabId,
            TitleInfo = new UserTitleInfo { DisplayName = player.DisplayName },
            CustomIdInfo = new UserCustomIdInfo { CustomId = player.CustomId }
        };

        static Action Fail(Action<PlayFabError> errorCallback, PlayFabErrorCode code, string message)
        {
            var error = new PlayFabError { Error = code, ErrorMessage = message };
            return () => errorCallback?.Invoke(error);
        }

        /// <summary>
        /// In this stub, a call made while logged out reaches the error callback on the next frame.
        /// PlayFab's client SDK throws a PlayFabException at the call instead.
        /// </summary>
        static Action NotLoggedIn(Action<PlayFabError> errorCallback) =>
            Fail(errorCallback, PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method.");

        static Action NoVersion(Action<PlayFabError> errorCallback) =>
            Fail(errorCallback, PlayFabErrorCode.StatisticVersionInvalid, "That statistic version does not exist.");

        // The server handles a call, and its answer reaches the game, on the frame after the call.
        static void Queue(Func<Action> handle) => pending.Add((Time.frameCount, () => handle()()));

        static void AnswerPending()
        {
            var due = pending.Where(p => p.frame < Time.frameCount).ToList();
            pending.RemoveAll(p => p.frame < Time.frameCount);
            foreach (var call in due)
            {
                try
                {
                    call.answer();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
