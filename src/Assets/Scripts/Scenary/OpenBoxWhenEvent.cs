/*
 * Each frame checks the enemy's Health. When it reads exactly 0, the first time only, it hides
 * this sprite and enables the nearest CircleCollider2D on this object or a parent.
 */
using DG.Tweening;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class OpenBoxWhenEvent : MonoBehaviour
{
    public GameObject enemy;

    protected bool boxOpened;

    void Update()
    {
        if (!boxOpened && enemy.GetComponent<Health>().CurrentHealth == 0)
        {
            this.GetComponent<SpriteRenderer>().enabled = false;
            this.GetComponentInParent<CircleCollider2D>().enabled = true;
            boxOpened = true;
        }

    }
}
