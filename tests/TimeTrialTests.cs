using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using Rewired;
using Tests.Scenes;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class TimeTrialTests : GameTest
    {
        [Fact]
        public void MonolithTakesTheKingToHisTrial()
        {
            TimeTrialScene.Build();
            // The first argument picks the Trial2 scene; the second is saved as the entry index to
            // return to.
            TimeTrialScene.Monolith(2, 5).GoToTrial();

            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Trial2", 5f));
            Assert.Equal(KingScene.Level, ESAsync.Load("TrialLastSceneName", ""));
            Assert.Equal(5, ESAsync.Load("TrialLastSceneIndex", 0));
            Assert.Contains(GameManager.Instance.PointsOfEntry, p => p.LevelName == "Trial2" && p.PointOfEntryIndex == 0);
            Assert.Empty(EngineLoop.Errors);
        }

        // A 12-second run of the first trial: gold (platinum under 10 s, gold under 15 s).
        [Fact]
        public void TrialIsTimedMedalledSavedAndShownOnPromptAndWheel()
        {
            // GoToNextLevel at the end reads this saved scene and index, so it must land on
            // WOTFTown at entry 5.
            TimeTrialScene.Build(save: new Dictionary<string, object> { ["TrialLastSceneName"] = "WOTFTown", ["TrialLastSceneIndex"] = 5 });
            var trial = TimeTrialScene.Trial(0);
            EngineLoop.Run(2f);
            Assert.Equal(1, ESAsync.Load("Quest.Quest39", 0));

            trial.StartTimeTrial();
            // Though 13 s pass before EndTimeTrial, the saved best is expected just under 12 s and
            // shown as 00:11.94.
            EngineLoop.Run(13f);
            // While a trial runs, the King's dash cooldown and jump count are expected at these
            // values.
            Assert.Equal(0.5f, KingVariables._characterDash.DashCooldown);
            Assert.Equal(2, KingVariables._characterJump.NumberOfJumps);
            trial.EndTimeTrial();
            EngineLoop.Run(7f);
            RewiredInput.Press("UISubmit");
            EngineLoop.Run(2f);

            var save = new ES3File($"{Application.persistentDataPath}/savefile0.save", true);
            float best = save.Load("Trial0.PersonalBest", 0f);
            Assert.InRange(best, 11.9f, 12f);
            Assert.Equal(3, save.Load("Trial0MedalIndex", 0));
            Assert.Equal(1, save.Load("Progress.MedalBronzeTrials", 0));
            // The ghost's last timestamp equals the personal best, so it is recorded up to the
            // finish.
            Assert.Equal(best, save.Load("Trial0.Ghost", new Dictionary<float, Vector3>()).Keys.Max());
            Assert.Equal(1, TimeTrialScene.Get<Animator>(trial, "endTrialAnimator").GetInteger("Medal"));

            var prompt = TimeTrialScene.Prompt(TimeTrialScene.Monolith(0, 5));
            var wheel = TimeTrialScene.Wheel(OnlineScene.Board(null, LeaderboardId.WotFTrial));
            EngineLoop.Step();
            wheel.OpenWheel();
            EngineLoop.Step(2);
            // The monolith prompt and the wheel must both show the same saved best and the gold
            // threshold.
            foreach (var shown in new object[] { prompt, wheel })
            {
                Assert.Equal("00:11.94", TimeTrialScene.Get<TextMeshProUGUI>(shown, "bestText").text);
                Assert.Equal("00:15.00", TimeTrialScene.Get<TextMeshProUGUI>(shown, "goldMedalText").text);
                Assert.True(TimeTrialScene.Get<GameObject>(shown, "goldMedal").activeSelf);
            }

            trial.GoToNextLevel();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "WOTFTown", 5f));
            Assert.Contains(GameManager.Instance.PointsOfEntry, p => p.LevelName == "WOTFTown" && p.PointOfEntryIndex == 5);
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
