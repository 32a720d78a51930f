/*
 * Quest progress is one stage index into the ordered Stages list, and Started and Completed are
 * derived from that index rather than stored.
 */
using System.Collections.Generic;
using UnityEngine;

public class Quest {
   private int _currentStageIndex;

   public QuestManager.QuestId Id { get; }
   public bool MainStory { get; }
   public string Title { get; set; }
   public List<QuestStage> Stages { get; }

   public int CurrentStageIndex {
      get => _currentStageIndex;
      // Out-of-range values are clamped: with 4 stages, setting 7 stores 3 and setting -2 stores
      // 0.
      set => _currentStageIndex = Mathf.Clamp(value, 0, Stages.Count - 1);
   }

   public QuestStage CurrentStage => Stages[_currentStageIndex];
   public bool Started => _currentStageIndex > 0;
   /// <summary>
   /// Sitting on the last stage counts as completed, so a one-stage quest reads as completed from
   /// the start.
   /// </summary>
   public bool Completed => _currentStageIndex >= Stages.Count - 1;

   public Quest(QuestManager.QuestId questId, bool completed, string title, List<QuestStage> stages) {
      Id = questId;
      MainStory = completed;
      Title = title;
      Stages = stages;
   }
}
