/*
 * On entering the state, sets speed as the walking speed, or as the flying speed when there is no
 * horizontal movement component; with neither, nothing changes.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class AIActionChangeSpeed : AIActionBrarolio
{
    [SerializeField] private float speed;

    public override void OnEnterState()
    {
        if (characterHorizontalMovement)
        {
            characterHorizontalMovement.MovementSpeed = speed;
        }
        else if (characterFly)
        {
            characterFly.FlySpeed = speed;
        }
    }
}
