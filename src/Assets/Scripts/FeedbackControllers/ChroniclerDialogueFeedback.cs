/*
 * Tells the progress controller, on every play, which Chronicler line was said, as selected in the
 * inspector.
 */
using MoreMountains.Feedbacks;
using Scripts.Controller.ProgressControllers;
using UnityEngine;

[FeedbackPath("Achievements/ChoniclerDialogueEvent")]
public class ChroniclerDialogueFeedback : MMFeedback
{
    public ProgressConstants.ChroniclerRandoms dialog;

    protected override void CustomPlayFeedback(Vector3 position,
        float attenuation = 1)
    {
        ProgressController.Progress.ChroniclerSays(dialog);
    }
}
