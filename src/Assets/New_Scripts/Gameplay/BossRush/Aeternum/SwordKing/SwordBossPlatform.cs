/*
 * Keeps a platform's collider off until no Player-layer collider overlaps the platform's box. This
 * stops the platform from switching on inside the player. Enabling the component starts the check;
 * disabling it stops the check and turns the collider off.
 */
using System.Collections;
using UnityEngine;

public class SwordBossPlatform : MonoBehaviour
{
    [SerializeField] private BoxCollider2D platformCollider;
    /// <summary>
    /// One slot is enough, because only a count above zero matters.
    /// </summary>
    private readonly Collider2D[] _hitColliders2D = new Collider2D[1];
    private ContactFilter2D _contactFilter2D;

    private void Awake()
    {
        _contactFilter2D = new ContactFilter2D();
        _contactFilter2D.SetLayerMask(LayerMask.GetMask("Player"));
        // Trigger colliders on the Player layer also count as blocking.
        _contactFilter2D.useTriggers = true;
    }

    private void OnEnable()
    {
        StartCoroutine(EnableCollider());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        platformCollider.enabled = false;
    }

    private IEnumerator EnableCollider()
    {
        do
        {
            // The box is centred on the transform position, scaled by lossyScale and rotated by
            // the Z angle. A result of zero overlaps lets the collider turn on.
            if (platformCollider.enabled || Physics2D.OverlapBox(platformCollider.transform.position, platformCollider.size * (Vector2)platformCollider.transform.lossyScale, platformCollider.transform.eulerAngles.z, _contactFilter2D, _hitColliders2D) <= 0)
            {
                // Waits one more frame before enabling.
                yield return null;
                platformCollider.enabled = true;
                yield break;
            }
            // The player is still overlapping, so it checks again next frame.
            yield return null;
        } while (isActiveAndEnabled);
    }
}
