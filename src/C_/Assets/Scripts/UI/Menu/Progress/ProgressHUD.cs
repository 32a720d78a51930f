/*
 * Registers itself in KingVariables so other code can reach it, waits for ESAsync before reading
 * the stored play time, and from then on adds the unscaled seconds since that read. Until that
 * load is done, SaveProgress writes nothing, so a save made earlier can't replace the stored total
 * with zero.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// The game's progress on the HUD: deaths, hits received and the time played, which it counts and saves
/// ("Progress.timePlayed", read by ProgressEndGame) each time ESAsync saves the game.
/// </summary>
public class ProgressHUD : MonoBehaviour
{
    [SerializeField] private TMP_Text deathsText;
    [SerializeField] private TMP_Text hitsRecievedText;
    [SerializeField] private TMP_Text playedTimeText;

    private int _savedTimePlayed;
    private float _loadTime;
    private bool _loaded;

    /// <summary>
    /// Stored seconds plus whole seconds since the load: 3600 stored and 90.7 s later gives 3690,
    /// and time with timeScale 0 still counts.
    /// </summary>
    public int TimePlayed => _savedTimePlayed + (int) (Time.unscaledTime - _loadTime);

    private void Awake()
    {
        KingVariables._progressHUD = this;
    }

    private IEnumerator Start()
    {
        yield return new WaitUntil(() => ESAsync.Initialized);

        _savedTimePlayed = ESAsync.Load("Progress.timePlayed", 0);
        _loadTime = Time.unscaledTime;
        _loaded = true;

        Refresh();
    }

    private void OnEnable()
    {
        // Before Start's load TimePlayed would be built from zero values, so it only refreshes
        // once loaded.
        if (_loaded)
        {
            Refresh();
        }
    }

    private void OnDestroy()
    {
        // Clears the static only if it still points here, so a newer HUD registered in its own
        // Awake stays reachable.
        if (KingVariables._progressHUD == this)
        {
            KingVariables._progressHUD = null;
        }
    }

    public void SaveProgress()
    {
        if (!_loaded)
        {
            return;
        }

        ESAsync.Save("Progress.timePlayed", TimePlayed);
    }

    private void Refresh()
    {
        deathsText.text = $"{ESAsync.Load("Progress.deathCounter", 0)}";
        hitsRecievedText.text = $"{ESAsync.Load("HitsRecieved", 0)}";

        var timeSpan = TimeSpan.FromSeconds(TimePlayed);
        // TotalHours is cast instead of Hours so play past a day keeps counting: 90061 s shows
        // 25:01:01.
        playedTimeText.text = $"{(int) timeSpan.TotalHours:00}:{timeSpan.Minutes:00}:{timeSpan.Seconds:00}";
    }
}
