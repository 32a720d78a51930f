// The "attackStatus" values of the lich skeleton's animator, set by its attack action.
public enum BrarolioStatusLichAISkeleton
{
    Idle = 0,
    ChargeAttack = 1
}
