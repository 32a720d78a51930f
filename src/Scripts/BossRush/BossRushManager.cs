using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Boss Rush: a run of one boss or a group of bosses, played in its own save slot with the loadout that the bosses'
/// battle conditions give. Each fight goes pre-fight room, portal, fight; the run ends when the King falls or after
/// the last boss, and the King goes back to the scene and the save slot where the run began.
/// </summary>
public class BossRushManager : PersistentSingleton<BossRushManager>
{
    #region Attributes

    public const string PreFightRoom = "BossRushPreFightRoom";
    private const string BossRushKey = "BossRush";
    private const string ReturnSceneKey = "BossRush.ReturnScene";

    [SerializeField] private List<SingleBossConfig> singleBossConfigs = new();
    [SerializeField] private List<GroupBossConfig> groupBossConfigs = new();

    /// <summary>
    /// Seconds the run's resume is shown before going back
    /// </summary>
    [SerializeField] private float resumeTime = 5f;

    public List<SingleBossConfig> SingleBossConfigs => singleBossConfigs;
    public List<GroupBossConfig> GroupBossConfigs => groupBossConfigs;

    /// <summary>
    /// Raised when a run ends: true when every boss was defeated
    /// </summary>
    public static event Action<bool> onFinishBossRush;

    private BossRush _bossRush;
    private bool _over;

    /// <summary>
    /// The run in course (read back from its slot when the main menu resumed it), null out of a run
    /// </summary>
    public BossRush BossRush
    {
        get
        {
            if (_bossRush == null && ESAsync.CurrentSlot >= BossRushESAsync.RunSlotOffset)
            {
                _bossRush = BossRush.Load(BossRushKey);
            }

            return _bossRush;
        }
    }

    #endregion

    #region Conditions

    /// <summary>
    /// Has the game's slot a run in course?
    /// </summary>
    public static bool BossRushOnCourse()
    {
        return ESAsync.CurrentSlot >= 0 && ESAsync.KeyExistsInSlot(BossRushESAsync.RunSlot, BossRushKey);
    }

    /// <summary>
    /// The King met a boss once he defeated it in his game (the bestiary keeps it under the boss's name)
    /// </summary>
    public static bool HasMeetBoss(string bossName)
    {
        return ESAsync.Load(bossName, 0) > 0;
    }

    public static bool CheckQuestConditions(List<BossQuestCondition> questConditions)
    {
        return questConditions == null || questConditions.All(condition =>
            PersistentSingleton<QuestManager>.Instance.GetQuestStage(condition.quest) >= condition.requirement);
    }

    /// <summary>
    /// Does the King's game reach the requirement of a skill?
    /// </summary>
    public static bool CheckCondition(BossConditionConfig condition)
    {
        return PlayerSkill(condition.skill) >= condition.requirement;
    }

    private static int PlayerSkill(BossSkill skill)
    {
        switch (skill)
        {
            case BossSkill.Hearts: return ESAsync.Load("nHearts", 4);
            case BossSkill.SkillPoint: return ESAsync.Load("DarkMatter.CurrentPlayerLevel", 0) + ESAsync.Load("TotalAbilityPointsPicked", 0);
            case BossSkill.BloodGem: return Flag("HaveLifeSteal");
            case BossSkill.BloodVessel: return ESAsync.Load("CharacterHealing.MaxLoads", 0);
            case BossSkill.WallJump: return Flag("HaveWallJump");
            case BossSkill.DoubleJump: return Flag("HaveDoubleJump");
            case BossSkill.AmmoArrow: return ESAsync.Load("NumberOfArrows", 0);
            case BossSkill.LightArrow: return Flag("HaveLightArrow");
            case BossSkill.CrystalArrow: return Flag("HaveCrystalArrow");
            case BossSkill.DarkArrow: return Flag("HaveDarkArrow");
            case BossSkill.BloodArrow: return Flag("HaveBloodArrow");
            case BossSkill.TrueVisionArrow: return Flag("HaveTrueVisionArrow");
            case BossSkill.Axe: return Flag("GotHardAttack");
            case BossSkill.Scythe: return Flag("HaveScythe");
            case BossSkill.Spear: return Flag("HaveSpearAttack");
            case BossSkill.Shuriken: return Flag("HaveScytheProjectile");
            case BossSkill.Katana: return Flag("HaveKatanaSlash");
            case BossSkill.Dark: return Flag("HaveDark");
            case BossSkill.Shield: return Flag("HaveDarkShield");
            case BossSkill.Potion: return ESAsync.Load("PotionMaxLoads", 1);
            case BossSkill.GemSlot: return BossRushUtils.GetPlayerGemSlots();
            default: return 0;
        }
    }

