/*
 * Lights the torch the first time "The King" enters: plays a sound, sets status 1, then disables
 * its BoxCollider2D.
 */
using UnityEngine;

public class TorchController : MonoBehaviour
{
    public Animator torchAnim;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.name == "The King")
        {
            GetComponent<RandomSound>().GoSound();
            torchAnim.SetInteger("status", 1);
            GetComponent<BoxCollider2D>().enabled = false;
        }
    }
}
