/*
 * Plays highlightedFeedbacks once each time this object becomes the selected one in the current
 * EventSystem. It also sets its Selectable to interactable every frame.
 */
using UnityEngine.UI;
using UnityEngine;
using MoreMountains.Feedbacks;
using UnityEngine.EventSystems;

public class MMTouchHighlightFeedback : MonoBehaviour
{
    public MMFeedbacks highlightedFeedbacks;
    
    protected Selectable _selectable;
    private bool highlightedFeedbacksExecuted;
    

    private void Start()
    {
        _selectable = GetComponent<Selectable>();
    }
    
    private void Update()
    {
        // Without a Selectable, nothing happens.
        if (_selectable != null)
        {
            _selectable.interactable = true;

            if (EventSystem.current.currentSelectedGameObject == gameObject)
            {
                if (!highlightedFeedbacksExecuted)
                {
                    highlightedFeedbacks?.PlayFeedbacks();
                    highlightedFeedbacksExecuted = true;
                }
            }
            else
            {
                // Clearing the flag on deselection lets the next selection play the feedback
                // again.
                highlightedFeedbacksExecuted = false;
            }
        }

        
    }
}