    private static int Flag(string key) => ESAsync.Load(key, false) ? 1 : 0;

    #endregion

    #region Start

    public void InitBossRush(SingleBossConfig config, BossDifficulty difficulty)
    {
        var diffConfig = config.diffConfigs.FirstOrDefault(diff => diff.bossDifficulty == difficulty);

        if (diffConfig == null)
            return;

        StartBossRush(new BossRush
        {
            id = config.id.ToString(),
            mode = BossRushMode.Single,
            canHeal = true,
            bossList = new List<BossRushBossInfo> { NewBossInfo(config, diffConfig) }
        });
    }

    public void InitBossRush(GroupBossConfig config, bool heal)
    {
        var bossList = config.groupBossConfigs
            .Select(boss => NewBossInfo(boss.singleBossConfig,
                boss.singleBossConfig.diffConfigs.FirstOrDefault(diff => diff.bossDifficulty == boss.bossDifficulty)))
            .Where(info => info.config != null)
            .ToList();

        if (bossList.Count == 0)
            return;

        StartBossRush(new BossRush
        {
            id = config.groupName,
            mode = BossRushMode.Group,
            canHeal = heal,
            bossList = bossList
        });
    }

    private static BossRushBossInfo NewBossInfo(SingleBossConfig boss, SingleBossDiffConfig diffConfig)
    {
        return new BossRushBossInfo
        {
            id = boss.id,
            bossName = boss.bossName,
            config = diffConfig,
            diff = diffConfig?.bossDifficulty ?? BossDifficulty.Easy
        };
    }

    /// <summary>
    /// Keeps the game's slot as it is and plays the run in its own slot, from the pre-fight room of the first boss
    /// </summary>
    private void StartBossRush(BossRush bossRush)
    {
        if (ESAsync.CurrentSlot < 0 || ESAsync.CurrentSlot >= BossRushESAsync.RunSlotOffset)
            return;

        bossRush.current = 0;
        bossRush.canRestore = bossRush.canHeal;
        bossRush.playerInfo = NewPlayerInfo(bossRush.bossList);

        var returnScene = SceneManager.GetActiveScene().name;

        ESAsync.SyncFiles();
        ESAsync.SetCurrentSlot(BossRushESAsync.RunSlot);
        StartCoroutine(ESAsync.DeleteSlot(ESAsync.CurrentSlot));

        _bossRush = bossRush;
        _over = false;

        ESAsync.Save(ReturnSceneKey, returnScene);
        SavePlayerInfo(bossRush.playerInfo);
        SaveBossRush();

        GoToScene(PreFightRoom);
    }

    /// <summary>
    /// The run's loadout: the most that the battle conditions of its bosses give, and all their gems
    /// </summary>
    private static PlayerInfo NewPlayerInfo(List<BossRushBossInfo> bossList)
    {
        var info = new PlayerInfo { gems = new List<BossGems>(), nHearts = 4, haveDash = true, potionMaxLoads = 1 };

        foreach (var config in bossList.Select(boss => boss.config))
        {
            foreach (var condition in config.battleConditions)
            {
                Grant(info, condition.skill, condition.requirement);
            }

            info.gems.AddRange(config.gems.Where(gem => !info.gems.Contains(gem)));
        }

        return info;
    }

    private static void Grant(PlayerInfo info, BossSkill skill, int value)
    {
        var have = value > 0;

        switch (skill)
        {
            case BossSkill.Hearts: info.nHearts = Mathf.Max(info.nHearts, value); break;
            case BossSkill.SkillPoint: info.skillPoint = Mathf.Max(info.skillPoint, value); break;
            case BossSkill.BloodGem: info.haveLifeSteal |= have; break;
            case BossSkill.BloodVessel: info.characterHealingMaxLoads = Mathf.Max(info.characterHealingMaxLoads, value); break;
            case BossSkill.WallJump: info.haveWallJump |= have; break;
            case BossSkill.DoubleJump: info.haveDoubleJump |= have; break;
            case BossSkill.AmmoArrow:
                info.numberOfArrows = Mathf.Max(info.numberOfArrows, value);
                info.haveBow = info.numberOfArrows > 0;
                break;
            case BossSkill.LightArrow: info.haveLightArrow |= have; break;
            case BossSkill.CrystalArrow: info.haveCrystalArrow |= have; break;
            case BossSkill.DarkArrow: info.haveDarkArrow |= have; break;
            case BossSkill.BloodArrow: info.haveBloodArrow |= have; break;
            case BossSkill.TrueVisionArrow: info.haveTrueVisionArrow |= have; break;
            case BossSkill.Axe: info.gotHardAttack |= have; break;
            case BossSkill.Scythe: info.haveScythe |= have; break;
            case BossSkill.Spear: info.haveSpearAttack |= have; break;
            case BossSkill.Shuriken: info.haveScytheProjectile |= have; break;
            case BossSkill.Katana:
                info.haveKatanaSlash |= have;
                info.haveKatanaFeint |= have;
                break;
            case BossSkill.Dark: info.haveDark |= have; break;
            case BossSkill.Shield: info.haveDarkShield |= have; break;
            case BossSkill.Potion: info.potionMaxLoads = Mathf.Max(info.potionMaxLoads, value); break;
            case BossSkill.GemSlot: info.gemSlots = Mathf.Max(info.gemSlots, value); break;
        }
    }

