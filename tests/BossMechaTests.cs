using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static Tests.Scenes.BossArenaScene;

namespace Tests
{
    public class BossMechaTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public BossMechaTests(ITestOutputHelper o) { _out = o; }

        // Turned on, the fight brings the Mecha King in with his four cannon attacks (side lasers, aimed shots, split shots,
        // vertical shots through the glass); two thirds of the core's health left, the Mecha Queen takes over with her four
        // finger attacks; one third left, both come back for the last phase, and the broken core ends the fight. The damaging
        // floor puts the King's way back on the nearest whole glass.
        [Fact]
        public void MechaFightRunsToItsDefeat()
        {
            var b = BossMechaScene.Build();
            var seen = new HashSet<string>();
            bool Watch(bool done)
            {
                // Only states reached while attacking are counted, prefixed by who attacked.
                // Attacks("King.") therefore counts distinct cannon attacks.
                if (b.MechaKing.Attacking) seen.Add("King." + State(b.MechaKing));
                if (b.MechaQueen.Attacking) seen.Add("Queen." + State(b.MechaQueen));
                if (b.Glass.Any(g => g.GlassCurrentState == MechaGlassPlatformController.GlassState.Broken)) seen.Add("Glass");
                var split = GameObject.Find("SplitShot(Clone)");
                if (split != null)
                {
                    // The test sends the animation event itself. The split counts only once it has
                    // produced at least four cannon shots.
                    split.SendMessage("OnExplosion"); // its explosion animation's event
                    if (Object.FindObjectsOfType<BouncingMissileController>().Count(m => m.name == "CannonShot(Clone)") >= 4) seen.Add("Split");
                }
                return done;
            }
            int Attacks(string who) => seen.Count(x => x.StartsWith(who));

            b.Global.gameObject.SetActive(true);
            Assert.True(EngineLoop.RunUntil(() => Watch(Attacks("King.") == 4 && seen.Contains("Split")), 100f));
            // Below 200 is the two-thirds mark where the Queen takes over. The core then shields
            // itself.
            Assert.True(HitUntil(b.Core, 110, () => Watch(b.Core.CurrentHealth < 200), 30f));
            Assert.True(b.Core.Invulnerable && b.Animator.GetBool("CoreShield"));
            Assert.True(EngineLoop.RunUntil(() => Watch(Attacks("Queen.") == 4), 100f));
            Assert.True(seen.Contains("Glass"));
            // Below 100 is the one-third mark that brings both back for the last phase.
            Assert.True(HitUntil(b.Core, 100, () => Watch(b.Core.CurrentHealth < 100), 30f));
            Assert.True(EngineLoop.RunUntil(() => b.Animator.GetBool("LastFase"), 30f));
            Assert.True(HitUntil(b.Core, 100, () => Watch(!b.Core.IsAlive), 100f));
            Assert.True(EngineLoop.RunUntil(() => Watch(b.Animator.GetBool("Death")), 100f));
            Assert.False(b.Animator.GetBool("CoreShield"));

            // After the fight every glass platform is restored before the floor is checked.
            Assert.True(EngineLoop.RunUntil(() => b.Glass.All(g => g.GlassCurrentState == MechaGlassPlatformController.GlassState.Alive), 10f));
            // The King is put on the damaging floor, 5 units right of its centre. Two frames let
            // its trigger move the checkpoint.
            b.S.King.transform.position = b.Floor.transform.position + new Vector3(5f, 0f, 0f);
            EngineLoop.Step(2);
            Assert.Same(b.FloorCheckPoint, LevelManager.Instance.CurrentCheckPoint);
            // The nearest whole glass here is Glass[5]; the checkpoint sits on its teleport point.
            Assert.Equal(b.Glass[5].kingTpPosition.position, b.FloorCheckPoint.transform.position);
            AssertNoErrors(_out);
        }

        // In a Boss Rush run, the King's fall reports the share of the core's health left, and ends the run.
        [Fact]
        public void InBossRushTheKingsFallReportsTheCoreHealthLeft()
        {
            var b = BossMechaScene.Build();
            BossRush(b.S, BossId.Mechas);
            b.Global.gameObject.SetActive(true);
            Assert.True(EngineLoop.RunUntil(() => b.MechaKing.Attacking, 30f));
            Assert.True(HitUntil(b.Core, 110, () => b.Core.CurrentHealth < 300, 10f));
            b.S.Health.Kill();
            // Record reports the core's health left as a share of 100.
            Assert.Equal(64, Record(BossId.Mechas));
            AssertNoErrors(_out);
        }
    }
}
