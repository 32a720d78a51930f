/*
 * On entry, if the king is on the side the skeleton faces away from, the skeleton stops its
 * horizontal speed and plays status 4 for turnAnimationTime. In every case the coroutine then sets
 * checkDirection on AIActionPatrolGiantSkeleton and clears ActionInProgress.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class AIActionPatrolDirectionToPlayerWithTurnGiantSkeleton : AIActionBrarolio
{
    private Animator _animator;

    public float turnAnimationTime;

    protected override void Start()
    {
        _animator = GetComponent<Animator>();
    }

    public override void OnEnterState()
    {
        base.OnEnterState();
        StartCoroutine(turnCoroutine());
    }

    private IEnumerator turnCoroutine()
    {
        // Equal x positions match neither branch, so no turn wait happens.
        if (transform.position.x < KingVariables._theKing.transform.position.x && !character.IsFacingRight)
        {
            characterHorizontalMovement.MovementSpeed = 0;
            _animator.SetInteger("status", 4);
            yield return new WaitForSeconds(turnAnimationTime);
        }
        else if (transform.position.x > KingVariables._theKing.transform.position.x && character.IsFacingRight)
        {
            characterHorizontalMovement.MovementSpeed = 0;
            _animator.SetInteger("status", 4);
            yield return new WaitForSeconds(turnAnimationTime);
        }

        // Requires AIActionPatrolGiantSkeleton on the same GameObject.
        GetComponent<AIActionPatrolGiantSkeleton>().checkDirection = true;
        ActionInProgress = false;
    }
}
