/*
 * Takes control from the player character the first time an object named "The King" enters this
 * trigger. A running dash is stopped, the condition becomes ControlledMovement and horizontal
 * force is zeroed. After timeFalling seconds, the condition returns to Normal. The entered flag is
 * never cleared, so each instance fires once.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class DisableEnableControllers : MonoBehaviour
{
    private Character _character;
    
    public float timeFalling;
    private bool entered;
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.name == "The King" && !entered)
        {
            entered = true;
            _character = other.gameObject.GetComponent<Character>();
            if(_character.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
                _character.GetComponent<CharacterDash>().StopDash();
            _character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
            _character._controller.SetHorizontalForce(0f);
            StartCoroutine(EnableController());
        }

    }

    IEnumerator EnableController()
    {
        yield return new WaitForSeconds(timeFalling);
        _character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
    }
}
