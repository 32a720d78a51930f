/*
 * Keeps the character turned toward the player object in KingVariables._theKing on every
 * PerformAction call while this state runs. Entering the state turns off automatic model flipping
 * on direction change, and leaving the state turns it back on. With no CharacterGravity, or with
 * gravity within 90 degrees of straight down, facing comes from comparing x positions. Otherwise
 * it comes from the signed angle between gravity and the direction to the player.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

[RequireComponent(typeof(Character))]
public class AIActionAlwaysLookToPlayer : AIActionBrarolio
{
    public override void OnEnterState() => character.FlipModelOnDirectionChange = false;

    public override void PerformAction()
    {
        if (characterGravity == null)
        {
            if (transform.position.x > KingVariables._theKing.transform.position.x)
            {
                character.Face(Character.FacingDirections.Left);
                return;
            }
            character.Face(Character.FacingDirections.Right);
            return;
        }

        if (Vector2.Angle(Vector2.down, characterGravity.GravityDirectionVector) < 90)
        {
            if (transform.position.x > KingVariables._theKing.transform.position.x)
            {
                character.Face(Character.FacingDirections.Left);
                return;
            }
            character.Face(Character.FacingDirections.Right);
            return;
        }

        var toKingDirection = (Vector2)(KingVariables._theKing.transform.position - transform.position);

        // Example: gravity pointing up (0,1) with the player to the right (1,0) gives -90 degrees,
        // so the character faces Left.
        if (Vector2.SignedAngle(characterGravity.GravityDirectionVector, toKingDirection) > 0)
        {
            character.Face(Character.FacingDirections.Right);
        }
        else
        {
            character.Face(Character.FacingDirections.Left);
        }
    }

    public override void OnExitState() => character.FlipModelOnDirectionChange = true;
}
