public class QuestReward {
   public int Gold { get; }
   public int DarkMatter { get; }

   public QuestReward(int gold, int darkMatter) {
      Gold = gold;
      DarkMatter = darkMatter;
   }
}
