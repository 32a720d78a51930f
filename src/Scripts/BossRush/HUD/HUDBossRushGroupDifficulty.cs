/*
 * Shows one group difficulty option: a localized title, the locked, in progress and completed
 * markers, and a Heal flag stored for callers to read. Select and Deselect swap the selector
 * marker and the tint of the images.
 */
using System.Collections.Generic;
using DG.Tweening;
using Fungus;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HUDBossRushGroupDifficulty : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI title;
    
    [SerializeField] private GameObject selector;

    [SerializeField] private List<Image> images;

    [SerializeField] private GameObject locked;
    [SerializeField] private GameObject completed;
    [SerializeField] private GameObject inProgress;
    
    [SerializeField] private Color selectedColor;
    /// <summary>
    /// Default unselected tint until SetUnselectedColor replaces it.
    /// </summary>
    private Color _unSelectedColor = new (155.0f/255.0f, 215.0f/255.0f, 1);

    private Tweener _tweener;
    
    public bool Heal { get; private set; }
    public bool Unlocked { get; private set; }

    /// <summary>
    /// text is a localization key, not the displayed text; every unlocked option is marked in
    /// progress.
    /// </summary>
    public void SetDiff(string text, bool heal, bool lockedBool, bool completedBool)
    {
        title.text = Localization.GetLocalizedString(text);
        
        selector.gameObject.SetActive(false);

        Heal = heal;
        Unlocked = !lockedBool;
        locked.SetActive(lockedBool);
        inProgress.SetActive(!lockedBool);
        completed.SetActive(completedBool);
    }

    public void Select()
    {
        selector.gameObject.SetActive(true);

        foreach (var image in images)
        {
            image.color = new Color(selectedColor.r, selectedColor.g, selectedColor.b, image.color.a);
        }
    }

    public void Deselect()
    {
        selector.gameObject.SetActive(false);

        foreach (var image in images)  
        {
            // Recoloring keeps each image's alpha and takes only RGB from the tint.
            image.color = new Color(_unSelectedColor.r, _unSelectedColor.g, _unSelectedColor.b, image.color.a);
        }
    }

    public void SetUnselectedColor(Color color)
    {
        _unSelectedColor = color;

        // While the option is selected, the new tint is only stored and is applied on the next
        // Deselect.
        if (!selector.gameObject.activeSelf)
        {
            foreach (var image in images)  
            {
                image.color = new Color(_unSelectedColor.r, _unSelectedColor.g, _unSelectedColor.b, image.color.a);
            }
        }
    }
}
