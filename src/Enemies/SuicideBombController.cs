/*
 * Drives a walking bomb that, once triggered, charges at the King for mechaTime seconds and then
 * blows itself up through health.Kill. A charge starts from Action or when a LightArrow-tagged
 * collider enters its trigger. During the charge the AI brain is switched off and a looping
 * coroutine re-aims at the King every turnTime seconds. Touching a Player-tagged collider, or
 * hitting a wall while charging, also sets off the explosion. _exploded lets KillEnemy act once
 * per life, and OnDeath clears the flags so a revived bomb can charge again.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class SuicideBombController : IController
{
    [Header("Settings")] [SerializeField] private float patrolSpeed;
    [SerializeField] private float attackSpeed;
    /// <summary>
    /// Seconds the charge lasts before the bomb explodes on its own.
    /// </summary>
    [SerializeField] private float mechaTime;
    /// <summary>
    /// Interval between re-aims during a charge.
    /// </summary>
    [SerializeField] private float turnTime = 0.5f;

    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks stepsFeedbacks;
    [SerializeField] private MMFeedbacks attackFeedbacks;

    [Header("References")]
    [SerializeField] private GameObject particlesSparksBomb;

    private static readonly int Status = Animator.StringToHash("status");
    private DamageOnTouch[] _damages;
    private Coroutine _attackCoroutine;
    private bool _exploded;
    private bool _attacking;
    private Animator _animator;

    protected override void Awake()
    {
        base.Awake();
        _animator = GetComponent<Animator>();
        _damages = GetComponentsInChildren<DamageOnTouch>(true);
    }

    protected override void Start()
    {
        base.Start();
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        _animator.SetInteger(Status, 0);
        health.OnDeath += OnDeath;
        health.OnRevive += OnRevive;
    }

    private void OnRevive()
    {
        _animator.enabled = true;
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
    }

    private void OnDeath()
    {
        StopAllCoroutines();
        attackFeedbacks?.StopFeedbacks();
        // Resetting both flags readies a revived bomb to charge and explode again.
        _exploded = false;
        _attacking = false;
        _animator.SetInteger(Status, 0);
        _animator.enabled = false;
    }

    override protected void Update()
    {
        base.Update();
        if (_attacking)
        {
            // A wall on either side during the charge ends it in an explosion.
            if (corgiController.State.IsCollidingLeft || corgiController.State.IsCollidingRight)
            {
                KillEnemy();
            }
        }
    }

    IEnumerator FindPlayerCoroutine()
    {
        // Runs until Attack stops it after mechaTime, or until OnDeath stops every coroutine.
        while (true)
        {
            FindPlayer();
            yield return new WaitForSeconds(turnTime);
        }
    }
    
    public override void Action()
    {
        if (_attacking)
            return;

        _attackCoroutine = StartCoroutine(Attack());
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("LightArrow"))
        {
            // A second arrow during a charge does not restart it.
            if (_attacking)
                return;

            _attackCoroutine = StartCoroutine(Attack());
        }
        else if (other.CompareTag("Player"))
        {
            KillEnemy();
        }
    }
    
    IEnumerator Attack()
    {
        // A dead bomb cannot start a charge, for example when an arrow lands after it exploded.
        if (!health.IsAlive)
        {
            yield break;
        }
        _attacking = true;
        aiBrain.enabled = false;
        // The handle lets Attack stop the re-aiming loop when the charge time ends.
        Coroutine turnCoroutine = StartCoroutine(FindPlayerCoroutine());
        _animator.SetInteger(Status, 1);
        characterHorizontalMovement.MovementSpeed = attackSpeed;
        attackFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(mechaTime);
        characterHorizontalMovement.MovementSpeed = 0;
        StopCoroutine(turnCoroutine);

        // Only a bomb still alive after the charge explodes here.
        if (health.CurrentHealth > 0)
        {
            KillEnemy();
        }

        _attacking = false;
    }

    private void KillEnemy()
    {
        // The wall check in Update, the trigger and Attack can all call this; only the first call
        // per life kills.
        if (_exploded)
        {
            return;
        }
        
        attackFeedbacks?.StopFeedbacks();
        _exploded = true;
        health.Kill();
        // Hides the spark particles object once the bomb has gone off.
        particlesSparksBomb.SetActive(false);
    }

    private void FindPlayer()
    {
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

    private void PlayStepsFeedbacks()
    {
        stepsFeedbacks?.PlayFeedbacks();
    }
}
