/*
 * Each state entry throws one coal: it sets status 7, waits until the hand moment and spawns the
 * coal prefab with an angled impulse. The coal is linked to the character's soul container when
 * one exists, then the coroutine waits again and clears ActionInProgress.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;

public class AIActionCoalThrowLoop : AIActionBrarolio
{
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    
    private bool attacking = false;

    [SerializeField] private float coalInitForce;
    [SerializeField] private float coalInitAngle;
    [SerializeField] private GameObject coalPrefab;
    [SerializeField] private Transform coalSpawnPoint;
    [SerializeField] private float throwCoalTimeToHandMoment;
    [SerializeField] private float throwCoalTimeAfterHandMoment;
    [SerializeField] private MMFeedbacks coalAttackFeedbacks;
    
    private CharacterSoulContainer _characterSoulContainer;

    protected override void Awake()
    {
        base.Awake();
        // Searches children first, including inactive ones, then falls back to parents.
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        if (_characterSoulContainer == null)
        {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }
    }

    public override void OnEnterState()
    {
        base.OnEnterState();
        StartCoroutine(Attack());
    }

    private IEnumerator Attack()
    {
        // Entering the state again while a throw runs starts nothing new.
        if (attacking)
        {
            yield break;
        }
        
        attacking = true;
        
        animator.SetInteger("status", 7);

        coalAttackFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(throwCoalTimeToHandMoment);

        // instanciate coal
        var coal = Instantiate(coalPrefab, coalSpawnPoint.position, Quaternion.identity);
        if (coal.TryGetComponent<Rigidbody2D>(out var rb))
        {
            // Facing left mirrors the angle, so 30 becomes 150 degrees, pointing up and to the
            // left.
            var rot = Quaternion.AngleAxis(character.IsFacingRight ? coalInitAngle : 180 - coalInitAngle, Vector3.forward);
            // Rotating the right vector gives a unit direction, so the impulse magnitude equals
            // coalInitForce.
            rb.AddForce(rot * Vector3.right * coalInitForce, ForceMode2D.Impulse);
        }
        
        if (_characterSoulContainer != null)
        {
            // Gives the spawned coal a reference to the same soul container.
            coal.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;
        }
        
        yield return new WaitForSeconds(throwCoalTimeAfterHandMoment);
        
        attacking = false;
        
        ActionInProgress = false;
    }
}
