/*
 * Tells the progress controller, on every play, that the selected item was bought from Asnur.
 */
using MoreMountains.Feedbacks;
using Scripts.Controller.ProgressControllers;
using UnityEngine;


[FeedbackPath("Achievements/AsnurBoughtItemEvent")]
public class AsnurBoughtItemFeedback : MMFeedback
{
    public ProgressConstants.AsnurBuyableItems item;

    protected override void CustomPlayFeedback(Vector3 position,
        float attenuation = 1)
    {
        ProgressController.Progress.ItemBoughtToAsnur(item);
    }
}
