/*
 * Drives a boss laser through the Animator's integer "status" parameter, where 1 means on and 0
 * means off, and starts or stops its feedback along with each change. TurnOn and TurnOff switch it
 * directly, while StartSequence, run as a coroutine, repeats warm-up, active and rest phases until
 * the caller stops it.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;

public class WastelandBossLaserController : MonoBehaviour
{
    static readonly int AnimStatus = Animator.StringToHash("status");

    [SerializeField]
    private float warmDuration;

    [SerializeField]
    private float activeDuration;

    [SerializeField]
    private float timeBetweenLoop;

    [SerializeField]
    private Animator laserAnim;

    [SerializeField]
    private MMFeedbacks laserWarmFeedBack;

    [SerializeField]
    private MMFeedbacks laserFeedBack;

    public void TurnOn()
    {
        // Checking the current status keeps the feedback from restarting when an already active
        // laser is turned on again.
        if (laserAnim.GetInteger(AnimStatus) != 1)
        {
            // Play the feedback when the laser turns on
            laserFeedBack?.PlayFeedbacks();
        }

        laserAnim.SetInteger(AnimStatus, 1);
    }

    public void TurnOff()
    {
        // Stop the feedback when the laser turns off
        laserFeedBack?.StopFeedbacks();

        laserAnim.SetInteger(AnimStatus, 0);
    }

    // Activate the laser in a loop
    public IEnumerator StartSequence()
    {
        while (true)
        {
            laserWarmFeedBack?.PlayFeedbacks();
            // One cycle takes the three serialized durations in sum; with warm 1, active 2 and
            // rest 0.5 it repeats every 3.5 seconds.
            yield return new WaitForSeconds(warmDuration);

            if (laserAnim.GetInteger(AnimStatus) != 1)
            {
                laserFeedBack?.PlayFeedbacks();
            }

            laserAnim.SetInteger(AnimStatus, 1);
            yield return new WaitForSeconds(activeDuration);

            // Stop the feedback when the laser turns off
            laserFeedBack?.StopFeedbacks();

            laserAnim.SetInteger(AnimStatus, 0);
            yield return new WaitForSeconds(timeBetweenLoop);
        }
    }
}
