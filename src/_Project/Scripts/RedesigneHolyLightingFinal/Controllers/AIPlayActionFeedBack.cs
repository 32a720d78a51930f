/*
 * Plays and stops an AI's action feedbacks, gated on the health component being alive. Start hooks
 * death to stop the primary and secondary feedbacks, and optionally the indexed list. The public
 * play methods re-initialize a feedback before playing it. StopActionFeedbacks stops a separately
 * assigned feedback.
 */
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using MoreMountains.CorgiEngine;

public class AIPlayActionFeedBack : MonoBehaviour
{
    [SerializeField] Health _health;
    [SerializeField] bool stopNActionsOnDeath;
    [SerializeField] List<MMFeedbacks> nActionFeedbacks = new List<MMFeedbacks>();

    [Header("Feedbacks")]
    [SerializeField] MMFeedbacks primaryActionFeedbacks;
    [SerializeField] MMFeedbacks secondaryActionFeedbacks;
    [SerializeField] MMFeedbacks stopActionFeedbacks;

    private void Start()
    {
        if(_health)
        {
            // An anonymous handler is subscribed here and is not kept, so it cannot be removed
            // later.
            _health.OnDeath += () =>
            {
                primaryActionFeedbacks?.StopFeedbacks();
                secondaryActionFeedbacks?.StopFeedbacks();
                if (stopNActionsOnDeath) nActionFeedbacks.ForEach(delegate (MMFeedbacks feedbacks) { feedbacks?.StopFeedbacks(); });
            };
        }
    }

    public void playPrimaryActionFeedBack()
    {
        // With no Health assigned, the actor is treated as always alive.
        if (_health == null || _health.IsAlive)
        {
            primaryActionFeedbacks?.Initialization();
            primaryActionFeedbacks?.PlayFeedbacks();
        }
    }
    
    public void playSecondaryActionFeedBack()
    {
        if (_health == null || _health.IsAlive)
        {
            secondaryActionFeedbacks?.Initialization();
            secondaryActionFeedbacks?.PlayFeedbacks();
        }
    }

    public void playNActionFeedBack(int i)
    {
        // Indices at or beyond the list size are ignored.
        if (nActionFeedbacks.Count > i)
        {
            if (_health == null || _health.IsAlive)
            {
                nActionFeedbacks[i]?.Initialization();
                nActionFeedbacks[i]?.PlayFeedbacks();
            }
        }
    }

    public void StopActionFeedbacks()
    {
        // Only the dedicated stop feedback is affected. Primary and secondary feedbacks are
        // stopped only on death.
        stopActionFeedbacks?.StopFeedbacks();
    }
}
