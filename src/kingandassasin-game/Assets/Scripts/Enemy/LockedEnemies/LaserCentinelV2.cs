/*
 * Cycles a laser sentinel through two modes after a prepareTime wait. Patrol mode runs the laser
 * off at patrolModeSpeed for changeModeDuration. Damage mode runs the laser on at damageModeSpeed
 * for damageOnDuration. Both modes work through a cached child Animator and MovingPlatform.
 * DestroyObject ends the cycle.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class LaserCentinelV2 : MonoBehaviour
{
    /// <summary>
    /// Hashed once, so no string lookup happens on each animator call.
    /// </summary>
    private static readonly int AnimatorLaserOn = Animator.StringToHash("laserOn");
    private static readonly int AnimatorDetectorOff = Animator.StringToHash("DetectorOff");
    
    [SerializeField] private float patrolModeSpeed;
    [SerializeField] private float damageModeSpeed;
    [SerializeField] private float damageOnDuration;
    [SerializeField] private float prepareTime;
    [SerializeField] private float changeModeDuration;

    [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks patrolModeFeedbacks;
    [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks damageModeFeedbacks;

    private Animator _animator;
    private MovingPlatform _movingPlatform;

    private void Awake()
    {
        _animator = GetComponentInChildren<Animator>();
        _movingPlatform = GetComponent<MovingPlatform>();
    }

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(prepareTime);

        while (isActiveAndEnabled)
        {
            _animator.SetBool(AnimatorLaserOn, false);
            _movingPlatform.SetMovementSpeed(patrolModeSpeed);
            damageModeFeedbacks?.StopFeedbacks();
            patrolModeFeedbacks?.PlayFeedbacks();

            yield return new WaitForSeconds(changeModeDuration);

            _animator.SetBool(AnimatorLaserOn, true);
            _movingPlatform.SetMovementSpeed(damageModeSpeed);
            patrolModeFeedbacks?.StopFeedbacks();
            damageModeFeedbacks?.PlayFeedbacks();

            yield return new WaitForSeconds(damageOnDuration);
        }
    }

    /// <summary>
    /// Stops the cycle first, so it cannot switch the laser back on during the 4-second delay
    /// before removal.
    /// </summary>
    public void DestroyObject()
    {
        StopAllCoroutines();
        _animator.SetTrigger(AnimatorDetectorOff);
        patrolModeFeedbacks?.StopFeedbacks();
        damageModeFeedbacks?.StopFeedbacks();
        Destroy(gameObject, 4f);
    }
}
