/*
 * Tells the progress controller, on every play, that the selected beast item was bought from
 * Asnur.
 */
using MoreMountains.Feedbacks;
using Scripts.Controller.ProgressControllers;
using UnityEngine;

[FeedbackPath("Achievements/AsnurBoughtItemEvent (Beast - DLC)")]
public class AsnurBoughtItemBeastFeedback : MMFeedback
{
    public ProgressConstants.BeastAsnurBuyableItems item;

    protected override void CustomPlayFeedback(Vector3 position,
        float attenuation = 1)
    {
        ProgressController.Progress.ItemBoughtToAsnurBeast(item);
    }
}
