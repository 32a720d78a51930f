/*
 * A samurai ghost strike. It sets animator status 2, fires the attack trigger and clears levitate.
 * It then spawns attackPrefab at attackSpawnPoint, rotated toward the brain's target, and destroys
 * it after 1.5 seconds. If a soul container was found, the spawned effect gets an extension linked
 * to it. It waits duration and then clears ActionInProgress.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;

public class AIActionGhostSamuraiAttack : AIActionAttackBase
{
    [SerializeField]
    private float duration;
    
    [Header("References")]
    [SerializeField]
    private Transform attackSpawnPoint;
    [SerializeField]
    private GameObject attackPrefab;
    
    [Header("Feedbacks")]
    [SerializeField]
    private MMFeedbacks alertAttackFeedbacks;
    
    private Coroutine _attackCoroutine;
    
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorAttack = Animator.StringToHash("attack");
    private static readonly int AnimatorLevitate = Animator.StringToHash("levitate");
    
    private CharacterSoulContainer _characterSoulContainer;
    
    protected override void Awake()
    {
        base.Awake();
        
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        if (_characterSoulContainer == null)
        {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }
    }

    protected override IEnumerator Attack()
    {
        animator.SetInteger(AnimatorStatus, 2);
        animator.SetTrigger(AnimatorAttack);
      
       animator.SetBool(AnimatorLevitate, false);
        
        var vReferenceToPlayer = (Vector2) (_brain.Target.position - attackSpawnPoint.position);
        // The signed angle from the right axis to the target vector becomes the z rotation; e.g. a
        // target straight above gives 90 degrees and one straight below gives -90.
        var rotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, vReferenceToPlayer), Vector3.forward);

        alertAttackFeedbacks?.Initialization();
        alertAttackFeedbacks?.PlayFeedbacks();
        
        var fx = Instantiate(attackPrefab, attackSpawnPoint.position, rotation);
        if (_characterSoulContainer != null)
        {
            var soulExtension = fx.gameObject.AddComponent<CharacterSoulContainerExtension>();
            soulExtension.SoulContainer = _characterSoulContainer;
        }
        // The effect is removed 1.5 seconds after spawning, whatever duration is set to.
        Destroy(fx, 1.5f);
        
        yield return new WaitForSeconds(duration);
        
        ActionInProgress = false;
    }
}
