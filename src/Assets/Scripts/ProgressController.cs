using System;
using MoreMountains.CorgiEngine;
using Scripts.Controller.AchievementControllers;
using Scripts.Controller.ProgressControllers;
using UnityEngine;

public class ProgressController : MonoBehaviour
{
    public static ProgressController Progress = null;
    public int powerFragments;
    public int bossesDefeated;
    public int templeOfKingsKeysOwned;
    public int bronzeChestsOpened;
    public int ironChestsOpened;
    public int goldChestsOpened;
    public int heartFragments;
    public int skillPoints;
    public int playedTime;
    public int deaths;
    public int heals;
    public int lorePoints1;
    public int lorePoints2;
    public int chroniclerDialogues;
    public int asnurBuyableItems;
    public int gems1;
    public int kingWeapons;
    public int kingAbilities;
    public int wisemanFound;
    
    
    //VARIABLES de BEAST
    private int _totalLorePoints, _totalGems, _totalAsnurItemsNeededToAchievement, _totalTrials;
    private int _beastLorePoints, _beastGems, _beastAsnurBuyableItems, _trialMinMedals, _trialMaxMedals;

    void OnEnable()
    {
        Progress = this;
        if (ESAsync.Initialized && ESAsync.CurrentSlot > -1)
        {
            LoadVariables();
        }
    }

    public void LoadVariables()
    {
        powerFragments = ESAsync.Load<int>("Progress.PowerFragments", 0);
        bossesDefeated = ESAsync.Load<int>("Bosses.Defeated", 0);
        templeOfKingsKeysOwned = ESAsync.Load<int>("Progress.TKKeys", 0);
        heartFragments = ESAsync.Load<int>("Progress.HeartFragments", 0);
        bronzeChestsOpened = ESAsync.Load<int>("Progress.BronzeChestsOpened", 0);
        ironChestsOpened = ESAsync.Load<int>("Progress.IronChestsOpened", 0);
        goldChestsOpened = ESAsync.Load<int>("Progress.GoldChestsOpened", 0);
        skillPoints = ESAsync.Load<int>("Progress.SkillPoints",0);
        heals = ESAsync.Load<int>("Progress.healCounter",0);
        deaths = ESAsync.Load<int>("Progress.deathCounter", 0);
        lorePoints1 = ESAsync.Load<int>("Progress.LorePoints1",0);
        lorePoints2 = ESAsync.Load<int>("Progress.LorePoints2", 0);
        chroniclerDialogues = ESAsync.Load<int>("Progress.ChroniclerDialogues",0);
        asnurBuyableItems = ESAsync.Load<int>("Progress.AsnurItems",0);
        gems1 = ESAsync.Load<int>("Progress.gems1",0);
        kingWeapons = ESAsync.Load<int>("Progress.weapons",0);
        kingAbilities = ESAsync.Load<int>("Progress.abilities",0);
        wisemanFound = ESAsync.Load<int>("Progress.WisemanFound", 0);
        
        //BEAST
        BeastLoadVariables();
    }

    public void OpenChest(ProgressConstants.ChestType type)
    {
        switch (type)
        {
            case ProgressConstants.ChestType.Bronze:
                ESAsync.Save("Progress.BronzeChestsOpened", ++bronzeChestsOpened);
                break;
            case ProgressConstants.ChestType.Iron:
                ESAsync.Save("Progress.IronChestsOpened", ++ironChestsOpened);
                break;
            case ProgressConstants.ChestType.Gold:
                ESAsync.Save("Progress.GoldChestsOpened", ++goldChestsOpened);
                break;
            default:
                break;
        }
        AchievementController.Achievements.CheckOpenedChests(bronzeChestsOpened + ironChestsOpened + goldChestsOpened);
    }

    public void HeyIJustFoundTheWiseman()
    {
        ESAsync.Save("Progress.WisemanFound", ++wisemanFound);
        if (wisemanFound >= 10)
            AchievementController.Achievements.achieve(
                AchievementConstants.Additional.FindWiseman10Times);
    }

