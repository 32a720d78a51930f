/*
 * Destroys objects that touch this one through trigger or collision events, on both enter and
 * stay. It can also spawn an effect prefab at a random rotation where each destroyed object was.
 * The layer and tag filters apply only when enabled, and anything carrying IgnoreDestroyOnCollide
 * is spared.
 */
using MoreMountains.CorgiEngine;
using NaughtyAttributes;
using UnityEngine;

public class DestroyObjectOnCollide : MonoBehaviour
{
        [SerializeField]
        private bool useLayer;
        [SerializeField, ShowIf("useLayer")]
        private LayerMask layerToDestroy;

        [SerializeField]
        private bool useTag;
        [SerializeField, Tag, ShowIf("useTag")]
        private string tagToDestroy;

        [SerializeField]
        private GameObject collisionPrefab;

        private IgnoreDestroyOnCollide _ignore;

        private void OnTriggerEnter2D(Collider2D other)
        {
            Collide(other.gameObject);
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            Collide(other.gameObject);
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            Collide(other.gameObject);
        }

        private void OnCollisionStay2D(Collision2D other)
        {
            Collide(other.gameObject);
        }

        private void Collide(GameObject collideObject)
        {
            // Every enabled filter must pass; with both flags off, any touching object without the
            // ignore component is destroyed.
            if ((useLayer && !layerToDestroy.Match(collideObject)) || (useTag && !collideObject.CompareTag(tagToDestroy)) || collideObject.TryGetComponent<IgnoreDestroyOnCollide>(out _ignore))
            {
                return;    
            }
            
            // Destroy is deferred to the end of the frame, so the position read for the effect
            // below is still valid.
            Destroy(collideObject);
            if (collisionPrefab != null)
            {
                // The effect gets a random rotation between 0 and 359.9 degrees about the z axis.
                Instantiate(collisionPrefab, collideObject.transform.position, Quaternion.AngleAxis(Random.Range(0, 359.9f), Vector3.forward));
            }
        }
    }
