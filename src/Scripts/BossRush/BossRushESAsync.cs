/// <summary>
/// Boss Rush records (attempts, completions and best results) kept in the game's save slot through ESAsync,
/// also while a run plays in its own slot (the game's slot + RunSlotOffset, as MainMenuController resumes it)
/// </summary>
public static class BossRushESAsync
{
    public const int RunSlotOffset = 6;

    /// <summary>
    /// The game's slot of the current slot (a run's slot stands RunSlotOffset after it)
    /// </summary>
    public static int GameSlot => ESAsync.CurrentSlot >= RunSlotOffset ? ESAsync.CurrentSlot - RunSlotOffset : ESAsync.CurrentSlot;

    public static int RunSlot => GameSlot + RunSlotOffset;

    private static T Load<T>(string key, T defaultValue)
    {
        return GameSlot < 0 ? defaultValue : ESAsync.LoadFromSlot(GameSlot, key, defaultValue);
    }

    private static void Save<T>(string key, T value)
    {
        if (GameSlot >= 0) ESAsync.SlotSave(GameSlot, key, value);
    }

    /// <summary>
    /// One boss at one difficulty; the record is the least share of the boss's health (%) left when the King fell
    /// </summary>
    public static class Single
    {
        private static string Key(BossId boss, BossDifficulty difficulty, string field) => $"BossRush.Single.{boss}.{difficulty}.{field}";

        public static int GetAttempts(BossId boss, BossDifficulty difficulty) => Load(Key(boss, difficulty, "Attempts"), 0);

        public static bool GetCompleted(BossId boss, BossDifficulty difficulty) => Load(Key(boss, difficulty, "Completed"), false);

        public static int GetRecord(BossId boss, BossDifficulty difficulty) => Load(Key(boss, difficulty, "Record"), 100);

        public static void AddAttempt(BossId boss, BossDifficulty difficulty)
        {
            Save(Key(boss, difficulty, "Attempts"), GetAttempts(boss, difficulty) + 1);
        }

        public static void SetCompleted(BossId boss, BossDifficulty difficulty)
        {
            Save(Key(boss, difficulty, "Completed"), true);
            Save(Key(boss, difficulty, "Record"), 0);
        }

        public static void SetRecord(BossId boss, BossDifficulty difficulty, int bossHealthLeft)
        {
            if (bossHealthLeft < GetRecord(boss, difficulty)) Save(Key(boss, difficulty, "Record"), bossHealthLeft);
        }
    }

    /// <summary>
    /// A group of bosses, with or without healing between fights; the record is the most bosses defeated in a run
    /// </summary>
    public static class Group
    {
        private static string Key(string group, bool noHeal, string field) => $"BossRush.Group.{group}.{(noHeal ? "NoHeal" : "Heal")}.{field}";

        public static int GetAttempts(string group, bool noHeal) => Load(Key(group, noHeal, "Attempts"), 0);

        public static bool GetCompleted(string group, bool noHeal) => Load(Key(group, noHeal, "Completed"), false);

        public static int GetRecord(string group, bool noHeal) => Load(Key(group, noHeal, "Record"), 0);

        public static void AddAttempt(string group, bool noHeal)
        {
            Save(Key(group, noHeal, "Attempts"), GetAttempts(group, noHeal) + 1);
        }

        public static void SetCompleted(string group, bool noHeal)
        {
            Save(Key(group, noHeal, "Completed"), true);
        }

        public static void SetRecord(string group, bool noHeal, int bossesDefeated)
        {
            if (bossesDefeated > GetRecord(group, noHeal)) Save(Key(group, noHeal, "Record"), bossesDefeated);
        }
    }
}
