/*
 * Adds the localized "Difficulty.Current" text to this label when the label's difficulty matches
 * the game's current difficulty.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using Fungus;

public class CurrentDifficultyTextScript : MonoBehaviour
{
    public Difficulty difficulty;
    void Start()
    {
        TextMeshProUGUI thisText = GetComponent<TextMeshProUGUI>();
        // Adds to the existing text instead of replacing it, so the label's own text stays in
        // front.
        if (difficulty == PersistentSingleton<GameManager>.Instance._difficulty)
            thisText.text += Localization.GetLocalizedString("Difficulty.Current");
    }
}
