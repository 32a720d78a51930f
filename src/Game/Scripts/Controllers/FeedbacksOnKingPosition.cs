/*
 * Moves this object to the King's current position, then plays the MMFeedbacks found at Start
 * there, if there is one.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

public class FeedbacksOnKingPosition : MonoBehaviour
{
    private MMFeedbacks feedbacks;

    private void Start()
    {
        feedbacks = GetComponent<MMFeedbacks>();
    }

    public void PlayFeedbacksOnKingPosition()
    {
        transform.position = KingVariables._theKing.GetComponent<Transform>().transform.position;
        feedbacks?.PlayFeedbacks();
    }
}
