/*
 * Drives a ground enemy that patrols at one of two speeds, chosen by its horizontal distance to
 * the King, and runs a timed attack coroutine when that distance drops under 9. Action picks a
 * speed or starts Attack. The _attacking flag is shared by Action, NoAction and Attack; it keeps a
 * running attack from being started twice or having its speed overwritten. Health's OnDeath and
 * OnRevive are hooked in Start: death halts coroutines, movement and animation, and revive
 * restores the patrol state. Update tilts the body each frame from the animator's xSpeed value.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class StretchArmsController : IController
{
    /// <summary>
    /// Speed used beyond 40 units from the King, and after an attack or a revive.
    /// </summary>
    [SerializeField] private float patrolSpeed;
    /// <summary>
    /// Speed used from 9 to 40 units from the King, both ends included.
    /// </summary>
    [SerializeField] private float FastpatrolSpeed;
    [SerializeField] private float attackTime;
    [SerializeField] private float waitTimeAfterAttack;
    [SerializeField] private float timeStillBeforeAttacking;

    [Header("Feedbacks")] 
    [SerializeField] private MMFeedbacks startPatrolFeedbacks;
    [SerializeField] private MMFeedbacks attackFeedbacks;
    [SerializeField] private MMFeedbacks afterattackFeedbacks;

    private Animator _animator;
    private static readonly int Status = Animator.StringToHash("status");
    private static readonly int Levitate = Animator.StringToHash("levitate");
    private static readonly int XSpeed = Animator.StringToHash("xSpeed");
    /// <summary>
    /// OnDeath clears this because StopAllCoroutines would otherwise leave it set and block every
    /// later attack.
    /// </summary>
    private bool _attacking;

    protected override void Awake()
    {
        base.Awake();
        _animator = GetComponent<Animator>();
    }

    protected override void Start()
    {
        base.Start();
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        startPatrolFeedbacks?.PlayFeedbacks();
        _animator.SetBool(Levitate, true);
        health.OnDeath += OnDeath;
        health.OnRevive += OnRevive;
    }

    private void Update()
    {
        base.Update();
        var rot = enemyBody.transform.rotation;
        // Writes straight into the quaternion's z component, scaled from xSpeed: an xSpeed of 10
        // gives z = -0.15.
        rot.z = _animator.GetFloat(XSpeed) * -.015f;
        enemyBody.transform.rotation = rot;
    }

    private void OnDeath()
    {
        // Any attack is cut off midway, so the flag and speed are reset by hand below.
        StopAllCoroutines();
        _animator.enabled = false;
        characterHorizontalMovement.MovementSpeed = 0;
        _attacking = false;
        startPatrolFeedbacks?.StopFeedbacks();
        attackFeedbacks?.StopFeedbacks();
        afterattackFeedbacks?.StopFeedbacks();
    }

    private void OnRevive()
    {
        _animator.SetInteger(Status, 0);
        _animator.enabled = true;
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        startPatrolFeedbacks?.PlayFeedbacks();
    }
    
    public override void Action()
    {
        if (_attacking) return;
        // Example: enemy at x 5 and King at x 12 gives 7, so it attacks; 25 apart gives the fast
        // speed; 45 apart gives patrolSpeed.
        if (Mathf.Abs(transform.position.x - KingVariables._theKing.transform.position.x) < 9f)
        {
            StartCoroutine(Attack());
        }
        else if (Mathf.Abs(transform.position.x - KingVariables._theKing.transform.position.x) > 40)
        {
            characterHorizontalMovement.MovementSpeed = patrolSpeed;
        }
        else
        {
            characterHorizontalMovement.MovementSpeed = FastpatrolSpeed;
        }
    }

    public override void NoAction()
    {
        base.NoAction();
        if (_attacking) return;
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
    }
    
    public override void OnControllerEnter()
    {
        FindPlayer();
    }

    IEnumerator Attack()
    {
        // The coroutine repeats the guard, so a second start exits at once.
        if (_attacking) yield break;
        _attacking = true;
        characterHorizontalMovement.MovementSpeed = 0;
        // Faces the King once at the start; nothing re-aims during the attack.
        FindPlayer();
        yield return new WaitForSeconds(timeStillBeforeAttacking);
        characterHorizontalMovement.MovementSpeed = 0;
        _animator.SetBool(Levitate, false);
        // Sets the same parameter as the hashed Status field, by name.
        _animator.SetInteger("status", 1);
        attackFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(attackTime);
        attackFeedbacks?.StopFeedbacks();
        afterattackFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(waitTimeAfterAttack);
        afterattackFeedbacks?.StopFeedbacks();
        _animator.SetInteger("status", 0);
        _animator.SetBool(Levitate, true);
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        _attacking = false;
    }

    private void FindPlayer()
    {
        // Drives both the movement input and the patrol action to the same side; equal x goes
        // right.
        if (transform.position.x > KingVariables._theKing.transform.position.x)
        {
            characterHorizontalMovement.SetHorizontalMove(-1);
            aiActionPatrol.GoLeft();
        }
        else
        {
            characterHorizontalMovement.SetHorizontalMove(1);
            aiActionPatrol.GoRight();
        }
    }
}
