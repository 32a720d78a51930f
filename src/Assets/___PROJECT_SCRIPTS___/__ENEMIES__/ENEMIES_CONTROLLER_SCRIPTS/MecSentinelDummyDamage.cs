/*
 * Projectile from the sentinel's explosion. It plays its start feedbacks, moves along its own
 * right axis at speed, and is destroyed when a trigger or collision touches one of two layers or
 * when destroyTime runs out. Impact feedbacks play on every exit.
 */
using System;
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;

public class MecSentinelDummyDamage : MonoBehaviour
{
    [SerializeField]
    private float speed;

    [SerializeField]
    private float destroyTime;

    [Header("Feedbacks")] [SerializeField]
    private MMFeedbacks impactFeedbacks;

    [Header("Feedbacks")] [SerializeField]
    private MMFeedbacks StartFeedbacks;

    private void Start()
    {
        StartFeedbacks?.Initialization();

        StartFeedbacks?.PlayFeedbacks();

        StartCoroutine(DestroyProjectile());
    }

    private void Update()
    {
        // Scaling by deltaTime makes speed units per second, whatever the frame rate.
        transform.position += Time.deltaTime * speed * transform.right;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        //Destroy when hitting the "Obstacles" layer
        if (other.gameObject.layer.Equals(8) || other.gameObject.layer.Equals(18))
        {
            impactFeedbacks?.PlayFeedbacks();

            Destroy(gameObject);
        }
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        //Destroy when hitting the "Obstacles" layer
        if (other.gameObject.layer.Equals(8) || other.gameObject.layer.Equals(18))
        {
            impactFeedbacks?.PlayFeedbacks();

            Destroy(gameObject);
        }
    }

    private IEnumerator DestroyProjectile()
    {
        yield return new WaitForSeconds(destroyTime);

        impactFeedbacks?.PlayFeedbacks();
        Destroy(gameObject);
    }
}
