/*
 * A ghost hammer attack driven by state entry. Entering the state starts the Attack coroutine, and
 * exiting the state or dying stops it. The coroutine waits waitBeforeAttack plus waitAfterAttack
 * and spawns one wave missile at waveSpawnPoint, pointed the way the character faces. It then
 * waits both recover times and clears ActionInProgress.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class AIActionGhostHammerAttack : AIActionBrarolio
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
    
    /// <summary>
    /// Handle kept so OnExitState and OnDeath can stop a running attack; it is set to null after
    /// stopping so a second stop is skipped.
    /// </summary>
    private Coroutine _attackCoroutine;
    
    protected override void Start()
    {
        base.Start();
        health.OnDeath += OnDeath;
    }

    private void OnDeath()
    {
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
        yield return new WaitForSeconds(waitBeforeAttack);
        
        yield return new WaitForSeconds(waitAfterAttack);
        
        // Facing left rotates the wave 180 degrees around z, mirroring it to point left.
        var rotation = character.IsFacingRight ? Quaternion.identity : Quaternion.AngleAxis(180, Vector3.forward);
        Instantiate(wavePrefab, waveSpawnPoint.position, rotation);

        yield return new WaitForSeconds(waitBeforeRecover);
        yield return new WaitForSeconds(waitAfterRecover);
        
        ActionInProgress = false;
    }
}
