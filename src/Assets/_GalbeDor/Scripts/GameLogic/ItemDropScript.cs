/*
 * Drop either wakes an item already placed in the scene or spawns a copy at this object's
 * position, then pushes it upward with a random impulse of 10 to 15.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

public class ItemDropScript : MonoBehaviour
{
    [SerializeField] GameObject itemToDropPrefab;
    [SerializeField] bool itemInScene;
    public void Drop()
    {
        if (itemInScene)
        {
            itemToDropPrefab.SetActive(true);
            Rigidbody2D _rb = itemToDropPrefab.GetComponent<Rigidbody2D>();
            _rb.AddForce(Vector2.up.normalized * Random.Range(10f, 15f), ForceMode2D.Impulse);
        }
        else
        {
            // A spawned copy without a Rigidbody2D stays where it spawned, with no push.
            if (Instantiate(itemToDropPrefab, transform.position, Quaternion.identity).TryGetComponent(out Rigidbody2D _rb))
            {
                _rb.AddForce(Vector2.up.normalized * Random.Range(10f, 15f), ForceMode2D.Impulse);
            }
        }
    }
}
