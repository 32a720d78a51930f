using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class BossCradleTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public BossCradleTests(ITestOutputHelper o) { _out = o; }

        void NoErrors() => AssertNoErrors(_out);

        // The first form: it starts by itself, goes through fingers, charge, hands and rotating laser, shoots its bouncing
        // laser at half health, and on its death records the boss, saves its keys and lets the King speak on the side he stands.
        [Fact]
        public void CradleBossFightsItsStatesAndDies()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["nHearts"] = 4, ["difficulty"] = Difficulty.Normal });
            BossArena.Story(k);
            var s = BossCradleScene.Build(modeV2: false);
            var seen = new HashSet<string>();
            // This records everything seen on each call, so the final check only needs every
            // wanted name to have shown up once.
            bool Seen(params string[] names)
            {
                seen.Add("status" + s.Animator.GetInteger("status"));
                foreach (var n in new[] { "Finger(Clone)", "Hands(Clone)", "UnderLaser(Clone)", "BouncingLaser(Clone)" })
                    if (GameObject.Find(n) != null) seen.Add(n);
                if (s.Boss.transform.Find("RightDamage").gameObject.activeSelf || s.Boss.transform.Find("LeftDamage").gameObject.activeSelf) seen.Add("charge");
                return names.All(seen.Contains);
            }
            Assert.True(EngineLoop.RunUntil(() => Seen("Finger(Clone)", "Hands(Clone)", "UnderLaser(Clone)", "charge"), 60f), string.Join(",", seen));
            // No damage has been dealt yet; the bouncing laser is expected once 500 of the 1000
            // are gone.
            Assert.Equal(1000, s.Health.CurrentHealth);
            Assert.Equal(120, ESAsync.Load("currentHealth", 0));
            Assert.True(k.LevelManager.ReloadLevelOnPlayerDeath);

            BossArena.Hit(s.Health, 500);
            Assert.True(EngineLoop.RunUntil(() => Seen("BouncingLaser(Clone)", "status14"), 30f), string.Join(",", seen));
            BossArena.Hit(s.Health, 500);
            Assert.True(EngineLoop.RunUntil(() => BossArena.BossDefeated(7), 30f));
            // The save is written after the defeat is recorded, so it is waited for separately.
            Assert.True(EngineLoop.RunUntil(() => ESAsync.Load("CradleBossDead", false), 30f));
            // Only one side is saved, depending on where the King stands.
            Assert.True(ESAsync.Load("CradleBossDiedLeft", false) || ESAsync.Load("CradleBossDiedRight", false));
            Assert.True(s.MonologueLeft.activeSelf || s.MonologueRight.activeSelf);
            Assert.False(k.LevelManager.ReloadLevelOnPlayerDeath);
            NoErrors();
        }

        // The second form: its saws come out running, its charge brings the turret down, and its death destroys them,
        // records the boss, saves its key and shows the way on.
        [Fact]
        public void CradleBossSecondFormFightsAndDies()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["difficulty"] = Difficulty.Normal });
            BossArena.Story(k);
            var s = BossCradleScene.Build(modeV2: true);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Turret(Clone)") != null, 60f));
            var saws = new[] { GameObject.Find("SawUp(Clone)"), GameObject.Find("SawDown(Clone)") };
            // Both saws must come out already running at speed 30 with their colliders on.
            Assert.All(saws, saw => Assert.True(saw.GetComponent<CircleCollider2D>().enabled && saw.GetComponent<MovingPlatform>().MovementSpeed == 30f));

            BossArena.Hit(s.Health, 1000);
            Assert.True(EngineLoop.RunUntil(() => ESAsync.Load("CradleBossDeadV2", false), 30f));
            Assert.True(BossArena.BossDefeated(15) && s.DeathV2.activeSelf);
            // Unity's == treats the destroyed saws as null.
            Assert.True(saws.All(saw => saw == null) && GameObject.Find("Turret(Clone)") == null);
            Assert.True(s.Room.GetBool("DeathV2"));
            Assert.False(k.LevelManager.ReloadLevelOnPlayerDeath);
            NoErrors();
        }

        // In a Mythic boss rush: the turret comes down shielded, the antenna's freeze, lightning and fire phases come
        // between the attacks, and the second form's death reports the boss defeated to the run, which completes.
        [Fact]
        public void CradleBossMythicPhasesAndTurretInBossRush()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["difficulty"] = Difficulty.Normal });
            BossArena.BossRush(k, BossId.Cradle, BossDifficulty.Mythic);
            var s = BossCradleScene.Build(modeV2: true, bossRushRoom: true);
            var seen = new HashSet<string>();
            // This returns true once all five phases have been seen.
            bool Seen(string name, bool on) { if (on) seen.Add(name); return seen.Count == 5; }
            // The single | evaluates all five Seen calls every frame; || would stop after the
            // first true one and miss later phases.
            Assert.True(EngineLoop.RunUntil(() => Seen("turret", GameObject.Find("Turret(Clone)") is var t && t != null && t.GetComponent<Health>().Invulnerable)
                | Seen("freeze", s.Ice.GetBool("IceMode") && k.Controller.FreezeCradleBossRush) | Seen("lightning", s.BossRushRoom.LeftWallDamage.activeSelf)
                | Seen("fire", s.BossRushRoom.FloorFireDamage.activeSelf && s.Lava.gameObject.activeSelf)
                | Seen("laser", GameObject.Find("UnderLaserBossRush(Clone)") != null), 90f), string.Join(",", seen));
            Assert.Equal(2000, s.Health.CurrentHealth);
            // On Mythic the run doubles enemy damage.
            Assert.Equal(2, k.Game.enemyDamageMultiplier);

            BossArena.Hit(s.Health, 2000);
            Assert.True(EngineLoop.RunUntil(() => BossRushESAsync.Single.GetCompleted(BossId.Cradle, BossDifficulty.Mythic), 30f));
            Assert.Null(GameObject.Find("Turret(Clone)"));
            Assert.False(k.Controller.FreezeCradleBossRush || s.BossRushRoom.LeftWallDamage.activeSelf || s.BossRushRoom.FloorFireDamage.activeSelf);
            // In a boss rush the defeat goes to the run, so story defeat 15 is never recorded.
            Assert.False(BossArena.BossDefeated(15));
            NoErrors();
        }
    }
}
