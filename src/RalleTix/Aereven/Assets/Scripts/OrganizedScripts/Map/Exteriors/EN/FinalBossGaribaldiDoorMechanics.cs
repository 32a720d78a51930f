/*
 * Sets the boss door's opening animation state from saved flags when the object loads. It also
 * offers two calls that switch the king's portal-casting animation on and off.
 */
using UnityEngine;

public class FinalBossGaribaldiDoorMechanics : MonoBehaviour
{
    [SerializeField] private Animator doorAnimator;
    private void Awake() {
        // An opened door with the boss still alive starts open and stops here; a dead boss shows
        // the door broken instead.
        if (!ESAsync.Load<bool>("FinalGaribaldiDead", false) &&
            ESAsync.Load<bool>("GaribaldiFinalBossDoorOpened", false))
        {
            doorAnimator.SetBool("AlreadyOpen", true);
            return;
        }
        if (ESAsync.Load<bool>("FinalGaribaldiDead", false))
        {
            doorAnimator.SetBool("Broken", true);
        }
    }

    public void TriggerDarkPortalKingAnimation() {
        KingVariables._kingAnimator.SetBool("PortalCasting", true);
    }

    public void RecoverDarkPortalKingAnimation() {
        KingVariables._kingAnimator.SetBool("PortalComplete", true);
        KingVariables._kingAnimator.SetBool("PortalCasting", false);
    }
}
