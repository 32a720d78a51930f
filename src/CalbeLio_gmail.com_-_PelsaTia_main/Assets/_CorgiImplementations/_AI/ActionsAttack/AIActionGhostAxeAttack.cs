/*
 * A ghost enemy attack that winds up and then flies sideways toward the player
 * (KingVariables._theKing) until it has covered distance or touches a wall. It then branches on
 * whether it hit a wall. A wall hit plays the impact, stuck and recover animator steps (status 3,
 * 4, then 5) with their feedbacks and waits timeAfterReleaseImpact. A miss plays the no-impact
 * feedback and status 5, returns to 0 and waits timeUntilNextTP. Dying stops all four feedback
 * sets, and so does the reset when the player is totally dead.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using static MoreMountains.CorgiEngine.CharacterStates;
using MoreMountains.Feedbacks;
using UnityEngine;

public class AIActionGhostAxeAttack : AIActionAttackBase
{
    [SerializeField]
    [Min(0)]
    private float distance;
    [SerializeField]
    [Min(0)]
    private float speed;
    [SerializeField]
    private float timePreAttackAnimation;
    
    [SerializeField]
    private float timeAfterReleaseImpact;
    [SerializeField]
    private float timeBlocked;
    [SerializeField]
    private float timeBeforeMovement;
    [SerializeField]
    private float timeUntilNextTP;
    [SerializeField]
    private MMFeedbacks attackFeedbacks;
    
    [SerializeField]
    private MMFeedbacks noImpactFeedbacks;
    [SerializeField]
    private MMFeedbacks impactFeedbacks;
    [SerializeField]
    private MMFeedbacks recoverFeedbacks;

    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    protected override void Start()
    {
        base.Start();

        GetComponent<Health>().OnDeath += OnDeath;
    }

    private void Update()
    {
        // Runs each frame while the player character is dead with TotalDie set, and starts a reset
        // coroutine on each such frame.
        if (CharacterConditions.Dead == KingVariables._Character.ConditionState.CurrentState && KingVariables._Character.TotalDie)
        {
            StartCoroutine(ResetGhost());
        }
    }

    private IEnumerator ResetGhost()
    {
        OnDeath();
        
        // The brain is switched off before the forced Patrol transition and turned back on only
        // after three seconds, so its own update does not run in between.
        _brain.enabled = false;
        
        animator.SetInteger("status", 0);
        _brain.TransitionToState("Patrol");
        yield return new WaitForSeconds(3);
        
        _brain.enabled = true;
    }

    protected override IEnumerator Attack()
    {
        animator.SetInteger(AnimatorStatus, 1);
        attackFeedbacks?.Initialization();
        attackFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(timePreAttackAnimation);

        animator.SetInteger(AnimatorStatus, 2);

        yield return new WaitForSeconds(timeBeforeMovement);
        
        var initX = transform.position.x;
        // The direction is fixed once at dash start, so if the player crosses over mid-flight the
        // ghost keeps going the same way.
        var direction = transform.position.x < KingVariables._theKing.transform.position.x ? Vector3.right : Vector3.left;
        
        characterFly.SetMove(direction);
        
        characterFly.FlySpeed = speed;
        // Flies while the horizontal distance from initX is under distance and the side being
        // moved toward is not colliding; e.g. with distance 6 and a wall 4 units away, the dash
        // stops at the wall.
        yield return new WaitWhile(() => Mathf.Abs(initX - transform.position.x) < distance && ((direction.x < 0 && !corgiController.State.IsCollidingLeft) || (direction.x > 0 && !corgiController.State.IsCollidingRight)));
        characterFly.FlySpeed = 0;
        
        attackFeedbacks?.StopFeedbacks();
        // A collision on either side counts as an impact, not only one on the dash side.
        if (corgiController.State.IsCollidingLeft || corgiController.State.IsCollidingRight)
        {
            animator.SetInteger(AnimatorStatus, 3);
            impactFeedbacks?.Initialization();
            impactFeedbacks?.PlayFeedbacks();
            
            // Waits for the length of the animator state now playing on layer 0 rather than for a
            // serialized time.
            yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
            animator.SetInteger(AnimatorStatus, 4);
            
            yield return new WaitForSeconds(timeBlocked);
            animator.SetInteger(AnimatorStatus, 5);

            recoverFeedbacks?.Initialization();
            recoverFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
            
            yield return new WaitForSeconds(timeAfterReleaseImpact);
        }
        else
        {
            noImpactFeedbacks?.Initialization();
            noImpactFeedbacks?.PlayFeedbacks();
            
            animator.SetInteger(AnimatorStatus, 5);
            yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
            animator.SetInteger(AnimatorStatus, 0);
            
            yield return new WaitForSeconds(timeUntilNextTP);
        }
        
        ActionInProgress = false;
    }

    private void OnDeath()
    {
        attackFeedbacks?.StopFeedbacks();
        noImpactFeedbacks?.StopFeedbacks();
        impactFeedbacks?.StopFeedbacks();
        recoverFeedbacks?.StopFeedbacks();
    }
}