    //Label: Doesn't play any sfx on purpose, just for an easter egg
    public void AddDeathCounter()
    {
        ESAsync.Save("Progress.deathCounter", ++deaths);
    }
    
    //Label: Doesn't play any sfx on purpose. Character has its won heal function (easter egg)
    public void AddHealCounter()
    {
        ESAsync.Save("Progress.healCounter", ++heals);
        if (heals >= 1000)
            AchievementController.Achievements.achieve(
                AchievementConstants.Game.Heal1000Times);
    }

    /**********************************BOSSES*************************************
     * 
     * 
     * 
     *                    CUALQUIER COSA RELACIONADA CON BOSSES
     * 
     * 
     */

    public void saveBossDefeated(int boss)
    {
        if (isBossDefeated(boss)) return;
        bossesDefeated += (int) System.Math.Pow(2, boss);
        ESAsync.Save("Bosses.Defeated", bossesDefeated);
    }
    
    public bool isBossDefeated(int boss)
    {
        return (bossesDefeated & ((int) System.Math.Pow(2, boss))) > 0;
    }


    /**********************************SKILLPOINTS*************************************
     * 
     * 
     * 
     *                    CUALQUIER COSA RELACIONADA CON EL PUNTO DE HABILIDAD
     * 
     * 
     */
    
    public void saveSkillPointObtained(int skillPointID)
    {
        if (hasSkillPoint(skillPointID)) return;
        skillPoints += (int) System.Math.Pow(2, skillPointID);
        ESAsync.Save("Progress.SkillPoints", skillPoints);
    }

    public bool hasSkillPoint(int skillPointID)
    {
        return (skillPoints & (int) System.Math.Pow(2, skillPointID)) > 0;
    }
    
    

    /**********************************POWERFRAGMENTS*************************************
     * 
     * 
     * 
     *              CUALQUIER COSA RELACIONADA CON LOS FRAGMENTOS DE PODER POWER
     * 
     * 
     */

    public void savePowerFragmentObtained(int fragmentID)
    {
        if (hasPowerFragment(fragmentID)) return;
        powerFragments += (int)System.Math.Pow(2,fragmentID);
        ESAsync.Save("Progress.PowerFragments",powerFragments);
    }

    public bool hasPowerFragment(int fragmentID)
    {
        return (powerFragments & (int) System.Math.Pow(2, fragmentID)) > 0;
    }

    /**********************************CORAZON*************************************
     * 
     * 
     * 
     *              CUALQUIER COSA RELACIONADA CON EL AMULETO DEL CORAZON
     * 
     * 
     */
    
    public void saveHeartFragmentObtained(int fragmentID)
    {
        if (hasHeartFragment(fragmentID)) return;
        heartFragments += (int) System.Math.Pow(2, fragmentID);
        ESAsync.Save("Progress.HeartFragments",heartFragments);
    }
    
    public bool hasHeartFragment(int fragmentID)
    {
        return (heartFragments & (int) System.Math.Pow(2, fragmentID)) > 0;
    }

    /**********************************DungeonKeys*************************************
     * 
     * 
     * 
     *              CUALQUIER COSA RELACIONADA CON LAS LLAVES QUE ABREN LAS PUERTAS AL TEMPLO DE LA
     * MARISMA
     * 
     * 
     */
    public void saveTKKeys(int dungeonKey)
    {
        if (hasTKDungeonKey(dungeonKey)) return;
        templeOfKingsKeysOwned += (int) System.Math.Pow(2,dungeonKey);
        ESAsync.Save("Progress.TKKeys", templeOfKingsKeysOwned);
    }

    public bool hasTKDungeonKey(int dungeonKey)
    {
        return (templeOfKingsKeysOwned & (int) System.Math.Pow(2, dungeonKey)) > 0;
    }


    /**********************************Eventos&Chronicler*************************************
     * 
     * 
     * 
     *              CUALQUIER COSA RELACIONADA LA VISITA A LOS PUNTOS DE LORE
     * 
     * 
     */

