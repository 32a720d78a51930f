/// <summary>
/// Wait options: none, or measured from last-wave start, kills or loot pickups.
/// </summary>
public enum WaitTimeType
{
    NoWait,
    FromStartLastWave,
    FromEnemiesKilledLastWave,
    FromEnemiesKilledAllLastWave,
    FromLootsPickedLastWave,
    FromLootsPickedAllLastWave
    
}
