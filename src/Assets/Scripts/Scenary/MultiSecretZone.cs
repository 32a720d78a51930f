/*
 * Reveals a secret area. When an object named "The King" enters, every Animator here and below
 * gets status 1 and the feedbacks play; a second after he leaves, status returns to 0.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;

public class MultiSecretZone : MonoBehaviour
{
    private Animator[] platformAnimators;
    private bool entered = false;

    [SerializeField] private MMFeedbacks secretZoneDiscoveredFeedbacks;

    void Awake()
    {
        platformAnimators = GetComponentsInChildren<Animator>();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        entered = true;
        if (other.gameObject.name == "The King")
        {
            foreach (Animator animator in platformAnimators)
            {
                animator.SetInteger("status", 1);
            }

            secretZoneDiscoveredFeedbacks?.PlayFeedbacks();
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.name == "The King")
        {
            StartCoroutine(VanishSlowly());
        }
    }

    /// <summary>
    /// The coroutine clears entered and any entry sets it again, so re-entering within that second
    /// keeps the platforms shown.
    /// </summary>
    private IEnumerator VanishSlowly()
    {
        entered = false;
        yield return new WaitForSeconds(1f);
        if (!entered)
        {
            foreach (Animator animator in platformAnimators)
            {
                animator.SetInteger("status", 0);
            }
        }
    }
}
