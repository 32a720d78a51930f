/*
 * Sets a quest's stage in QuestManager when played, either to the fixed stage or to the stored
 * stage plus one. It can also show quest text, and it mirrors Quest3's stage into
 * MobsCollectionController.
 */
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using Scripts.Controller.MobsCollectionControllers;
using UnityEngine;
using Fungus;
using MoreMountains.Tools;

[FeedbackPath("EasySave/Save Quest Stage")]
public class SetQuestStageFeedback : MMFeedback
{
		[SerializeField] private QuestManager.QuestId questId;
		[SerializeField] private bool addOneToStage;
		
		[BoxGroup("QuestStage"), HideIf("addOneToStage"), SerializeField]  
		private int stage;
		
		[SerializeField] private bool launchQuestInfoText;		
		
		[BoxGroup("QuestText"), ShowIf("launchQuestInfoText"), SerializeField]  
		private QuestManager.QuestNewUpdatedDone questType = QuestManager.QuestNewUpdatedDone.Updated;

		protected override void CustomPlayFeedback(Vector3 position, float attenuation = 1.0F)
		{
				if(!Active)
				{
						return;
				}

				if (addOneToStage)
				{
					// Writes the result back into the serialized stage field, so a stored stage of
					// 2 sets 3 and the component keeps 3.
					int questStage = PersistentSingleton<QuestManager>.Instance.GetQuestStage(questId);
					stage = ++questStage;
				}
				
				PersistentSingleton<QuestManager>.Instance.SetQuestStage(questId, stage);
				
				if (launchQuestInfoText)
				{
						// Runs after SetQuestStage, so IsNextStageLast is asked about the updated
						// stage. If no QuestInfoText is found, the text is skipped.
						if (!PersistentSingleton<QuestManager>.Instance.IsNextStageLast(questId))
						{
								FindObjectOfType<QuestInfoText>()?.QuestText(questId.ToString(), questType.ToString());	
						}
						else
						{
								FindObjectOfType<QuestInfoText>()?.DoneQuestText(questId.ToString());
						}	
				}	
				
				if(questId == QuestManager.QuestId.Quest3)
				{
						MobsCollectionController.CurrentQuest3State = stage;
				}
		}
}
