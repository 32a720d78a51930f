using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static Tests.Scenes.BossArenaScene;

namespace Tests
{
    public class BossWastelandTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public BossWastelandTests(ITestOutputHelper o) { _out = o; }

        // Let into its room, the boss sets the King's health from his hearts and walks between ceiling, walls and floor
        // through its five attacks (absorbed souls, side souls, soul projectiles that burst, platforms, lasers); once the
        // King's sword has taken its health, it ends its attack, dies and saves its defeat.
        [Fact]
        public void WastelandBossFightRunsToItsDefeat()
        {
            var b = BossWastelandScene.Build();
            var seen = new HashSet<string>();
            // Watch records which of the five attacks have appeared. Four leave a clone in the
            // scene; the laser shows as status 1 on its animator. It hands back the caller's
            // condition, so it can run as the RunUntil predicate.
            bool Watch(bool done)
            {
                foreach (var name in new[] { "BlackMassRotation(Clone)", "SideSoul(Clone)", "ProjectileSoul(Clone)", "Platform(Clone)" })
                    if (GameObject.Find(name) != null) seen.Add(name);
                if (b.MovingLaser.GetInteger("status") == 1) seen.Add("Laser");
                return done;
            }

            b.Boss.gameObject.SetActive(true);
            EngineLoop.Step(2);
            Assert.True(LevelManager.Instance.ReloadLevelOnPlayerDeath);
            Assert.Equal(120, ESAsync.Load("currentHealth", 0));
            Assert.Equal(100, b.Health.CurrentHealth);
            // The argument is evaluated before Watch looks at this frame, so the run ends one
            // frame after the fifth attack is first seen.
            Assert.True(EngineLoop.RunUntil(() => Watch(seen.Count == 5), 200f));

            Hit(b.Health, 100);
            Assert.True(EngineLoop.RunUntil(() => b.Boss == null, 40f));
            Assert.Equal(1, ESAsync.Load("Bosses.Defeated", 0));
            Assert.False(LevelManager.Instance.ReloadLevelOnPlayerDeath);
            AssertNoErrors(_out);
        }

        // In a Boss Rush room (hard mode), the boss's death freezes the King and reports to the run, which ends completed.
        [Fact]
        public void InBossRushTheBossDeathCompletesTheRun()
        {
            var b = BossWastelandScene.Build(hardMode: true);
            BossRush(b.S, BossId.Devourer);
            b.Boss.gameObject.SetActive(true);
            EngineLoop.Step(2);
            Hit(b.Health, 100);
            Assert.True(EngineLoop.RunUntil(() => b.S.Game.CantPause, 60f));
            // Freezing the King comes first. The run is marked completed only later, within the
            // five seconds run below.
            Assert.False(BossRushESAsync.Single.GetCompleted(BossId.Devourer, BossDifficulty.Normal));
            EngineLoop.Run(5f);
            Assert.True(BossRushESAsync.Single.GetCompleted(BossId.Devourer, BossDifficulty.Normal));
            // A Boss Rush win writes no defeat to save slot 0.
            Assert.Equal(0, ESAsync.LoadFromSlot(0, "Bosses.Defeated", 0));
            AssertNoErrors(_out);
        }
    }
}
