/*
 * Pickup that adds one heart piece to the king's health controller; on Easy difficulty it first
 * saves false under the never-pick-health achievement key.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using Scripts.Controller.AchievementControllers;
using UnityEngine;

public class HeartPieceItem : PickableItem
{
    protected override void Pick()
    {
        if (GameManager.Instance._difficulty == Difficulty.Easy)
        {
            Debug.Log("HeartPieceItemPicked on EasyMode");
            ESAsync.Save(AchievementRestrictiveConstants.NeverPickHealthOnEasyMode, false);
        }
        KingVariables._healthController.CurrentHeartPieces++;
    }
}
