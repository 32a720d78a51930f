/*
 * Static helpers that stop a character's dash, switch it to controlled movement with zero force,
 * and return it to normal movement.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class DialogController : MonoBehaviour
{
    public static void Freeze(Character character)
    {
        // Checks animator layer 0. The dash is stopped only while the "Dashing" state is playing.
        if (character.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
            character.GetComponent<CharacterDash>().StopDash();
        character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
        character._controller.SetForce(Vector2.zero);
    }

    public static void UnFreeze(Character character)
    {
        character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
    }
}
