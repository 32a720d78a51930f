/*
 * On Awake, Quest40 moves forward when the BossRush external content is present. Stage 5 becomes 6
 * once every non-Mythic difficulty of every configured boss qualifies. Stage 7 becomes 8 once
 * every Mythic difficulty is recorded as completed. Each advance shows an "Updated" quest notice
 * if the scene has a QuestInfoText. The second check tests for stage 7, so advancing from 5 to 6
 * in the same Awake cannot trigger it.
 */
using System.Collections.Generic;
using System.Linq;
using _0___Telvitor.Scripts.Controller.ExternalContent;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;

public class BossRushCompletionCheck : MonoBehaviour
{

    [SerializeField] private List<SingleBossConfig> singleBossConfigs;

    private void Awake()
    {
        if (_0___Telvitor.Scripts.Controller.ExternalContent.ExternalContentController.Controller.CheckContent(ExternalContentType.BossRush) && PersistentSingleton<QuestManager>.Instance.GetQuestStage(QuestManager.QuestId.Quest40) == 5 && AllBossCompletedNoMythic())
        {
            PersistentSingleton<QuestManager>.Instance.SetQuestStage(QuestManager.QuestId.Quest40, 6);
            // The null-conditional call skips the notice when no QuestInfoText exists.
            FindObjectOfType<QuestInfoText>()?.QuestText(QuestManager.QuestId.Quest40.ToString(),
                QuestManager.QuestNewUpdatedDone.Updated.ToString());
        }
        if (_0___Telvitor.Scripts.Controller.ExternalContent.ExternalContentController.Controller.CheckContent(ExternalContentType.BossRush) && PersistentSingleton<QuestManager>.Instance.GetQuestStage(QuestManager.QuestId.Quest40) == 7 && AllBossCompletedMythic())
        {
            PersistentSingleton<QuestManager>.Instance.SetQuestStage(QuestManager.QuestId.Quest40, 8);
            FindObjectOfType<QuestInfoText>()?.QuestText(QuestManager.QuestId.Quest40.ToString(),
                QuestManager.QuestNewUpdatedDone.Updated.ToString());
        }
    }
    
    /// <summary>
    /// 没有神话难度的Boss完成了吗？
    /// </summary>
    public bool AllBossCompletedNoMythic()
    {
        // An entry qualifies if the boss was met and its quest conditions hold, or it was
        // completed. Mechas needs both. An empty config list or a boss with no non-Mythic entries
        // counts as done.
        return singleBossConfigs.All(config =>
            config.diffConfigs.Where(diffConfig => diffConfig.bossDifficulty != BossDifficulty.Mythic).All(diffConfig =>
            {
                var meet = BossRushManager.HasMeetBoss(config.bossName) && BossRushManager.CheckQuestConditions(diffConfig.questConditions);
                if (config.id == BossId.Mechas)
                {
                    return meet && BossRushESAsync.Single.GetCompleted(config.id, diffConfig.bossDifficulty);
                }

                return meet || BossRushESAsync.Single.GetCompleted(config.id, diffConfig.bossDifficulty);
            }));
    }

    public bool AllBossCompletedMythic()
    {
        // Only saved completion counts here; bosses without a Mythic entry pass vacuously.
        return singleBossConfigs.All(config =>
            config.diffConfigs.Where(diffConfig => diffConfig.bossDifficulty == BossDifficulty.Mythic).All(diffConfig => 
                { return BossRushESAsync.Single.GetCompleted(config.id, diffConfig.bossDifficulty);}));
    }
}
