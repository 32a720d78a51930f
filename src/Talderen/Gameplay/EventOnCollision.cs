/*
 * Plays a feedback when an object named "The King" and tagged Player enters this object's trigger
 * or collider, and a second feedback one frame after it leaves. Both checks must pass, so an
 * object with the Player tag but a different name does nothing. While enabled, the component
 * listens for CorgiEngine events. A Respawn event, or a direct OnPlayerRespawn call, re-enables
 * the object's Collider2D and stops the enter feedback, but only when resetOnPlayerDeath is set.
 */
using MoreMountains.Feedbacks;
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

/// <summary>
/// Event on collision.
/// </summary>
public class EventOnCollision : MonoBehaviour, Respawnable, MMEventListener<CorgiEngineEvent>
{
    #region Exposed Variable
    
    [SerializeField] private MMFeedbacks feedbacks;
    [SerializeField] private MMFeedbacks exitFeedbacks;
    public bool resetOnPlayerDeath = false;

    #endregion
    
    #region UNITY METHODS

    private void OnTriggerEnter2D(Collider2D other)
    {
        if(other.gameObject.name=="The King")
        { 
            IfCanPlayFeedback(other.gameObject);
        }
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        if(other.gameObject.name=="The King")
        {
            IfCanPlayFeedback(other.gameObject);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if(other.gameObject.name=="The King")
        {
            // Exit goes through a coroutine so the exit feedback plays one frame later, not inside
            // the physics callback.
            StartCoroutine(IfCanPlayFeedbackatExit(other.gameObject));
        }
    }

    private void OnCollisionExit2D(Collision2D other)
    {
        if(other.gameObject.name=="The King")
        {
            StartCoroutine(IfCanPlayFeedbackatExit(other.gameObject));
        }
    }

    private void Reset()
    {
        if (!TryGetComponent<MMFeedbacks>(out feedbacks))
        {
            feedbacks = gameObject.AddComponent<MMFeedbacks>();
        }
    }

    #endregion



    #region OTHERS METHODS

    private void IfCanPlayFeedback(GameObject other)
    {
        if (other.CompareTag("Player"))
        {
            // Initialization runs before every play, so each entry re-initializes the feedback
            // list.
            feedbacks?.Initialization();
            feedbacks?.PlayFeedbacks();
        }
    }
    
    private IEnumerator IfCanPlayFeedbackatExit(GameObject other)
    {
        if (other.CompareTag("Player"))
        {
            // Waits one frame. The tag is checked before the wait, so the object must carry the
            // Player tag at exit time.
            yield return null;
            exitFeedbacks?.Initialization();
            exitFeedbacks?.PlayFeedbacks();
        }
    }
    public void OnMMEvent(CorgiEngineEvent eventType)
    {
        if ((eventType.EventType == CorgiEngineEventTypes.Respawn) && resetOnPlayerDeath) 
        {
            // GetComponent returns the first Collider2D on this object. Re-enabling it lets enter
            // and exit fire again after a respawn.
            GetComponent<Collider2D>().enabled = true;
            feedbacks.StopFeedbacks();
        }
    }

    public void OnPlayerRespawn(CheckPoint checkpoint, Character player)
    {
        if (resetOnPlayerDeath)
        {
            GetComponent<Collider2D>().enabled = true;
            feedbacks.StopFeedbacks();
        }
    }

    protected virtual void OnEnable()
	{
		this.MMEventStartListening<CorgiEngineEvent>();		
	}
    
    protected virtual void OnDisable()
	{
		this.MMEventStopListening<CorgiEngineEvent>();
	}

    public void SetResetOnPlayerDeath(bool reset)
    {
        resetOnPlayerDeath = reset;
    }

    /// <summary>
    /// Call this method to stop this feedback from playing.
    /// </summary>
    public void StopFeedbacks()
    {
        feedbacks.StopFeedbacks();
    }
    #endregion
}
