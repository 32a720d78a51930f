/*
 * Makes the flying queen lay an egg each time this state is entered. Attack plays the pre-lay
 * feedback and shows the Attack animation. After 0.75 seconds it spawns the egg prefab, but only
 * if the queen still has health. It then returns to Idle and clears ActionInProgress. Exiting the
 * state stops the coroutine.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class AIActionFlyingQueenDropEgg : AIActionBrarolio
{
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    [SerializeField]
    private GameObject eggPrefab;

    [SerializeField]
    private Transform eggSpawnPoint;

    [SerializeField]
    private MMFeedbacks eggLayFeedbacks;

    [SerializeField]
    private MMFeedbacks preEggLayFeedbacks;

    private Coroutine _attackCoroutine;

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
        preEggLayFeedbacks.PlayFeedbacks();
        animator.SetInteger(AnimatorStatus, (int)BrarolioStatusAISkeleton.Attack);

        yield return new WaitForSeconds(0.75f);

        // If health reached zero during the windup, no egg is spawned and the animator keeps
        // Attack status. ActionInProgress is still cleared below.
        if (health.CurrentHealth > 0)
        {
            eggLayFeedbacks.PlayFeedbacks();
            Instantiate(eggPrefab, eggSpawnPoint.position, Quaternion.identity);

            yield return new WaitForSeconds(0.16f);
            animator.SetInteger(AnimatorStatus, (int)BrarolioStatusAISkeleton.Idle);

            yield return new WaitForSeconds(0.2f);
        }

        ActionInProgress = false;
    }
}
