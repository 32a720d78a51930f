/*
 * Base for attacks that run as one coroutine from Attack. Entering the state starts it; leaving
 * the state, or a death reported by health, stops it and clears the handle.
 */
using System.Collections;
using UnityEngine;

public abstract class AIActionAttackBase : AIActionBrarolio
{
    private Coroutine _attackCoroutine;

    protected override void Start()
    {
        base.Start();
        // Needs a Health component on this object, because health is cached by the base Awake.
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

    protected abstract IEnumerator Attack();
}
