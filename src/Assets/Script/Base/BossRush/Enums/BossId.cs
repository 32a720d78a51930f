/// <summary>
/// Boss identifiers with implicit values 0 through 14 in declaration order.
/// </summary>
public enum BossId
{
    Beholder,
    Cradle,
    DarkKing,
    Devourer,
    Emperor,
    Garibaldi,
    AI,
    Sword,
    Phoenix,
    Queen,
    SupremeAurora,
    Slime,
    Wormorok,
    Garibaldo,
    Mechas
}
