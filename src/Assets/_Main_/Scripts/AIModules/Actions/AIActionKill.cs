/*
 * On entering the state, optionally sets an animator integer, then kills the character's Health
 * after delay seconds.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

[RequireComponent(typeof(Health))]
public class AIActionKill : AIActionBrarolio
{
    [SerializeField] private float delay;
    [SerializeField] private bool mustAnim;
    [SerializeField] private string nameintergerAnim;
    [SerializeField] private int intergerAnim;
    
    public override void OnEnterState()
    {
        base.OnEnterState();
        
        if (mustAnim)
        {
            GetComponent<Animator>().SetInteger(nameintergerAnim,intergerAnim);
        }
        Invoke(nameof(Kill), delay);
    }

    public override void OnExitState()
    {
        base.OnExitState();
        // Cancels the pending Kill, so leaving the state before delay elapses keeps the character
        // alive.
        CancelInvoke();
    }

    private void Kill()
    {
        health.Kill();
    }
}
