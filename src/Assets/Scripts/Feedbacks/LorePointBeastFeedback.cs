/*
 * Marks the chosen beast lore point as visited through
 * ProgressController.Progress.visitLorePointBeast each time the feedback plays.
 */
using MoreMountains.Feedbacks;
using Scripts.Controller.ProgressControllers;
using UnityEngine;

[FeedbackPath("Achievements/LorePointVisitEvent(Beast - DLC)")]
public class LorePointBeastFeedback : MMFeedback
{
    public ProgressConstants.BeastLorePoint lorePoint;

    protected override void CustomPlayFeedback(Vector3 position, float attenuation = 1.0F)
    {
		ProgressController.Progress.visitLorePointBeast(lorePoint);
    }
}
