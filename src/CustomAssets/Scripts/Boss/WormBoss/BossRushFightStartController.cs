/*
 * Starts a boss-rush fight with player input off. It disables every Rewired map of player 0, plays
 * the intro feedback for the chosen boss difficulty (Mythic for any value not listed), and then
 * plays the shared one. EnableInputs turns the maps back on and unfreezes the king.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Rewired;
using UnityEngine;

public class BossRushFightStartController : MonoBehaviour
{
   public MMFeedbacks v1Feedbacks;
   public MMFeedbacks v2Feedbacks;
   public MMFeedbacks v3Feedbacks;
   public MMFeedbacks mythicFeedbacks;
   public MMFeedbacks commonFeedbacks;

   Player _player;

   void Start()
   {
      _player = ReInput.players.GetPlayer(0);
      _player.controllers.maps.SetAllMapsEnabled(false);
      switch (GameManager.Instance.BossDifficulty)
      {
         case BossDifficulty.Easy:
            v1Feedbacks.Play(true);
            break;
         case BossDifficulty.Normal:
            v2Feedbacks.Play(true);
            break;
         case BossDifficulty.Hard:
            v3Feedbacks.Play(true);
            break;
         case BossDifficulty.Mythic:
            mythicFeedbacks.Play(true);
            break;
         default:
            mythicFeedbacks.Play(true);
            break;
      }

      commonFeedbacks.Play(true);
   }

   //Use it only from MMFeedbacks script
   public void EnableInputs()
   {
      _player.controllers.maps.SetAllMapsEnabled(true);
      FreezeKingScript.UnFreezeKingStatic();
   }
}
