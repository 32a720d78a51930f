/*
 * Sends the player from a monolith into one time trial. GoToTrial freezes the king and opens the
 * portal, then plays the walk animation. It records the current scene and an entry index so the
 * return trip can find its way back. Finally it loads the level named by the selected GameManager
 * trial entry.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;

public class
    TimeTrialMonolithController : MonoBehaviour
{
    /// <summary>
    /// Exposes the serialized trial index so a prompt on the same monolith reads the same
    /// GameManager.timeTrials entry.
    /// </summary>
    public int TimeTrialIndex
    {
        get => timeTrialIndex;
        set => timeTrialIndex = value;
    }

    [SerializeField] private int timeTrialIndex;
    /// <summary>
    /// Saved under "TrialLastSceneIndex" just before leaving, alongside the current scene name.
    /// </summary>
    [SerializeField] private int entryPointIndex;

    [SerializeField] private Animator portalAnimator;

    public void GoToTrial()
    {
        StartCoroutine(GoToTrialCoroutine());
    }

    private IEnumerator GoToTrialCoroutine()
    {
        FreezeKingScript.FreezeKingStatic();
        
        portalAnimator.SetTrigger("Open");
        // Waits one second for the portal to open, then half a second more for the walk into the
        // background.
        yield return new WaitForSeconds(1f);
        KingVariables._kingAnimator.SetBool("WalkBackground", true);
        yield return new WaitForSeconds(0.5f);

        ESAsync.Save("TrialLastSceneName", SceneManager.GetActiveScene().name);
        ESAsync.Save("TrialLastSceneIndex", entryPointIndex);

        yield return null;

        // Every trial is entered at point 0 facing right; the level loaded next is looked up by
        // the same trial name.
        GameManager.Instance.StorePointsOfEntry(GameManager.Instance.timeTrials[timeTrialIndex].timeTrialName, 0,
            Character.FacingDirections.Right);
        LevelManager.Instance.GotoLevel(GameManager.Instance.timeTrials[timeTrialIndex].timeTrialName);
    }
}
