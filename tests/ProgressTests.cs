/*
 * Checks the progress and achievement controllers: counters written through feedbacks and
 * ProgressController calls, and achievements reported to Steam and to the global save. Each test
 * first sets up the managers through QuestScene.Managers. It then plays MMFeedbacks or calls the
 * shared ProgressController.Progress instance and steps the engine. Results are read back from a
 * fresh component, from Steamworks user stats through OnSteam, or from ESAsync. Every test ends by
 * requiring an empty engine error list.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Scripts.Controller.AchievementControllers;
using Scripts.Controller.ProgressControllers;
using Steamworks;
using Tests.Scenes;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ProgressTests : GameTest
    {
        /// <summary>
        /// This is true only if the Steamworks call succeeds and reports the achievement as
        /// achieved, so a failed lookup counts as not unlocked.
        /// </summary>
        static bool OnSteam(string id) => SteamUserStats.GetAchievement(id, out var achieved) && achieved;

        // The gem and lore feedbacks, a chest, a boss, a weapon and an ability are counted, saved and read back on load.
        [Fact]
        public void ProgressCountersAreSavedAndLoadedBack()
        {
            QuestScene.Managers();
            // Both feedback components are attached before PlayFeedbacks, so one play records the
            // gem and the lore point together.
            var feedbacks = new GameObject("Pickup").AddComponent<MMFeedbacks>();
            feedbacks.gameObject.AddComponent<GemPickedFeedback>().gem = ProgressConstants.Gems.BloodDebt;
            feedbacks.gameObject.AddComponent<LorePointFeedback>().lorePoint = (ProgressConstants.LorePoints)33;
            feedbacks.PlayFeedbacks();
            var progress = ProgressController.Progress;
            progress.OpenChest(ProgressConstants.ChestType.Gold);
            progress.saveBossDefeated(3);
            progress.WeaponObtain((ProgressConstants.KingWeapons)2);
            progress.AbilityObtain((ProgressConstants.KingAbilities)4);

            // A second ProgressController is expected to load the saved counters by itself, so
            // these asserts check what was saved rather than the running instance.
            var loaded = new GameObject("Loaded").AddComponent<ProgressController>();
            Assert.Equal(1, loaded.gems1);
            Assert.Equal(new[] { 0, 4 }, new[] { loaded.lorePoints1, loaded.lorePoints2 });
            Assert.Equal(1, loaded.goldChestsOpened);
            Assert.True(loaded.isBossDefeated(3));
            // The expected 4 and 16 equal 1 << 2 and 1 << 4, which match the weapon cast from 2
            // and the ability cast from 4.
            Assert.Equal(new[] { 4, 16 }, new[] { loaded.kingWeapons, loaded.kingAbilities });
            Assert.Empty(EngineLoop.Errors);
        }

        // Owning the seventh weapon unlocks the achievement: saved in the global file and set on Steam.
        [Fact]
        public void AllWeaponsUnlockTheirAchievementOnSteam()
        {
            QuestScene.Managers();
            // The check comes before each obtain, so the achievement must stay unset through
            // weapons 0 to 5. It may be set only after the seventh weapon, index 6.
            for (int weapon = 0; weapon < 7; weapon++)
            {
                Assert.False(OnSteam(AchievementConstants.Game.GetAllWeapons));
                ProgressController.Progress.WeaponObtain((ProgressConstants.KingWeapons)weapon);
                EngineLoop.Step();
            }
            Assert.True(OnSteam(AchievementConstants.Game.GetAllWeapons));
            Assert.True(ESAsync.LoadGlobal(AchievementConstants.Game.GetAllWeapons, false));
            Assert.Empty(EngineLoop.Errors);
        }

        // A battle's feedbacks count the eggs caught between its start and its end, and then grant the challenge.
        [Fact]
        public void BattleFeedbacksGrantTheirChallenge()
        {
            QuestScene.Managers();
            // Each call makes a new feedback object for the same activation, plays it at the
            // origin and steps once, so each phase is processed before the next one is played.
            AchievementActivatedFeedback Play(AchievementActivatedFeedback.AchievementActivationOrderType order)
            {
                var feedback = new GameObject("Battle").AddComponent<AchievementActivatedFeedback>();
                feedback.activation = AchievementActivation.WormorokEggs;
                feedback.orderType = order;
                feedback.Play(Vector3.zero);
                EngineLoop.Step();
                return feedback;
            }
            Play(AchievementActivatedFeedback.AchievementActivationOrderType.StartBattle);
            // Fifteen place events are sent between the battle's start and its end.
            for (int egg = 0; egg < 15; egg++) Play(AchievementActivatedFeedback.AchievementActivationOrderType.PlaceEvent);
            Play(AchievementActivatedFeedback.AchievementActivationOrderType.EndBattle);
            EngineLoop.Step();
            Assert.True(OnSteam(AchievementConstants.Challenges.DefeatWormorokAfterCatching25Eggs));
            Assert.Empty(EngineLoop.Errors);
        }

        // Achievements are refused on Easy; finishing a quest on Easy keeps "Erudite" refused on Normal too.
        [Fact]
        public void AchievementsCheckDifficultyAndUniqueConditions()
        {
            // Managers returns the game state. Its difficulty is switched later by assigning the
            // field directly.
            var game = QuestScene.Managers(Difficulty.Easy);
            var feedbacks = new GameObject("Achievement").AddComponent<MMFeedbacks>();
            var feedback = feedbacks.gameObject.AddComponent<AchievementFeedback>();
            feedback.achievement = AchievementConstants.Game.FinishTutorial;
            // The tutorial is played on Easy and quest 28 is set to stage 3, and neither may reach
            // Steam.
            feedbacks.PlayFeedbacks();
            PersistentSingleton<QuestManager>.Instance.SetQuestStage(QuestManager.QuestId.Quest28, 3);
            EngineLoop.Step();
            Assert.False(OnSteam(AchievementConstants.Game.FinishTutorial));

            // The same feedbacks component is replayed twice: first with the tutorial achievement,
            // which now unlocks on Normal, then switched to FinishAllQuests, which stays locked.
            game._difficulty = Difficulty.Normal;
            feedbacks.PlayFeedbacks();
            feedback.achievement = AchievementConstants.Lore.FinishAllQuests;
            feedbacks.PlayFeedbacks();
            EngineLoop.Step();
            Assert.True(OnSteam(AchievementConstants.Game.FinishTutorial));
            Assert.False(OnSteam(AchievementConstants.Lore.FinishAllQuests));
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
