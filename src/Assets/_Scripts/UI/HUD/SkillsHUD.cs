/*
 * Shows the dark shield skill's cooldown as a fill image driven by the skill controller's events.
 * The used event empties the fill. The start-cooldown event tweens the fill back to full over the
 * given seconds and then plays the reload feedbacks. Separately, Update shows or hides the image
 * from darkShieldAllowed. It also sets the image colour and the animator's Parry flag from whether
 * the parry perk is acquired.
 */
using DG.Tweening;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Scripts.Controller;
using UnityEngine;
using UnityEngine.UI;
using static DG.Tweening.DOTweenModuleUI;

public class SkillsHUD : MonoBehaviour
{
    private static readonly int Parry = Animator.StringToHash("Parry");
    private static readonly int On = Animator.StringToHash("On");

    [Header("Settings")]
    [SerializeField] private Color normalColor;
    [SerializeField] private Color parryColor;
    
    [Header("References")]
    [SerializeField] private Image skillImage;
    [SerializeField] private Image cooldownImage;
    [SerializeField] private  Animator animator;
    
    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks darkShieldUsedFeedbacks;
    [SerializeField] private MMFeedbacks darkShieldReloadedFeedbacks;
    
    private SkillController _skillController;
    private KingPerks.Perk _parryPerk;
    
    private void Start()
    {
        _skillController = KingVariables._skillController;
        _parryPerk = KingPerks.Perks[KingPerks.PerkId.ParryShield];
        
        // The controller comes from a static field and may be null at Start; then no events are
        // hooked and Update does nothing.
        if (_skillController != null)
        {
            _skillController.darkShieldUsed += DarkShieldUsed;
            _skillController.darkShieldStartCooldown += DarkShieldStartCooldown;
        }
    }

    private void Update()
    {
        if (_skillController != null)
        {
            if (_skillController.darkShieldAllowed)
            {
                // Runs only on the frame the image becomes visible. The image starts full, and any
                // running fill tween is killed without completing, so that tween's reload
                // feedbacks do not fire.
                if (!cooldownImage.gameObject.activeSelf)
                {
                    cooldownImage.gameObject.SetActive(true);
                    cooldownImage.fillAmount = 1f;
                    animator.SetBool("On", true);
                    cooldownImage.DOKill(false);
                }
                
                cooldownImage.color = _parryPerk.Acquired ? parryColor : normalColor;
               
                if (_parryPerk.Acquired)
                {
                    animator.SetBool(Parry, true);
                }
                else
                {
                    animator.SetBool(Parry, false);
                }
            }
            else
            {
                if (cooldownImage.gameObject.activeSelf)
                {
                    cooldownImage.gameObject.SetActive(false);
                }
            }
        }
    }

    private void DarkShieldUsed()
    {
        cooldownImage.fillAmount = 0f;
        darkShieldUsedFeedbacks?.PlayFeedbacks();
    }

    private void DarkShieldStartCooldown(float cooldown)
    {
        // The linear ease keeps the fill proportional to elapsed time, e.g. half full 1.5 s into a
        // 3 s cooldown.
        cooldownImage.DOFillAmount(1f, cooldown).SetEase(Ease.Linear).OnComplete(() =>
        {
            darkShieldReloadedFeedbacks?.PlayFeedbacks();
        } );
    }
}
