/*
 * Spawns a missile here, holds it still for timeBeforeMoving seconds, then aims it at the king and
 * gives back its prefab speed; each throw runs its own coroutine.
 */
using System.Collections;
using UnityEngine;

public class QueenGeneralMythicController : MonoBehaviour
{
    [SerializeField] BouncingMissileController guidedPrefab;
    [SerializeField] float timeBeforeMoving;
    public void ThrowGuidedProjectile()
    {
        StartCoroutine(GuidedShotProjectile());
    }

    IEnumerator GuidedShotProjectile()
    {
        BouncingMissileController projectile = Instantiate
       (guidedPrefab, transform.position, Quaternion.identity);        
        var speed = projectile.Speed;
        projectile.Speed = 0;
        yield return new WaitForSeconds(timeBeforeMoving);

        // Unity's bool check is false if the missile was destroyed during the wait, so the
        // coroutine stops before touching it.
        if(!projectile)
        {
            yield break;
        }

        projectile.Target = KingVariables._theKing.transform;
        projectile.MoveDirection = KingVariables._theKing.transform.position - projectile.transform.position;
        projectile.Speed = speed;
 
    }


}
