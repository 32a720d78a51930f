/*
 * Holds shop actions, each of which grants one reward: a heart piece, a skill point, a dark
 * material or a healing vessel. Three of the four persist the change through ESAsync. Start caches
 * the king's health controller and the dark matter HUD, so it must run before BuyHeartPiece or
 * BuySkillPoint.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using Scripts.Controller.AchievementControllers;
using UnityEngine;

public class AsnurShopScript : MonoBehaviour
{
    private HealthController _healthController;
    private DarkMatterHUD _darkMatterHud;

    private void Start()
    {
        _healthController = KingVariables._healthController;
        _darkMatterHud = FindObjectOfType<DarkMatterHUD>();
    }

    public void BuyHeartPiece()
    {
        _healthController.CurrentHeartPieces++;
    }

    public void BuySkillPoint()
    {
        // The coroutine is started on the HUD component, so its lifetime follows the HUD object
        // rather than this shop.
        _darkMatterHud.StartCoroutine(BuySkillPointCoroutine());
    }

    private IEnumerator BuySkillPointCoroutine()
    {
        _darkMatterHud.ShowHud(5);
        _darkMatterHud.LevelUp(0.75f);
        
        // The point is granted only after the 0.75 s level-up animation that was passed to
        // LevelUp.
        yield return new WaitForSeconds(0.75f);
        
        GameManager.Instance.currentAbilityPoints++;
        ESAsync.Save("DarkMatter.CurrentAbilityPoints", GameManager.Instance.currentAbilityPoints);
        ESAsync.Save("TotalAbilityPointsPicked",ESAsync.Load<int>("TotalAbilityPointsPicked")+1);
        
        int playerLevel = ESAsync.Load("DarkMatter.CurrentPlayerLevel", 0);
        int totalAbilityPointsPicked = ESAsync.Load<int>("TotalAbilityPointsPicked");
        // The achievement check receives the saved level plus the total points picked; for
        // example, level 3 with 2 points picked gives 5.
        AchievementController.Achievements.CheckAbilityPoints(playerLevel + totalAbilityPointsPicked);
    }

    public void GetDarkMaterial()
    {
        GameManager.Instance.darkMaterials++;
        ESAsync.Save("darkMaterials", GameManager.Instance.darkMaterials);
        ESAsync.Save("TotalDarkMaterialsPicked",ESAsync.Load<int>("TotalDarkMaterialsPicked")+1);
    }

    public void GetVessel()
    {
        KingVariables._characterHealing.MaxHealingLoads++;
        KingVariables._characterHealing.SavePersistentData();
    }
}