    /// <summary>
    /// Writes the loadout under the keys the King loads his skills from
    /// </summary>
    private static void SavePlayerInfo(PlayerInfo info)
    {
        ESAsync.Save("nHearts", info.nHearts);
        ESAsync.Save("HaveDash", info.haveDash);
        ESAsync.Save("HaveLifeSteal", info.haveLifeSteal);
        ESAsync.Save("CharacterHealing.MaxLoads", info.characterHealingMaxLoads);
        ESAsync.Save("HaveWallJump", info.haveWallJump);
        ESAsync.Save("HaveDoubleJump", info.haveDoubleJump);
        ESAsync.Save("GotHardAttack", info.gotHardAttack);
        ESAsync.Save("HaveScythe", info.haveScythe);
        ESAsync.Save("HaveScytheProjectile", info.haveScytheProjectile);
        ESAsync.Save("HaveSpearAttack", info.haveSpearAttack);
        ESAsync.Save("HaveKatanaSlash", info.haveKatanaSlash);
        ESAsync.Save("HaveKatanaFeint", info.haveKatanaFeint);
        ESAsync.Save("HaveBow", info.haveBow);
        ESAsync.Save("NumberOfArrows", info.numberOfArrows);
        ESAsync.Save("HaveLightArrow", info.haveLightArrow);
        ESAsync.Save("HaveCrystalArrow", info.haveCrystalArrow);
        ESAsync.Save("HaveDarkArrow", info.haveDarkArrow);
        ESAsync.Save("HaveBloodArrow", info.haveBloodArrow);
        ESAsync.Save("HaveTrueVisionArrow", info.haveTrueVisionArrow);
        ESAsync.Save("HaveDark", info.haveDark);
        ESAsync.Save("PotionMaxLoads", info.potionMaxLoads);
        ESAsync.Save("HaveDarkShield", info.haveDarkShield);

        GameManager.Instance.currentAbilityPoints = info.skillPoint;
        ESAsync.Save("DarkMatter.CurrentAbilityPoints", info.skillPoint);
        BossRushUtils.SetGemSlots(info.gemSlots);
        BossRushUtils.SetBossGemsList(info.gems);

        RestoreKing(info);
    }

    /// <summary>
    /// Full hearts, healing loads and potions
    /// </summary>
    private static void RestoreKing(PlayerInfo info)
    {
        ESAsync.Save("currentHealth", info.nHearts * 30);
        ESAsync.Save("CharacterHealing.CurrentLoads", info.characterHealingMaxLoads);
        ESAsync.Save("CharacterHealing.Resource", 0.0f);
        ESAsync.Save("PotionCurrentLoads", info.potionMaxLoads);
    }

    private void SaveBossRush()
    {
        ESAsync.Save(BossRushKey, _bossRush.ToByteArray());
        ESAsync.SyncFiles();
    }

    #endregion

    #region Fights

    /// <summary>
    /// The pre-fight room's portal: into the fight with the current boss, at its difficulty
    /// </summary>
    public void GoToBossFight()
    {
        var info = BossRush?.CurrentInfo;

        if (info == null)
            return;

        if (_bossRush.current == 0)
        {
            AddAttempt();
        }

        _bossRush.completed = false;
        SaveBossRush();

        GameManager.Instance.BossDifficulty = info.diff;
        LevelManager.Instance.GotoLevel(info.config.levelName);
    }

    /// <summary>
    /// The current boss is defeated: after the delay the run goes on to the next boss, or ends after the last one
    /// </summary>
    public void BossDefeated(float delay)
    {
        if (BossRush == null || _over || _bossRush.completed)
            return;

        _bossRush.completed = true;

        StartCoroutine(BossDefeatedCoroutine(delay));
    }

