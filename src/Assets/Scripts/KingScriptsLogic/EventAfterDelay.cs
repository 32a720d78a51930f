/*
 * Once the object starts, waits eventTime scaled seconds, then plays the assigned feedbacks if
 * any.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;

public class EventAfterDelay : MonoBehaviour
{
    public float eventTime;
    public MMFeedbacks eventFeedbacks;

    private void Start()
    {
        StartCoroutine(doFeedbackCourotine());
    }

    private IEnumerator doFeedbackCourotine()
    {
        yield return new WaitForSeconds(eventTime);

        eventFeedbacks?.PlayFeedbacks();
    }
}
