/*
 * Shows the jumper platform while any 2D collider is inside this trigger, and hides it as soon as
 * any collider leaves.
 */
using UnityEngine;

public class ActivatedVoilaJumper : MonoBehaviour
{
    public GameObject jumperPlatform;

    void OnTriggerEnter2D(Collider2D other)
    {
        jumperPlatform.SetActive(true);
    }

    void OnTriggerExit2D(Collider2D other)
    {
        jumperPlatform.SetActive(false);
    }
}
