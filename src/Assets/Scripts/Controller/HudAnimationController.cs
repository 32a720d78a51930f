/*
 * Hides or shows the HUD by setting the Animator's Hide flag.
 */
using Rewired;
using UnityEngine;

public class HudAnimationController : MonoBehaviour
{
    public Animator hudAnimator;
 
    public void HideHud()
    {
        hudAnimator.SetBool("Hide", true);
    }

    public void ShowHud()
    {
        hudAnimator.SetBool("Hide", false);
    }
}
