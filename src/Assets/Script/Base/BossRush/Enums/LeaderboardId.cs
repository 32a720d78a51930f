/// <summary>
/// Leaderboard identifiers, period kinds and sort directions; all members take implicit values from
/// zero, so reordering renumbers them.
/// </summary>
public enum LeaderboardId
{
    TrialsTimes,
    WotFTrial,
    HeroesRestTrial,
    LightTowerTrial,
    ForgeTrial,
    AscensionCaveTrial,
    CradleOfLightTrial,
    PotDTrial,
    UnderseaTrial,
    AbyssTrial,
    EotWTrial,
    RoyalStairsTrial,
    BrarolioPalaceTrial,
    CosmosTrial,
}

public enum LeaderboardPeriod
{
    Unique,
    Daily
}

public enum Order
{
    Descendant,
    Ascendant
}
