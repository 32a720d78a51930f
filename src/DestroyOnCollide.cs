/*
 * Kills its own Health when it touches any collider whose object has a Health component.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class DestroyOnCollide : MonoBehaviour
{
    private CorgiController _controller;
    private Health _health;
    void Start()
    {
        _controller = GetComponent<CorgiController>();
        _health = GetComponent<Health>();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {

        // Objects without Health are ignored. Note that it is this object's Health that is killed,
        // not the other one's.
        if (other.gameObject.GetComponent<Health>() == null)
        {
            return;
        }
        _health.Kill();
    }



}
