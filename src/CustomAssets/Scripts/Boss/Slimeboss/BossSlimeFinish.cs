/*
 * Ends the slime fight once no object tagged BossSlime remains. The bossDeath flag makes that
 * happen only once: it starts the king's teleport animation and a coroutine that pulls the king to
 * kingPosition, and it sets the room animator. When the coroutine reaches the target, it sets
 * afterTeleport. On the king's next grounded frame, Update turns him to face right, switches him
 * to ControlledMovement and clears his force. UnFreezeChar returns him to the Normal condition
 * when run.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossSlimeFinish : MonoBehaviour
{
    public Animator bossRoom;
    private bool bossDeath;
    public GameObject kingPosition;
    private float distanceToKingPosition;
    bool canTeleportTo = true;
    private bool afterTeleport;

    void Update()
    {
        if (!GameObject.FindGameObjectWithTag("BossSlime") && !bossDeath)
        {
            bossDeath = true;
            kingTeleport();
            bossRoom.SetInteger("status", 1);

        }
        if (KingVariables._corgiController.State.IsGrounded && afterTeleport)
        {
            afterTeleport = false;
            // Flips the model and sets the flag together so that the sprite and the facing state
            // match.
            if (!KingVariables._Character.IsFacingRight) 
            {
                KingVariables._Character.FlipModel();
                KingVariables._Character.IsFacingRight = true;
            }
            KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
            KingVariables._Character._controller.SetForce(Vector2.zero);
        }
    }
    public IEnumerator UnFreezeChar()
    {
        // Changes state at once and ends, so when run as a coroutine it completes on its first
        // step.
        KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
        yield break;
    }
    public void kingTeleport()
    {
        KingVariables._kingAnimator.SetBool("Teleport", true);
        StartCoroutine(TeleportToKingPosition());
    }

    private IEnumerator TeleportToKingPosition()
    {
        while (canTeleportTo)
        {
            // Moves 0.35 of the way each frame, scaled by Time.timeScale, so the king does not
            // move while time is paused.
            KingVariables._theKing.transform.position = Vector3.Slerp(KingVariables._theKing.transform.position, kingPosition.transform.position, 0.35f * Time.timeScale);
            distanceToKingPosition = 
                Vector3.Distance(KingVariables._theKing.transform.position, kingPosition.transform.position);
            if(distanceToKingPosition < 0.1f)
            {
                // Flipping the flag ends the loop once the king is within 0.1 units; afterTeleport
                // is then set after the loop.
                canTeleportTo = !canTeleportTo;
            }
            yield return null;
        }
        afterTeleport = true;

       

    }

}
