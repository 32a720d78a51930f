/*
 * Holds one MMFeedbacks reference and exposes PlayFeedback and StopFeedback so other components
 * can start and stop it. Reset fills the reference in the editor and adds an MMFeedbacks component
 * when none exists.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

public class EventOnKingDie : MonoBehaviour
{
    #region Exposed Variable

    [SerializeField] private MMFeedbacks feedbacks;
    
    #endregion

    #region UNITY METHODS

    private void Reset()
    {
        if (!TryGetComponent<MMFeedbacks>(out feedbacks))
        {
            feedbacks = gameObject.AddComponent<MMFeedbacks>();
        }
    }
    
    #endregion
    
    #region OTHERS METHODS
    
    public void PlayFeedback()
    {
        feedbacks?.PlayFeedbacks();
    }

    /// <summary>
    /// Call this method to stop this feedback from playing.
    /// </summary>
    public void StopFeedback()
    {
        feedbacks?.StopFeedbacks();
    }
    
    #endregion
}
