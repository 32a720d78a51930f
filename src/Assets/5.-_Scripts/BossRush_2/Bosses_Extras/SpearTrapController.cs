/*
 * Moves this object along its local up axis at speed units per second, starting one second after
 * Start and destroying it three seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpearTrapController : MonoBehaviour
{
    bool canThrow;
    public float speed;

    HeroRestBossController _heroRestBossController;

    void Start()
    {
        _heroRestBossController = GetComponent<HeroRestBossController>();
        StartCoroutine(throwSpear());
    }

    void Update()
    {
        // Translate defaults to local space, so the flight follows the object's rotation.
        if (canThrow) transform.Translate(Vector2.up * speed * Time.deltaTime);
    }

    IEnumerator throwSpear()
    {
        yield return new WaitForSeconds(1);
        canThrow = true;
        yield return new WaitForSeconds(3);
        Destroy(this.gameObject);
    }
}
