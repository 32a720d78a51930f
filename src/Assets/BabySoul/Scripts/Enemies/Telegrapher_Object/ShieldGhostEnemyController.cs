/*
 * Runs a shielded enemy whose hits from the king can be ignored depending on which side of a limit
 * point the king stands. Each time DamageOnTouch.onKingHitDamageable is raised, Invulnerable is
 * set from the king's x, the invulnerableLimit x and the facing. When Action is called while it is
 * free, the attack walks toward the king, winds up, then pushes every chain out to attackDistance
 * and back in one yoyo tween. _working is held through the cooldown and the return to patrol.
 */
using System.Collections;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class ShieldGhostEnemyController : IController
{
    /// <summary>
    /// Its x position is the line that decides, together with facing, whether a hit from the king
    /// is blocked.
    /// </summary>
    [SerializeField] [BoxGroup("Shield")] [Header("Settings")]
    private Transform invulnerableLimit;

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
    private float attackDuration;
    [SerializeField] [BoxGroup("Attack")]
    private float attackDistance;
    [SerializeField] [BoxGroup("Attack")]
    private float attackCooldown;
    [SerializeField] [BoxGroup("Attack")] [Header("References")]
    private GameObject chainsParent;
    [SerializeField] [BoxGroup("Attack")]
    private TiledSpriteController[] chains;
    [SerializeField] [BoxGroup("Attack")] [Header("Feedbacks")]
    private MMFeedbacks attackFeedbacks;
    
    private static readonly int AnimatorStatus = Animator.StringToHash("Status");

    private CharacterSoulContainer _characterSoulContainer;
    private bool _canTurn;
    private bool _working;

    protected override void Awake()
    {
        base.Awake();
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        if (_characterSoulContainer == null) _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
    }

    protected IEnumerator Start()
    { 
        base.Start();
        yield return null;
        
        character.FlipModelOnDirectionChange = true;
        
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        // Status 1 is the value Start, revive and the end of an attack set for patrol.
        characterAnimator.SetInteger(AnimatorStatus, 1);
        patrolFeedbacks.Play(true);
        
        // Subscribes to a static event, so OnDestroy must remove the handler.
        DamageOnTouch.onKingHitDamageable += OnHitPreDamage;
    }

    private void OnDestroy()
    {
        DamageOnTouch.onKingHitDamageable -= OnHitPreDamage;
    }

    private void OnHitPreDamage()
    {
        // Facing right with the limit at x 5, a king at x 7 is blocked and a king at x 3 is not.
        // Facing left mirrors this.
        if (character.IsFacingRight)
        {
            health.Invulnerable = KingVariables._theKing.transform.position.x > invulnerableLimit.position.x;
        }
        else
        {
            health.Invulnerable = KingVariables._theKing.transform.position.x < invulnerableLimit.position.x;
        }
    }

    public override void Action()
    {
        base.Action();
        if (_canTurn) LookAtPlayer();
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
        
        _working = false;
        // A stopped Attack would leave these flags set and block Action after a revive.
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
        
        characterAnimator.SetInteger(AnimatorStatus, 1);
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

        // The enemy faces the king only during the search.
        _canTurn = true;
        
        characterHorizontalMovement.MovementSpeed = searchWalkSpeed;
        patrolFeedbacks.Stop(true);
        searchFeedbacks.Play(true);

        yield return null;
        for (var timer = 0f; timer < searchMaxDuration; timer += Time.deltaTime)
        {
            if (Vector2.Distance(transform.position, KingVariables._theKing.transform.position) <= searchMinDistance)
                break;
            
            yield return null;
        }
        
        characterHorizontalMovement.MovementSpeed = 0;
        
        characterAnimator.SetInteger(AnimatorStatus, 2);
        // The model stops flipping and the facing is locked for the wind-up and the chain attack.
        character.FlipModelOnDirectionChange = false;
        _canTurn = false;
        
        // The wind-up is at least 0.666 s.
        yield return new WaitForSeconds(Mathf.Max(0.666f, loadAttackDuration));
        
        searchFeedbacks.Stop(true);
        
        characterAnimator.SetInteger(AnimatorStatus, 3);
        attackFeedbacks.Play(true);
        chainsParent.SetActive(true);
        // Goes from 0 to attackDistance in half of attackDuration, then yoyos back. With a
        // duration of 1 and a distance of 4, it reaches 4 at 0.5 s and 0 at 1 s. Each chain gets
        // the same Distance.
        var attackTween = DOVirtual.Float(0, attackDistance, attackDuration / 2, tweenValue =>
        {
            foreach (var t in chains)
            {
                t.Distance = tweenValue;
            }
        }).SetLoops(2, LoopType.Yoyo);
        yield return attackTween.WaitForCompletion();
        
        attackFeedbacks.Stop(true);
        characterAnimator.SetInteger(AnimatorStatus, 0);
        // The chains are hidden one frame after the status change.
        yield return null;
        chainsParent.SetActive(false);
        
        // _working stays true through the cooldown and the return to patrol, so no attack
        // overlaps.
        yield return new WaitForSeconds(attackCooldown);

        characterAnimator.SetInteger(AnimatorStatus, 1);
        character.FlipModelOnDirectionChange = true;
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        if (character.IsFacingRight) aiActionPatrol.GoRight();
        else aiActionPatrol.GoLeft();
        
        _working = false;
    }
}
