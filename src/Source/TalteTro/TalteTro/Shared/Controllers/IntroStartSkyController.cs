/*
 * Activates the assigned sky object when any collider enters this trigger.
 */
using UnityEngine;

public class IntroStartSkyController : MonoBehaviour
{
    public GameObject _sky;

    private void OnTriggerEnter2D(Collider2D other)
    {
        _sky.SetActive(true);
    }
}
