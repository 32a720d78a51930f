/*
 * Rings on any trigger entry and reports bellPressed as true for three seconds.
 * BellGlobalController polls that flag to read the order in which the bells were struck.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

public class BellController : MonoBehaviour
{
    public bool bellPressed;
    
    public MMFeedbacks pressMmFeedbacks;

    public Animator _animator;

    private IEnumerator BellPressedCoroutine()
    {
        // Entries during the three-second window are ignored, so a repeated touch doesn't extend
        // the window.
        if (!bellPressed)
        {
            bellPressed = true;
            pressMmFeedbacks?.PlayFeedbacks();
            _animator.SetTrigger("Ring");
            yield return new WaitForSeconds(3);
            bellPressed = false;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        StartCoroutine(BellPressedCoroutine());
    }
}
