/*
 * Asset data for a boss group: its display name, achievement name and image, plus a list that
 * pairs each difficulty with the single boss config fought at it.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Brarolio/BossRush/Group Boss Config")]
[System.Serializable]
public class GroupBossConfig : ScriptableObject
{
    public string groupName;
    public string achievementName;
    public Sprite image;
    public List<GroupBossDiffConfig> groupBossConfigs;
}

[System.Serializable]
public class GroupBossDiffConfig
{
    public BossDifficulty bossDifficulty;
    public SingleBossConfig singleBossConfig;
}
