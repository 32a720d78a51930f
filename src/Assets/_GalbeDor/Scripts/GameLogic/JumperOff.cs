/*
 * When the player enters this trigger, every listed jumper is turned off and the platform is
 * turned on.
 */
using System.Collections.Generic;
using UnityEngine;

public class JumperOff : MonoBehaviour
{
    public List<GameObject> listJumpers;
    public GameObject plattform;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.CompareTag("Player"))
        {
            return;
        }

        foreach (GameObject jumper in listJumpers)
        {
            jumper.SetActive(false);
            // This sits inside the loop, so an empty list leaves the platform inactive.
            plattform.SetActive(true);
        }
    }
}
