/*
 * Activates a dialogue flowchart and freezes whatever character enters this trigger, then
 * deactivates the flowchart when that character leaves.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class EnableDialog : MonoBehaviour
{ 
    private Character _character;
    [SerializeField] GameObject flowchart;
    private void OnTriggerEnter2D(Collider2D collision)
    {
        flowchart.SetActive(true);
        // Takes the character from the collider's object, so this relies on only characters
        // reaching this trigger.
        _character = collision.gameObject.GetComponent<Character>();
        Freeze(_character);

    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        flowchart.SetActive(false);
    }

    /// <summary>
    /// Does the same steps as DialogController.Freeze: stops a dash on animator layer 0, switches
    /// to controlled movement, then zeroes the force.
    /// </summary>
    private void Freeze(Character character)
    {
        if (character.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
            character.GetComponent<CharacterDash>().StopDash();
        character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
        character._controller.SetForce(Vector2.zero);
    }

    private void UnFreeze()
    {
        _character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);     
    }
}
