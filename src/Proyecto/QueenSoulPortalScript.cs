/*
 * A portal that OpenPortal triggers. It freezes the king, plays the walk-into-background animation
 * and then loads a level. The save key for cinematic 2, or for cinematic 4 when oraclePortal is
 * set, decides two things. If the key is absent, feedbacks play and the king goes to the matching
 * story animation scene at entry 0. If it exists, the king goes to goToLevelName at
 * entryPointNumber.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class QueenSoulPortalScript : MonoBehaviour
{
    private Animator kingAnimator;
    private FreezeKingScript _freezeKingScript;

    /// <summary>
    /// Only a fifth of this value is waited after the walk animation starts.
    /// </summary>
    [SerializeField] private float kingWalkBackgroundTime;
    [SerializeField] private string goToLevelName;
    [SerializeField] private int entryPointNumber;
    [SerializeField] private bool oraclePortal;
    
    [SerializeField] private MMFeedbacks goToCinematic2Feedbacks;
    [SerializeField] private MMFeedbacks goToCinematic4Feedbacks;
    
    private GoToLevelEntryPoint _goToLevelEntryPoint;

    private void Awake()
    {
        kingAnimator = KingVariables._kingAnimator;
        _freezeKingScript = GetComponent<FreezeKingScript>();
        _goToLevelEntryPoint = GetComponent<GoToLevelEntryPoint>();
    }

    private void Start()
    {
        // Repeats Awake's lookups, so a king animator placed in KingVariables after this Awake is
        // still picked up.
        kingAnimator = KingVariables._kingAnimator;
        _freezeKingScript = GetComponent<FreezeKingScript>();
        _goToLevelEntryPoint = GetComponent<GoToLevelEntryPoint>();
    }

    public void OpenPortal()
    {
        StartCoroutine(OpenPortalCoroutine());
    }
    
    private IEnumerator OpenPortalCoroutine()
    {
        if (!oraclePortal)
        {
            if (!ESAsync.KeyExists("Cinematic2Done"))
            {
                goToCinematic2Feedbacks?.PlayFeedbacks();
            }
        }
        else
        {
            if (!ESAsync.KeyExists("Cinematic4Done"))
            {
                goToCinematic4Feedbacks?.PlayFeedbacks();
            }
        }

        // Total delay before loading is 1 + kingWalkBackgroundTime/5 seconds, e.g. 5 gives 2
        // seconds.
        _freezeKingScript.FreezeKing();
        yield return new WaitForSeconds(1f);
        kingAnimator.SetBool("WalkBackground", true);
        yield return new WaitForSeconds(kingWalkBackgroundTime / 5);
        
        if (!oraclePortal)
        {
            // The save key is read again here rather than reusing the earlier check.
            if (ESAsync.KeyExists("Cinematic2Done"))
            {
                _goToLevelEntryPoint.GoToNextLevelFromMap(goToLevelName, entryPointNumber);
            }
            else
            {
                _goToLevelEntryPoint.GoToNextLevelFromMap("StoryAnimations02",0);
            }
        }
        else
        {
            if (ESAsync.KeyExists("Cinematic4Done"))
            {
                _goToLevelEntryPoint.GoToNextLevelFromMap(goToLevelName, entryPointNumber);
            }
            else
            {
                _goToLevelEntryPoint.GoToNextLevelFromMap("StoryAnimations04",0);
            }
        }
    }
}
