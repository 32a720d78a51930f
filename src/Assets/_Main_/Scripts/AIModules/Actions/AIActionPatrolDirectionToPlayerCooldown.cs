/*
 * Each frame, turns the patrol to face the king, but only when the character faces away and at
 * least flipCooldown seconds have passed since the last flip.
 */
using MoreMountains.CorgiEngine;
using NaughtyAttributes;
using UnityEngine;

public class AIActionPatrolDirectionToPlayerCooldown : AIActionBrarolio
{
    [SerializeField][Min(0)] private float flipCooldown;

    /// <summary>
    /// Starts at 0, so with a cooldown of 2 no flip can happen before two seconds of game time.
    /// </summary>
    private float _lastFlipTime;
    
    public override void PerformAction()
    {
        if (Time.time - _lastFlipTime < flipCooldown)
        {
            return;
        }
        
        if (transform.position.x > KingVariables._theKing.transform.position.x)
        {
            if (character.IsFacingRight)
            {
                _lastFlipTime = Time.time;
                FlipToLeft();
            }
        }
        else if (!character.IsFacingRight)
        {
            _lastFlipTime = Time.time;
            FlipToRight();
        }
    }

    /// <summary>
    /// Overridable. With no patrol action it does nothing, yet the cooldown has already restarted.
    /// </summary>
    public virtual void FlipToLeft()
    {
        if (aiActionPatrol)
        {
            aiActionPatrol.GoLeft();
        }
    }

    public virtual void FlipToRight()
    {
        if (aiActionPatrol)
        {
            aiActionPatrol.GoRight();
        }
    }
}
