/*
 * On death, spawns laserCount lasers as a 250 degree fan whose first ray starts at a random angle
 * between -20 and 20 degrees.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class LightFlyingBombDeath : IController
{
    #region Variables

    [SerializeField]
    private BouncingLaserSlime laserPrefab;
    [SerializeField]
    private int laserCount;

    #endregion

    #region Enemy Controller Functions

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();

        // Example: 5 lasers step 50 degrees; from 10 they point at 10, 60, 110, 160 and 210.
        var degreeCount = 250f / laserCount;

        var randomAngle = Random.Range(-20f, 20f);
        
        for (var i = 0; i < laserCount; i++)
        {
            Instantiate(laserPrefab, transform.position, Quaternion.AngleAxis(randomAngle, Vector3.forward));

            randomAngle += degreeCount;
        }
    }

    #endregion
}
