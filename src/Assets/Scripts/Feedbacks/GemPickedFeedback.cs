/*
 * Records the picked gem through ProgressController.Progress.gotGem. Before that, it runs the
 * difficulty check unless the gem is in AchievementRestrictiveGems.RestrictivePurpleGems.
 */
using System.Linq;
using MoreMountains.Feedbacks;
using Scripts.Controller.AchievementControllers;
using Scripts.Controller.ProgressControllers;
using UnityEngine;

[FeedbackPath("Achievements/GemPickedEvent")]
public class GemPickedFeedback : MMFeedback
{
    public ProgressConstants.Gems gem;

    protected override void CustomPlayFeedback(Vector3 position, float attenuation = 1.0F)
    {
	    // The difficulty check runs before gotGem records the gem.
	    if (!AchievementRestrictiveGems.RestrictivePurpleGems.Contains(gem))
	    {
		    ProgressController.Progress.checkGemDifficultyObtain();
	    }
		ProgressController.Progress.gotGem(gem);
    }
}
