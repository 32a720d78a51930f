/*
 * Drives an AI's patrol and death feedbacks from its Health and AIActionPatrol events. Start
 * subscribes to death, revive and direction-change events, then starts the looping patrol
 * feedbacks. On death, the death feedbacks play and every patrol-related feedback stops. Revive
 * reverses this.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;

public class AIPlayPlatrolFeedBack : MonoBehaviour
{
    [SerializeField] [BoxGroup("References")] Health _health;
    [SerializeField] [BoxGroup("References")] AIActionPatrol _patrol;
    [SerializeField] [BoxGroup("PatrolFeedbacks")] MMFeedbacks patrolFeedbacks;
    [SerializeField] [BoxGroup("PatrolFeedbacks")] MMFeedbacks patrolChangeDirectionFeedbacks;
    [SerializeField] [BoxGroup("PatrolFeedbacks")] bool stopPrePatrolOnChangeDirection;
    [SerializeField] [BoxGroup("DeathFeedbacks")] MMFeedbacks onDeathFeedbacks;
    [SerializeField] [BoxGroup("DeathFeedbacks")] List<MMFeedbacks> onDeathStopFeedbacks = new List<MMFeedbacks>();

    void Start()
    {
        if (_health)
        {
            _health.OnDeath += OnDeath;
            _health.OnRevive += OnRevive;
        }

        if (_patrol)
        {
            _patrol.OnChangeDirection += OnChangeDirection;
        }

        patrolFeedbacks?.Initialization();
        patrolFeedbacks?.PlayFeedbacks();
    }

    void OnChangeDirection()
    {
        // When the flag is set, a change-direction feedback still playing is cut off before being
        // replayed. Otherwise the new play overlaps the old one.
        if (stopPrePatrolOnChangeDirection) patrolChangeDirectionFeedbacks?.StopFeedbacks();
        patrolChangeDirectionFeedbacks?.PlayFeedbacks();
    }

    void OnDeath()
    {
        //Stop Patrol Animation && Initialize onDeathFeedback
        onDeathFeedbacks?.Initialization();
        // Death feedbacks are initialized on every death, so each death starts them from a fresh
        // setup.
        onDeathFeedbacks?.PlayFeedbacks();

        patrolFeedbacks?.StopFeedbacks();
        patrolChangeDirectionFeedbacks?.StopFeedbacks();
        // Null list entries are skipped by the null-conditional call.
        onDeathStopFeedbacks.ForEach(delegate (MMFeedbacks feedbacks) { feedbacks?.StopFeedbacks(); });
    }

    void OnRevive()
    {
        onDeathFeedbacks?.StopFeedbacks();
        // Patrol feedbacks are re-initialized before replaying, which mirrors the setup in Start.
        patrolFeedbacks?.Initialization();
        patrolFeedbacks?.PlayFeedbacks();
    }

}
