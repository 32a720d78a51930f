/*
 * Three seconds after Awake, a DOTween delayed call checks the boss-rush content and saved quest
 * stages, then starts or advances quest 40 and shows a quest notice each time. Both checks run
 * once per wake, in order.
 */
using _0___Telvitor.Scripts.Controller.ExternalContent;
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine;

public class DLCBossRushQuestController : MonoBehaviour
{
    private void Awake()
    {
        DOVirtual.DelayedCall(3, () =>
        {
            // Starts quest 40 only when it has not begun (stage below 1) and quest 3 is past stage
            // 2.
            if (ExternalContentController.Controller.CheckContent(ExternalContentType.BossRush) 
                && QuestManager.Instance.GetQuestStage(QuestManager.QuestId.Quest40) < 1
                && QuestManager.Instance.GetQuestStage(QuestManager.QuestId.Quest3) > 2)
            {
                QuestManager.Instance.SetQuestStage(QuestManager.QuestId.Quest40, 1);
                FindObjectOfType<QuestInfoText>()?.QuestText(QuestManager.QuestId.Quest40.ToString(), QuestManager.QuestNewUpdatedDone.New.ToString());
            }
            // Moves the quest from stage 3 to 4 once the save holds QueenBossDeath. A start at
            // stage 1 just above can never also match this check, because it needs stage 3.
            if (ExternalContentController.Controller.CheckContent(ExternalContentType.BossRush) 
                && QuestManager.Instance.GetQuestStage(QuestManager.QuestId.Quest40) == 3 && ESAsync.KeyExists("QueenBossDeath"))
            {
                QuestManager.Instance.SetQuestStage(QuestManager.QuestId.Quest40, 4);
                FindObjectOfType<QuestInfoText>()?.QuestText(QuestManager.QuestId.Quest40.ToString(), QuestManager.QuestNewUpdatedDone.Updated.ToString());
            }
        });
    }
}
