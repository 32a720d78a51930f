/*
 * Holds the pause menu actions. Going to the main menu forces a save before loading the menu
 * level. The boss rush action first turns off all of player 0's input maps. It then resets the
 * fight if the reset item is shown, and otherwise leaves the boss rush, by a separate path in the
 * pre-fight room.
 */
using MoreMountains.CorgiEngine;
using PlayFab;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuPauseController : MonoBehaviour
{
    [SerializeField] private GameObject resetBossRushItem;
    public void gotoMainMenuNow()
    {
        ESAsync.ForceSaving = true;
        ESAsync.SaveGame(false);
        GameManager.Instance.firstSave = true;
        LevelManager.Instance.GotoLevel("MainMenuV2");
    }

    public void ResetOrLeaveBossRush()
    {
        ReInput.players.GetPlayer(0).controllers.maps.SetAllMapsEnabled(false);
        
        if (resetBossRushItem.activeSelf)
            BossRushManager.Instance.ResetBossRushInFight();
        else
        {
            if (SceneManager.GetActiveScene().name != "BossRushPreFightRoom")
                BossRushManager.Instance.LeaveBossRushInFight();
            else
                BossRushManager.Instance.LeaveBossRushPreFightRoom();
        }
    }
}
