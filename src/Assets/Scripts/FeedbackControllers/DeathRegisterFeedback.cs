/*
 * Records a kill of the mob named by the string in the mobs collection on every play.
 */
using MoreMountains.Feedbacks;
using Scripts.Controller.MobsCollectionControllers;
using UnityEngine;


[FeedbackPath("DeathRegister")]
public class DeathRegisterFeedback : MMFeedback
{
    public string mob;

    protected override void CustomPlayFeedback(Vector3 position,
        float attenuation = 1)
    {
        MobsCollectionController.MobsCollection.RegisterEnemyKill(mob);
    }
}
