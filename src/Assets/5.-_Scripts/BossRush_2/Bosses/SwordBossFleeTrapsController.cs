/*
 * Drives a sword animator's integer "status" parameter through a timed sequence that starts when
 * an object named "The King" enters this trigger. On entry, CounterDownToAttack first turns a
 * status 3 sword back to 2 after timeToSheathe. It then waits timer minus 4 seconds, sets 1 with
 * unsheathe feedbacks and raises _sheathe, and four seconds later sets 3 with attack feedbacks and
 * raises _attack. On exit, coroutines are stopped and SwordSheathe uses those two flags to wind
 * the sword back to 2 from whichever stage was reached.
 */
using MoreMountains.Feedbacks;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SwordBossFleeTrapsController : MonoBehaviour
{
    public float timer;
    public float timeToSheathe;
    public Animator bossSwordAnimator;

    private bool _attack;
    private bool _sheathe;
    
    [SerializeField] MMFeedbacks sheatheFeedbacks;
    [SerializeField] MMFeedbacks unsheateFeedbacks;
    [SerializeField] MMFeedbacks attackFeedbacks;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.name == "The King")
        {

            StartCoroutine(CounterDownToAttack());

        }

    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.name == "The King")
        {
            // _sheathe means the unsheathe stage was reached; _attack means the attack stage was
            // reached and has not been cleared since.
            if (_sheathe || _attack)
            {
                // Stopping all coroutines ends the countdown before the wind-down starts, so the
                // two never write status against each other.
                StopAllCoroutines();
                StartCoroutine(SwordSheathe());
            }
            else
            {
                // With neither flag set the countdown was still in its early waits, so only a
                // sword left at status 3 needs putting back to 2.
                if (bossSwordAnimator.GetInteger("status") == 3)
                {
                    if (sheatheFeedbacks && !sheatheFeedbacks.IsPlaying) sheatheFeedbacks?.PlayFeedbacks();

                    bossSwordAnimator.SetInteger("status", 2);
                }
                StopAllCoroutines();
            }
        }
    }

    private IEnumerator CounterDownToAttack()
    {
        if (bossSwordAnimator.GetInteger("status") == 3)
        {
            yield return new WaitForSeconds(timeToSheathe);
            if (sheatheFeedbacks && !sheatheFeedbacks.IsPlaying) sheatheFeedbacks?.PlayFeedbacks();

            bossSwordAnimator.SetInteger("status", 2);
        }

        // Example: timer 10 waits 6 seconds here, and with the fixed 4-second wind-up below the
        // attack lands 10 seconds after entry, plus timeToSheathe when status started at 3.
        yield return new WaitForSeconds(timer - 4);
        bossSwordAnimator.SetInteger("status", 1);
        unsheateFeedbacks?.PlayFeedbacks();
        _sheathe = true;
        yield return new WaitForSeconds(4);
        _attack = true;
        _sheathe = false;
        attackFeedbacks?.PlayFeedbacks();

        bossSwordAnimator.SetInteger("status", 3);
    }

    private IEnumerator SwordSheathe()
    {
        if (_sheathe)
        {
            _sheathe = false;
            attackFeedbacks?.StopFeedbacks();
            sheatheFeedbacks?.PlayFeedbacks();
            bossSwordAnimator.SetInteger("status", 2);
        }
        else if (_attack)
        {
            _attack = false;
            attackFeedbacks?.StopFeedbacks();
            // From the attack stage the sheathe waits timeToSheathe first, while from the
            // unsheathe stage it happens at once.
            yield return new WaitForSeconds(timeToSheathe);
            sheatheFeedbacks?.PlayFeedbacks();
            bossSwordAnimator.SetInteger("status", 2);
        }
    }
}
