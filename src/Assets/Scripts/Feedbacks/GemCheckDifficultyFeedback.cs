/*
 * Runs ProgressController.Progress.checkGemDifficultyObtain each time it plays, without testing
 * Active here.
 */
using MoreMountains.Feedbacks;
using Scripts.Controller.ProgressControllers;
using UnityEngine;

[FeedbackPath("Achievements/GemPickDifficultyEvent")]
public class GemCheckDifficultyFeedback : MMFeedback
{
    public ProgressConstants.Gems gem;

    protected override void CustomPlayFeedback(Vector3 position, float attenuation = 1.0F)
    {
		ProgressController.Progress.checkGemDifficultyObtain();
    }
}
