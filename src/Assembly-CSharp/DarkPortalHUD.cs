/*
 * Mirrors the dark portal skill state on the HUD. Start waits one frame and then takes the skill
 * controller from KingVariables, and Update does nothing until it is set. While the skill is
 * allowed, up to three indicators are shown according to the maximum load count, and each one's
 * animator bool reports whether that load is filled. When the skill is not allowed, every
 * indicator is hidden.
 */
using System.Collections;
using UnityEngine;

public class DarkPortalHUD : MonoBehaviour
{
    [SerializeField]
    private Animator darkPortalAnimator;
    [SerializeField]
    private GameObject charge1;
    [SerializeField]
    private GameObject charge2;
    
    private Scripts.Controller.SkillController _skillController;
    
    private static readonly int AnimatorOn = Animator.StringToHash("On");
    private static readonly int AnimatorCharge1On = Animator.StringToHash("Charge1On");
    private static readonly int AnimatorCharge2On = Animator.StringToHash("Charge2On");

    private IEnumerator Start()
    {
        yield return null;

        _skillController = KingVariables._skillController;
    }

    private void Update()
    {
        if(_skillController == null)
        {
            return;
        }
        if(_skillController.darkPortalAllowed)
        {
            if (_skillController.darkPortalMaxLoads > 0)
            {
                if(!darkPortalAnimator.gameObject.activeSelf)
                {
                    darkPortalAnimator.gameObject.SetActive(true);
                    // Rebind resets the animator after reactivation so its parameters start fresh.
                    darkPortalAnimator.Rebind();
                }
                
                // Each tier checks its own threshold. For example, with a maximum of 2 and 1
                // current load, On is true, Charge1On is false and charge2 stays hidden.
                darkPortalAnimator.SetBool(AnimatorOn, _skillController.darkPortalCurrentLoads > 0);
            }

            else
            {
                 // With no loads, nothing is shown or updated. The early returns likewise skip the
                 // higher tiers when the maximum is lower.
                 return;
            }
            
            if (_skillController.darkPortalMaxLoads > 1)
            {
                if(!charge1.activeSelf)
                {
                    charge1.SetActive(true);
                }
                
                darkPortalAnimator.SetBool(AnimatorCharge1On, _skillController.darkPortalCurrentLoads > 1);
            }
            
            else
            {
                return;
            }

            if (_skillController.darkPortalMaxLoads > 2)
            {
                if(!charge2.activeSelf)
                {
                    charge2.SetActive(true);
                }
                
                darkPortalAnimator.SetBool(AnimatorCharge2On, _skillController.darkPortalCurrentLoads > 2);
            }
            
            return;
        }

        // Only active objects are toggled, so each frame with the skill disallowed avoids
        // redundant SetActive calls.
        if(darkPortalAnimator.gameObject.activeSelf)
        {
            darkPortalAnimator.gameObject.SetActive(false);
        }

        if(charge1.activeSelf)
        {
            charge1.SetActive(false);
        }
        if(charge2.activeSelf)
        {
            charge2.SetActive(false);
        }
    }
}
