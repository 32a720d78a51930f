/*
 * Builds the online managers, leaderboard panels and other players' scores for the tests, and
 * reads back what a panel shows. The managers keep static state, so ResetManagers clears it before
 * each build, and Managers always calls it first. OtherPlayer only queues PlayFab client requests
 * and runs two frames to carry them out, so its calls must come before Managers if the game should
 * sign in after them. Board builds a UILeaderboard wired as the scene wires it, and Rows turns
 * each rendered row under one of its containers into a string. Every field is reached by name
 * through reflection, so a renamed field fails only when the code runs.
 */
using System.Collections;
using System.Reflection;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Tests.Scenes
{
    // The online managers as the game's first scene holds them (Steam or Epic, PlayFab, the leaderboards on one kept
    // object), a leaderboard panel, and other players' scores on the PlayFab stand-in.
    public static class OnlineScene
    {
        // The managers keep static state across scenes and have no call that clears it.
        public static void ResetManagers()
        {
            // GetField returns null for a name that no longer exists, and the SetValue call on it
            // then throws NullReferenceException, so a renamed manager field shows up here.
            SetStatic(typeof(PlayFabManager), "_initialized", false);
            SetStatic(typeof(PlayFabManager), "_initializing", false);
            SetStatic(typeof(PlayFabManager), "_userInfo", null);
            SetStatic(typeof(EpicGamesManager), "s_PlatformInterface", null);
            // Initialized and UserId are properties, and their stored values are reached through
            // these field names.
            SetStatic(typeof(EpicGamesManager), "<Initialized>k__BackingField", false);
            SetStatic(typeof(EpicGamesManager), "<UserId>k__BackingField", null);
            SetStatic(typeof(LeaderboardManager), "_initialized", false);
            SetStatic(typeof(LeaderboardManager), "_initializing", false);
            ((IDictionary)typeof(LeaderboardManager).GetField("Leaderboards", Flags).GetValue(null)).Clear();
        }

        /// <summary>
        /// `steam` chooses SteamManager, or else EpicGamesManager. Each board gets one config for
        /// rows 0 to 10 that refreshes every 10 s, so Managers(true, a, b) gives two configs, and
        /// no boards gives an empty array.
        /// </summary>
        public static GameObject Managers(bool steam, params LeaderboardId[] boards)
        {
            ResetManagers();
            var go = new GameObject("Managers");
            // The object stays inactive until the leaderboards field is set. Its components then
            // wake together at SetActive(true) with their configuration already in place.
            go.SetActive(false);
            if (steam) go.AddComponent<SteamManager>();
            else go.AddComponent<EpicGamesManager>();
            go.AddComponent<PlayFabManager>();
            Set(go.AddComponent<LeaderboardManager>(), "leaderboards", System.Array.ConvertAll(boards,
                id => new LeaderboardConfig { leaderboardId = id, firstRow = 0, lastRow = 10, refreshInterval = 10f }));
            go.SetActive(true);
            return go;
        }

        // Another player's score, sent before the game signs in.
        public static void OtherPlayer(string name, LeaderboardId board, int score)
        {
            // All three requests have null callbacks, so nothing here waits for or checks their
            // results. The statistic is named by the enum member's name through ToString.
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = name, CreateAccount = true }, null, null);
            PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = name }, null, null);
            PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest
            {
                Statistics = new System.Collections.Generic.List<StatisticUpdate>
                    { new StatisticUpdate { StatisticName = board.ToString(), Value = score } }
            }, null, null);
            // Two frames carry out the queued requests before the caller goes on.
            EngineLoop.Step(2);
        }

        // A leaderboard panel: the top rows' container, the player's row container, and their state markers.
        public static UILeaderboard Board(Transform parent, LeaderboardId id)
        {
            var go = new GameObject("Leaderboard");
            go.transform.SetParent(parent);
            // The object stays inactive until the containers and prefabs are set, so UILeaderboard
            // wakes with its fields filled.
            go.SetActive(false);
            var board = go.AddComponent<UILeaderboard>();
            board.LeaderboardId = id;
            Set(board, "order", Order.Descendant);
            // Each child's name must match a field name on UILeaderboard, because the same string
            // picks the field that the child's Transform is assigned to.
            foreach (var part in new[] { "itemsContainer", "itemsLoading", "itemsEmpty", "itemsError",
                         "playerItemContainer", "playerItemLoading", "playerItemEmpty", "playerItemError" })
            {
                var child = new GameObject(part, typeof(RectTransform));
                child.transform.SetParent(go.transform);
                Set(board, part, child.transform);
            }
            // Two separate prefabs are made, one for the top rows and one for the player's row.
            Set(board, "itemPrefab", Item());
            Set(board, "playerItemPrefab", Item());
            go.SetActive(true);
            return board;
        }

        // The rows shown under a container: rank, name, time and whether the row is the player's (highlighted).
        public static string[] Rows(UILeaderboard board, string container)
        {
            // `container` is a field name such as "itemsContainer" or "playerItemContainer". The
            // cast throws if that field is not a Transform.
            var parent = (Transform)Get(board, container);
            var rows = new string[parent.childCount];
            for (int i = 0; i < rows.Length; i++)
            {
                var texts = parent.GetChild(i).GetComponentsInChildren<TMP_Text>();
                // A row counts as the player's when its root Image is tinted anything other than
                // white.
                bool mine = parent.GetChild(i).GetComponent<Image>().color != Color.white;
                // The texts come in the child order that Item creates: rank, name, score. For
                // example, rank "1", name "PlayerA" and score "42" on the player's row give "1
                // PlayerA 42 *".
                rows[i] = $"{texts[0].text} {texts[1].text} {texts[2].text}{(mine ? " *" : "")}";
            }
            return rows;
        }

        /// <summary>
        /// Puts the Image on the prefab root and creates the three TMP texts in the order rank,
        /// name, score. Rows depends on both.
        /// </summary>
        static UILeaderboardItem Item()
        {
            var prefab = EngineLoop.Prefab("Item");
            var item = prefab.AddComponent<UILeaderboardItem>();
            Set(item, "backGroundImage", prefab.AddComponent<Image>());
            foreach (var field in new[] { "rankText", "playerNameText", "scoreText" })
            {
                var text = new GameObject(field);
                text.transform.SetParent(prefab.transform);
                Set(item, field, text.AddComponent<TextMeshProUGUI>());
            }
            return item;
        }

        /// <summary>
        /// Covers instance and static fields, public and non-public, so Get, Set and SetStatic can
        /// all use the one set of flags.
        /// </summary>
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static void Set(object target, string name, object value) => KingScene.Set(target, name, value);

        /// <summary>
        /// Looks only on the object's runtime type, so private fields declared in a base class are
        /// not found.
        /// </summary>
        public static object Get(object target, string name) => target.GetType().GetField(name, Flags).GetValue(target);

        /// <summary>
        /// A static field takes a null target.
        /// </summary>
        static void SetStatic(System.Type type, string name, object value) => type.GetField(name, Flags).SetValue(null, value);
    }
}