    private IEnumerator BossDefeatedCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);

        _bossRush.current++;

        if (_bossRush.current >= _bossRush.bossList.Count)
        {
            _bossRush.finish = true;
            FinishBossRush(true);
            yield break;
        }

        if (_bossRush.canRestore)
        {
            RestoreKing(_bossRush.playerInfo);
        }

        SaveBossRush();
        GoToScene(PreFightRoom);
    }

    /// <summary>
    /// The King fell: the run ends, keeping how far it went (the share of the boss's health left, or the bosses defeated)
    /// </summary>
    public void KingDefeated(float bossHealthLeft)
    {
        if (BossRush == null || _over || _bossRush.completed)
            return;

        if (_bossRush.mode == BossRushMode.Single)
        {
            var info = _bossRush.bossList[0];
            BossRushESAsync.Single.SetRecord(info.id, info.diff, Mathf.Clamp(Mathf.CeilToInt(bossHealthLeft), 0, 100));
        }

        FinishBossRush(false);
    }

    private void FinishBossRush(bool completed)
    {
        _over = true;

        if (_bossRush.mode == BossRushMode.Single)
        {
            if (completed)
            {
                BossRushESAsync.Single.SetCompleted(_bossRush.bossList[0].id, _bossRush.bossList[0].diff);
            }
        }
        else
        {
            BossRushESAsync.Group.SetRecord(_bossRush.id, !_bossRush.canHeal, _bossRush.current);

            if (completed)
            {
                BossRushESAsync.Group.SetCompleted(_bossRush.id, !_bossRush.canHeal);
            }
        }

        onFinishBossRush?.Invoke(completed);

        StartCoroutine(LeaveAfterResume());
    }

    private IEnumerator LeaveAfterResume()
    {
        yield return new WaitForSeconds(resumeTime);

        LeaveBossRush();
    }

    private void AddAttempt()
    {
        if (_bossRush.mode == BossRushMode.Single)
        {
            BossRushESAsync.Single.AddAttempt(_bossRush.bossList[0].id, _bossRush.bossList[0].diff);
        }
        else
        {
            BossRushESAsync.Group.AddAttempt(_bossRush.id, !_bossRush.canHeal);
        }
    }

    #endregion

    #region Pause Menu

    /// <summary>
    /// Starts the run again from its first fight, with the King restored
    /// </summary>
    public void ResetBossRushInFight()
    {
        if (BossRush == null)
            return;

        StopAllCoroutines();

        if (_bossRush.mode == BossRushMode.Group)
        {
            BossRushESAsync.Group.SetRecord(_bossRush.id, !_bossRush.canHeal, _bossRush.current);
        }

        _over = false;
        _bossRush.current = 0;
        _bossRush.finish = false;
        RestoreKing(_bossRush.playerInfo);

        GoToBossFight();
    }

    /// <summary>
    /// Gives up the run during a fight: how far it went is kept
    /// </summary>
    public void LeaveBossRushInFight()
    {
        if (BossRush == null)
            return;

        if (!_over && _bossRush.mode == BossRushMode.Group)
        {
            BossRushESAsync.Group.SetRecord(_bossRush.id, !_bossRush.canHeal, _bossRush.current);
        }

        LeaveBossRush();
    }

    /// <summary>
    /// Leaves the run from the pre-fight room
    /// </summary>
    public void LeaveBossRushPreFightRoom()
    {
        if (BossRush == null)
            return;

        LeaveBossRush();
    }

    /// <summary>
    /// Ends the run's slot and takes the King back to his game's slot and the scene the run began in
    /// </summary>
    private void LeaveBossRush()
    {
        StopAllCoroutines();

        var returnScene = ESAsync.Load(ReturnSceneKey, "");

        StartCoroutine(ESAsync.DeleteSlot(ESAsync.CurrentSlot));
        ESAsync.SetCurrentSlot(BossRushESAsync.GameSlot);
        ESAsync.SyncFiles();

        _bossRush = null;
        _over = false;

        GameManager.Instance.LoadPersistentData();

        GoToScene(string.IsNullOrEmpty(returnScene) ? ESAsync.Load("ActualSceneName", "") : returnScene);
    }

    #endregion

    #region Scenes

    /// <summary>
    /// Out of a fight nothing gives the inputs back (the menus turned them off): they come back once the scene is there
    /// </summary>
    private void GoToScene(string sceneName)
    {
        LevelManager.Instance.GotoLevel(sceneName);

        StartCoroutine(EnableInputsOnLoad(sceneName));
    }

    private IEnumerator EnableInputsOnLoad(string sceneName)
    {
        yield return new WaitUntil(() => SceneManager.GetActiveScene().name == sceneName);

        ReInput.players.GetPlayer(0).controllers.maps.SetAllMapsEnabled(true);
    }

    #endregion
}
