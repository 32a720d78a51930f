/*
 * Drives a flying enemy that switches between patrol and attack phases based on _playerIsNear.
 * OnControllerEnter sets that flag, and NoAction clears it when no attack runs. While the player
 * is near and no cooldown runs, Update starts Attack every frame; while he is away and no attack
 * runs, it starts StopAttack. Each coroutine exits at once if its own flag is already set, so only
 * one of each runs at a time. Palace enemies play a Death animation and hand off to autoRespawn on
 * death; the others just freeze their animator.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class TowerEnemyController : IController
{
    [SerializeField] private float patrolSpeed;
    [SerializeField] private float attackSpeed;
    [SerializeField] private float waitTimeAfterAttack;
    [SerializeField] private float timeStillBeforeAttacking;
    [SerializeField] private float timeAttacking;
    /// <summary>
    /// Selects the death path in OnDeath and the revive path in OnRevive.
    /// </summary>
    [SerializeField] private bool palaceEnemy;

    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks startPatrolFeedbacks;
    [SerializeField] private MMFeedbacks attackFeedbacks;
    [SerializeField] private MMFeedbacks postAttackFeedbacks;
    [SerializeField] private MMFeedbacks flyFeedbacks;

    private static readonly int Status = Animator.StringToHash("status");
    private static readonly int Levitate = Animator.StringToHash("levitate");
    private static readonly int XSpeed = Animator.StringToHash("xSpeed");
    private static readonly int Death = Animator.StringToHash("Death");
    private Animator _animator;
    private bool _attacking;
    /// <summary>
    /// True while StopAttack runs; it blocks new attacks during the cooldown.
    /// </summary>
    private bool _stopAttacking;
    private bool _playerIsNear;

    protected override void Awake()
    {
        base.Awake();
        _animator = GetComponent<Animator>();
    }

    protected override void Start()
    {
        base.Start();
        characterFly.FlySpeed = patrolSpeed;
        startPatrolFeedbacks?.PlayFeedbacks();
        _animator.SetBool(Levitate, true);
        health.OnDeath += OnDeath;
        health.OnRevive += OnRevive;
    }

    private void OnDeath()
    {
        StopAllCoroutines();
        startPatrolFeedbacks?.StopFeedbacks();
        attackFeedbacks?.StopFeedbacks();
        characterFly.FlySpeed = 0;
        _attacking = false;
        // Attack may have left it on, and StopAllCoroutines cancels the StopAttack that would
        // clear it.
        health.Invulnerable = false;
        if (palaceEnemy)
        {
            StartCoroutine(DelayedDeath());
        }
        else
        {
            _animator.enabled = false;
        }
    }

    private IEnumerator DelayedDeath()
    {
        characterAnimator.SetBool(Death, true);
        // Two frames pass between raising the Death parameter and calling autoRespawn.Kill.
        yield return null;
        yield return null;
        autoRespawn.Kill();
    }

    private void OnRevive()
    {
        if (palaceEnemy)
        {
            _animator.SetBool(Death, false);
        }
        else
        {
            _animator.enabled = true;
        }
        _animator.SetInteger(Status, 0);
        characterFly.FlySpeed = patrolSpeed;
        // StopAllCoroutines on death can leave this set, which would block every attack after
        // revive.
        _stopAttacking = false;
        _stopAttacking = false;
        startPatrolFeedbacks?.PlayFeedbacks();
        _animator.SetBool(Levitate, true);
    }

    protected override void Update()
    {
        base.Update();
        if (_playerIsNear && !_stopAttacking)
            StartCoroutine(Attack());
        if (!_playerIsNear && !_attacking)
            StartCoroutine(StopAttack());
    }

    public override void OnControllerEnter()
    {
        _playerIsNear = true;
    }

    public override void NoAction()
    {
        // During an attack the flag stays true, so the attack is not cut off by StopAttack; the
        // next NoAction after it finishes clears the flag.
        if (_playerIsNear && !_attacking)
        {
            _playerIsNear = false;
        }
    }

    IEnumerator Attack()
    {
        if (_attacking) yield break;
        _attacking = true;

        characterFly.FlySpeed = attackSpeed;
        yield return new WaitForSeconds(timeStillBeforeAttacking);
        // Invulnerable from here until 0.25 s into StopAttack.
        health.Invulnerable = true;
        _animator.SetInteger(Status, 1);

        startPatrolFeedbacks?.StopFeedbacks();
        postAttackFeedbacks?.StopFeedbacks();

        // Not restarted while already playing.
        if (attackFeedbacks != null && !attackFeedbacks.IsPlaying && Health.IsAlive)
        {
            attackFeedbacks?.PlayFeedbacks();
        }

        yield return new WaitForSeconds(timeAttacking);

        // If the player is still near, Update starts the next Attack at once, so attacks repeat
        // every timeStillBeforeAttacking + timeAttacking seconds, e.g. 0.5 + 1 = 1.5 s.
        _attacking = false;
    }

    IEnumerator StopAttack()
    {
        if (_stopAttacking) yield break;
        _stopAttacking = true;

        // Post-attack feedbacks play only if the attack feedbacks were running, so a StopAttack
        // during plain patrol stays silent.
        if (attackFeedbacks && attackFeedbacks.IsPlaying && postAttackFeedbacks && !postAttackFeedbacks.IsPlaying)
        {
            postAttackFeedbacks?.PlayFeedbacks();
        }
        
        attackFeedbacks?.StopFeedbacks();
        _animator.SetInteger(Status, 0);

        yield return new WaitForSeconds(0.25f);

        health.Invulnerable = false;

        yield return new WaitForSeconds(waitTimeAfterAttack);

        characterFly.FlySpeed = patrolSpeed;
        startPatrolFeedbacks?.PlayFeedbacks();
        _stopAttacking = false;
    }

    void FindPlayer()
    {
        // Normalised so both move inputs stay within -1 to 1.
        Vector3 direction = (KingVariables._theKing.transform.position - transform.position).normalized;
        
        characterFly.SetHorizontalMove(direction.x);
        characterFly.SetVerticalMove(direction.y);
    }

    private void playFlyFB()
    {
        flyFeedbacks?.PlayFeedbacks();
    }
}
