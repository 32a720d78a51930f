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

        // The room's trigger starts the boss and its dialog lets it go; the minions attack and join, the joined body attacks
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
                // Only the left minion's states are recorded; the right one is checked at the end.
                seen.Add(boss.CurrentState);
                minionSeen.Add(b.Left.CurrentState);
                waves |= GameObject.Find("BossWave(Clone)") != null;
                beams |= GameObject.Find("EnemyBeam(Clone)") != null;
                return done;
            }

            boss.Play();
            EngineLoop.Step(2);
            // Two frames after Play the boss waits in Dialog until UnPause.
            Assert.Equal(BossState.Dialog, boss.CurrentState);
            boss.UnPause();
            Assert.True(EngineLoop.RunUntil(() => b.Left.gameObject.activeSelf, 11f));
            Assert.True(LevelManager.Instance.ReloadLevelOnPlayerDeath);

            // Two rounds at full health: the joined body uses both of its attacks that don't heal.
            Assert.True(EngineLoop.RunUntil(() => Watch(seen.Contains(BossState.Purple) && seen.Contains(BossState.Blue) && !b.Left.Joined), 60f));
            // At least two of the minions' attack states were seen, and at least one wave.
            Assert.True(minionSeen.Count(s => s is MinionState.Green or MinionState.Purple or MinionState.Blue) >= 2 && waves);

            Assert.True(b.OpenCore());
            // The core goes from 100 to 50, which triggers the first battery's damage.
            Hit(b.BossHealth, 50);
            Assert.Equal(50, b.BossHealth.CurrentHealth);
            Assert.True(b.Animator.GetBool("Battery1Damage"));

            // Hurt, it heals in its arena while the arena's enemies live.
            Assert.True(EngineLoop.RunUntil(() => Watch(seen.Contains(BossState.Green) && b.BossHealth.CurrentHealth > 50), 60f));
            Assert.True(beams);

            // DefeatPhases returns whether the phases could be run out.
            Assert.True(b.DefeatPhases(0));
            Assert.False(b.Batteries.Any(battery => battery.Enabled));
            // Only bit 9 is set, since the save's mask starts at 0.
            Assert.Equal(1 << 9, ESAsync.Load("Bosses.Defeated", 0));
            // 12 s lets the death sequence play out before the room is checked.
            EngineLoop.Run(12f);
            Assert.Equal(MinionState.TotalDeath, b.Right.CurrentState);
            Assert.Equal(3, b.Animator.GetInteger("roomstatus"));
            Assert.Equal(2f, b.DecalFeedbacks.transform.position.x); // three of the four decals shown, the last at Decal2
            Assert.False(LevelManager.Instance.ReloadLevelOnPlayerDeath);
            Assert.True(LevelManager.Instance.DarkPortalAllowed);
            AssertNoErrors(_out);
        }

        // In a Boss Rush run, the King's fall reports the share of the boss left (the phases to go and the core's health) and
        // ends the run.
        [Fact]
        public void InBossRushTheKingsFallReportsTheBossHealthLeft()
        {
            var b = BossUnderseaScene.Build(bossRush: true);
            b.Boss.Play();
            EngineLoop.Step(2);
            b.Boss.UnPause();
            Assert.True(EngineLoop.RunUntil(() => b.Left.gameObject.activeSelf, 11f));
            Assert.True(b.OpenCore());
            Hit(b.BossHealth, 20);
            b.S.Health.Kill();
            // A hit of 20 on the core with every phase still to go leaves 95.
            Assert.Equal(95, Record(BossId.AI));
            AssertNoErrors(_out);
        }

        // In its second room the boss frees the King itself; lasers sweep the room while the minions fight and go when they
        // join, an aimed shot hunts the King during the joined body's waves and bounces, and the last phase saves this room's boss.
        [Fact]
        public void UnderseaBossSecondRoomRunsWithItsLasersAndAimedShots()
        {
            var b = BossUnderseaScene.Build(v2: true);
            GameObject laser = null, aimed = null;
            bool Watch(bool done)
            {
                // The first laser found while the left minion plays is kept, so the later check
                // reads that laser.
                if (b.Left.Playing) laser ??= GameObject.Find("HorizontalLaser(Clone)");
                // The target is checked on every frame an aimed shot exists during the joined
                // body's waves and bounces.
                if (b.Boss.CurrentState is BossState.Purple or BossState.Blue && (aimed = GameObject.Find("AimShot(Clone)")) != null)
                    Assert.Same(b.S.King.transform, aimed.GetComponent<MoreMountains.Tools.MMFollowTarget>().Target);
                return done;
            }

            b.Boss.Play();
            Assert.True(EngineLoop.RunUntil(() => b.Left.gameObject.activeSelf, 13f));
            Assert.True(EngineLoop.RunUntil(() => Watch(aimed != null), 30f));
            Assert.True(laser.GetComponentInChildren<Animator>().GetBool("DetectorOff"));
            Assert.True(EngineLoop.RunUntil(() => Watch(!b.Left.Joined), 30f));
            // After the minions part again, the aimed shot follows an AimSpawn object instead of
            // the King.
            Assert.StartsWith("AimSpawn", aimed.GetComponent<MoreMountains.Tools.MMFollowTarget>().Target.name);
            Assert.True(b.DefeatPhases(0));
            // The second room's boss sets bit 16 instead of 9.
            Assert.Equal(1 << 16, ESAsync.Load("Bosses.Defeated", 0));
            // Two more seconds let the defeat run on so that any errors it logs are caught.
            EngineLoop.Run(2f);
            AssertNoErrors(_out);
        }
    }
}
