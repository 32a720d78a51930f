/*
 * Moves a wave along its own right axis, so a spawn rotated 180 degrees about z travels the other
 * way. Start gives it a random width and height, enables its capsule collider after a quarter
 * second through activateCollider, and destroys it once lifeTime runs out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FenixWaveController : MonoBehaviour
{
    [SerializeField] private float speed;
    [SerializeField] private float lifeTime;
    
    [SerializeField] private float minWidth;
    [SerializeField] private float maxWidth;
    [SerializeField] private float minHeight;
    [SerializeField] private float maxHeight;

    void Start()
    {
        StartCoroutine(activateCollider());

        Vector3 lScale = transform.localScale;
        lScale.x = Random.Range(minWidth, maxWidth);
        lScale.y = Random.Range(minHeight, maxHeight);
        transform.localScale = lScale;

        Destroy(gameObject, lifeTime);
    }

    void Update()
    {
        transform.position += transform.right * (speed * Time.deltaTime);
    }

    IEnumerator activateCollider() {
        // The wait only matters if the prefab's collider starts disabled; it keeps the wave from
        // hitting anything the moment it appears.
        yield return new WaitForSeconds(0.25f);
        GetComponent<CapsuleCollider2D>().enabled = true;
    }
}
