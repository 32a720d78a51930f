/*
 * An AI action that plays one MMFeedbacks on entering its state and another on exiting it. When
 * one plays, the other can optionally be stopped, and either can optionally be stopped when the
 * inherited health reports death. The base class's enter, exit and Start logic runs before any
 * feedback handling here.
 */
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class AIActionFeedbacks : AIActionBrarolio
{
    #region Field

    [Header("Enter State Feedbacks")]
    [SerializeField, Label("Feedbacks")]
    private MMFeedbacks onEnterStateFeedbacks;
    [SerializeField, Label("Stop On Exit")]
    private bool stopEnterFeedbacksOnExitState;
    [SerializeField, Label("Stop On Death")]
    private bool stopEnterFeedbacksOnDeath;

    [Header("Exit State Feedbacks")]
    [SerializeField, Label("Feedbacks")]
    private MMFeedbacks onExitStateFeedbacks;
    [SerializeField, Label("Stop On Enter")]
    private bool stopExitFeedbacksOnEnterState;
    [SerializeField, Label("Stop On Death")]
    private bool stopExitFeedbacksOnDeath;

    #endregion

    #region Unity Methods

    protected override void Start()
    {
        base.Start();

        // Subscribed after base.Start, which is where the inherited health is expected to be
        // ready. The handler only stops feedbacks and never plays any.
        health.OnDeath += () =>
        {
            if (onEnterStateFeedbacks && stopEnterFeedbacksOnDeath)
            {
                onEnterStateFeedbacks.StopFeedbacks();
            }

            if (onExitStateFeedbacks && stopExitFeedbacksOnDeath)
            {
                onExitStateFeedbacks.StopFeedbacks();
            }
        };
    }
    #endregion

    #region Public Methods

    public override void OnEnterState()
    {
        base.OnEnterState();

        // The exit feedbacks are stopped before the enter feedbacks play, so the two do not
        // overlap when that option is on.
        if (onExitStateFeedbacks && stopExitFeedbacksOnEnterState)
        {
            onExitStateFeedbacks.StopFeedbacks();
        }
        
        onEnterStateFeedbacks?.PlayFeedbacks();
    }
    public override void OnExitState()
    {
        base.OnExitState();

        // The same ordering applies on exit: the enter feedbacks are stopped first, then the exit
        // feedbacks play.
        if (onEnterStateFeedbacks && stopEnterFeedbacksOnExitState)
        {
            onEnterStateFeedbacks.StopFeedbacks();
        }

        onExitStateFeedbacks?.PlayFeedbacks();
    }

    #endregion
}
