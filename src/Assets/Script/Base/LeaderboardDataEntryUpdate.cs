/// <summary>
/// One score update: an integer score plus an array of extra integers.
/// </summary>
public struct LeaderboardDataEntryUpdate
{
    public int score;
    public int[] additionalData;
}
