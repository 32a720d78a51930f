/*
 * A ghost mace attack tied to state entry and exit. It faces the way the sibling patrol action
 * reports through ToRight, plays attackFeedbacks with animator status 1, and after waitAfterAttack
 * spawns a wave missile pointed the way it faces. If a soul container was found, the missile gets
 * a CharacterSoulContainerExtension linked to it. After both recover waits the animator returns to
 * status 0. Dying stops the feedbacks and the coroutine, while exiting the state stops only the
 * coroutine.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class AIActionGhostMaceAttack : AIActionBrarolio
{
    [SerializeField]
    private float waitBeforeAttack;
    [SerializeField]
    private float waitAfterAttack;
    
    [SerializeField]
    private float waitBeforeRecover;
    [SerializeField]
    private float waitAfterRecover;
    
    [Header("References")]
    [SerializeField]
    private Transform waveSpawnPoint;
    [SerializeField]
    private MissileController wavePrefab;
    
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    
    private AIActionPatrolGhostMace _patrolGhostMace;
    private AIActionPatrolDirectionToPlayerWithTurnGhostMace _patrolDirectionGhostMace;
    
    private CharacterSoulContainer _characterSoulContainer;
    
    private Coroutine _attackCoroutine;
    
    [SerializeField] private MMFeedbacks attackFeedbacks;

    protected override void Awake()
    {
        base.Awake();

        _patrolGhostMace = GetComponent<AIActionPatrolGhostMace>();
        _patrolDirectionGhostMace = GetComponent<AIActionPatrolDirectionToPlayerWithTurnGhostMace>();
        
        // Searches children first, inactive ones included, then the parents. The field can stay
        // null, and the attack then skips the soul link.
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        if (_characterSoulContainer == null)
        {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }
    }

    protected override void Start()
    {
        base.Start();
        health.OnDeath += OnDeath;
    }

    private void OnDeath()
    {
        attackFeedbacks?.StopFeedbacks();
        
        if (_attackCoroutine != null)
        {
            StopCoroutine(_attackCoroutine);
            _attackCoroutine = null;
        }
    }

    public override void OnEnterState()
    {
        base.OnEnterState();

        _attackCoroutine = StartCoroutine(Attack());
    }

    public override void OnExitState()
    {
        base.OnExitState();

        if (_attackCoroutine != null)
        {
            StopCoroutine(_attackCoroutine);
            _attackCoroutine = null;
        }
    }
    
    private IEnumerator Attack()
    {
        // Requires the AIActionPatrolDirectionToPlayerWithTurnGhostMace fetched in Awake to be on
        // the same object.
        if (_patrolDirectionGhostMace.ToRight)
        {
            character.Face(Character.FacingDirections.Right);
        }
        else
        {
            character.Face(Character.FacingDirections.Left);
        }
        
        attackFeedbacks?.Initialization();
        attackFeedbacks?.PlayFeedbacks();
        
        animator.SetInteger(AnimatorStatus, 1);
        
        yield return new WaitForSeconds(waitAfterAttack);

        var rotation = character.IsFacingRight ? Quaternion.identity : Quaternion.AngleAxis(180, Vector3.forward);
        var missile = Instantiate(wavePrefab, waveSpawnPoint.position, rotation);

        // When facing left the whole missile is rotated 180 degrees, so the first child capsule
        // collider is set back to identity rotation to undo that flip for it alone.
        if (missile.GetComponentInChildren<CapsuleCollider2D>() != null && !character.IsFacingRight)
        {
            missile.GetComponentInChildren<CapsuleCollider2D>().transform.rotation = Quaternion.identity;
        }

        if (_characterSoulContainer != null)
        {
            var soulExtension = missile.gameObject.AddComponent<CharacterSoulContainerExtension>();
            soulExtension.SoulContainer = _characterSoulContainer;
        }
        
        yield return new WaitForSeconds(waitBeforeRecover);
        yield return new WaitForSeconds(waitAfterRecover);
        
        animator.SetInteger(AnimatorStatus, 0);
        
        ActionInProgress = false;
    }
}
