/*
 * Runs a laser sweep attack while the AI state is active. After timeBetweenAttacks the laser
 * appears at 80 or -80 degrees, chosen at random, and rotates at rotationSpeed degrees per second
 * toward the opposite side. It is then hidden, and another wait follows. _onCycle keeps a
 * re-entered state from starting a second loop.
 */
using System.Collections;
using MoreMountains.Tools;
using UnityEngine;

public class SpatialTitanCowLaserController : AIAction
{
    [SerializeField] private float timeBetweenAttacks;
    [SerializeField] private float rotationSpeed;

    [SerializeField] private Transform laser;

    private bool _onCycle;
    private bool _onState;
    public override void OnEnterState()
    {
        _onState = true;
        if (!_onCycle)
        {
            StartCoroutine(Attack());
        }
    }

    public override void OnExitState()
    {
        _onState = false;
    }

    public override void PerformAction()
    {
    }
    
    private IEnumerator Attack()
    {
        _onCycle = true;
        yield return new WaitForSeconds(timeBetweenAttacks);
        IEnumerator LaserAttack()
        {
            Quaternion fromRotation;
            Quaternion toRotation;
            if (Random.Range(-1f, 1f) > 0)
            {
                fromRotation = Quaternion.AngleAxis(80, Vector3.forward);
                toRotation = Quaternion.AngleAxis(-80, Vector3.forward);
            }
            else
            {
                fromRotation = Quaternion.AngleAxis(-80, Vector3.forward);
                toRotation = Quaternion.AngleAxis(80, Vector3.forward);
            }

            laser.rotation = fromRotation;
            laser.gameObject.SetActive(true);
            // The sweep stops within 10 degrees of its end, so 150 of the 160 degrees are covered;
            // at rotationSpeed 60 that takes 2.5 s.
            while (Quaternion.Angle(laser.rotation, toRotation) > 10)
            {
                laser.rotation = Quaternion.RotateTowards(laser.rotation, toRotation, rotationSpeed * Time.deltaTime);
                yield return null;
            }
            laser.gameObject.SetActive(false);
            yield return new WaitForSeconds(timeBetweenAttacks);
        }

        // _onState is checked only between sweeps, so leaving the state still finishes the current
        // sweep and its wait.
        while (_onState)
        {
            yield return LaserAttack();
        }

        _onCycle = false;
    }
}
