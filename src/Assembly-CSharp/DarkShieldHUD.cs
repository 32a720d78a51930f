/*
 * Shows the dark shield indicator. After a one-frame delay it reads the skill controller from
 * KingVariables, then each frame toggles the animator object according to whether the skill is
 * allowed.
 */
using System.Collections;
using UnityEngine;

public class DarkShieldHUD : MonoBehaviour
{
    [SerializeField]
    private Animator darkShieldAnimator;
    
    private static readonly int AnimatorOn = Animator.StringToHash("On");
    
    private Scripts.Controller.SkillController _skillController;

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
        
        if(_skillController.darkShieldAllowed)
        {
            if(!darkShieldAnimator.gameObject.activeSelf)
            {
                darkShieldAnimator.gameObject.SetActive(true);
                darkShieldAnimator.Rebind();
            }
            
            // The On bool follows DarkShieldAvailable, and Rebind above resets the animator
            // whenever the object is reactivated.
            darkShieldAnimator.SetBool(AnimatorOn, _skillController.DarkShieldAvailable);
            return;
        }

        if(darkShieldAnimator.gameObject.activeSelf)
        {
            darkShieldAnimator.gameObject.SetActive(false);
        }
        
    }
}
