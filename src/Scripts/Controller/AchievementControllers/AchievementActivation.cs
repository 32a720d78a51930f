/*
 * Kinds of achievement trigger, most pairing a subject with a limit to keep; values follow
 * declaration order, so reordering shifts them.
 */
namespace Scripts.Controller.AchievementControllers {
    public enum AchievementActivation {
        WormorokEggs,
        AINoHeal,
        BeholderNoFool,
        SwordNoFail,
        RobotNoDoubleJump,
        PhoenixNoTeleport,
        GaribaldiNoArrow,
        DevourerEastThirtyMinutes,
        DevourerWestNoArrow,
        KingCloneNoHeal,
        ChaosFirstTry,
        QueenNoFlash,
        EndGameRush,
        EasyModeKillBoss
    }
}
