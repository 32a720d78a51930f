using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static Tests.Scenes.BossArenaScene;

namespace Tests
{
    public class BossInfiniteSeaTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public BossInfiniteSeaTests(ITestOutputHelper o) { _out = o; }

        // Started by its room, the boss rises, sends its waves between the sea spikes and its projectiles, then hides among
        // its illusions: a fake hit only ends the round, each true hit takes a phase, and the third one kills it and saves it.
        [Fact]
        public void InfiniteSeaBossFightRunsToItsDefeat()
        {
            var b = BossInfiniteSeaScene.Build();
            var seen = new HashSet<string>();
            // Watch records the boss's state and any wave, projectile or spike present on each
            // frame, then passes the stop condition through. The set therefore holds everything
            // seen along the way, not only at the end.
            bool Watch(bool done)
            {
                seen.Add(State(b.Boss));
                foreach (var name in new[] { "SeaWave(Clone)", "SeaProjectile(Clone)", "BottomSpikes" })
                    if (GameObject.Find(name) != null) seen.Add(name);
                return done;
            }
            // The state alone is not enough: the boss must also have dropped its invulnerability,
            // or the hit that follows would do nothing.
            bool Illusions() => EngineLoop.RunUntil(() => Watch(State(b.Boss) == "Illusions" && !b.Health.Invulnerable), 60f);

            b.Boss.StartBoss();
            EngineLoop.Step();
            Assert.True(LevelManager.Instance.ReloadLevelOnPlayerDeath);
            Assert.True(Illusions());
            Assert.Subset(seen, new HashSet<string> { "Spawn", "Waves", "Projectiles", "SeaWave(Clone)", "SeaProjectile(Clone)", "BottomSpikes" });
            Hit(b.Fakes[0], 10);
            // A hit on a fake takes no phase; it only sends the boss back to its waves.
            Assert.True(EngineLoop.RunUntil(() => Watch(State(b.Boss) == "Waves"), 3f));
            Assert.True(b.Animator.GetBool("FakeHurt"));

            for (int phase = 0; phase < 3; phase++)
            {
                Assert.True(Illusions());
                // The defeat key stays at zero before every true hit, the third one included.
                Assert.Equal(0, ESAsync.Load("Bosses.Defeated", 0));
                Hit(b.Health, 10);
                Assert.True(b.Animator.GetBool("Hurt"));
            }
            Assert.True(EngineLoop.RunUntil(() => Watch(State(b.Boss) == "Death"), 3f));
            // The defeat is saved as bit 8 of the key, 1 << 8 = 256.
            Assert.Equal(1 << 8, ESAsync.Load("Bosses.Defeated", 0));
            Assert.False(LevelManager.Instance.ReloadLevelOnPlayerDeath);
            EngineLoop.Run(7f);
            Assert.False(b.Health.IsAlive);
            Assert.Equal(6, b.Animator.GetInteger("status"));
            AssertNoErrors(_out);
        }

        // In a Boss Rush run, the King's fall reports the share of the boss left by the phase it is in, and ends the run.
        [Fact]
        public void InBossRushTheKingsFallReportsThePhaseReached()
        {
            var b = BossInfiniteSeaScene.Build(bossRush: true);
            b.Boss.StartBoss();
            Assert.True(EngineLoop.RunUntil(() => State(b.Boss) == "Illusions" && !b.Health.Invulnerable, 60f));
            Hit(b.Health, 10);
            Assert.True(EngineLoop.RunUntil(() => State(b.Boss) == "Waves", 3f));
            b.S.Health.Kill();
            // After one true hit, two of the three phases are left: 2/3 of 100 is 66.7, reported
            // as 67.
            Assert.Equal(67, Record(BossId.Devourer));
            AssertNoErrors(_out);
        }
    }
}
