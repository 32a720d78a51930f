/*
 * BossRushLongRest freezes the King and plays every feedback in order. It then heals the King by
 * numberOfHeartsToHeal through its HealthController.
 */
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class BossRushHealingPreFight : MonoBehaviour
{
    [SerializeField] private int numberOfHeartsToHeal = 4;
    [SerializeField] private MMFeedbacks[] feedbacks;
    public void BossRushLongRest()
    {
        FreezeKingScript.FreezePointOneStatic();
        foreach (var mmFeedbacks in feedbacks)
        {
            mmFeedbacks.Play(true);
        }
        
        KingVariables._theKing.GetComponent<HealthController>().HealBossRush(numberOfHeartsToHeal);
    }
}
