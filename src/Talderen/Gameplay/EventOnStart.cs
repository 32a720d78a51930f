/*
 * Chooses between two feedbacks from a saved flag read through ESAsync. When the key named
 * nameSaveFile is absent or stores false, feedbacks plays; otherwise elseFeedbacks plays. The
 * check runs once at Start, or on every enable when playOnEnable is set.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

/// <summary>
/// Event on start.
/// </summary>
public class EventOnStart : MonoBehaviour
{
    #region Exposed Variable

    [SerializeField] private MMFeedbacks feedbacks;
    [SerializeField] private MMFeedbacks elseFeedbacks;
    [SerializeField] private string nameSaveFile;
    [SerializeField] private bool playOnEnable;

    #endregion

    #region UNITY METHODS

    private void Start()
    {
        if (!playOnEnable)
        {
            IfCanPlayFeedback();
        }
    }

    private void Reset()
    {
        if (!TryGetComponent<MMFeedbacks>(out feedbacks))
        {
            feedbacks = gameObject.AddComponent<MMFeedbacks>();
        }
    }

    private void IfCanPlayFeedback()
    {
        if (ESAsync.KeyExists(""))
        {
            ESAsync.DeleteKey("");
        }
            
        // Each feedback list is initialized just before it plays, so repeated enables
        // re-initialize it.
        if (!ESAsync.KeyExists(nameSaveFile) || !ESAsync.Load(nameSaveFile, false))
        {
            feedbacks?.Initialization();
            feedbacks?.PlayFeedbacks();
        }
        else
        {
            elseFeedbacks?.Initialization();
            elseFeedbacks?.PlayFeedbacks();
        }
    }

    private void OnEnable()
    {
        if (playOnEnable)
        {
            IfCanPlayFeedback();
        }
    }
    
    #endregion 
}
