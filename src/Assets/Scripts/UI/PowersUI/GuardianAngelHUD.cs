/*
 * Shows the guardian angel indicator when the perk is acquired, and otherwise fades it out and
 * deactivates it. While it is shown, a saved availability flag decides whether the icon fades in
 * with its idle particles or fades out; the flag counts as true when nothing is saved. Awake
 * applies this once and registers the static instance. CheckAvailability repeats the same logic
 * and also bursts the consume particles when the flag is false.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GuardianAngelHUD : MonoBehaviour
{
    public static GuardianAngelHUD Instance;
    
    [SerializeField] private CanvasGroup gaParent;
    [SerializeField] private Image gaImage;
    [SerializeField] private GameObject availableParticles;
    [SerializeField] private ParticleSystem consumeParticles;

    private void Awake()
    {
        Instance = this;

        // Both methods share one tween id, so the previous parent fade is killed first. That kill
        // can fire its OnKill callback and deactivate the parent, which is why SetActive(true)
        // must come after it.
        DOTween.Kill("GuardianAngelFade");
        if (KingPerks.Perks[KingPerks.PerkId.GuardianAngel].Acquired)
        {
            gaParent.gameObject.SetActive(true);
            gaParent.DOFade(1, .2f).SetId("GuardianAngelFade");

            if (ESAsync.Load("GuardianAngelAvailable", true))
            {
                gaImage.DOFade(1, .2f);
                availableParticles.SetActive(true);
            }
            else
            {
                gaImage.DOFade(0, .2f);
                availableParticles.SetActive(false);
            }
        }
        else
        {
            // OnKill runs when the fade finishes or is killed by a later call, so the parent is
            // only deactivated once its fade ends.
            gaParent.DOFade(0, .2f).SetId("GuardianAngelFade")
                .OnKill(() =>
                {
                    gaParent.gameObject.SetActive(false);
                });
        }
    }

    public void CheckAvailability()
    {
        DOTween.Kill("GuardianAngelFade");
        if (KingPerks.Perks[KingPerks.PerkId.GuardianAngel].Acquired)
        {
            gaParent.gameObject.SetActive(true);
            gaParent.DOFade(1, .2f).SetId("GuardianAngelFade");

            if (ESAsync.Load("GuardianAngelAvailable", true))
            {
                gaImage.DOFade(1, .2f);
                availableParticles.SetActive(true);
            }
            else
            {
                gaImage.DOFade(0, .2f);
                availableParticles.SetActive(false);
                consumeParticles.Play();
            }
        }
        else
        {
            gaParent.DOFade(0, .2f).SetId("GuardianAngelFade")
                .OnKill(() =>
                {
                    gaParent.gameObject.SetActive(false);
                });
        }
    }
}
