/*
 * Drives a character's Animator "status" integer and its feedback players. While no object named
 * "The King" is inside its 2D trigger, a coroutine alternates statuses 2 and 3 at random
 * intervals. Entering switches to a greeting and status 0, and leaving restarts the idle loop.
 */
using DG.Tweening;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class CollectorController : MonoBehaviour
{
    /// <summary>
    /// Lower and upper bounds, in seconds, of the random wait between idle status changes.
    /// </summary>
    [SerializeField, MinMaxSlider(0, 120)] private Vector2 timeRandomMutateStatus;
    [SerializeField] private float preWriteTime;
    [SerializeField] private float entreDelayStatus;
    [SerializeField] private GameObject sayDialog;

    [Header("Feedbacks")] [SerializeField] private MMFeedbacks writeFeedBacks;
    [SerializeField] private MMFeedbacks preWriteFeedBacks;
    [SerializeField] private MMFeedbacks idleFeedBacks;
    [SerializeField] private MMFeedbacks helloFeedBacks;

    private Animator collectorAnimator;
    /// <summary>
    /// Guards both triggers so that repeated enters or exits do nothing. It also ends the idle loop
    /// at that loop's next check.
    /// </summary>
    private bool entered;
    private int currentIdleStatus;

    private void Start()
    {
        collectorAnimator = GetComponent<Animator>();
        collectorAnimator.SetInteger("status", 1);
        StartCoroutine(RandomIdleStatus());
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.name == "The King" && !entered)
        {
            entered = true;
            StartCoroutine(EntreZone());
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.name == "The King" && entered)
        {
            entered = false;
            collectorAnimator.SetInteger("status", 1);
            StartCoroutine(RandomIdleStatus());
        }
    }

    private System.Collections.IEnumerator RandomIdleStatus()
    {
        idleFeedBacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.2f);
        while (!entered)
        {
            // Toggles between 2 and 3. Since the field starts at 0, the first pass gives 3, then
            // 2, then 3, and so on.
            currentIdleStatus = currentIdleStatus == 2 ? 3 : 2;
            if (currentIdleStatus == 3)
            {
                preWriteFeedBacks?.PlayFeedbacks();
                yield return new WaitForSeconds(preWriteTime);
                writeFeedBacks?.PlayFeedbacks();
            }
            else
            {
                writeFeedBacks?.StopFeedbacks();
            }

            collectorAnimator.SetInteger("status", currentIdleStatus);
            yield return new WaitForSeconds(Random.Range(timeRandomMutateStatus.x, timeRandomMutateStatus.y));
        }
    }

    private System.Collections.IEnumerator EntreZone()
    {
        idleFeedBacks?.StopFeedbacks();
        writeFeedBacks?.StopFeedbacks();
        yield return new WaitForSeconds(entreDelayStatus);
        // The greeting feedback is skipped while the dialog object is active, but the status still
        // becomes 0.
        if (sayDialog == null || !sayDialog.activeSelf)
        {
            helloFeedBacks?.PlayFeedbacks();
        }
        collectorAnimator.SetInteger("status", 0);
    }
}
