using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class BossWormTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public BossWormTests(ITestOutputHelper o) { _out = o; }

        void NoErrors() => AssertNoErrors(_out);

        // Woken as the King comes in, the worm crawls the cave biting at him, then rears for its hard attack; hit there it
        // lays eggs that hatch little worms crawling its path, and comes back for the next round; hit in its last round it
        // dies: its death is saved and recorded, the little worms go, the King is set at the end, the door opens and the
        // tongue and dark shield are shown, and the level no longer reloads on the King's death.
        [Fact]
        public void WormBitesLaysEggsAndDies()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["nHearts"] = 4, ["difficulty"] = Difficulty.Normal });
            BossArena.Story(k);
            // With two rounds, the first hit lays eggs and the second, in the last round, kills
            // the worm.
            var s = BossWormScene.Build(rounds: 2);
            s.Worm.transform.parent.gameObject.SetActive(true);
            var animator = s.Worm.GetComponent<Animator>();
            var health = s.Worm.GetComponent<Health>();
            EngineLoop.Step();
            // Both flags flip when the worm dies; see the end of this test.
            Assert.True(k.LevelManager.ReloadLevelOnPlayerDeath && !k.LevelManager.DarkPortalAllowed);
            Assert.Equal(120, ESAsync.Load("currentHealth", 0));
            // The two hits of 10 below are far short of 2000. The worm dies in its last round, not
            // by losing its health.
            Assert.Equal(2000, health.MaximumHealth);
            // Status 2 is the biting crawl and 3 the rearing, the only pose the hits below are
            // aimed at.
            Assert.True(EngineLoop.RunUntil(() => animator.GetInteger("status") == 2, 20f));
            Assert.True(EngineLoop.RunUntil(() => animator.GetInteger("status") == 3, 20f));
            // The door stays down at y 3 during the fight and rises to 9 after the death.
            Assert.Equal(3f, s.Door.transform.position.y, 2);

            BossArena.Hit(health, 10);
            // Status 4 follows the hit and comes before the eggs.
            Assert.True(EngineLoop.RunUntil(() => animator.GetInteger("status") == 4, 2f));
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<WormEnemy>().Length == 2, 5f));
            var little = Object.FindObjectOfType<WormEnemy>();
            var path = little.GetComponent<MoreMountains.Tools.MMPath>().PathElements;
            // Path elements are relative to the little worm, so adding its x and rounding gives
            // the world ends -15 and 15.
            Assert.Equal(new[] { -15f, 15f }, path.Select(p => Mathf.Round(little.transform.position.x + p.PathElementPosition.x)));
            // Status 1 is the way back, before it rears again in the next round.
            Assert.True(EngineLoop.RunUntil(() => animator.GetInteger("status") == 1, 5f));
            Assert.True(EngineLoop.RunUntil(() => animator.GetInteger("status") == 3, 30f));

            BossArena.Hit(health, 10);
            Assert.True(EngineLoop.RunUntil(() => s.Worm == null, 5f));
            Assert.True(ESAsync.Load("AscensionCave16WormBoss", false) && BossArena.BossDefeated(6));
            Assert.Empty(Object.FindObjectsOfType<WormEnemy>());
            Assert.Equal(s.End.position, k.King.transform.position);
            Assert.True(s.Tongue.activeSelf && s.Shield.activeSelf && GameObject.Find("WormDeath(Clone)") != null);
            Assert.True(EngineLoop.RunUntil(() => s.Door.transform.position.y == 9f, 2f));
            Assert.True(!k.LevelManager.ReloadLevelOnPlayerDeath && k.LevelManager.DarkPortalAllowed);
            NoErrors();
        }

        // When the King falls, the worm plays the room's reset feedback and is gone four seconds later, for the fight to
        // begin again.
        [Fact]
        public void WormResetsWhenTheKingDies()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["difficulty"] = Difficulty.Normal });
            BossArena.Story(k);
            // A respawn delay of 5 s is longer than the worm's 4 s, so the worm is seen to go
            // before the King returns.
            k.LevelManager.RespawnDelay = 5f;
            var s = BossWormScene.Build();
            s.Worm.transform.parent.gameObject.SetActive(true);
            EngineLoop.Run(3f);
            k.Health.Kill();
            EngineLoop.Step(2);
            // Two steps after the kill, the reset feedback has played exactly once.
            Assert.Equal(1, s.Reset.Plays);
            // 3.8 s later the worm is still there, and 0.3 s after that it is gone. That brackets
            // the four seconds.
            EngineLoop.Run(3.8f);
            Assert.True(s.Worm != null);
            EngineLoop.Run(0.3f);
            Assert.True(s.Worm == null);
            // Losing the worm does not play the reset again.
            Assert.Equal(1, s.Reset.Plays);
            NoErrors();
        }

        // In the Mythic boss rush the room's controller doubles the damage and sends two worms, the second later; they
        // take turns at their hard attacks, their eggs burst into explosions, and when both have taken their five hits the
        // boss is reported defeated and the run completed; the damage goes back to normal.
        [Fact]
        public void TwoWormsInTheMythicBossRush()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["difficulty"] = Difficulty.Normal });
            BossArena.BossRush(k, BossId.Wormorok, BossDifficulty.Mythic);
            var s = BossWormScene.BossRush();
            EngineLoop.Step();
            // Mythic doubles enemy damage while the room lives; it is back to 1 once the
            // controller is gone.
            Assert.Equal(2, k.Game.enemyDamageMultiplier);
            s.Rush.SpawnWorms();
            Assert.True(EngineLoop.RunUntil(() => s.Rush.SecondWorm != null, 20f));
            bool explosion = false;
            bool Watch() { explosion |= GameObject.Find("WormExplosion(Clone)") != null; return Rearing() != null; }
            // Rearing is null while no worm with fewer than five hits stands at status 3. Watch is
            // true only once one does.
            WormBossController Rearing() => new[] { s.Rush.FirstWorm, s.Rush.SecondWorm }.FirstOrDefault(w => w.HitsCount < 5 && w.GetComponent<Animator>().GetInteger("status") == 3);
            // Ten hits in all means five on each worm.
            while (s.Rush.FirstWorm.HitsCount + s.Rush.SecondWorm.HitsCount < 10)
            {
                Assert.True(EngineLoop.RunUntil(Watch, 60f));
                var worm = Rearing();
                Assert.True(s.Rush.WormAttacking);
                BossArena.Hit(worm.GetComponent<Health>(), 10);
                // Wait for the hit worm to leave status 3, so one rearing is never counted twice.
                Assert.True(EngineLoop.RunUntil(() => worm.GetComponent<Animator>().GetInteger("status") != 3, 3f));
            }
            Assert.True(explosion);
            Assert.True(EngineLoop.RunUntil(() => BossRushESAsync.Single.GetCompleted(BossId.Wormorok, BossDifficulty.Mythic), 30f));
            Assert.True(EngineLoop.RunUntil(() => s.Rush == null, 10f));
            Assert.Equal(1, k.Game.enemyDamageMultiplier);
            NoErrors();
        }

        // In the Mythic boss rush the King's fall reports ten percent less of the worms' health for each hit they took.
        [Fact]
        public void WormsReportTheKingsDefeatToTheBossRush()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["difficulty"] = Difficulty.Normal });
            BossArena.BossRush(k, BossId.Wormorok, BossDifficulty.Mythic);
            var s = BossWormScene.BossRush();
            EngineLoop.Step();
            s.Rush.SpawnWorms();
            Assert.True(EngineLoop.RunUntil(() => s.Rush.FirstWorm != null && s.Rush.FirstWorm.GetComponent<Animator>().GetInteger("status") == 3, 30f));
            BossArena.Hit(s.Rush.FirstWorm.GetComponent<Health>(), 10);
            Assert.True(EngineLoop.RunUntil(() => s.Rush.SecondWorm != null, 20f));
            k.Health.Kill();
            EngineLoop.Step();
            // One hit on the worms leaves a record of 100 - 10 = 90.
            Assert.Equal(90, BossRushESAsync.Single.GetRecord(BossId.Wormorok, BossDifficulty.Mythic));
            NoErrors();
        }
    }
}
