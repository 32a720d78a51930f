/*
 * Drives a hovering attack object through a repeating cycle: it chases the king, charges, slows
 * down, fires, and then pauses. Initialize stores a spawn point and starts the loop. The loop uses
 * the MMFollowTarget fetched in Awake, so Initialize must run after Awake. DestroyObject stops the
 * loop, sends the object back to its spawn point, stops the listed feedbacks, and removes it three
 * seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

public class AimShootController : MonoBehaviour
{
    /// <summary>
    /// Feedbacks stopped when the object is torn down. Null entries are skipped.
    /// </summary>
    [SerializeField] private List<MMFeedbacks> destroyStopFeedbacks;
    public float prepareTime;
    public float aimingTime;
    public float timeBeforeExplosion;
    public float timeAfterExplosion;
    public float chaseSpeed;
    public float speedBeforeExplosion;
    static readonly int Charge = Animator.StringToHash("Charge");
    static readonly int Fire = Animator.StringToHash("Fire");

    private Animator _animator;
    private MMFollowTarget _follower;
    private Transform _spawn;
    

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _follower = GetComponent<MMFollowTarget>();
    }

    public void Initialize(Transform spawn)
    {
        _spawn = spawn;
        StartCoroutine(ActionLoop());
    }

    /// <summary>
    /// Repeats while the component is active and enabled. With prepareTime 1, aimingTime 0.5,
    /// timeBeforeExplosion 0.3 and timeAfterExplosion 1, one cycle lasts 2.8 seconds.
    /// </summary>
    private IEnumerator ActionLoop()
    {
        while (isActiveAndEnabled)
        {
            
            // The target is set again on every cycle, so the object keeps tracking the king even
            // if the target was changed elsewhere.
            _follower.Target = KingVariables._theKing.transform;
            _follower.FollowRotationSpeed = chaseSpeed;
            _follower.FollowPositionSpeed = chaseSpeed;
            yield return new WaitForSeconds(prepareTime);
            _animator.SetTrigger(Charge);
            yield return new WaitForSeconds(aimingTime);
            // Switches to the slower speed for the last stretch before firing.
            _follower.FollowRotationSpeed = speedBeforeExplosion;
            _follower.FollowPositionSpeed = speedBeforeExplosion;
            yield return new WaitForSeconds(timeBeforeExplosion);
            // Zero speed and the disabled follower hold the object in place while Fire plays.
            _follower.FollowRotationSpeed = 0;
            _follower.FollowPositionSpeed = 0;
            _animator.SetTrigger(Fire);
            _follower.enabled = false;
            
            // Crystal arrows are cleared only on Mythic difficulty.
            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                NewCrystalArrowController.DestroyAllCrystalArrows();
            }

            yield return new WaitForSeconds(timeAfterExplosion);
            // Following resumes before the next cycle sets the chase target again.
            _follower.enabled = true;
        }
    }

    public void DestroyObject()
    {
        // Stops the loop first, so it cannot overwrite the return-to-spawn target set below.
        StopAllCoroutines();
        _follower.Target = _spawn;
        _follower.FollowRotationSpeed = chaseSpeed;
        _follower.FollowPositionSpeed = chaseSpeed;
        
        destroyStopFeedbacks.ForEach(feedbacks=> feedbacks?.StopFeedbacks());

        Destroy(gameObject, 3f);
    }

    
}
