// The "status" values of the skeletons' animators, set by their AI actions (4 is the giant's turn, set by its turn
// action as a number).
public enum BrarolioStatusAISkeleton
{
    Idle = 0,
    Attack = 1,
    GiantHeavyAttack = 2,
    GiantRecovery = 3,
    GiantPostAttack = 5,
    GolemIdle = 6,
    GolemPrepareAttack = 7,
    GolemAttack = 8,
    GolemSkateforward = 9
}
