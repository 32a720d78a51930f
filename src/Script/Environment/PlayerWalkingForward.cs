/*
 * A door trigger. When a Player-tagged collider enters, it starts a coroutine that opens the door
 * and freezes the king, with each entry starting its own coroutine. Without movePosition, it holds
 * the king for 2 seconds, restores control and sets the door status to 3. With movePosition, it
 * teleports the king there first. After 1 second it plays the walk-to-foreground animation, and
 * after another second it resets the door to 0, stops the walk and restores control.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class PlayerWalkingForward : MonoBehaviour
{
    [SerializeField] private Animator _doorAnimator;
    public GameObject movePosition;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            StartCoroutine(EnterInDoor());
        }
    }
    
    private IEnumerator EnterInDoor()
    {
        if (movePosition == null)
        {
            _doorAnimator.SetInteger("status", 1);
            
            // Same freeze sequence as PlayAnimationToggle.FreezePlayer: stop a dash, switch to
            // ControlledMovement, zero the force.
            if (KingVariables._Character.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
            {
                KingVariables._Character.GetComponent<CharacterDash>().StopDash();
            }
        
            KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
            KingVariables._Character._controller.SetForce(Vector2.zero);
        
            yield return new WaitForSeconds(2f);
            KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
        
            _doorAnimator.SetInteger("status", 3);
        }
        else
        {
            // The teleport happens before the king is frozen.
            KingVariables._Character.transform.position = movePosition.transform.position;
            
            _doorAnimator.SetInteger("status", 1);
            
            if (KingVariables._Character.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
            {
                KingVariables._Character.GetComponent<CharacterDash>().StopDash();
            }
        
            KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
            KingVariables._Character._controller.SetForce(Vector2.zero);
        
            yield return new WaitForSeconds(1f);
            KingVariables._kingAnimator.SetBool("WalkForeGround", true);
            
            yield return new WaitForSeconds(1f);
            // This branch resets the door to 0, where the other branch ends at 3.
            _doorAnimator.SetInteger("status", 0);
            KingVariables._kingAnimator.SetBool("WalkForeGround", false);
            KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
        }
    }
}
