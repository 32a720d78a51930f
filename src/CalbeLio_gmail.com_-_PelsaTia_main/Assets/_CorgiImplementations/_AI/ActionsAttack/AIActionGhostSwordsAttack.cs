/*
 * A ghost three-dash sword combo. It turns to face the player, winds up, and flies toward the
 * player's side in three timed dashes, each with its own speed and animator status (2, 3, 4). It
 * stops between dashes and then recovers with status 5 and levitate on. The dash direction is
 * picked once and reused for all three dashes. In hardMode a counter swaps in a shorter final
 * recovery wait. When the player is dead with TotalDie set, Update and ResetGhost send the ghost
 * back to Patrol with a three-second brain pause.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using static MoreMountains.CorgiEngine.CharacterStates;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class AIActionGhostSwordsAttack : AIActionAttackBase
{
    [Header("Attack 1")]
    [SerializeField]
    [Min(0)]
    [Label("Speed")]
    private float speedAttack1;
    [SerializeField]
    [Label("Time Before")]
    private float timeBeforeAttack1;
    [SerializeField]
    [Label("Duration")]
    private float durationAttack1;
    
    [Header("Attack 2")]
    [SerializeField]
    [Min(0)]
    [Label("Speed")]
    private float speedAttack2;
    [SerializeField]
    [Label("Time Before")]
    private float timeBeforeAttack2;
    [SerializeField]
    [Label("Duration")]
    private float durationAttack2;
    
    [Header("Attack 3")]
    [SerializeField]
    [Min(0)]
    [Label("Speed")]
    private float speedAttack3;
    [SerializeField]
    [Label("Time Before Attack")]
    private float timeBeforeAttack3;
    [SerializeField]
    [Label("Time Before Recover")]
    private float timeBeforeRecover;
    [SerializeField]
    [Label("Duration")]
    private float durationAttack3;
    [SerializeField]
    [Label("Time After")]
    private float timeAfterRecover;
    [SerializeField]
    [Label("Time After HardMode")]
    private float timeAfterRecoverHardMode = 0.25f;
    
    [SerializeField]
    private MMFeedbacks attackFeedbacks;
    [SerializeField]
    private bool hardMode;
    
    private int attackCounter;
    private float originalTimeAfterRecover;
    
    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    private void Start()
    {
        base.Start();
        // Keeps the inspector value so hardMode can restore it after swapping in the shorter wait.
        originalTimeAfterRecover = timeAfterRecover;
    }
    
    private void Update()
    {
        if (CharacterConditions.Dead == KingVariables._Character.ConditionState.CurrentState && KingVariables._Character.TotalDie)
        {
            StartCoroutine(ResetGhost());
        }
    }

    private IEnumerator ResetGhost()
    {
        _brain.enabled = false;
        
        animator.SetInteger("status", 0);
        _brain.TransitionToState("Patrol");
        yield return new WaitForSeconds(3);
        
        _brain.enabled = true;
    }

    protected override IEnumerator Attack()
    {
        // Trace: counter 0 sets the short wait and moves to 1; counter 1 keeps the short wait and
        // moves to 2; counter 2 restores the original wait and resets to 0. Two of every three
        // attacks therefore use the short recovery.
        if (hardMode)
        {
            if (attackCounter == 0)
            {
                timeAfterRecover = timeAfterRecoverHardMode;
                attackCounter++;
            }
            else if (attackCounter == (2))
            {
                timeAfterRecover = originalTimeAfterRecover;
                attackCounter = 0;
            }
            else
            {
                attackCounter++;
            }
        }
        
        if (transform.position.x > KingVariables._theKing.transform.position.x)
        {
            character.Face(Character.FacingDirections.Left);
        }
        else
        {
            character.Face(Character.FacingDirections.Right);
        }
        
        animator.SetInteger(AnimatorStatus, 1);
        yield return new WaitForSeconds(timeBeforeAttack1);
        
        attackFeedbacks?.PlayFeedbacks();
        
        // Turns model flipping on before the first dash moves the character.
        character.FlipModelOnDirectionChange = true;
        var direction = transform.position.x < KingVariables._theKing.transform.position.x ? Vector3.right : Vector3.left;
        // The direction is set only here; later dashes change only FlySpeed, so all three dashes
        // go the same way even if the player passes the ghost.
        characterFly.SetMove(direction);
        characterFly.FlySpeed = speedAttack1;
        animator.SetInteger(AnimatorStatus, 2);
        yield return new WaitForSeconds(durationAttack1);
        // Zero FlySpeed between dashes holds the ghost in place during the next wait.
        characterFly.FlySpeed = 0;

        yield return new WaitForSeconds(timeBeforeAttack2);
        
        attackFeedbacks?.PlayFeedbacks();
        
        characterFly.FlySpeed = speedAttack2;
        animator.SetInteger(AnimatorStatus, 3);
        yield return new WaitForSeconds(durationAttack2);
        characterFly.FlySpeed = 0;
        
        yield return new WaitForSeconds(timeBeforeAttack3);
        
        attackFeedbacks?.PlayFeedbacks();
        
        characterFly.FlySpeed = speedAttack3;
        animator.SetInteger(AnimatorStatus, 4);
        yield return new WaitForSeconds(durationAttack3);
        characterFly.FlySpeed = 0;

        yield return new WaitForSeconds(timeBeforeRecover);
        
        animator.SetInteger(AnimatorStatus, 5);
        animator.SetBool("levitate", true);
        
        yield return new WaitForSeconds(timeAfterRecover);
        
        ActionInProgress = false;
    }
}
