/*
 * Runs an enemy that patrols and, when Action is called while it is free, starts a jumping attack.
 * The attack first walks until the king is within searchMinDistance or searchMaxDuration runs out.
 * Then it makes attackMaxJumps jumps, each with a load, a stretch trigger, an applied force, a
 * wait for landing and a land trigger. _working stays true through the attack's cooldown, so
 * Action starts nothing new until then. Death stops all coroutines and calls autoRespawn.Kill
 * after 1.8 s.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class RollingInsectEnemyController : IController
{
    [SerializeField] [BoxGroup("Patrol")] [Header("Settings")]
    private float patrolSpeed;

    [SerializeField] [BoxGroup("Patrol")] [Header("Feedbacks")]
    private MMFeedbacks patrolFeedbacks;

    [SerializeField] [BoxGroup("Search")] [Header("Settings")]
    private float searchWalkSpeed;
    [SerializeField] [BoxGroup("Search")]
    private float searchMaxDuration;
    [SerializeField] [BoxGroup("Search")]
    private float searchMinDistance;
    [SerializeField] [BoxGroup("Search")] [Header("Feedbacks")]
    private MMFeedbacks searchFeedbacks;
    
    [SerializeField] [BoxGroup("Attack")] [Header("Settings")]
    private float loadAttackDuration;
    [SerializeField] [BoxGroup("Attack")]
    private int attackMaxJumps;
    [SerializeField] [BoxGroup("Attack")]
    private Vector2 attackJumpForce;
    [SerializeField] [BoxGroup("Attack")]
    private float betweenJumpsWaitTime;
    [SerializeField] [BoxGroup("Attack")]
    private float attackCooldown;
    [SerializeField] [BoxGroup("Attack")] [Header("Feedbacks")]
    private MMFeedbacks attackFeedbacks;
    [SerializeField] [BoxGroup("Attack")]
    private MMFeedbacks landFeedbacks;

    [SerializeField] [BoxGroup("Attack")] [Header("Rebound Parameters")]
    private Transform deformPivot;
    [SerializeField] [BoxGroup("Attack")]
    private AnimationCurve deformCurve = new AnimationCurve(
        new Keyframe(-1, 0.5f),
        new Keyframe(1, 1.5f));
    [SerializeField] [BoxGroup("Attack")]
    private float deformSpeedMultiplier = 0.5f;
    
    private static readonly int AnimatorStatus = Animator.StringToHash("Status");
    private static readonly int AnimatorLand = Animator.StringToHash("Land");
    private static readonly int AnimatorStretch = Animator.StringToHash("Stretch");
    
    /// <summary>
    /// True while searching and during each jump's load. While it is set, Action keeps calling
    /// LookAtPlayer, so the enemy faces the king.
    /// </summary>
    private bool _canTurn;
    private bool _working;
    
    protected IEnumerator Start()
    {
        base.Start();
        yield return null;
        
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        characterAnimator.SetInteger(AnimatorStatus, 0);
        patrolFeedbacks.Play(true);
    }

    public override void Action()
    {
        base.Action();
        if (_canTurn) LookAtPlayer();
        // Attack holds _working until its cooldown ends, so this starts at most one attack at a
        // time.
        if (_working || !health.IsAlive) return;
        StartCoroutine(Attack());
    }

    public override void NoAction()
    {
        base.NoAction();
        if (_working) return;
        
        character.FlipModelOnDirectionChange = true;
    }

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
        
        StopAllCoroutines();
        
        // A stopped Attack would leave _working true and block Action after a revive.
        _working = false;
        _canTurn = false;
        
        characterHorizontalMovement.MovementSpeed = 0;
        corgiController.GravityActive(false);
        corgiController.SetForce(Vector2.zero);
        characterAnimator.SetInteger(AnimatorStatus, -1);
        
        patrolFeedbacks.Stop();
        searchFeedbacks.Stop();
        attackFeedbacks.Stop();
        
        StartCoroutine(DelayedDeath());
    }
    
    private IEnumerator DelayedDeath()
    {
        yield return null;
        corgiController.GravityActive(false);
        corgiController.SetForce(Vector2.zero);
        characterHorizontalMovement.MovementSpeed = 0;
        yield return new WaitForSeconds(1.8f);
        autoRespawn.Kill();
    }
    
    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        corgiController.GravityActive(true);
        
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        // Attack turns this off during the jumps, so a death mid-attack would leave it off.
        characterHorizontalMovement.AbilityPermitted = true;
        
        characterAnimator.SetInteger(AnimatorStatus, 0);
        patrolFeedbacks.Play(true);
    }

    public override void LookAtPlayer()
    {
        base.LookAtPlayer();
        characterHorizontalMovement.SetHorizontalMove(character.IsFacingRight ? 1 : -1);
    }

    private IEnumerator Attack()
    {
        _working = true;

        _canTurn = true;
        character.FlipModelOnDirectionChange = false;
        
        characterHorizontalMovement.MovementSpeed = searchWalkSpeed;
        patrolFeedbacks.Stop(true);
        searchFeedbacks.Play(true);

        yield return null;
        // The search ends early once the distance to the king is at or under searchMinDistance.
        // The timer grows by frame deltas.
        for (var timer = 0f; timer < searchMaxDuration; timer += Time.deltaTime)
        {
            if (Vector2.Distance(transform.position, KingVariables._theKing.transform.position) <= searchMinDistance)
                break;
            
            yield return null;
        }
        
        characterHorizontalMovement.MovementSpeed = 0;
        // Horizontal movement is disabled so only the jump forces move the enemy.
        characterHorizontalMovement.AbilityPermitted = false;
        searchFeedbacks.Stop(true);

        // No jumps are made if attackMaxJumps is 0 or less; the enemy goes straight to recovery.
        for (int i = 0; i < attackMaxJumps; i++)
        {
            _canTurn = true;
            characterAnimator.SetInteger(AnimatorStatus, 1);
        
            // The load is at least 0.167 s. A loadAttackDuration of 0.1 still waits 0.167 s.
            yield return new WaitForSeconds(Mathf.Max(0.167f, loadAttackDuration));
        
            // Facing is locked before the stretch, so the force below uses the final direction.
            _canTurn = false;
            characterAnimator.SetTrigger(AnimatorStretch);
            
            yield return new WaitForSeconds(0.25f);
            // Facing right uses attackJumpForce as set; facing left uses its Mirror(90) result.
            corgiController.SetForce(character.IsFacingRight ? attackJumpForce : attackJumpForce.Mirror(90));
            attackFeedbacks.Play(true);

            // Grounding is first checked only after a frame has passed since the force was
            // applied.
            yield return null;
            yield return new WaitUntil(() => corgiController.State.IsGrounded);

            // Clears the leftover force on landing, so the next jump starts from rest.
            corgiController.SetForce(Vector2.zero);
            
            characterAnimator.SetInteger(AnimatorStatus, 0);
            characterAnimator.SetTrigger(AnimatorLand);
            landFeedbacks.Play(true);
        
            yield return new WaitForSeconds(betweenJumpsWaitTime);
        }
        
        yield return new WaitForSeconds(0.25f);
        character.FlipModelOnDirectionChange = true;
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        characterHorizontalMovement.AbilityPermitted = true;
        if (character.IsFacingRight) aiActionPatrol.GoRight();
        else aiActionPatrol.GoLeft();
        
        // The cooldown runs before _working is cleared, so it also blocks new attacks.
        yield return new WaitForSeconds(attackCooldown);
        _working = false;
    }
}
