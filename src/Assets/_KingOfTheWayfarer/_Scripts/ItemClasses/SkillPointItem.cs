/*
 * Skill point pickup whose pick runs a coroutine on the scene's DarkMatterHUD. The coroutine shows
 * the HUD level-up and waits 0.75 seconds, then adds and saves one ability point and raises the
 * persistent picked count used in the ability achievement check.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using Scripts.Controller.AchievementControllers;
using UnityEngine;

public class SkillPointItem : PickableItem
{
    private DarkMatterHUD _darkMatterHud;
    public bool fakePick = false;

    protected override void Pick()
    {
        // While fakePick is set, picking does nothing until DisableFakePick clears it.
        if(fakePick)
            return;
        _darkMatterHud = FindObjectOfType<DarkMatterHUD> ();
        
        // The coroutine is started on the HUD rather than on this item, so it keeps running if
        // this object is disabled or destroyed after the pick.
        _darkMatterHud.StartCoroutine(PickCoroutine());
    }

    protected virtual IEnumerator PickCoroutine()
    {
        if (GameManager.Instance._difficulty == Difficulty.Easy)
        {
            Debug.Log("SkillPointItem Picked on EasyMode");
            ESAsync.Save(AchievementRestrictiveConstants.NeverPickSkillPointOnEasyMode, false);
        }
        
        _darkMatterHud.ShowHud(5);
        _darkMatterHud.LevelUp(.75f);
        
        yield return new WaitForSeconds(.75f);

        GameManager.Instance.currentAbilityPoints++;
        ESAsync.Save("DarkMatter.CurrentAbilityPoints", GameManager.Instance.currentAbilityPoints);
        
        var pickedMoreSkillPoints = ESAsync.Load("TotalAbilityPointsPicked", 0) + 1;
        ESAsync.Save("TotalAbilityPointsPicked", pickedMoreSkillPoints);
        var currentLevel = ESAsync.Load("DarkMatter.CurrentPlayerLevel", 0);
        var totalAbilityPointsPicked = ESAsync.Load("TotalAbilityPointsPicked", 0);
        var totalAbilities = currentLevel + totalAbilityPointsPicked;
        AchievementController.Achievements.CheckAbilityPoints(totalAbilities);
        
    }

    public void DisableFakePick()
    {
        fakePick = false;
    }
}
