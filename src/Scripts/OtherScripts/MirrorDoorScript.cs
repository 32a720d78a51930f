/*
 * Plays the mirror transition when the king is within 15 units of this object. It turns on the
 * mirror's Shine animation, walks the king toward the foreground and disables the key collider.
 * The king is held in place for about 0.67 seconds, then for about 0.75 seconds in idle. He is
 * then unfrozen, and one second later the shine turns off and the key collider is enabled again.
 * Beyond 15 units, nothing happens.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class MirrorDoorScript : MonoBehaviour
{
    private Animator animator;

    public BoxCollider2D keyControllerBoxCollider;
    
    
    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public void MirrorTransition()
    {
        StartCoroutine(MirrorTransitionCoroutine());
    }

    private IEnumerator MirrorTransitionCoroutine()
    {
        if (Vector3.Distance(KingVariables._theKing.transform.position, gameObject.transform.position)<15)
        {
            GameManager.Instance.avoidNormalState = true;

            // The collider stays off for the whole sequence, so the transition cannot start twice.
            keyControllerBoxCollider.enabled = false;

            animator.SetBool("Shine", true);
            KingVariables._kingAnimator.SetBool("WalkForeGround", true);
            FreezeKingScript.FreezeKingStatic();
            

            // The bound is recomputed every frame from deltaTime, so this lasts about 0.67 seconds
            // (roughly 40 frames at 60 fps). Each frame it cancels horizontal force and dashing
            // and keeps the king in ControlledMovement.
            for (int i = 0; i < 0.67/Time.deltaTime; i++)
            {
                KingVariables._Character._controller.SetHorizontalForce(0);

                if (KingVariables._Character._animator.GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
                {
                    KingVariables._characterDash.StopDash();
                }

                KingVariables._Character.ConditionState.ChangeState( CharacterStates.CharacterConditions.ControlledMovement );

                yield return null;
            }
            KingVariables._kingAnimator.SetBool("WalkForeGround", false);
            KingVariables._kingAnimator.SetBool("Idle", true);

            for (int i = 0; i < 0.75 / Time.deltaTime; i++)
            {
                KingVariables._Character._controller.SetHorizontalForce(0);

                if (KingVariables._Character._animator.GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
                {
                    KingVariables._characterDash.StopDash();
                }

                KingVariables._Character.ConditionState.ChangeState( CharacterStates.CharacterConditions.ControlledMovement );

                yield return null;
            }




            FreezeKingScript.UnFreezeKingStatic();
            // The king is already free to move during this one second, while the mirror is still
            // shining.
            yield return new WaitForSeconds(1);

            animator.SetBool("Shine",false);
            
            keyControllerBoxCollider.enabled = true;

        }

    }
}
