/*
 * Plays a platform animation and shows an optional camera trail while the object named "The King"
 * is inside this trigger, and hides both one second after it leaves.
 */
using System.Collections;
using UnityEngine;

public class SecretZone : MonoBehaviour
{
    private Animator platformAnimator;
    private bool entered = false;
    public GameObject CameraTrail;

    void Start()
    {
        platformAnimator = GetComponent<Animator>();
    }

    private void OnTriggerEnter2D(Collider2D other) 
    {
        entered = true;
        if (other.gameObject.name == "The King") {
            platformAnimator.SetInteger("status", 1);

            if (CameraTrail != null) {
                CameraTrail.SetActive(true);
            }

        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.name == "The King")
        {
            StartCoroutine(VanishSlowly());
        }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        
    }

    private IEnumerator VanishSlowly() {
        // Clearing the flag and rechecking it after one second lets any trigger entry during the
        // wait cancel the hide.
        entered = false;
        yield return new WaitForSeconds(1);

        if (!entered) {
            platformAnimator.SetInteger("status", 0);
            if (CameraTrail != null) {
                CameraTrail.SetActive(false);
            }

        }
    }
}
