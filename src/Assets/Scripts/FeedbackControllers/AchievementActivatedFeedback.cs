/*
 * Runs one achievement check, chosen by activation, each time the feedback plays, for the battle
 * phase that orderType names: StartBattle, PlaceEvent or EndBattle. The check runs one frame after
 * the play, from a coroutine. Some checks act only at EndBattle: they test state as it stands
 * then, such as LevelManager's playedTime, a bow permission, the jump count or the difficulty, and
 * grant an achievement or save a flag. Other checks forward each phase to the Achievements
 * tracker, which keeps the battle's state between calls. Those checks need separate instances with
 * the same activation: one for the start, one for each in-battle event and one for the end.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Scripts.Controller.AchievementControllers;
using UnityEngine;
using static Scripts.Controller.AchievementControllers.AchievementController;

[FeedbackPath("AchievementActivatedEvent")]
public class AchievementActivatedFeedback : MMFeedback
{
    /// <summary>
    /// The battle phase this instance reports. A phase that a check does not handle is ignored by
    /// it; for example, EndBattle-only checks do nothing on StartBattle or PlaceEvent.
    /// </summary>
    public enum AchievementActivationOrderType
    {
        StartBattle,
        PlaceEvent,
        EndBattle
    }

    /// <summary>
    /// Selects which check runs. A value that is not listed in the switch makes the play do
    /// nothing.
    /// </summary>
    public AchievementActivation activation;
    public AchievementActivationOrderType orderType;

    /// <summary>
    /// Only starts the coroutine, so the check does not run inside the play call itself.
    /// </summary>
    protected override void CustomPlayFeedback(Vector3 position, float attenuation = 1)
    {
        StartCoroutine(CheckActivatedAchievements());
    }

    private IEnumerator CheckActivatedAchievements()
    {
        // Waits one frame, so the check reads played time, bow flags, jumps or difficulty as they
        // stand on the next frame.
        yield return null;
        switch (activation)
        {
            case AchievementActivation.DevourerEastThirtyMinutes:
                CheckDevourerEastIn30Min();
                break;
            case AchievementActivation.GaribaldiNoArrow:
                CheckGaribaldiNoBow();
                break;
            case AchievementActivation.BeholderNoFool:
                CheckBeholderFooling();
                break;
            case AchievementActivation.SwordNoFail:
                CheckSwordFailing();
                break;
            case AchievementActivation.AINoHeal:
                CheckAIHealing();
                break;
            case AchievementActivation.WormorokEggs:
                CheckEggSplattered();
                break;
            case AchievementActivation.RobotNoDoubleJump:
                CheckRobotNoDoubleJump();
                break;
            case AchievementActivation.PhoenixNoTeleport:
                CheckPhoenixNoTeleport();
                break;
            case AchievementActivation.DevourerWestNoArrow:
                CheckDevourerWestNoArrows();
                break;
            case AchievementActivation.KingCloneNoHeal:
                CheckKingCloneNoHeal();
                break;
            case AchievementActivation.ChaosFirstTry:
                CheckChaosFirstTry();
                break;
            case AchievementActivation.QueenNoFlash:
                CheckQueenFlashLight();
                break;
            case AchievementActivation.EndGameRush:
                CheckRushFullGame();
                break;
            case AchievementActivation.EasyModeKillBoss:
                EasyModeKillBoss();
                break;
        }
    }

    /// <summary>
    /// Grants the achievement only at EndBattle, and only when playedTime is strictly below 18000
    /// in LevelManager's units. A value of 17999 qualifies; exactly 18000 does not.
    /// </summary>
    private void CheckRushFullGame()
    {
        if (orderType == AchievementActivationOrderType.EndBattle &&
            Singleton<LevelManager>.Instance.playedTime < 18000)
            Achievements.achieve(AchievementConstants.Game.DoAFastRunBaby, true);
    }

    /// <summary>
    /// Same pattern as the full-game check, with a tighter limit. A playedTime of 1799 grants the
    /// achievement, while 1800 or more grants nothing.
    /// </summary>
    private void CheckDevourerEastIn30Min()
    {
        if (orderType == AchievementActivationOrderType.EndBattle &&
            Singleton<LevelManager>.Instance.playedTime < 1800)
            Achievements.achieve(AchievementConstants.Challenges.DefeatDevourerInLessThan30Min, true);
    }

    /// <summary>
    /// Opens and closes a tracked battle and has no PlaceEvent case, so in-battle plays with this
    /// activation do nothing.
    /// </summary>
    private void CheckDevourerWestNoArrows()
    {
        switch (orderType)
        {
            case (AchievementActivationOrderType.StartBattle):
                // ToString gives the enum member's name, which becomes the key the tracker
                // receives. Renaming the enum member changes that key.
                Achievements.startActivatedAchievementBattle(AchievementActivation.DevourerWestNoArrow.ToString());
                break;
            case (AchievementActivationOrderType.EndBattle):
                Achievements.endActivatedAchievementBattle();
                break;
        }
    }

    /// <summary>
    /// Tracked battle. Each PlaceEvent play reports one fooling to the tracker between the start
    /// call and the end call.
    /// </summary>
    private void CheckBeholderFooling()
    {
        switch (orderType)
        {
            case (AchievementActivationOrderType.StartBattle):
                Achievements.startActivatedAchievementBattle(AchievementActivation.BeholderNoFool.ToString());
                break;
            case (AchievementActivationOrderType.PlaceEvent):
                Achievements.gotFooledByBeholder();
                break;
            case (AchievementActivationOrderType.EndBattle):
                Achievements.endActivatedAchievementBattle();
                break;
        }
    }

    /// <summary>
    /// Tracked battle. Each PlaceEvent play reports one played puzzle.
    /// </summary>
    private void CheckSwordFailing()
    {
        switch (orderType)
        {
            case (AchievementActivationOrderType.StartBattle):
                Achievements.startActivatedAchievementBattle(AchievementActivation.SwordNoFail.ToString());
                break;
            case (AchievementActivationOrderType.PlaceEvent):
                Achievements.puzzlePlayed();
                break;
            case (AchievementActivationOrderType.EndBattle):
                Achievements.endActivatedAchievementBattle();
                break;
        }
    }

    /// <summary>
    /// Tracked battle. Each PlaceEvent play reports that the AI healed itself.
    /// </summary>
    private void CheckAIHealing()
    {
        switch (orderType)
        {
            case (AchievementActivationOrderType.StartBattle):
                Achievements.startActivatedAchievementBattle(AchievementActivation.AINoHeal.ToString());
                break;
            case (AchievementActivationOrderType.PlaceEvent):
                Achievements.allowedAIHealItself();
                break;
            case (AchievementActivationOrderType.EndBattle):
                Achievements.endActivatedAchievementBattle();
                break;
        }
    }

    /// <summary>
    /// Tracked battle. Each PlaceEvent play reports one splattered egg.
    /// </summary>
    private void CheckEggSplattered()
    {
        switch (orderType)
        {
            case (AchievementActivationOrderType.StartBattle):
                Achievements.startActivatedAchievementBattle(AchievementActivation.WormorokEggs.ToString());
                break;
            case (AchievementActivationOrderType.PlaceEvent):
                Achievements.splatteredEgg();
                break;
            case (AchievementActivationOrderType.EndBattle):
                Achievements.endActivatedAchievementBattle();
                break;
        }
    }

    /// <summary>
    /// Grants the achievement at EndBattle only when light arrows are not permitted on the bow
    /// controller at that moment. The check does not look at what happened earlier in the fight.
    /// </summary>
    private void CheckGaribaldiNoBow()
    {
        if (orderType == AchievementActivationOrderType.EndBattle && !KingVariables._bowController.lightArrowPermitted)
            Achievements.achieve(AchievementConstants.Challenges.DefeatGaribaldiWithoutArrows, true);
    }

    /// <summary>
    /// Reads the configured jump count at EndBattle. A value of 1, or 0, qualifies; a value of 2 or
    /// more does not.
    /// </summary>
    private void CheckRobotNoDoubleJump()
    {
        if (orderType == AchievementActivationOrderType.EndBattle && KingVariables._characterJump.NumberOfJumps <= 1)
            Achievements.achieve(AchievementConstants.Challenges.DefeatRobotWithoutDoubleJump, true);
    }

    /// <summary>
    /// Grants the achievement at EndBattle only when the crystal arrow is not permitted at that
    /// moment.
    /// </summary>
    private void CheckPhoenixNoTeleport()
    {
        if (orderType == AchievementActivationOrderType.EndBattle && !KingVariables._bowController.crystalArrowPermitted)
            Achievements.achieve(AchievementConstants.Challenges.DefeatPhoenixWithoutTeleportArrow, true);
    }

    /// <summary>
    /// Tracked battle. Each PlaceEvent play reports one heal by the king clone.
    /// </summary>
    private void CheckKingCloneNoHeal()
    {
        switch (orderType)
        {
            case (AchievementActivationOrderType.StartBattle):
                Achievements.startActivatedAchievementBattle(AchievementActivation.KingCloneNoHeal.ToString());
                break;
            case (AchievementActivationOrderType.PlaceEvent):
                Achievements.KingCloneHeal();
                break;
            case (AchievementActivationOrderType.EndBattle):
                Achievements.endActivatedAchievementBattle();
                break;
        }
    }

    /// <summary>
    /// Opens and closes a tracked battle. PlaceEvent plays are ignored.
    /// </summary>
    private void CheckChaosFirstTry()
    {
        switch (orderType)
        {
            case (AchievementActivationOrderType.StartBattle):
                Achievements.startActivatedAchievementBattle(AchievementActivation.ChaosFirstTry.ToString());
                break;
            case (AchievementActivationOrderType.EndBattle):
                Achievements.endActivatedAchievementBattle();
                break;
        }
    }

    /// <summary>
    /// Tracked battle. Each PlaceEvent play reports one flash from the queen.
    /// </summary>
    private void CheckQueenFlashLight()
    {
        switch (orderType)
        {
            case (AchievementActivationOrderType.StartBattle):
                Achievements.startActivatedAchievementBattle(AchievementActivation.QueenNoFlash.ToString());
                break;
            case (AchievementActivationOrderType.PlaceEvent):
                Achievements.gotFlashedByQueen();
                break;
            case (AchievementActivationOrderType.EndBattle):
                Achievements.endActivatedAchievementBattle();
                break;
        }
    }

    /// <summary>
    /// Grants nothing. At EndBattle on Easy difficulty it writes false under the restrictive key.
    /// On any other difficulty nothing is written, and the stored value stays as it was.
    /// </summary>
    private void EasyModeKillBoss()
    {
        if (orderType == AchievementActivationOrderType.EndBattle
            && PersistentSingleton<GameManager>.Instance._difficulty == Difficulty.Easy)
        {
            Debug.Log("KillBoss on EasyMode");
            ESAsync.Save<bool>(AchievementRestrictiveConstants.NeverKillBossOnEasyMode, false);
        }
    }
}
