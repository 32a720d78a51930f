/*
 * When the explosion animation event fires, spawns a ring of bouncing missiles evenly spaced
 * around this object, each moving outward at the same speed, then destroys this object.
 */
using UnityEngine;

public class MechaSplitShotController : MonoBehaviour
{
    [SerializeField]
    private BouncingMissileController projectilePrefab;

    [SerializeField]
    private int numberOfProjectiles;

    [SerializeField]
    private float speed = 13f;

    // Called by animation event
    public void OnExplosion()
    {
        // For example, 8 projectiles give 45° steps starting along the positive x axis.
        var degreeByProjectile = 360f / numberOfProjectiles;
        var degreeAcum = 0f;
        for (var i = 0; i < numberOfProjectiles; ++i)
        {
            var vec3Direction = Quaternion.AngleAxis(degreeAcum, Vector3.forward) * Vector2.right;
            var bounceMissile = Instantiate(projectilePrefab, transform.position + vec3Direction * 2, Quaternion.identity);
            bounceMissile.MoveDirection = vec3Direction;
            bounceMissile.Speed = speed;
            degreeAcum += degreeByProjectile;
        }

        Destroy(gameObject);
    }
}
