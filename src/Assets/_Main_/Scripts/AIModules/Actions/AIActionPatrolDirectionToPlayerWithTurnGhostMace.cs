/*
 * On entering the state, runs a coroutine that records which side the king is on. If the character
 * faces away, the coroutine zeroes its horizontal speed, waits on an animator status change and
 * then turns the ghost-mace patrol. The action counts as finished only when the coroutine clears
 * ActionInProgress.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class AIActionPatrolDirectionToPlayerWithTurnGhostMace : AIActionBrarolio
{
    private Animator _animator;

    public float turnAnimationTime;

    /// <summary>
    /// Set on every entry, even when no turn is needed.
    /// </summary>
    public bool ToRight
    {
        get; private set;
    }

    protected override void Awake()
    {
        base.Awake();
        _patrolGhostMace = GetComponent<AIActionPatrolGhostMace>();
    }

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
        if (transform.position.x < KingVariables._theKing.transform.position.x)
        {
            ToRight = true;
            
            if (!character.IsFacingRight)
            {
                // Speed is zeroed before the wait so the body holds still while the turn animation
                // plays.
                characterHorizontalMovement.MovementSpeed = 0;
                yield return AnimatorUtilities.SetIntAndWait(_animator, 0, "status", 2);
                
                _patrolGhostMace.GoRight();
            }
        }
        else
        {
            ToRight = false;

            if (character.IsFacingRight)
            {
                characterHorizontalMovement.MovementSpeed = 0;
                yield return AnimatorUtilities.SetIntAndWait(_animator, 0, "status",2);
                
                _patrolGhostMace.GoLeft();
            }
        }

        ActionInProgress = false;
    }

    private AIActionPatrolGhostMace _patrolGhostMace;
}
