/*
 * Records the selected beast gem through ProgressController.Progress.gotGemBeast each time the
 * feedback plays.
 */
using MoreMountains.Feedbacks;
using Scripts.Controller.ProgressControllers;
using UnityEngine;

[FeedbackPath("Achievements/GemPickedEvent (Beast - DLC)")]
public class GemPickedBeastFeedback : MMFeedback
{
    public ProgressConstants.BeastGems gem;

    protected override void CustomPlayFeedback(Vector3 position, float attenuation = 1.0F)
    {
		ProgressController.Progress.gotGemBeast(gem);
    }
}
