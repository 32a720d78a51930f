/*
 * Fills the end-of-game statistics labels once on Awake from values read through ESAsync:
 * completion percent, deaths, hits received and play time.
 */
using System;
using TMPro;
using UnityEngine;

public class ProgressEndGame : MonoBehaviour
{
    [SerializeField] private TMP_Text deathsText;
    [SerializeField] private TMP_Text hitsRecievedText;
    [SerializeField] private TMP_Text playedTimeText;
    [SerializeField] private TMP_Text progressPercentText;

    private void Awake()
    {
        if (ESAsync.KeyExists("CurrentProgress"))
        {
            var progress = ESAsync.Load("CurrentProgress", 0);
            // At or above this stored progress the label shows fixed text; otherwise the stored
            // fraction is shown as a percent, e.g. 0.455 becomes "45.5%".
            if (progress >= 561)
            {
                progressPercentText.text = "109%";
            }
            else
            {
                var percent = ESAsync.Load("nPercent", 0.008f);
                progressPercentText.text = $"{percent * 100:0.#}%";
            }
        }
        else
        {
            var percent = ESAsync.Load("nPercent", 0.008f);
            progressPercentText.text = $"{percent * 100:0.#}%";
        }

        var deaths = ESAsync.Load("Progress.deathCounter", 0);
        deathsText.text = $"{deaths}";

        var hitsRecieved = ESAsync.Load("HitsRecieved", 0);
        hitsRecievedText.text = $"{hitsRecieved}";

        var timeSpan = TimeSpan.FromSeconds(ESAsync.Load("Progress.timePlayed", 0));
        // Hours come from TotalHours, so they run past 24: 90000 seconds prints "25:00:00".
        playedTimeText.text = $"{(int) timeSpan.TotalHours:00}:{timeSpan.Minutes:00}:{timeSpan.Seconds:00}";
    }
}