    public void ChroniclerSays(ProgressConstants.ChroniclerRandoms dialogue)
    {
        if ((chroniclerDialogues & 1 << (int)dialogue) == 0)
        {
            chroniclerDialogues = chroniclerDialogues | (1 << (int)dialogue);
            ESAsync.Save("Progress.ChroniclerDialogues", chroniclerDialogues);
        }

        if (chroniclerDialogues == 0x1FFFFF)
        {
            AchievementController.Achievements.achieve(
                AchievementConstants.Game.ListenToChronicler);
        }
    }
    

    public void gotGem(ProgressConstants.Gems  pickedGem)
    {
        var totalGems = 36;
        
        if (gems1 < totalGems)
        {
            gems1++;
            ESAsync.Save("Progress.gems1", gems1);
        }

        if (gems1 == totalGems)
        {
            AchievementController.Achievements.achieve(
                AchievementConstants.Game.GetAllGems);
        }
    }

    public void checkGemDifficultyObtain()
    {
        if ((int) GameManager.Instance._difficulty == 0)
        {
            Debug.Log("Check gem on EasyMode");
            ESAsync.Save<bool>(AchievementRestrictiveConstants.NeverPickGemOnEasyMode, false);

        }
    }
    
    public void WeaponObtain(ProgressConstants.KingWeapons weapon)
    {
        if ((kingWeapons & 1 << (int)weapon) == 0)
        {
            kingWeapons |= 1 << (int) weapon;
            ESAsync.Save("Progress.weapons",kingWeapons);
        }
        if (kingWeapons == 0b01111111) //Si estan los 7 items
        {
            AchievementController.Achievements.achieve(
                AchievementConstants.Game.GetAllWeapons);
        }
    }

    public void AbilityObtain(ProgressConstants.KingAbilities ability)
    {
        if ((kingAbilities & 1 << (int)ability) == 0)
        {
            kingAbilities |= 1 << (int) ability;
            ESAsync.Save("Progress.abilities",kingAbilities);
        }
        
        Debug.Log($"Ability {ability} Earned");
        
        if (kingAbilities == 0b01111111) //Si estan los 7 items
        {
            AchievementController.Achievements.achieve(
                AchievementConstants.Game.GetAllAbilities);
        }
    }

    public void ItemBoughtToAsnur(ProgressConstants.AsnurBuyableItems item)
    {
        var totalItems = 20;
        
        if (asnurBuyableItems < totalItems)
        {
            asnurBuyableItems++;
            Debug.Log("Se le ha comprado a Asnur el item: "+ item);
            ESAsync.Save("Progress.AsnurItems", asnurBuyableItems);
        }
        Debug.Log("ASNUR ITEMS" + asnurBuyableItems);
        if (asnurBuyableItems == totalItems)
        {
            AchievementController.Achievements.achieve(
                AchievementConstants.Game.AsnurOutOfStock);
        }

    }

    public void visitLorePoint(ProgressConstants.LorePoints p)
    {
        int point = (int) p;
        if (!hasVisitedLorePoint(point))
        {
            Debug.Log("Se han visitado el punto "+point +": "+ p);
            if (point < 31)
            {
                lorePoints1 |= 1 << point;
                ESAsync.Save("Progress.LorePoints1", lorePoints1);
            }
            else
            {
                lorePoints2 |= 1 << (point - 31);
                ESAsync.Save("Progress.LorePoints2", lorePoints2);
            }
                
            if (lorePoints1 == Int32.MaxValue && lorePoints2 == 0b00001111111111)
            {
                AchievementController.Achievements.achieve(
                    AchievementConstants.Game.ReadAllLorePoints);
            }
        }
    }
    
    //Label: If you getting an outofbounds here you better not touch the enum, sorry
    public bool hasVisitedLorePoint(int point)
    {
        if (point < 31)
        {
            return (lorePoints1 & 1 << point) > 0;
        }
        else
        {
            return (lorePoints2 & 1 << (point - 31)) > 0;
        }
    }
    
