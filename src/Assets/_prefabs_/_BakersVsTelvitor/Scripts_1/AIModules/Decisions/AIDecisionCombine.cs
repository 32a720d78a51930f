/*
 * Decides true only when all listed decisions decide true, and forwards state entry and exit to
 * each of them.
 */
using System.Linq;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;

public class AIDecisionCombine : AIDecision
{
    [InfoBox("Este script siver para transicionar de estado cuando TODAS las condiciones se cumplan", EInfoBoxType.Normal)] [SerializeField] [ReorderableList]
    private AIDecision[] decisions;
    
    public override void OnEnterState()
    {
        base.OnEnterState();
        
        foreach (var decision in decisions)
            decision.OnEnterState();
    }
    
    public override void OnExitState()
    {
        base.OnExitState();

        foreach (var decision in decisions)
            decision.OnExitState();
    }

    public override bool Decide()
    {
        // All stops at the first false, so later decisions are not evaluated that frame; an empty
        // array gives true.
        return decisions.All(decision => decision.Decide());
    }
}
