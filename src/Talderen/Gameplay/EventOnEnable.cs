/*
 * Plays one feedback when the object is enabled and another when it is disabled. On destroy it can
 * detach a transform and play a third feedback. Each feedback can be stopped at any of these
 * moments by its own flag. Where a stop and a play fall in the same callback, the stop runs first,
 * so the play restarts from the beginning. On destroy the feedbacks are stopped as flagged, their
 * lists are cleared and both references are dropped, but all of this is skipped when more than one
 * scene is loaded.
 */
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Event on enable.
/// </summary>
public class EventOnEnable : MonoBehaviour
{
    #region Exposed Variable

    [SerializeField] [BoxGroup("Enable")] private MMFeedbacks feedbacksEnable;
    [SerializeField] [BoxGroup("Enable")] [Label("Stop When Disable")] private bool eStopWhenDisable;
    [SerializeField] [BoxGroup("Enable")] [Label("Stop When Enable")] private bool eStopWhenEnable;
    [SerializeField] [BoxGroup("Enable")] [Label("Stop When Destroy")] private bool eStopWhenDestroy;
    
    [SerializeField] [BoxGroup("Disable")] private MMFeedbacks feedbacksDisable;
    [SerializeField] [BoxGroup("Disable")] [Label("Stop When Disable")] private bool dStopWhenDisable;
    [SerializeField] [BoxGroup("Disable")] [Label("Stop When Enable")] private bool dStopWhenEnable;
    [SerializeField] [BoxGroup("Disable")] [Label("Stop When Destroy")] private bool dStopWhenDestroy;

    [SerializeField] [BoxGroup("UnParent")]  private bool unParentWhenDestroy;
    [SerializeField] [BoxGroup("UnParent")]  [ShowIf("unParentWhenDestroy")] private MMFeedbacks feedbacksDestroy;
    [SerializeField] [BoxGroup("UnParent")]  [ShowIf("unParentWhenDestroy")] private Transform unParentSource;
    [SerializeField] [BoxGroup("UnParent")]  [ShowIf("unParentWhenDestroy")] private float destroyOverTime;

    #endregion

    #region UNITY METHODS

    private void Reset()
    {
        if (!TryGetComponent<MMFeedbacks>(out feedbacksEnable))
        {
            feedbacksEnable = gameObject.AddComponent<MMFeedbacks>();
        }
    }
    
    
    private void OnEnable()
    {
        if (eStopWhenEnable)
        {
            // Stopping first makes a re-enable restart the enable feedback instead of playing over
            // one that is still running.
            feedbacksEnable.Stop(true);
        }
        
        feedbacksEnable.Play(true);

        if (dStopWhenEnable)
        {
            feedbacksDisable.Stop(true);
        }
    }

    
    private void OnDisable()
    {
        if (dStopWhenDisable)
        {
            feedbacksDisable.Stop(true);
        }

        // The disable feedback may be left unassigned, and Unity's null test then skips playing
        // it.
        if (feedbacksDisable)
        {
            feedbacksDisable.Play(true);
        }

        if (eStopWhenDisable)
        {
            feedbacksEnable.Stop(true);
        }
    }

    
    private void OnDestroy()
    {
        // With two scenes loaded, for example while one is loaded additively, the method returns
        // here and nothing below runs, including the clears.
        if (SceneManager.sceneCount != 1)
        {
            return;
        }
            
        // We only unParent when the feedback is destroy but the gameObject should already be unparent, but just in case
        if (unParentWhenDestroy && unParentSource)
        {
            // Detaching before this object goes away keeps the source, if it sits under this
            // hierarchy, from being destroyed along with it.
            unParentSource.transform.parent = null;
            feedbacksDestroy.Play(true);

            // A destroyOverTime of 0 or less leaves the detached source in the scene indefinitely.
            if (destroyOverTime > 0)
            {
                Destroy(unParentSource.gameObject, destroyOverTime);
            }
        }

        if (eStopWhenDestroy)
        {
            feedbacksEnable.Stop(true);
        }

        if (dStopWhenDestroy)
        {
            feedbacksDisable.Stop(true);
        }
        
        feedbacksEnable.ClearFeedbacks();
        feedbacksEnable = null;
        
        if (feedbacksDisable)
        {
            feedbacksDisable.ClearFeedbacks();
        }
        feedbacksDisable = null;
    }

    #endregion
}