    /**********************************Eventos&Chronicler*************************************
     * 
     * 
     * 
     *              CUALQUIER COSA RELACIONADA CON VARIABLES DE BEAST GUARDADAS
     * 
     * 
     */
    private void BeastLoadVariables()
    {
        _totalLorePoints = Enum.GetValues(typeof(ProgressConstants.BeastLorePoint)).Length;
        _totalGems = Enum.GetValues(typeof(ProgressConstants.BeastGems)).Length;
        _totalAsnurItemsNeededToAchievement = Enum.GetValues(typeof(ProgressConstants.BeastAsnurBuyableItems)).Length;
        _totalTrials = ((1 << GameManager.Instance.timeTrials.Length) - 1);
        _beastLorePoints = ESAsync.Load("Progress.BeastLorePoints", 0);
        _beastGems = ESAsync.Load("Progress.BeastGem", 0);
        _beastAsnurBuyableItems = ESAsync.Load("Progress.BeastAsnur", 0);
        _trialMinMedals = ESAsync.Load("Progress.MedalBronzeTrials", 0);
        _trialMaxMedals = ESAsync.Load("Progress.MedalPlatinumTrials", 0);
    }

    public void visitLorePointBeast(ProgressConstants.BeastLorePoint p)
    {
        int point = (int) p;
        if ((_beastLorePoints & 1 << point) > 0) return;
        Debug.Log("Se han visitado el punto "+point +": "+ p);
        _beastLorePoints |= 1 << point;
        ESAsync.Save("Progress.BeastLorePoints", _beastLorePoints);
        if (_beastLorePoints == (1 << _totalLorePoints) - 1)
        {
            AchievementController.Achievements.achieve(
                AchievementConstants.Beast.ReadAllLorePoints);
        }
    }
    
    public void gotGemBeast(ProgressConstants.BeastGems  pickedGem)
    {        
        if (_beastGems < _totalGems)
        {
            _beastGems++;
            ESAsync.Save("Progress.BeastGem", _beastGems);
        }
        
        if (_beastGems == _totalGems)
        {
            AchievementController.Achievements.achieve(
                AchievementConstants.Beast.GetAllGems);
        }
    }
    public void ItemBoughtToAsnurBeast(ProgressConstants.BeastAsnurBuyableItems item)
    {        
        if (_beastAsnurBuyableItems < _totalAsnurItemsNeededToAchievement)
        {
            _beastAsnurBuyableItems++;
            Debug.Log("Se le ha comprado a Asnur el item: "+ item);
            ESAsync.Save("Progress.BeastAsnur", _beastAsnurBuyableItems);
        }
        Debug.Log("ASNUR ITEMS" + _beastAsnurBuyableItems);
        if (_beastAsnurBuyableItems == _totalAsnurItemsNeededToAchievement)
        {
            AchievementController.Achievements.achieve(
                AchievementConstants.Beast.AsnurOutOfStock);
        }
    }
    public void gotTrialMinMedal(int trialIndex)
    {
        CheckNewMedalAcquired(ref _trialMinMedals, trialIndex, "Progress.MedalBronzeTrials");
        if (_totalTrials == _trialMinMedals)
        {
            AchievementController.Achievements.achieve(
                AchievementConstants.Beast.AllMinTrialsCompleted);
        }
    }
    public void gotTrialMaxMedal(int trialIndex)
    {
        if (CheckNewMedalAcquired(ref _trialMaxMedals, trialIndex, "Progress.MedalPlatinumTrials"))
        {
            AchievementController.Achievements.achieve(
                AchievementConstants.Beast.MaxTrialMedal[trialIndex]);
        }
        if (_totalTrials == _trialMaxMedals)
        {
            AchievementController.Achievements.achieve(
                AchievementConstants.Beast.AllMaxTrialsCompleted);
        }
    }

    private bool CheckNewMedalAcquired(ref int savedCheckValues, int trialIndex, string savedName)
    {
        int value = 1 << trialIndex;
        if ((value & savedCheckValues) != 0) return false;
        savedCheckValues |= value;
        ESAsync.Save(savedName, savedCheckValues);
        return true;
    }
}
