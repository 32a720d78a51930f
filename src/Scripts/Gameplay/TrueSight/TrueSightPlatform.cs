/*
 * Turns the sprite red for duration seconds whenever a trigger tagged "TrueSightArrow" enters it,
 * and white again when the timer runs out.
 */
using UnityEngine;

public class TrueSightPlatform : MonoBehaviour
{
    private float duration = 10f;
    private bool isActive = false;

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.CompareTag("TrueSightArrow"))
        {
            if (isActive == false)
            {
                StartChangePlatform();
                Invoke("StopChangePlatform", duration);
            }
            else
            {
                // A hit while already red cancels the pending StopChangePlatform calls and
                // restarts the full duration.
                CancelInvoke();
                Invoke("StopChangePlatform", duration);
            }            
        }
    }

    private void StartChangePlatform()
    {
        isActive = true;
        gameObject.GetComponent<SpriteRenderer>().color = Color.red;
        Invoke("StopChangePlatform", duration);
    }

    private void StopChangePlatform()
    {
        isActive = false;
        gameObject.GetComponent<SpriteRenderer>().color = Color.white;
    }
}
