/*
 * On play, counts a death only when KingVariables._Character.TotalDie is set. In the scene
 * configured as "ChaosChase", it also clears the firstTry achievement flag.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Scripts.Controller.AchievementControllers;
using UnityEngine;

[FeedbackPath("KingDeathEvent")]
public class KingDeathFeedback : MMFeedback
{
	protected override void CustomPlayFeedback(Vector3 position, float attenuation = 1.0F)
	{
		if(KingVariables._Character.TotalDie)
		{
			ProgressController.Progress.AddDeathCounter();

			if (PersistentSingleton<GameManager>.Instance.CurrentSceneConfig.sceneName.Equals("ChaosChase"))
			{
				Debug.Log("Oh, shit. You failed your first try!!!");
				AchievementController.Achievements.firstTry = false;
			}
		}
	}
}
