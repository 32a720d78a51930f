/*
 * Fetches one leaderboard and fills two sections, the ranked rows and the local player's row, each
 * with its own loading, error and empty indicators. LoadLeaderboardData clears old rows and
 * requests the latest leaderboard, and its callback stores the source and requests the entries.
 * GetEntriesCallback builds the sorted rows, then requests the player entry, which
 * GetPlayerEntryCallback turns into the player row. If the leaderboard itself can't be fetched,
 * Update lets the submit action retry.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NaughtyAttributes;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UILeaderboard : MonoBehaviour
{
    [SerializeField, BoxGroup("Settings")] private LeaderboardId leaderboardId;
    [SerializeField, BoxGroup("Settings")] private Order order;
    /// <summary>
    /// Indices into each entry's additionalData, applied in order as tie-breakers after score.
    /// </summary>
    [SerializeField, BoxGroup("Settings")] private int[] orderByFields = { };

    [SerializeField, BoxGroup("Items")] private UILeaderboardItem itemPrefab;
    [SerializeField, BoxGroup("Items")] private RectTransform itemsContainer;
    [SerializeField, BoxGroup("Items")] private RectTransform itemsLoading;
    [SerializeField, BoxGroup("Items")] private RectTransform itemsEmpty;
    [SerializeField, BoxGroup("Items")] private RectTransform itemsError;

    [SerializeField, BoxGroup("Player")] private UILeaderboardItem playerItemPrefab;
    [SerializeField, BoxGroup("Player")] private RectTransform playerItemContainer;
    [SerializeField, BoxGroup("Player")] private RectTransform playerItemLoading;
    [SerializeField, BoxGroup("Player")] private RectTransform playerItemEmpty;
    [SerializeField, BoxGroup("Player")] private RectTransform playerItemError;

    private LeaderboardSourceBase _leaderboard;
    private List<UILeaderboardItem> _items = new List<UILeaderboardItem>();
    private UILeaderboardItem _playerItem;
    private Player _rewiredPlayer;

    /// <summary>
    /// Set only when GetLatestLeaderboard reports an error; while it is true, Update polls the
    /// submit button to retry.
    /// </summary>
    private bool _getLeaderboardError = false;
    private bool _itemsLoadError = false;
    private bool _playerLoadError = false;

    public LeaderboardId LeaderboardId
    {
        get => leaderboardId;
        set => leaderboardId = value;
    }

    private void Awake()
    {
        _rewiredPlayer = ReInput.players.GetPlayer(0);
    }

    private void Start()
    {
        // In this scene, loading happens only through a call to LoadLeaderboard.
        if (SceneManager.GetActiveScene().name == "WOTFTown") return;
        LoadLeaderboardData();
    }

    private void Update()
    {
        if (!_getLeaderboardError)
        {
            return;
        }

        if (_rewiredPlayer.GetButtonDown(RewiredConsts.Action.UISubmit))
        {
            LoadLeaderboardData();
        }
    }

    public void LoadLeaderboard()
    {
        LoadLeaderboardData();
    }

    private void LoadLeaderboardData()
    {
        // destroy the items and clear the list
        foreach (UILeaderboardItem item in _items)
        {
            Destroy(item.gameObject);
        }

        _items.Clear();

        // remove the player item
        if (_playerItem != null) Destroy(_playerItem);

        // Only the first child is removed, which clears the container while it holds at most one
        // row.
        if (playerItemContainer.childCount > 0)
            Destroy(playerItemContainer.transform.GetChild(0).gameObject);

        // reset error flags
        _getLeaderboardError = false;
        _itemsLoadError = false;
        _playerLoadError = false;

        // enable the loading indicators
        itemsLoading.gameObject.SetActive(true);
        playerItemLoading.gameObject.SetActive(true);

        // disable error indicators
        itemsError.gameObject.SetActive(false);
        playerItemError.gameObject.SetActive(false);

        // The callback can run later. On error, both sections switch from loading to error. On
        // success, the source is kept so the entries and player callbacks can use it.
        LeaderboardManager.GetLatestLeaderboard(leaderboardId,
            (leaderboard, error) =>
            {
                if (error)
                {
                    _getLeaderboardError = true;
                    itemsLoading.gameObject.SetActive(false);
                    playerItemLoading.gameObject.SetActive(false);
                    itemsError.gameObject.SetActive(true);
                    playerItemError.gameObject.SetActive(true);
                    return;
                }

                _leaderboard = leaderboard;
                _leaderboard.GetEntries(GetEntriesCallback);
            });
    }

    private void GetEntriesCallback(ReadOnlyCollection<LeaderboardDataEntry> entries, bool error)
    {
        // Drops a stale response whose first entry belongs to another leaderboard, for example
        // after LeaderboardId changes and a reload starts. An empty list always passes this check.
        if(entries.Count > 0 && entries.ElementAt(0).leaderboardId != leaderboardId) return;
        
        // hide loading indicator even if empty or error
        itemsLoading.gameObject.SetActive(false);

        // check for error
        if (error)
        {
            _itemsLoadError = true;
            itemsError.gameObject.SetActive(true);
            // The player entry is still requested after an entries error, so the player section
            // leaves its loading state.
            _leaderboard.GetPlayerEntry(GetPlayerEntryCallback);
            return;
        }

        // dont show error if it's empty
        itemsError.gameObject.SetActive(false);

        // check for empty
        if (entries.Count <= 0)
        {
            itemsEmpty.gameObject.SetActive(true);
            return;
        }

        // dont show the empty message
        itemsEmpty.gameObject.SetActive(false);
        
        // With an order other than the two handled below, entries keep the order the source
        // returned them in.
        IEnumerable<LeaderboardDataEntry> orderedEntries = entries;

        // order by
        if (order == Order.Ascendant)
        {
            // Example: orderByFields {2, 0} sorts by score, then additionalData[2], then
            // additionalData[0]. The sort is deferred until the rows are built below.
            var ordered = entries.OrderBy(e => e.score);
            foreach (int field in orderByFields)
                ordered = ordered.ThenBy(e => e.additionalData[field]);
            orderedEntries = ordered;
        }

        if (order == Order.Descendant)
        {
            var ordered = entries.OrderByDescending(e => e.score);
            foreach (int field in orderByFields)
                ordered = ordered.ThenByDescending(e => e.additionalData[field]);
            orderedEntries = ordered;
        }
        
        // delete previous items
        foreach (UILeaderboardItem item in _items)
        {
            // Any rows present when entries arrive are removed, so the list holds only this
            // response's rows.
            Destroy(item.gameObject);
        }
        _items.Clear();
        
        foreach (LeaderboardDataEntry entry in orderedEntries)
        {
            // Rows are parented in sorted order, so sibling order follows the sort, while each
            // row's rank text comes from its entry's own rank.
            UILeaderboardItem uiItem = Instantiate(itemPrefab, itemsContainer);
            uiItem.Initialize(entry);
            _items.Add(uiItem);
        }

        _leaderboard.GetPlayerEntry(GetPlayerEntryCallback);
    }

    private void GetPlayerEntryCallback(LeaderboardDataEntry entry, bool error)
    {
        // Drops a player entry from another leaderboard, but only when it is non-empty with a
        // nonzero score. Empty or zero-score entries always pass on to the empty handling.
        if(!entry.IsEmpty && entry.score != 0 && entry.leaderboardId != leaderboardId) return;
        
        // hide loading indicator even if empty or error
        playerItemLoading.gameObject.SetActive(false);

        // check for error
        if (error)
        {
            _playerLoadError = true;
            playerItemError.gameObject.SetActive(true);
            return;
        }

        // don't show the error message
        playerItemError.gameObject.SetActive(false);

        // check for empty
        if (entry.IsEmpty || entry.score == 0)
        {
            // A zero score counts as no entry: any existing player row is removed and nothing new
            // is created.
            if (playerItemContainer.childCount > 0)
                Destroy(playerItemContainer.transform.GetChild(0).gameObject);
            return;
        }

        // don't show the empty message
        playerItemEmpty.gameObject.SetActive(false);

        // hide the item incase it wasn't hidden
        if (_playerItem != null) Destroy(_playerItem);
        
        if (playerItemContainer.childCount > 0)
            Destroy(playerItemContainer.transform.GetChild(0).gameObject);

        // initialize the item and show it
        UILeaderboardItem item = Instantiate(playerItemPrefab, playerItemContainer);
        item.Initialize(entry);
        _playerItem = item;
    }
}
