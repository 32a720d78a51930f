/*
 * Moves a projectile in a straight line toward the position given to TargetPosition. Movement
 * starts only after shootDelay, and the object destroys itself once the delay plus destroyTime has
 * passed.
 */
using UnityEngine;

public class FlyShooterProjectileController : MonoBehaviour
{
    [SerializeField] private float shootDelay = 0.1f;

    [SerializeField] private float destroyTime = 5f;
    [SerializeField] private float speed;

    private Vector3 _direction = Vector3.zero;
    private float _instantiateTime;

    private void Start() {
        _instantiateTime = Time.time;
        // The lifetime counts from spawn and includes the delay; with the defaults that is 0.1 + 5
        // = 5.1 seconds.
        Destroy(gameObject, shootDelay + destroyTime);
       }

    private void Update()
    {
        if (Time.time - _instantiateTime > shootDelay)
        {
            // Until TargetPosition is called the direction is zero, so the projectile stays where
            // it spawned.
            transform.position += Time.deltaTime * speed * _direction;
        }
    }

    public void TargetPosition(Vector3 position) {
        _direction = (position - transform.position).normalized;
    }
}
