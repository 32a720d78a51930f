/*
 * Controls a tomb that takes the king's spears. Start restores the animator from the saved
 * SpearNUsed keys and opens the tomb when all five are used or the emperor symbol is unlocked.
 * CheckLanzas places, one after another, each spear that is owned but not yet used, saving its
 * used key. Once all five are placed, it disables the collider, opens the tomb and unlocks the
 * emperor symbol. If nothing was placed, the flowchart's DontHaveSpear block runs; otherwise the
 * king is unfrozen.
 */
using System.Collections;
using Fungus;
using MoreMountains.Feedbacks;
using UnityEngine;

public class CheckLanzasScript : MonoBehaviour
{
    [SerializeField] private Animator tombAnimator;
    [SerializeField] private float getSpearAnimationTime;
    [SerializeField] private float waitAfterGetAnimation;
    [SerializeField] private GameObject emperorSymbol, emperorSymbolMap;

    [SerializeField] private MMFeedbacks spearFeedbacks, tombOpenFeedbacks;

    private bool foundOneSpear;

    private Flowchart _flowchart;


    private void Start()
    {
        _flowchart = GetComponentInChildren<Flowchart>();

        // Each saved SpearNUsed key sets its animator bool, so spears placed earlier still show
        // after a reload.
        if(ESAsync.KeyExists("Spear1Used"))
        {
            tombAnimator.SetBool("Spear1", true);
        }

        if(ESAsync.KeyExists("Spear2Used"))
        {
            tombAnimator.SetBool("Spear2", true);
        }

        if(ESAsync.KeyExists("Spear3Used"))
        {
            tombAnimator.SetBool("Spear3", true);
        }

        if(ESAsync.KeyExists("Spear4Used"))
        {
            tombAnimator.SetBool("Spear4", true);
        }

        if(ESAsync.KeyExists("Spear5Used"))
        {
            tombAnimator.SetBool("Spear5", true);
        }

        // With all five used, the tomb opens and its collider is turned off, so the interaction
        // can't start again.
        if(ESAsync.KeyExists("Spear1Used") && ESAsync.KeyExists("Spear2Used"))
        {
            if(ESAsync.KeyExists("Spear3Used") && ESAsync.KeyExists("Spear4Used"))
            {
                if(ESAsync.KeyExists("Spear5Used"))
                {
                    GetComponent<BoxCollider2D>().enabled = false;
                    tombAnimator.SetTrigger("GodTombOpen");
                }
            }
        }

        // The saved unlock key alone also opens the tomb, though this path leaves the collider as
        // it is.
        if(ESAsync.KeyExists("EmperorSymbol3Unlocked"))
        {
            tombAnimator.SetTrigger("GodTombOpen");
        }
    }

    public void CheckLanzas()
    {
        StartCoroutine(CheckLanzasCoroutine());
    }

    private IEnumerator CheckLanzasCoroutine()
    {
        // Cleared on each call; any placement, or the final opening, sets it.
        foundOneSpear = false;
        
        // Owning spear N without its SpearNUsed key triggers its placement. The used key is saved
        // before the wait, so the spear counts as placed even if the coroutine is cut short.
        if(ESAsync.KeyExists("Spear1"))
        {
            if(!ESAsync.KeyExists("Spear1Used"))
            {
                foundOneSpear = true;
                tombAnimator.SetTrigger("getSpear1");
                ESAsync.Save("Spear1Used", true);
                spearFeedbacks?.PlayFeedbacks();
                // Placements run in sequence; for example, two new spears with a 1 s animation and
                // a 0.5 s pause take 3 s in total.
                yield return new WaitForSeconds(getSpearAnimationTime + waitAfterGetAnimation);
            }
        }

        if(ESAsync.KeyExists("Spear2"))
        {
            if(!ESAsync.KeyExists("Spear2Used"))
            {
                foundOneSpear = true;
                tombAnimator.SetTrigger("getSpear2");
                ESAsync.Save("Spear2Used", true);
                spearFeedbacks?.PlayFeedbacks();
                yield return new WaitForSeconds(getSpearAnimationTime + waitAfterGetAnimation);
            }
        }

        if(ESAsync.KeyExists("Spear3"))
        {
            if(!ESAsync.KeyExists("Spear3Used"))
            {
                foundOneSpear = true;
                tombAnimator.SetTrigger("getSpear3");
                ESAsync.Save("Spear3Used", true);
                spearFeedbacks?.PlayFeedbacks();
                yield return new WaitForSeconds(getSpearAnimationTime + waitAfterGetAnimation);
            }
        }

        if(ESAsync.KeyExists("Spear4"))
        {
            if(!ESAsync.KeyExists("Spear4Used"))
            {
                foundOneSpear = true;
                tombAnimator.SetTrigger("getSpear4");
                ESAsync.Save("Spear4Used", true);
                spearFeedbacks?.PlayFeedbacks();
                yield return new WaitForSeconds(getSpearAnimationTime + waitAfterGetAnimation);
            }
        }

        if(ESAsync.KeyExists("Spear5"))
        {
            if(!ESAsync.KeyExists("Spear5Used"))
            {
                foundOneSpear = true;
                tombAnimator.SetTrigger("getSpear5");
                ESAsync.Save("Spear5Used", true);
                spearFeedbacks?.PlayFeedbacks();
                yield return new WaitForSeconds(getSpearAnimationTime + waitAfterGetAnimation);
            }
        }

        // This is checked after the placements, so placing the last spear opens the tomb within
        // the same call.
        if(ESAsync.KeyExists("Spear1Used") && ESAsync.KeyExists("Spear2Used"))
        {
            if(ESAsync.KeyExists("Spear3Used") && ESAsync.KeyExists("Spear4Used"))
            {
                if(ESAsync.KeyExists("Spear5Used"))
                {
                    foundOneSpear = true;
                    GetComponent<BoxCollider2D>().enabled = false;
                    tombAnimator.SetTrigger("GodTombOpen");
                    tombOpenFeedbacks?.PlayFeedbacks();
                    // The unlock key and both symbols are set only after the 3.08 s opening wait.
                    yield return new WaitForSeconds(3.08f);
                    ESAsync.Save("EmperorSymbol3Unlocked", true);
                    emperorSymbol.SetActive(true);
                    emperorSymbolMap.SetActive(true);
                }
            }
        }

        // If nothing was placed, the flowchart explains the missing spear; otherwise control goes
        // back to the king.
        if(!foundOneSpear)
        {
            _flowchart.ExecuteBlock("DontHaveSpear");
        }
        else
        {
            FreezeKingScript.UnFreezeKingStatic();
        }
    }
}
