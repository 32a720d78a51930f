/*
 * Starts a chase of the king once, on state entry: a ground mover gets horizontal input +1 or -1
 * from comparing x positions, and a flyer gets the normalized vector toward the king. Either one
 * receives moveSpeed as its speed.
 */
using NaughtyAttributes;
using UnityEngine;

public class AIActionGoToPlayer : AIActionBrarolio
{
    [SerializeField] private float moveSpeed;

    public override void OnEnterState()
    {
        if (characterHorizontalMovement)
        {
            if (transform.position.x < KingVariables._theKing.transform.position.x)
            {
                characterHorizontalMovement.SetHorizontalMove(1f);
            }
            else
            {
                characterHorizontalMovement.SetHorizontalMove(-1f);
            }

            characterHorizontalMovement.MovementSpeed = moveSpeed;
        }
        else if (characterFly)
        {
            characterFly.SetMove((KingVariables._theKing.transform.position - transform.position).normalized);
            characterFly.FlySpeed = moveSpeed;
        }
    }
}
