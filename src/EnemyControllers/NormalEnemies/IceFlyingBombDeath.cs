/*
 * On death, sends shrapnelCount bouncing missiles out in a full ring from this position, the ring
 * turned by a random offset smaller than one step.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class IceFlyingBombDeath : IController
{
    #region Variables

    [SerializeField]
    private int shrapnelCount;
    [SerializeField]
    private BouncingMissileController projectilePrefab;

    #endregion

    #region Enemy Controller Functions

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();

        if (projectilePrefab)
        {
            var projectileAngle = 360f / shrapnelCount;
            var randomStartAngle = Random.Range(0f, projectileAngle);

            for (var i = 0; i < shrapnelCount; i++)
            {
                var newProjectile = Instantiate(projectilePrefab, transform.position, Quaternion.identity);

                // Rotating Vector2.right about the Z axis gives a unit direction; for instance, 90
                // degrees yields straight up, (0,1).
                newProjectile.MoveDirection = (Vector2)(Quaternion.AngleAxis(projectileAngle * i + randomStartAngle, Vector3.forward) * Vector2.right);
            }
        }
    }

    #endregion
}
