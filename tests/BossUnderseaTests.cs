using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static Tests.Scenes.BossArenaScene;
using BossState = UnderseaBossController.State;
using MinionState = UnderseaBossMinionController.State;

namespace Tests
{
    public class BossUnderseaTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public BossUnderseaTests(ITestOutputHelper o) { _out = o; }

        // 5. The room's trigger starts the boss and its dialog lets it go; the minions attack and join, the joined body attacks
        // (its waves, its bounces, and its healing arena with the beams once the core is hurt), the minions fall and the core
        // opens to the King's sword; each phase's battery goes as the core's health does, and the last one saves the boss.
        [Fact]
        public void UnderseaBossFightRunsToItsDefeat()
        {
            var b = BossUnderseaScene.Build();
            var boss = b.Boss;
            var seen = new HashSet<BossState>();
            var minionSeen = new HashSet<MinionState>();
            bool waves = false, beams = false;
            bool Watch(bool done)
            {
                seen.Add(boss.CurrentState);
                minionSeen.Add(b.Left.CurrentState);
                waves |= GameObject.Find("BossWave(Clone)") != null;
                beams |= GameObject.Find("EnemyBeam(Clone)") != null;
                return done;
            }
            void KillMinions()
            {
                Assert.True(HitUntil(b.Left, 30, () => Watch(b.Left.CurrentState == MinionState.Death), 30f));
                Assert.True(HitUntil(b.Right, 30, () => Watch(b.Right.CurrentState == MinionState.Death), 30f));
                Assert.True(EngineLoop.RunUntil(() => Watch(boss.CurrentState == BossState.Vulnerable), 2f));
            }

            boss.Play();
            EngineLoop.Step(2);
            Assert.Equal(BossState.Dialog, boss.CurrentState);
            boss.UnPause();
            Assert.True(EngineLoop.RunUntil(() => b.Left.gameObject.activeSelf, 11f));
            Assert.True(LevelManager.Instance.ReloadLevelOnPlayerDeath);

            // Two rounds at full health: the joined body uses both of its attacks that don't heal.
            Assert.True(EngineLoop.RunUntil(() => Watch(seen.Contains(BossState.Purple) && seen.Contains(BossState.Blue) && !b.Left.Joined), 60f));
            Assert.True(minionSeen.Count(s => s is MinionState.Green or MinionState.Purple or MinionState.Blue) >= 2 && waves);

            KillMinions();
            Hit(b.BossHealth, 50);
            Assert.Equal(50, b.BossHealth.CurrentHealth);
            Assert.True(b.Animator.GetBool("Battery1Damage"));

            // Hurt, it heals in its arena while the arena's enemies live.
            Assert.True(EngineLoop.RunUntil(() => Watch(seen.Contains(BossState.Green) && b.BossHealth.CurrentHealth > 50), 60f));
            Assert.True(beams);

            for (int phase = 1; phase < 4; phase++)
            {
                KillMinions();
                Assert.True(HitUntil(b.BossHealth, 100, () => b.Batteries[phase].Enabled, 10f));
                Assert.False(b.Batteries[phase - 1].Enabled);
            }
            KillMinions();
            Hit(b.BossHealth, 100);
            Assert.Equal(BossState.TotalDeath, boss.CurrentState);
            Assert.Equal(1 << 9, ESAsync.Load("Bosses.Defeated", 0));
            EngineLoop.Run(12f);
            Assert.Equal(MinionState.TotalDeath, b.Right.CurrentState);
            Assert.Equal(3, b.Animator.GetInteger("roomstatus"));
            Assert.Equal(2f, b.DecalFeedbacks.transform.position.x);
            Assert.False(LevelManager.Instance.ReloadLevelOnPlayerDeath);
            Assert.True(LevelManager.Instance.DarkPortalAllowed);
            BossArenaScene.NoErrors(_out);
        }
    }
}
