/*
 * Fungus flowchart command that stops the assigned MMFeedbacks only if it is playing, then
 * continues the flowchart straight away.
 */
using UnityEngine;
using Fungus;
using MoreMountains.Feedbacks;

[CommandInfo("Feedbacks",
             "Stop Feedbacks",
             "Stop Feedbacks.")]
public class StopFeedbacksFungusCommand : Command
{
    [SerializeField] private MMFeedbacks feedbacks;

    public override void OnEnter()
    {
        if (feedbacks != null)
        {
            if (feedbacks.IsPlaying)
            {
                feedbacks.StopFeedbacks();
            }
        }

        Continue();
    }
}
