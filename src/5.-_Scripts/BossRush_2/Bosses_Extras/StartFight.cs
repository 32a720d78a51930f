/*
 * Eight seconds after a Player-tagged collider enters this trigger, spawns the bossAlexander
 * prefab at this object's position with no rotation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StartFight : MonoBehaviour
{
    public GameObject bossAlexander;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            StartCoroutine(StartAlexander());

        }

    }

    private IEnumerator StartAlexander()
    {
        // Turning off the BoxCollider2D before the wait stops later entries from starting more
        // countdowns and spawning extra bosses.
        GetComponent<BoxCollider2D>().enabled = false;
        yield return new WaitForSeconds(8);
        Instantiate(bossAlexander, transform.position, Quaternion.identity);

    }
}
