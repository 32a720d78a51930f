/*
 * Turns the platform's sprite blue whenever a FrostArrow-tagged collider enters its trigger, and
 * white again ten seconds later.
 */
using UnityEngine;

public class FrostPlatformController : MonoBehaviour
{

    private float duration = 10;
    private bool isActive = false;

 
    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.CompareTag("FrostArrow"))
        {
            if(!isActive){
                StartChangePlatform();
                Invoke("StopChangePlatform", duration);
            }
            else
            {
                // CancelInvoke drops every pending revert on this component, so each further hit
                // restarts the full ten seconds.
                CancelInvoke();
                Invoke("StopChangePlatform", duration);
            }
        }
    }

    
    private void StartChangePlatform()
    {
        isActive = true;
        gameObject.GetComponent<SpriteRenderer>().color = Color.blue;
        Invoke("StopChangePlatform", duration);
    }

    private void StopChangePlatform()
    {
        isActive = false;
        gameObject.GetComponent<SpriteRenderer>().color = Color.white;
    }



}
