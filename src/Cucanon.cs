/*
 * Makes a hazard blink on and off forever once a start delay has passed. The sprite and its
 * collider are shown together for _damageTimer seconds, then hidden for _timeBetweenDamage
 * seconds.
 */
using System.Collections;
using UnityEngine;

public class Cucanon : MonoBehaviour
{
    [SerializeField] private float _damageTimer;
    [SerializeField] private float _timeBetweenDamage;
    [SerializeField] private float _delay;
    [SerializeField] private BoxCollider2D _collider;
    [SerializeField] private SpriteRenderer _sprite;
    private bool _executing;
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(Attack());
    }


    IEnumerator Attack()
    {
        yield return new WaitForSeconds(_delay);
        // Loops until the coroutine stops with the object. All waits use scaled time. With a delay
        // of 1, damage of 0.5 and gap of 2, the hazard is on from 1 to 1.5 seconds and again from
        // 3.5 seconds.
        for (; ; )
        {
            _sprite.enabled = true;
            _collider.enabled = true;
            yield return new WaitForSeconds(_damageTimer);
            _sprite.enabled = false;
            _collider.enabled = false;
            yield return new WaitForSeconds(_timeBetweenDamage);
        }
    }
}
