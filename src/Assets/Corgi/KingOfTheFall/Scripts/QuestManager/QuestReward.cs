/// <summary>
/// Immutable quest reward of gold and dark matter, with dark matter defaulting to zero.
/// </summary>
public class QuestReward {
   public int Gold { get; }
   public int DarkMatter { get; }

   public QuestReward(int gold, int darkMatter = 0) {
      Gold = gold;
      DarkMatter = darkMatter;
   }
}
