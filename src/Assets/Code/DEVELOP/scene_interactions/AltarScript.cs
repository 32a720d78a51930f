/*
 * Altar that consumes collected power fragments and reveals the next ones on the map, keeping
 * progress as saved keys checked and written through ESAsync. Start shows each fragment already
 * placed. CheckPowerFragments freezes the king and places each collected but unplaced fragment,
 * marking it with a key made of its name plus Used. The oracle fragment instead hands control to
 * Fungus flowchart blocks, and when nothing new was placed the NotNewFragment block runs. Only a
 * successful placement reveals fragments and unfreezes the king here, and RevealFragments unlocks
 * map markers in stages based on which fragments have been placed.
 */
using System.Collections;
using System.Collections.Generic;
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

public class AltarScript : MonoBehaviour
{
    /// <summary>
    /// Order matters: CheckPowerFragmentsCoroutine handles fragments in this order, and the oracle
    /// entry, which ends the run, is last so the others are placed before it.
    /// </summary>
    List<string> powersList = new List<string>()
    {
        "GotCosmosPower",
        "GotLTPower",
        "GotWOTFPower",
        "GotAbyssPower",
        "GotFGPower",
        "GotCLPower",
        "GotOraclePower"
    };
    
    [SerializeField]
    private Animator _altarAnimator;
   
    [SerializeField]
    MMFeedbacks _itemObtainedFeedback, activationFeedbacks;

    [SerializeField]
    private GameObject  _mapGotFGPower, _mapGotCLPower, _mapGotWOTFPower,_mapGotAbyssPower, _mapGotCosmosPower,_mapGotOraclePower;
    
    [SerializeField]
    private GameObject  _mapGotFGPowerArrow, _mapGotCLPowerArrow, _mapGotWOTFPowerArrow,_mapGotAbyssPowerArrow, _mapGotCosmosPowerArrow,_mapGotOraclePowerArrow;
    
    FreezeKingScript _freezeKingScript;

    bool haveAtleastOnePowerFragment = false;

    Flowchart _flowchart;
    void Start()
    {
        _freezeKingScript = GetComponent<FreezeKingScript>();
        _flowchart = GetComponent<Flowchart>();
        
        
        foreach (var power in powersList)
        {
            if (ESAsync.KeyExists(power+"Used"))
            {
                _altarAnimator.SetBool(power, true);
            }
        }
    }

    public void CheckPowerFragments()
    {
        StartCoroutine(CheckPowerFragmentsCoroutine());
    }

    IEnumerator CheckPowerFragmentsCoroutine()
    {
        haveAtleastOnePowerFragment = false;
        
        // On the oracle and NotNewFragment paths this coroutine never unfreezes the king; only the
        // branch that places fragments calls UnFreezeKing.
        _freezeKingScript.FreezeKing();

        foreach (var power in powersList)
        {
            if (ESAsync.KeyExists(power) && !ESAsync.KeyExists(power+"Used"))
            {
                if(power == "GotOraclePower")
                {
                    // The first time, the flag is saved before the LastFragment block starts, so
                    // later checks go to the Question block instead.
                    if (!ESAsync.KeyExists("LastFragmentDialogueDone"))
                    {
                        ESAsync.Save("LastFragmentDialogueDone",true);
                        _flowchart.ExecuteBlock("LastFragment");
                        yield break;
                    }
                    _flowchart.ExecuteBlock("Question");
                    yield break;
                }

                if (activationFeedbacks != null)
                    activationFeedbacks.PlayFeedbacks();

                haveAtleastOnePowerFragment = true;
                

                _altarAnimator.SetBool(power, true);
                ESAsync.Save(power+"Used",true);

                // Each placed fragment adds 4 s before the next, so two new fragments keep the
                // king frozen about 8 s before the reveal.
                yield return new WaitForSeconds(4);
            }
        }
        
        
        if(!haveAtleastOnePowerFragment)
        {
           _flowchart.ExecuteBlock("NotNewFragment");
        }
        else
        {
            RevealFragments();
            _freezeKingScript.UnFreezeKing();
        }
    }


    void RevealFragments()
    {
        // Once LT is placed, FG and CL markers with arrows appear for whichever of them is not yet
        // collected; markers are only ever activated here.
        if (ESAsync.KeyExists("GotLTPowerUsed"))
        {
            if (!ESAsync.KeyExists("GotFGPower"))
            {
                _mapGotFGPower.SetActive(true);
                _mapGotFGPowerArrow.SetActive(true);
                
            }
        }
        
        if (ESAsync.KeyExists("GotLTPowerUsed"))
        {
            if (!ESAsync.KeyExists("GotCLPower"))
            {
                _mapGotCLPower.SetActive(true);
                _mapGotCLPowerArrow.SetActive(true);
            }
        }

        // The feedback plays once per save: FGAndCLRevealed is written the first time this stage
        // applies, and the same pattern guards WOTFRevealed and AfterWOTFRevealed.
        if (!ESAsync.KeyExists("FGAndCLRevealed") && ESAsync.KeyExists("GotLTPowerUsed"))
        {
            if (!ESAsync.KeyExists("GotFGPower") || !ESAsync.KeyExists("GotCLPower"))
            {
                ESAsync.Save("FGAndCLRevealed",true);
                if (_itemObtainedFeedback != null)
                    _itemObtainedFeedback.PlayFeedbacks();
                
            }
          
        }

        if (ESAsync.KeyExists("GotFGPowerUsed") && ESAsync.KeyExists("GotCLPowerUsed"))
        {
            if (!ESAsync.KeyExists("GotWOTFPower"))
            {
                _mapGotWOTFPower.SetActive(true);
                _mapGotWOTFPowerArrow.SetActive(true);
            }
            
        }

        if (!ESAsync.KeyExists("WOTFRevealed") && ESAsync.KeyExists("GotLTPowerUsed") && ESAsync.KeyExists("GotCLPowerUsed") &&
            ESAsync.KeyExists("GotFGPowerUsed")  && !ESAsync.KeyExists("GotWOTFPower"))
        {
            ESAsync.Save("WOTFRevealed",true);
            if (_itemObtainedFeedback != null)
                _itemObtainedFeedback.PlayFeedbacks();
					
        }
        // After WOTF is placed, Abyss, Cosmos and Oracle markers show for each one not yet
        // collected.
        if (ESAsync.KeyExists("GotWOTFPowerUsed"))
        {
            if (!ESAsync.KeyExists("GotAbyssPower"))
            {
                _mapGotAbyssPower.SetActive(true);
                _mapGotAbyssPowerArrow.SetActive(true);
            }
            
            if (!ESAsync.KeyExists("GotCosmosPower"))
            {
                _mapGotCosmosPower.SetActive(true);
                _mapGotCosmosPowerArrow.SetActive(true);
            }
            
            if (!ESAsync.KeyExists("GotOraclePower"))
            {
                _mapGotOraclePower.SetActive(true);
                _mapGotOraclePowerArrow.SetActive(true);
            }
        }
        
        if ( !ESAsync.KeyExists("AfterWOTFRevealed") && ESAsync.KeyExists("GotWOTFPowerUsed")  )
        {
            ESAsync.Save("AfterWOTFRevealed",true);
            if (_itemObtainedFeedback != null)
                _itemObtainedFeedback.PlayFeedbacks();
					
        }
    }
    
}
