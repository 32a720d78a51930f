using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class BossEmperorTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public BossEmperorTests(ITestOutputHelper o) { _out = o; }

        void NoErrors() => AssertNoErrors(_out);

        // Begun by its intro's call, the Emperor transforms, waits for its flowchart, then switches between sword and melee
        // attacks (throwing and recovering its sword between them); each emptied health bar brings the next phase, the third
        // throws its sword as a projectile; its death takes the King before it, runs its flowchart's death block, saves the
        // side it fell to and opens the doors.
        [Fact]
        public void EmperorFightsItsPhasesAndDies()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["difficulty"] = Difficulty.Normal });
            BossArena.Story(k);
            var s = BossEmperorScene.Build();
            // One step lets the scene wake up before StartBoss is called.
            EngineLoop.Step();
            s.Boss.StartBoss();
            Assert.True(EngineLoop.RunUntil(() => s.Animator.GetInteger("status") == 4, 20f));
            Assert.True(s.Animator.GetBool("RoomBattle") && !s.Animator.GetBool("DoorsOpen") && k.LevelManager.ReloadLevelOnPlayerDeath);
            Assert.Equal(300, s.Health.CurrentHealth);

            var attacks = new[] { "throwSword", "SwordNailed", "hFinger", "vFinger", "hKick", "vKick", "slash1" };
            // Every attack flag must have been set at least once; the message lists those still
            // missing.
            Assert.True(EngineLoop.RunUntil(() => attacks.All(s.Animator.GetBool), 120f), string.Join(",", attacks.Where(a => !s.Animator.GetBool(a))));
            BossArena.Hit(s.Health, 300);
            // Emptying the first bar of 300 refills it for the next phase.
            Assert.True(EngineLoop.RunUntil(() => s.Health.CurrentHealth == 300, 20f));
            BossArena.Hit(s.Health, 300);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("SwordProjectile(Clone)") != null, 30f));
            BossArena.Hit(s.Health, 300);
            // Unity's Vector3 == compares with a tolerance, so the King only needs to reach
            // DeathKing approximately.
            Assert.True(EngineLoop.RunUntil(() => k.King.transform.position == s.DeathKing.position, 20f));
            Assert.Equal(5, s.Animator.GetInteger("status"));
            Assert.True(EngineLoop.RunUntil(() => s.Animator.GetBool("DoorsOpen"), 30f));
            Assert.Equal(-10, s.Animator.GetInteger("status"));
            Assert.True(ESAsync.KeyExists("EmperorDeadFacingRight"));
            // The King's condition returns to Normal only after the death sequence, 2.5 s later.
            EngineLoop.Run(2.5f);
            Assert.Equal(CharacterStates.CharacterConditions.Normal, k.Character.ConditionState.CurrentState);
            Assert.False(k.LevelManager.ReloadLevelOnPlayerDeath);
            NoErrors();
        }

        // In a boss rush the fight starts without its intro, and the King's fall reports the share of the boss's health
        // left to the run, which keeps it as the record.
        [Fact]
        public void EmperorReportsTheKingsDefeatToTheBossRush()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["difficulty"] = Difficulty.Normal });
            BossArena.BossRush(k, BossId.Emperor, BossDifficulty.Normal);
            var s = BossEmperorScene.Build();
            EngineLoop.Step();
            // This start skips the intro, so the fight begins without the transformation.
            s.Boss.StartBossSkipBossRush();
            Assert.True(EngineLoop.RunUntil(() => s.Animator.GetBool("RoomBattle") && s.Animator.GetInteger("status") > 0, 20f));
            BossArena.Hit(s.Health, 100);
            k.Health.Kill();
            EngineLoop.Step();
            // 100 of 300 dealt leaves two thirds, which is recorded as 67.
            Assert.Equal(67, BossRushESAsync.Single.GetRecord(BossId.Emperor, BossDifficulty.Normal));
            NoErrors();
        }
    }
}
