/*
 * Activates the next door a set number of scaled seconds after the player enters this trigger.
 */
using System.Collections;
using UnityEngine;

public class DoorToNextPermission : MonoBehaviour
{
    [SerializeField] private GameObject _doorToNext;
    [SerializeField] private float _timer;
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            // Each entry starts its own timer, so the door is activated again when each one ends.
            StartCoroutine(AccessGranted());
        }
    }

    IEnumerator AccessGranted()
    {
        yield return new WaitForSeconds(_timer);
        _doorToNext.SetActive(true);
    }
}
