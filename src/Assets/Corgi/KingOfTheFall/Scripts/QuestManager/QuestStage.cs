/// <summary>
/// One quest step with an editable description and an optional reward, which stays null under the
/// one-argument constructor.
/// </summary>
public class QuestStage {
   public string Description { get; set; }
   public QuestReward Reward { get; }

   public QuestStage(string description) {
      Description = description;
   }

   public QuestStage(string description, QuestReward reward) {
      Description = description;
      Reward = reward;
   }
}
