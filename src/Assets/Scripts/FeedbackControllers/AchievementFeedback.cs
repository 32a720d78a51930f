/*
 * Grants the achievement whose identifier is typed into the achievement field, passing true, every
 * time this feedback plays.
 */
using MoreMountains.Feedbacks;
using Scripts.Controller.AchievementControllers;
using UnityEngine;
using static Scripts.Controller.AchievementControllers.AchievementController;

[FeedbackPath("AchievementEvent")]
public class AchievementFeedback : MMFeedback
{
    public string achievement;

    protected override void CustomPlayFeedback(Vector3 position,
        float attenuation = 1)
    {
        Achievements.achieve(achievement, true);
    }
}
