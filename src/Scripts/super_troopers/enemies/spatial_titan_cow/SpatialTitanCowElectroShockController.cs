/*
 * Pulses the electroShock object on for 0.2 s every timeBetweenAttacks seconds while the AI state
 * is active, and exposes that window as DamageEnabled. _inCycle keeps a re-entered state from
 * starting a second loop. Leaving the state lets the current wait finish, then the loop ends.
 */
using System.Collections;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Animations;

public class SpatialTitanCowElectroShockController : AIAction
{
    [SerializeField] private float timeBetweenAttacks;
    [SerializeField] private GameObject electroShock;

    private bool _onState;
    private bool _inCycle;

    public bool DamageEnabled => electroShock.activeInHierarchy;
    public override void OnEnterState()
    {
        _onState = true;
        if (!_inCycle)
        {
            StartCoroutine(ElectroShock());
        }
    }

    public override void OnExitState()
    {
        _onState = false;
    }

    public override void PerformAction()
    {
    }

    private IEnumerator ElectroShock()
    {
        _inCycle = true;
        yield return new WaitForSeconds(timeBetweenAttacks);
        while (_onState)
        {
            electroShock.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            electroShock.SetActive(false);
            yield return new WaitForSeconds(timeBetweenAttacks);
        }

        _inCycle = false;
    }
}
