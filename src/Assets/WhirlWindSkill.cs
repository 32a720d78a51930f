/*
 * Destroys any object on the Projectiles layer that enters or stays inside this trigger, so
 * projectiles cannot pass through the whirlwind.
 */
using UnityEngine;

public class WhirlWindSkill : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Projectiles"))
        {
            Destroy(other.gameObject);
        }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Projectiles"))
        {
            Destroy(other.gameObject);
        }
    }
}
