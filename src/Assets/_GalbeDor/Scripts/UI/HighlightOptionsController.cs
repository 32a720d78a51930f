/*
 * Manages four option menus (base, game settings, graphics, sound), each with a parallel button
 * array and text array. The Highlight methods underline the text at an index and return the menu's
 * previously underlined text to SmallCaps, tracking one highlight per menu. The Focus methods play
 * that menu's focus feedback and move the EventSystem selection to the button at the index. The
 * base menu plays unfocusAllFeedbacks instead.
 */
using MoreMountains.Feedbacks;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class HighlightOptionsController : MonoBehaviour
{
    [Header("Base Menu")]
    public GameObject[] baseMenuBTNs;
    public TextMeshPro[] baseMenuTMPs;
    /// <summary>
    /// Null until the first highlight, so the first call has nothing to restore.
    /// </summary>
    TextMeshPro lastHighlightedBaseMenu;
    [Header("Game Settings Menu")]

    public GameObject[] gameSettingsMenuBTNs;
    public TextMeshPro[] gameSettingsMenuTMPs;
    TextMeshPro lastHighlightedGameSettingsMenu;
    [Header("Graphics Menu")]

    public GameObject[] graphicMenuBTNs;
    public TextMeshPro[] graphicMenuTMPs;
    TextMeshPro lastHighlightedGraphicMenu;
    [Header("Sound Menu")]

    public GameObject[] soundMenuBTNs;
    public TextMeshPro[] soundMenuTMPs;
    TextMeshPro lastHighlightedSoundMenu;

    [Header("Focus Feedbacks")]
    public MMFeedbacks unfocusAllFeedbacks;
    public MMFeedbacks focusGameFeedbacks;
    public MMFeedbacks focusGraphicsFeedbacks;
    public MMFeedbacks focusSoundFeedbacks;

    public void HighlightTextBaseMenu(int index)
    {
        // Only the matching index acts. An index outside the array, e.g. 5 with three texts,
        // leaves the current highlight untouched and throws nothing.
        for (int i = 0; i < baseMenuTMPs.Length; i++)
        {
            if (i == index)
            {
                // Unity's bool check is false for both null and destroyed objects.
                if (lastHighlightedBaseMenu)
                {
                    // fontStyle is replaced, not combined, so the underlined text loses SmallCaps.
                    // Highlighting the same index twice resets it and then underlines it again.
                    lastHighlightedBaseMenu.fontStyle = FontStyles.SmallCaps;
                }
                lastHighlightedBaseMenu = baseMenuTMPs[index];
                lastHighlightedBaseMenu.fontStyle = FontStyles.Underline;
            }
        }
    }
    public void HighlightGraphicsMenu(int index)
    {
        for (int i = 0; i < graphicMenuTMPs.Length; i++)
        {
            if (i == index)
            {
                if (lastHighlightedGraphicMenu)
                {
                    lastHighlightedGraphicMenu.fontStyle = FontStyles.SmallCaps;
                }
                lastHighlightedGraphicMenu = graphicMenuTMPs[index];
                lastHighlightedGraphicMenu.fontStyle = FontStyles.Underline;
            }
        }
    }
    public void HighlightSoundMenu(int index)
    {
        for (int i = 0; i < soundMenuTMPs.Length; i++)
        {
            if (i == index)
            {
                if (lastHighlightedSoundMenu)
                {
                    lastHighlightedSoundMenu.fontStyle = FontStyles.SmallCaps;
                }
                lastHighlightedSoundMenu = soundMenuTMPs[index];
                lastHighlightedSoundMenu.fontStyle = FontStyles.Underline;
            }
        }
    }
    public void HighlightGameSettingsMenu(int index)
    {
        for (int i = 0; i < gameSettingsMenuTMPs.Length; i++)
        {
            if (i == index)
            {
                if (lastHighlightedGameSettingsMenu)
                {
                    lastHighlightedGameSettingsMenu.fontStyle = FontStyles.SmallCaps;
                }
                lastHighlightedGameSettingsMenu = gameSettingsMenuTMPs[index];
                lastHighlightedGameSettingsMenu.fontStyle = FontStyles.Underline;
            }
        }
    }

    public void FocusBaseMenu(int index)
    {
        StartCoroutine(FocusBaseMenuCoroutine(index));
    }
    IEnumerator FocusBaseMenuCoroutine(int index)
    {
        unfocusAllFeedbacks?.PlayFeedbacks();
        // Clearing first makes the next call register as a real change, since EventSystem ignores
        // selecting the object that is already selected.
        EventSystem.current.SetSelectedGameObject(null);
        // The index is not range-checked here, so an out-of-range value throws
        // IndexOutOfRangeException.
        EventSystem.current.SetSelectedGameObject(baseMenuBTNs[index]);
        // All the work above runs right away when StartCoroutine is called; this yield only ends
        // the coroutine one frame later.
        yield return null;

    }
    public void FocusGraphicsMenu(int index)
    {
        StartCoroutine(FocusGraphicsMenuCoroutine(index));
    }
    IEnumerator FocusGraphicsMenuCoroutine(int index)
    {
        focusGraphicsFeedbacks?.PlayFeedbacks();
        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject(graphicMenuBTNs[index]);
        yield return null;
    }
    public void FocusSoundMenu(int index)
    {
        StartCoroutine(FocusSoundMenuCoroutine(index));
    }
    IEnumerator FocusSoundMenuCoroutine(int index)
    {
        focusSoundFeedbacks?.PlayFeedbacks();
        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject( soundMenuBTNs[index]);
        yield return null;
    }
    public void FocusGameSettingsMenu(int index)
    {
        StartCoroutine(FocusGameSettingsMenuCoroutine(index));
    }
    IEnumerator FocusGameSettingsMenuCoroutine(int index)
    {
        // The game-settings menu plays focusGameFeedbacks; there is no separate feedback named for
        // it.
        focusGameFeedbacks?.PlayFeedbacks();
        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject(gameSettingsMenuBTNs[index]);
        yield return null;
    }
}
