/// <summary>
/// Values of the "status" parameter of the ghost swords' animator (0 is the idle that ResetGhost also sets).
/// </summary>
public enum ClassStatus
{
    Idle,
    Attack,
    Dodge
}
