/*
 * Plays feedbacks at the zone's position when an object named "The King" enters, leaves, or stays
 * in this trigger. Each feedback is initialized just before it plays. The stay feedback plays
 * again on every OnTriggerStay2D call while the king is inside. Each of the three is skipped if it
 * is unassigned.
 */
using MoreMountains.Feedbacks;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class ZoomControllerZone : MonoBehaviour
{

    [SerializeField] private MMFeedbacks enterZoneFeedbacks;
    [SerializeField] private MMFeedbacks exitZoneFeedbacks;
    [SerializeField] private MMFeedbacks stayZoneFeedbacks;


    private bool entered;

    void OnTriggerEnter2D(Collider2D other)
    {
        entered = true;
        // The match uses the exact GameObject name, so renaming the king object turns off all
        // three feedbacks.
        if (other.gameObject.name == "The King" && enterZoneFeedbacks != null)
        {
            enterZoneFeedbacksStart();
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        entered = false;
        if (other.gameObject.name == "The King" && exitZoneFeedbacks != null)
        {
            exitZoneFeedbacksStart();
        }
    }

    void OnTriggerStay2D(Collider2D other)
    {
        entered = false;
        if (other.gameObject.name == "The King"  && stayZoneFeedbacks)
        {
            StayZoneFeedbacksStart();
        }
    }

    public void enterZoneFeedbacksStart()
    {
        enterZoneFeedbacks.Initialization();
        enterZoneFeedbacks?.PlayFeedbacks(transform.position,1.0f);
        
    }
    
    public void exitZoneFeedbacksStart()
    {
        exitZoneFeedbacks.Initialization();
        exitZoneFeedbacks?.PlayFeedbacks(transform.position,1.0f);
        
    }
    
    public void StayZoneFeedbacksStart()
    {
        stayZoneFeedbacks.Initialization();
        stayZoneFeedbacks?.PlayFeedbacks(transform.position,1.0f);
        
    }
}
