/*
 * Event hooks for an animation. PlayAnimation sets this animator's status to 1. FreezePlayer stops
 * an active dash, puts the character in ControlledMovement and zeroes its force. UnFreezePlayer
 * returns the character to Normal.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class PlayAnimationToggle : MonoBehaviour
{
    /// <summary>
    /// Hashed once and shared by all instances.
    /// </summary>
    private static readonly int Status = Animator.StringToHash("status");
    private Animator animacion;
    private ProCamera2DCinematics _proCameracinematics;
    
    private void Awake()
    {
         animacion = GetComponent<Animator>();
    }

   public void PlayAnimation() 
   {
      animacion.SetInteger(Status,1);
   }

   public void FreezePlayer()
   {
       // Checks only layer 0's current state for the name Dashing.
       if (KingVariables._Character.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
       {
           KingVariables._Character.GetComponent<CharacterDash>().StopDash();
       }
       
       KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
       KingVariables._Character._controller.SetForce(Vector2.zero);
   }

   public void UnFreezePlayer()
   {
       KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
   }
}
