/*
 * Turns the character toward the player by x position, at most once per flipCooldown seconds. Only
 * a flip that actually happens stamps _lastFlipTime, so already facing the right way never
 * restarts the cooldown. Automatic model flipping is off while the state is active.
 */
using UnityEngine;
using MoreMountains.CorgiEngine;

public class AIActionAlwaysLookToPlayerCooldown : AIActionBrarolio
{
    [SerializeField, Min(0)] private float flipCooldown = 0;

    /// <summary>
    /// Starts at 0, so with a nonzero cooldown no flip happens until Time.time reaches
    /// flipCooldown.
    /// </summary>
    private float _lastFlipTime;

    public override void OnEnterState() => character.FlipModelOnDirectionChange = false;

    public override void PerformAction()
    {
        // Check Cooldown
        if (Time.time - _lastFlipTime < flipCooldown)
        {
            return;
        }

        // Select flip direction
        if (transform.position.x > KingVariables._theKing.transform.position.x)
        {
            if (character.IsFacingRight)
            {
                // Update last flip time and flip
                _lastFlipTime = Time.time;
                FlipToLeft();
                return;
            }
        }
        else if (!character.IsFacingRight)
        {
            // Update last flip time and flip
            _lastFlipTime = Time.time;
            FlipToRight();
            return;
        }
    }

    public virtual void FlipToLeft() => character.Face(Character.FacingDirections.Left);

    public virtual void FlipToRight() => character.Face(Character.FacingDirections.Right);

    public override void OnExitState() => character.FlipModelOnDirectionChange = true;
}
