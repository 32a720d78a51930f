/*
 * On entering the state, points the patrol toward the king's side, going left when the character
 * is at or right of the king's x.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

[RequireComponent(typeof(AIActionPatrol))]
public class AIActionPatrolDirectionToPlayer : AIActionBrarolio
{
    public override void OnEnterState()
    {
        base.OnEnterState();
        if (transform.position.x < KingVariables._theKing.transform.position.x)
        {
            aiActionPatrol.GoRight();
        }
        else
        {
            aiActionPatrol.GoLeft();
        }
    }
}
