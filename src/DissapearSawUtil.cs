/*
 * Turns this object's CircleCollider2D and all its sprite renderers off or on together.
 */
using UnityEngine;

public class DissapearSawUtil : MonoBehaviour
{
    public void DisableCircleColliderAndSprites()
    {
        GetComponent<CircleCollider2D>().enabled = false;
        // GetComponentsInChildren includes this object's own renderer and, by default, skips
        // inactive children.
        foreach (var spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
        {
            spriteRenderer.enabled = false;
        }
    }
    public void EnableCircleColliderAndSprites()
    {
        GetComponent<CircleCollider2D>().enabled = true;
        foreach (var spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
        {
            spriteRenderer.enabled = true;
        }
    }
}
