/*
 * On wake, starts quest 37 and shows a new-quest notice when the save has no Quest37 entry, holds
 * HRCryptBossDead, and has quest 8 at stage 5.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class DLCGaribaldiController : MonoBehaviour
{
    private void Awake()
    {
        if (!ESAsync.KeyExists("Quest.Quest37") && ESAsync.KeyExists("HRCryptBossDead") && ESAsync.Load("Quest.Quest8", -1) == 5)
        {
            QuestManager.Instance.SetQuestStage(QuestManager.QuestId.Quest37, 1);
            FindObjectOfType<QuestInfoText>()?.QuestText(QuestManager.QuestId.Quest37.ToString(), QuestManager.QuestNewUpdatedDone.New.ToString());
        }
    }
}
