/*
 * On death, spreads shrapnelCount bouncing missiles over a half circle with a random offset. Each
 * missile runs its own coroutine that turns chasing off and flies it straight until it is as far
 * from the spawn as the king was at death. The coroutine then tweens the missile's direction
 * toward the king's position at that moment.
 */
using DG.Tweening;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class WindFlyingBombDeath : IController
{
    #region Variables

    [SerializeField]
    private BouncingMissileController projectilePrefab;
    [SerializeField]
    private int shrapnelCount;

    #endregion

    #region Enemy Controller Functions

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
        
        if (projectilePrefab)
        {
            // Example: 4 shrapnel step 45 degrees; with an offset under 45, every angle stays
            // between 0 and 180, the upper half.
            var projectileAngle = 180f / shrapnelCount;
            var randomStartAngle = Random.Range(0f, projectileAngle);
            
            for (var i = 0; i < shrapnelCount; i++)
            {
                var newProjectile = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
            
                newProjectile.MoveDirection = (Vector2)(Quaternion.AngleAxis(projectileAngle * i + randomStartAngle, Vector3.forward) * Vector2.right);
                // The coroutine runs on the missile, so it lasts as long as the missile, not this
                // dying enemy.
                newProjectile.StartCoroutine(ProjectileMovement(newProjectile));
            }
        }
    }

    #endregion

    #region Specific Enemy Functions

    private System.Collections.IEnumerator ProjectileMovement(BouncingMissileController projectile)
    {
        var spawnPoint = (Vector2)projectile.transform.position;
        var distance = Vector2.Distance(spawnPoint, KingVariables._theKing.transform.position);

        projectile.CanChaseTarget = false;
        // Distance is fixed at spawn: if the king was 5 units away, the missile flies straight
        // until it is 5 units from the spawn point.
        yield return new WaitWhile(() => distance > Vector2.Distance(spawnPoint, projectile.transform.position));
        
        var moveDirection = ((Vector2)(KingVariables._theKing.transform.position - projectile.transform.position).normalized);

        // The target direction is computed once, so the 0.3 s tween turns the missile toward where
        // the king stood then, with no later tracking.
        DOTween.To(() => projectile.MoveDirection, v => projectile.MoveDirection = v, moveDirection, 0.3f);
    }

    #endregion
}
