/*
 * Extra condition an achievement can demand; None is zero, and each other value requires never
 * doing one action in easy mode.
 */
namespace Scripts.Controller.AchievementControllers {
    public enum UniqueCondition {
        None,
        NeverKillBossOnEasyModeRequired,
        NeverPickItemGlassOnEasyModeRequired,
        NeverPickSkillPointOnEasyModeRequired,
        NeverPickGemOnEasyModeRequired,
        NeverPickHealthOnEasyModeRequired,
        NeverFinishQuestOnEasyModeRequired,
        NeverFinishCollectionOnEasyModeRequired
    }
}
