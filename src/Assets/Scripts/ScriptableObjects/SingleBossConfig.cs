/*
 * Defines the data asset for one boss in boss rush: its id, name, menu image and offset. It also
 * holds per-difficulty settings: level name, skill-based unlock and battle conditions, quest
 * conditions and gems.
 */
using System.Collections.Generic;
using UnityEngine;
using static QuestManager;

[CreateAssetMenu(menuName = "Brarolio/BossRush/Single Boss Config")]
[System.Serializable]
public class SingleBossConfig : ScriptableObject
{
    public BossId id;
    public string bossName; 
    public Sprite image;
    public Vector4 imageOffset;
    /// <summary>
    /// The HUD maps this list to its difficulty entries by index, in list order.
    /// </summary>
    public List<SingleBossDiffConfig> diffConfigs;
}

[System.Serializable]
public class SingleBossDiffConfig
{
    public BossDifficulty bossDifficulty;
    public string levelName;
    public List<BossConditionConfig> unlockConditions;
    public List<BossQuestCondition> questConditions;
    public List<BossConditionConfig> battleConditions;
    public List<BossGems> gems;
}

[System.Serializable]
public class BossConditionConfig
{
    public BossSkill skill;
    public int requirement;
}

[System.Serializable]
public class BossQuestCondition
{
    public QuestId quest;
    public int requirement;
}
