/*
 * Holds the patrol, aim and shot settings, projectile prefabs and feedbacks for a shooting enemy,
 * and wires its death and revive handling. The health events are hooked in Awake. On death,
 * coroutines stop, the step, aim and shot feedbacks stop and the animator freezes. Revive only
 * turns the animator back on.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;

public class TrabucoController : IController
{
    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    [Header("Patrol Settings")]
    [SerializeField] private float patrolSpeed;

    [Header("Aim Settings")] 
    [SerializeField] private float aimSpeed;
    [SerializeField] private float minAngle;
    [SerializeField] private float maxAngle;
    [SerializeField] private float aimDuration;
    
    [Header("Shoot Settings")] 
    [SerializeField] private float minDistance;
    [SerializeField] private float timeBetweenShoots;
    [SerializeField] private Transform projectilePosition;
    [SerializeField] private bool parabolic;
    
    [Header("References")]
    [SerializeField] private SlingshotShooterParabolicProjectile projectileParabolicPrefab;
    [SerializeField] private SlingshotShooterProjectile projectilePrefab;

    [Header("Feedbacks")] 
    [SerializeField] private MMFeedbacks stepsFeedbacks;
    [SerializeField] private MMFeedbacks aimFeedbacks;
    [SerializeField] private MMFeedbacks shotFeedbacks;
    
    private Animator _animator;

    protected override void Awake()
    {
        base.Awake();
        _animator = GetComponent<Animator>();
        // Hooked in Awake, before any Start runs.
        health.OnDeath += OnDeath;
        health.OnRevive += OnRevive;
    }
    
    private void OnDisable()
    {
        // Unity halts coroutines when the GameObject is deactivated but not when only this
        // component is disabled; this call covers both cases.
        StopAllCoroutines();
    }

    // ReSharper disable Unity.PerformanceAnalysis
    IEnumerator Patrol()
    {
        yield return null;
    }

    // ReSharper disable Unity.PerformanceAnalysis
    IEnumerator Aim()
    {
        yield return null;
    }

    // ReSharper disable Unity.PerformanceAnalysis
    IEnumerator Shoot()
    {
        yield return null;
    }
    
    private void OnDeath()
    {
        StopAllCoroutines();
        stepsFeedbacks?.StopFeedbacks();
        aimFeedbacks?.StopFeedbacks();
        shotFeedbacks?.StopFeedbacks();
        // Freezes the animator pose on death; OnRevive turns it back on.
        _animator.enabled = false;
    }

    private void OnRevive()
    {
        _animator.enabled = true;
    }
}
