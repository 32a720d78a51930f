/*
 * Marks the chosen lore point as visited through ProgressController.Progress.visitLorePoint each
 * time it plays.
 */
using MoreMountains.Feedbacks;
using Scripts.Controller.ProgressControllers;
using UnityEngine;

[FeedbackPath("Achievements/LorePointVisitEvent")]
public class LorePointFeedback : MMFeedback
{
    public ProgressConstants.LorePoints lorePoint;

    protected override void CustomPlayFeedback(Vector3 position, float attenuation = 1.0F)
    {
		ProgressController.Progress.visitLorePoint(lorePoint);
    }
}
