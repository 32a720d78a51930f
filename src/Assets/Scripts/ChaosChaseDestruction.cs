/*
 * Runs chained chase zones. While the player stays in a zone, Chase waits until the previous zone
 * may stop and the king is in the normal state. It then stops that zone and moves the chaos body
 * in, then triggers the attack and warning line. Zones link backwards through previousZone, so
 * Stop cascades down the chain. On the king's death, Update runs Death once; Death resets the
 * warning line, hides chaos and then resets every zone in the scene.
 */
using System.Collections;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using Unity.Mathematics;
using UnityEngine;

public class ChaosChaseDestruction : MonoBehaviour
{
    [SerializeField] private float timeToWarning;
    [Header("References")] [SerializeField] private ChaosChaseDestruction previousZone;
    /// <summary>
    /// _canStop is false only during the 6.5 s attack window, and the next zone's Chase waits for
    /// it before taking over.
    /// </summary>
    private bool _canStop = true;
    private bool _kingInside;
    private bool _stopped;

    private static readonly int LineAnimatorAppear = Animator.StringToHash("LineAppear");

    private static readonly int
        ChaosAnimatorAppear = Animator.StringToHash("Appear"),
        ChaosAnimatorAttack = Animator.StringToHash("attack"),
        AnimatorReset = Animator.StringToHash("Reset");

    [SerializeField]
    private Animator warningLineAnimator;

    [SerializeField] private Animator chaosAnimator;
    [SerializeField] private Transform chaosBody;

    private void Update()
    {
        // _stopped makes this run only once per death; Reset clears it when Death finishes.
        if(!_stopped && (KingVariables._Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Dead ||
                         KingVariables._Character.TotalDie))
        {
            StopAllCoroutines();
            StartCoroutine(Death());
        }
    }

    private IEnumerator Death()
    {
        _stopped = true;
        yield return null;
        warningLineAnimator.SetTrigger(AnimatorReset);

        // A total death waits 2.3 s before hiding chaos; any other death waits 0.5 s.
        if(KingVariables._Character.TotalDie)
        {
            yield return new WaitForSeconds(2.3f);
        }
        else
        {
            yield return new WaitForSeconds(0.5f);
        }

        chaosAnimator.SetBool(ChaosAnimatorAppear, false);

        yield return new WaitForSeconds(0.5f);
        ResetAll();
    }

    private IEnumerator Chase()
    {
        _kingInside = true;
        _canStop = true;
        var startTime = Time.time;

        yield return new WaitUntil(() =>
            (previousZone == null || previousZone._canStop) &&
            KingVariables._Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Normal &&
            !KingVariables._Character.TotalDie);

        if(previousZone != null)
        {
            previousZone.Stop();
            previousZone.warningLineAnimator.SetTrigger(AnimatorReset);
            chaosAnimator.SetBool(ChaosAnimatorAppear, false);
            yield return new WaitForSeconds(0.1f);
        }

        // The remaining lead time is timeToWarning minus 5, minus the time spent waiting. For
        // example, 12 with 1 s of waiting gives 6 s before the attack.
        var chaosTime = timeToWarning - 5;
        chaosTime -= Time.time - startTime;

        // The start point is interpolated by the remaining time over the range 0 to 10. With 6 s,
        // chaos starts 60% of the way from (273,-306,165) toward (948,-80,650) and tweens back to
        // the first point over those 6 s.
        chaosBody.localPosition = math.remap(0, 10, new Vector3(273, -306, 165), new Vector3(948, -80, 650),
            chaosTime);

        chaosBody.DOLocalMove(new Vector3(273, -306, 165), chaosTime);

        chaosAnimator.SetBool(ChaosAnimatorAppear, true);

        var endTime = Time.time + chaosTime;
        yield return new WaitWhile(() => Time.time < endTime);
        chaosAnimator.SetTrigger(ChaosAnimatorAttack);
        warningLineAnimator.SetTrigger(LineAnimatorAppear);

        _canStop = false;
        endTime = Time.time + 6.5f;

        yield return new WaitWhile(() => Time.time < endTime);
        chaosAnimator.SetBool(ChaosAnimatorAppear, false);
        yield return new WaitForSeconds(0.5f);
        _kingInside = false;
        _canStop = true;
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        // _kingInside blocks a second Chase while one is running; it clears 0.5 s after the attack
        // ends.
        if(!_kingInside && !_stopped && other.CompareTag("Player"))
        {
            StartCoroutine(Chase());
        }
    }

    public void Stop()
    {
        StopAllCoroutines();
        chaosBody.DOKill();
        _canStop = true;
        _stopped = true;

        if(previousZone != null)
        {
            previousZone.Stop();
        }
    }

    private void ResetAll()
    {
        // Resets every instance in the scene, not just this chain, so all zones are re-armed after
        // a death.
        var allZones = FindObjectsOfType<ChaosChaseDestruction>();

        foreach(var zone in allZones)
        {
            zone.Reset();
        }
    }

    public void Reset()
    {
        StopAllCoroutines();
        _stopped = false;
        _kingInside = false;
    }
}
