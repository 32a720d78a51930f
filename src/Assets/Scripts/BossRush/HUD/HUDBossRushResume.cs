/*
 * Shows the end-of-rush result panel. Each time the panel is enabled it goes invisible by zeroing
 * the canvas alpha and subscribes to the boss rush manager's finish event. When that event fires,
 * the completed flag picks the victory or defeat path. That path tints the images, mesh image and
 * reflection texts, fills the top and bottom texts with localized strings, then restores alpha,
 * activates the object and fires the appear animation trigger.
 */
using System.Collections.Generic;
using DG.Tweening;
using Fungus;
using UnityEngine;
using UnityEngine.UI;

public class HUDBossRushResume : MonoBehaviour
{
    /// <summary>
    /// Hashed once so each SetTrigger call uses the integer id instead of hashing the string again.
    /// </summary>
    private static readonly int Appear = Animator.StringToHash("Appear");
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private List<Image> images;
    [SerializeField] private CustomMeshImageBossRush meshImage;
    [SerializeField] private Animator animator;
    [SerializeField] private List<TMPro.TextMeshProUGUI> upTexts;
    [SerializeField] private List<TMPro.TextMeshProUGUI> downTexts;
    [SerializeField] private List<TMPro.TextMeshProUGUI> reflections;
    [SerializeField] private Color victoryColor;
    [SerializeField] private Color defeatedColor;

    private void OnEnable()
    {
        // Alpha 0 keeps the panel invisible while it stays enabled; Victory or Defeat sets it back
        // to 1 when the rush ends.
        canvasGroup.alpha = 0f;

        BossRushManager.onFinishBossRush += BossRushManagerOnFinishBossRush;
    }

    private void OnDestroy()
    {
        BossRushManager.onFinishBossRush -= BossRushManagerOnFinishBossRush;
    }

    /// <summary>
    /// A completed rush takes the victory path; any other finish takes the defeat path.
    /// </summary>
    private void BossRushManagerOnFinishBossRush(bool completed)
    {
        if (completed)
        {
            Victory();
        }
        else
        {
            Defeat();
        }
    }

    public void Victory()
    {
        foreach (var image in images)
        {
            // Only the RGB channels come from the victory tint, so each image keeps its own alpha;
            // the same pattern is used for the mesh image and reflections.
            image.color = new Color(victoryColor.r, victoryColor.g, victoryColor.b, image.color.a);
        }

        meshImage.color = new Color(victoryColor.r, victoryColor.g, victoryColor.b, meshImage.color.a);
        // Init is called after the mesh image's color has been set.
        meshImage.Init();

        foreach (var text in upTexts)
        {
            text.text = Localization.GetLocalizedString("BossRushResume.Victory.Up");
        }

        foreach (var text in downTexts)
        {
            text.text = Localization.GetLocalizedString("BossRushResume.Victory.Down");
        }

        foreach (var text in reflections)
        {
            text.color = new Color(victoryColor.r, victoryColor.g, victoryColor.b, text.color.a);
        }

        // The panel is made visible only after all colors and texts are filled, so the old content
        // is never shown.
        canvasGroup.alpha = 1f;

        gameObject.SetActive(true);

        // The trigger fires last, so the appear animation starts on the finished colors and texts.
        animator.SetTrigger(Appear);
    }

    /// <summary>
    /// Mirrors Victory step for step, using the defeat color and the Defeat text keys instead.
    /// </summary>
    public void Defeat()
    {
        foreach (var image in images)
        {
            image.color = new Color(defeatedColor.r, defeatedColor.g, defeatedColor.b, image.color.a);
        }

        meshImage.color = new Color(defeatedColor.r, defeatedColor.g, defeatedColor.b, meshImage.color.a);
        meshImage.Init();

        foreach (var text in upTexts)
        {
            text.text = Localization.GetLocalizedString("BossRushResume.Defeat.Up");
        }

        foreach (var text in downTexts)
        {
            text.text = Localization.GetLocalizedString("BossRushResume.Defeat.Down");
        }

        foreach (var text in reflections)
        {
            text.color = new Color(defeatedColor.r, defeatedColor.g, defeatedColor.b, text.color.a);
        }

        canvasGroup.alpha = 1f;

        gameObject.SetActive(true);

        animator.SetTrigger(Appear);
    }
}
