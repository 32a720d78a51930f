/*
 * Counts from save keys how many of three oracle keys were collected and how many were used. It
 * restores the eye animator's key and portal bools and disables its own collider when nothing is
 * left to insert. CheckOracleKeys shows each unused key appearing, 2 seconds apart, and saves them
 * as used. When all three are used, it opens the portal and leaves the level, then unfreezes the
 * king.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class OracleKeyScript : MonoBehaviour
{
    [SerializeField] private Animator oracleEyeAnimator;
    [SerializeField] private BoxCollider2D portalCollider;
    [SerializeField] private GoToLevelEntryPoint _goToLevelEntryPoint;
    
    private int nOracleKeys;
    private int nOracleKeysUsed;
    
    private void Start()
    {
        // Each key adds one if present, so the count ignores which keys were collected: having
        // First and Third gives 2.
        if (ESAsync.KeyExists("FirstOracleKey"))
        {
            nOracleKeys++;
        }
        if (ESAsync.KeyExists("SecondOracleKey"))
        {
            nOracleKeys++;
        }
        if (ESAsync.KeyExists("ThirdOracleKey"))
        {
            nOracleKeys++;
        }
        
        if (ESAsync.KeyExists("FirstOracleKeyUsed"))
        {
            nOracleKeysUsed++;
        }
        if (ESAsync.KeyExists("SecondOracleKeyUsed"))
        {
            nOracleKeysUsed++;
        }
        if (ESAsync.KeyExists("ThirdOracleKeyUsed"))
        {
            nOracleKeysUsed++;
        }

        if (nOracleKeysUsed == 3)
        {
            portalCollider.enabled = true;
            oracleEyeAnimator.SetBool("Portal",true);
        }
        
        // Sets Key1 through KeyN for N used keys, e.g. 2 used sets Key1 and Key2.
        for (var i = 1;i <= nOracleKeysUsed; i++)
        {
            oracleEyeAnimator.SetBool("Key" + i, true);
        }

        // Disabled only when every collected key is used and the oracle has already been talked
        // to.
        if (nOracleKeys - nOracleKeysUsed == 0 && ESAsync.KeyExists("OracleKeyAlreadyTalked"))
        {
            GetComponent<BoxCollider2D>().enabled = false;
        }
    }
    
    public void CheckOracleKeys()
    {
        StartCoroutine(CheckOracleKeysCoroutine());
    }

    private IEnumerator CheckOracleKeysCoroutine()
    {
        // The Portal bool is only set in Start, when all three used keys were found.
        if (oracleEyeAnimator.GetBool("Portal"))
        {
            KingVariables._kingAnimator.SetBool("WalkBackground",true);
            yield return new WaitForSeconds(0.5f);
            _goToLevelEntryPoint.GoToNextLevel();
        }
            
        var temporalKeysToAdd = 0;
        // With 3 collected and 1 used, this triggers Key2Appear then Key3Appear, waiting 2 seconds
        // after each.
        for (var i = 0; i < nOracleKeys - nOracleKeysUsed; i++)
        {
            oracleEyeAnimator.SetTrigger("Key"  + (i + nOracleKeysUsed + 1) + "Appear");
            temporalKeysToAdd++;
            yield return new WaitForSeconds(2f);
        }

        // The used flags are saved by count, First up to the Nth, whatever keys were actually
        // collected.
        if (nOracleKeys == 3)
        {
            ESAsync.Save("FirstOracleKeyUsed", true);
            ESAsync.Save("SecondOracleKeyUsed", true);
            ESAsync.Save("ThirdOracleKeyUsed", true);
        }
        else if (nOracleKeys == 2)
        {
            ESAsync.Save("FirstOracleKeyUsed", true);
            ESAsync.Save("SecondOracleKeyUsed", true);
        }
        else if (nOracleKeys == 1)
        {
            ESAsync.Save("FirstOracleKeyUsed", true);
        }

        // temporalKeysToAdd equals the number of unused keys shown, so the used count now matches
        // the collected count.
        nOracleKeysUsed += temporalKeysToAdd;
        
        if (nOracleKeysUsed == 3)
        {
            oracleEyeAnimator.SetTrigger("PortalOpen");
            yield return new WaitForSeconds(3f);
            KingVariables._kingAnimator.SetBool("WalkBackground",true);
            yield return new WaitForSeconds(0.5f);
            // Before cinematic 4 has been seen, the portal leads to its story scene at entry 0
            // instead.
            if (ESAsync.KeyExists("Cinematic4Done"))
            {
                _goToLevelEntryPoint.GoToNextLevel();
            }
            else
            {
                _goToLevelEntryPoint.GoToNextLevelFromMap("StoryAnimations04", 0);
            }
        }

        // Runs at the end of every path, including after the level load calls above.
        FreezeKingScript.UnFreezeKingStatic();
    }
}
