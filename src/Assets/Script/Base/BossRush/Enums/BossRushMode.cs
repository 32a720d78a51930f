/// <summary>
/// Enum de cada modo de Boss Rush
/// </summary>
public enum BossRushMode
{
    /// <summary>
    /// Single is 0, so an unset field holds Single.
    /// </summary>
    Single,    // Only player
    Group      // 1 player and 1 or more teamlmates
}
