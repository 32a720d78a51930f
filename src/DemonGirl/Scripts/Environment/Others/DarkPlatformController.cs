/*
 * Turns the platform red for duration seconds after a DarkArrow-tagged collider enters its
 * trigger, restarting the timer on each further hit, then turns it back to white.
 */
using UnityEngine;

public class DarkPlatformController : MonoBehaviour
{
    private float duration = 10;
    
    private bool isActive;

    
    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.CompareTag("DarkArrow"))
        {
            if (!isActive)
            {
                StartChangePlatform();
                Invoke(nameof(StopChangePlatform),  duration);
            }
            else
            {
                // CancelInvoke clears every pending invoke on this component, so the timer
                // restarts from the latest hit.
                CancelInvoke();
                Invoke(nameof(StopChangePlatform),  duration);
            }
        }
    }

    private void StartChangePlatform()
    {
        isActive = true;
        gameObject.GetComponent<SpriteRenderer>().color = Color.red;
        Invoke(nameof(StopChangePlatform), duration);
    }
    
    private void StopChangePlatform()
    {
        isActive = false;
        gameObject.GetComponent<SpriteRenderer>().color = Color.white;
    }
}
