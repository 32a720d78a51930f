/*
 * Fungus flowchart command that initializes and plays the assigned MMFeedbacks, then continues at
 * once without waiting for them; a missing reference just continues.
 */
using UnityEngine;
using Fungus;
using MoreMountains.Feedbacks;

[CommandInfo("Feedbacks",
             "Play Feedbacks",
             "Play Feedbacks.")]
public class PlayFeedbacksFungusCommand : Command
{
    [SerializeField] private MMFeedbacks feedbacks;

    public override void OnEnter()
    {
        if (feedbacks != null)
        {
            feedbacks.Initialization();
            feedbacks.PlayFeedbacks();
        }

        Continue();
    }
}
