/*
 * Aims a barrel at the King and fires missiles at him in a loop for as long as the AI state is
 * active. OnEnterState starts Aim, which shows the laser for aimTime while PerformAction turns the
 * barrel each frame. Aim then hands off to Shoot, which spawns and arms a missile, waits
 * timeBetweenShots, and restarts Aim only if the state is still active. Leaving the state stops an
 * aim in progress, but a shot that has begun always runs to the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;

public class SpatialTitanCowMissileController : AIAction
{
    [Header("Settings")]
    [SerializeField] float aimTime;
    [SerializeField] float timeBetweenShots;

    [SerializeField] float rotationSpeed;
    
    [SerializeField] Transform barrel;
    
    [SerializeField] Transform laser;
    [SerializeField] Transform missileSpawn;

    [SerializeField] MissileController missilePrefab;

    bool _aim;
    bool _shoot;

    bool _onState;

    public override void OnEnterState()
    {
        _onState = true; 
        // While a shot is running, no Aim is started here, so two cycles never overlap; Shoot
        // starts the next Aim itself because _onState is true again.
        if(!_shoot)   
            StartCoroutine(Aim());
    }

    public override void OnExitState()
    {
        _onState = false;
        // Only an aim is interrupted; a running Shoot finishes its waits and then sees _onState
        // false, so it does not start another Aim.
        if(_aim)
        {
            StopAllCoroutines();
            _aim = false;
        }
        laser.gameObject.SetActive(false);
    }

    public override void PerformAction()
    {
        if(_aim)
        {
            Quaternion oldRotation = barrel.transform.rotation;
            Vector3 dir = KingVariables._theKing.transform.position - barrel.transform.position;

            // The target is the signed angle around Z from world up to the King, so the barrel's
            // up axis points at him; a King directly to the right gives -90°.
            Quaternion newRotation = Quaternion.AngleAxis(Vector3.SignedAngle(Vector3.up, dir, Vector3.forward), Vector3.forward);

            // The turn is capped at rotationSpeed degrees per second, so the barrel can lag behind
            // a fast-moving King.
            barrel.transform.rotation = Quaternion.RotateTowards(oldRotation, newRotation, rotationSpeed * Time.deltaTime);
        }
    }   

    IEnumerator Aim()
    {
        _aim = true;
        laser.gameObject.SetActive(true);

        yield return new WaitForSeconds(aimTime);

        _aim = false;
        StartCoroutine(Shoot());
    }

    IEnumerator Shoot()
    {
        _shoot = true;
        laser.gameObject.SetActive(false);

        MissileController missile = Instantiate(missilePrefab, missileSpawn.position, Quaternion.AngleAxis(90, Vector3.forward)); 
        // The missile is spawned with no target and cannot impact; it gets the King as its target
        // and can impact only after 0.3 s.
        missile.CanImpact = false;
        yield return new WaitForSeconds(0.3f);
        missile.Target = KingVariables._theKing.transform;
        missile.CanImpact = true;

        yield return new WaitForSeconds(timeBetweenShots);

        _shoot = false;

        if (_onState)
        {
            StartCoroutine(Aim());
        }
        
        
    }
}
