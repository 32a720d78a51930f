/*
 * Shows one difficulty option of the boss rush HUD: its localized title, the locked, in progress
 * and completed markers, and a requirement panel for a locked option. Select and Deselect swap the
 * selector marker and the tint of the images. On a locked option they also fade the requirement
 * panel in and out.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fungus;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HUDBossRushDifficulty : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI title;
    
    [SerializeField] private GameObject selector;

    [SerializeField] private GameObject locked;
    [SerializeField] private GameObject completed;
    [SerializeField] private GameObject inProgress;
    
    [SerializeField] private CanvasGroup requirementCanvasGroup;
    [SerializeField] private TextMeshProUGUI requirementText;

    [SerializeField] private List<Image> images;

    [SerializeField] private Color selectedColor;
    /// <summary>
    /// Default tint of the images while unselected; SetUnselectedColor replaces it.
    /// </summary>
    private Color _unSelectedColor = new (155.0f/255.0f, 215.0f/255.0f, 1);

    private Tweener _tweener;
    
    public BossDifficulty Difficulty { get; private set; }
    public bool Unlocked { get; private set; }

    public void SetDiff(BossDifficulty difficulty, bool lockedBool, bool completedBool, List<BossConditionConfig> conditionConfigs)
    {
        Difficulty = difficulty;
        title.text = Localization.GetLocalizedString("BossDifficulty." + difficulty);
        
        selector.gameObject.SetActive(false);

        Unlocked = !lockedBool;
        requirementCanvasGroup.alpha = 0.0f;

        if (lockedBool)
        {
            locked.SetActive(true);
            // Each condition becomes one line: "- " plus the localized text for its skill with the
            // requirement filled in, so two conditions give two lines. With no conditions, a
            // generic locked text is shown instead.
            if (conditionConfigs.Count > 0)
            {
                string requirement = conditionConfigs.Aggregate(
                    "",
                    (current, bossConditionConfig) =>
                        current + "- " + string.Format(Localization.GetLocalizedString("BossRush.Requirement." + bossConditionConfig.skill),
                            bossConditionConfig.requirement) + "\n");
                requirementText.text = requirement;
            }
            else
            {
                requirementText.text = Localization.GetLocalizedString("BossRush.Locked");
            }
            
        }
        else
        {
            locked.SetActive(false);
        }
        // Every unlocked option is marked in progress; the completed marker follows completedBool
        // on its own.
        inProgress.SetActive(!lockedBool);
        completed.SetActive(completedBool);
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

    public void Select()
    {
        selector.gameObject.SetActive(true);

        // Only the next statement is conditional: on a locked option, the requirement fades in
        // over 0.4 s after a 1 s delay.
        if (!Unlocked)
        
            _tweener = requirementCanvasGroup.DOFade(1, 0.4f).SetDelay(1);
        

        foreach (var image in images)
        {
            image.color = new Color(selectedColor.r, selectedColor.g, selectedColor.b, image.color.a);
        }
    }

    public void Deselect()
    {
        selector.gameObject.SetActive(false);

        if (!Unlocked)
        {
            if (_tweener != null)
            {
                // A fade that is still running is killed so it does not compete with the fade-out,
                // which takes 0.4 s.
                if (_tweener.IsActive() && _tweener.IsPlaying())
                {
                    _tweener.Kill();
                }
                _tweener = requirementCanvasGroup.DOFade(0, 0.4f);
            }
        }

        foreach (var image in images)  
        {
            image.color = new Color(_unSelectedColor.r, _unSelectedColor.g, _unSelectedColor.b, image.color.a);
        }
    }
}
