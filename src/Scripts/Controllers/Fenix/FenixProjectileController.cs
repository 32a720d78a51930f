/*
 * Flies straight along its own right axis. On touching a player projectile, platform or moving
 * platform, it stops, hides its sprite, disables its collider and shows an explosion, then is
 * destroyed after three seconds.
 */
using UnityEngine;

public class FenixProjectileController : MonoBehaviour
{
    [SerializeField] private float speed;
    [SerializeField] private GameObject explosion;
    [SerializeField] private SpriteRenderer sprite;

    private void Update()
    {
        transform.position += transform.right * (speed * Time.deltaTime);
    }

    void OnTriggerEnter2D(Collider2D other) {
        if ((1 << other.gameObject.layer & LayerMask.GetMask("PlayerProjectiles", "Platforms", "MovingPlatforms")) != 0)
        {
            sprite.enabled = false;
            speed = 0f;
            // Invoked by name, so renaming DestroyDelay silently breaks the one-second sprite
            // hide.
            Invoke("DestroyDelay", 1f);
            // Disabling the collider keeps later contacts from running this again.
            transform.GetComponent<CircleCollider2D>().enabled = false;
            explosion.SetActive(true);
            Destroy(gameObject, 3f);
        }
    }

    /// <summary>
    /// Same response as the trigger handler, for the case where the contact is a collision rather
    /// than a trigger.
    /// </summary>
    void OnCollisionEnter2D(Collision2D other) {
        if ((1 << other.gameObject.layer & LayerMask.GetMask("PlayerProjectiles", "Platforms", "MovingPlatforms")) != 0)
        {
            sprite.enabled = false;
            speed = 0f;
            Invoke("DestroyDelay", 1f);
            transform.GetComponent<CircleCollider2D>().enabled = false;
            explosion.SetActive(true);
            Destroy(gameObject, 3f);
        }
    }

    private void DestroyDelay()
    {
        sprite.gameObject.SetActive(false);
    }
}
