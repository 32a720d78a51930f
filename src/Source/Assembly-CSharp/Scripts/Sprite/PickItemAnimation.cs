/*
 * The first trigger entry by a GameObject named "The King" marks the item taken and ends an active
 * dash. It also disables and freezes the King's skill controller and sets the PowerUp and Boost
 * animator flags as configured.
 */
using MoreMountains.CorgiEngine;
using Scripts.Controller;
using UnityEngine;

public class PickItemAnimation : MonoBehaviour
{
    private bool taken;
    public bool powerUp;
    public bool Boost;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!taken)
        {
            // The check uses the entering object's name, but the effects go to
            // KingVariables._theKing.
            if (other.gameObject.name == "The King")
            {
                var theKing = KingVariables._theKing;
                taken = true;
                if (theKing.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
                {
                    theKing.GetComponent<CharacterDash>().StopDash();
                }
                theKing.GetComponentInChildren<SkillController>().DisableController();
                theKing.GetComponentInChildren<SkillController>().FreezeController();

                if (powerUp)
                {
                    theKing.GetComponent<Animator>().SetBool("PowerUp", true);
                }

                if (Boost)
                {
                    theKing.GetComponent<Animator>().SetBool("Boost", true);
                }
            }
        }
    }

    /// <summary>
    /// Turns on this object's CircleCollider2D if it has one.
    /// </summary>
    private void ActivateCollider()
    {
        var r = GetComponent<CircleCollider2D>();
        if (r)
        {
            r.enabled = true;
        }
    }
}
