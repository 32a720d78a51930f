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
    public class BossSwordTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public BossSwordTests(ITestOutputHelper o) { _out = o; }

        // The Sword King takes the King into his room, unsheathes, then falls, cuts and whirls, and every third state sheathes
        // for a gem's puzzle (his body out of reach); each gem broken brings his hurt, the last his death: the boss saved as
        // defeated with the tower's key, and the King's next fall no longer a boss's.
        [Fact]
        public void SwordKingFightsHisStatesAndGemsToHisDefeat()
        {
            var k = King(new Dictionary<string, object> { ["nHearts"] = 4 });
            var b = BossSwordScene.Build(2);
            var seen = new HashSet<int>();
            bool Watch(bool done) { seen.Add(b.Animator.GetInteger("status")); return done; }

            // The fight has begun once level reloading on the King's death is switched on.
            Assert.True(EngineLoop.RunUntil(() => Watch(LevelManager.Instance.ReloadLevelOnPlayerDeath), 10f));
            Assert.True(GameManager.Instance.KilledByBoss && !LevelManager.Instance.DarkPortalAllowed);
            // Four hearts give 120 health, saved when the fight begins.
            Assert.Equal(120, ESAsync.Load("currentHealth", 0));
            foreach (var gem in b.Gems)
            {
                Assert.True(EngineLoop.RunUntil(() => Watch(gem.gameObject.activeSelf), 60f));
                // While a gem is up, the boss's own collider is off.
                Assert.False(b.Boss.GetComponent<BoxCollider2D>().enabled);
                // The platform's collider comes on two frames after the gem.
                EngineLoop.Step(2);
                Assert.True(b.Platform.GetComponent<BoxCollider2D>().enabled);
                Hit(gem, 10);
            }
            Assert.True(EngineLoop.RunUntil(() => Watch(!b.Health.IsAlive), 20f));
            // Status 9 is never reached; every other status from 0 to 10 is.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 10 }, seen.OrderBy(x => x));
            // The boss is saved as defeated, the tower's key is set and KilledByBoss is cleared.
            Assert.True(BossArena.BossDefeated(3) && ESAsync.KeyExists("TowerLightBossDead") && !GameManager.Instance.KilledByBoss);
            AssertNoErrors(_out);
        }

        // Mythic, in a boss rush: traps fall where the King stands, the boss rush's cuts sweep the rows under their ceiling,
        // the waves come with platforms that fall under the King, the flee trap's sword strikes the King who lingers and
        // sheathes once he is taken to a puzzle; the last gem reports the boss defeated to the run, which ends completed.
        [Fact]
        public void SwordKingMythicReportsHisDefeatToTheBossRush()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["nHearts"] = 4 });
            BossArena.BossRush(k, BossId.Sword, BossDifficulty.Mythic);
            var b = BossSwordScene.Build(2);
            bool trap = false, cut = false, wave = false;
            bool Watch(bool done)
            {
                trap |= GameObject.Find("SwordTrap(Clone)") != null;
                // A cut counts only once its collider is on.
                cut |= GameObject.Find("SwordCut(Clone)")?.GetComponent<BoxCollider2D>().enabled == true;
                wave |= GameObject.Find("SwordWave(Clone)") != null;
                return done;
            }
            Assert.True(EngineLoop.RunUntil(() => Watch(b.FleeSword.GetInteger("status") == 3), 20f));
            Assert.Equal(2, GameManager.Instance.enemyDamageMultiplier);
            var platform = b.Falling.transform;
            Assert.True(EngineLoop.RunUntil(() => Watch(platform.gameObject.activeInHierarchy), 60f));
            // Standing the King 1.3 above the platform makes it fall under him; the next line
            // waits until it drops below y = 2.
            k.King.transform.position = platform.position + Vector3.up * 1.3f;
            Assert.True(EngineLoop.RunUntil(() => Watch(platform.position.y < 2f), 5f));
            foreach (var gem in b.Gems)
            {
                // Each gem comes with the King taken to x = 20.
                Assert.True(EngineLoop.RunUntil(() => Watch(gem.gameObject.activeSelf && k.King.transform.position.x == 20f), 60f));
                // The flee sword goes to status 2 within a second of that.
                Assert.True(EngineLoop.RunUntil(() => b.FleeSword.GetInteger("status") == 2, 1f));
                Hit(gem, 10);
            }
            Assert.True(EngineLoop.RunUntil(() => Watch(!b.Health.IsAlive), 20f));
            // In a rush the boss is not saved as defeated in the game.
            Assert.True(trap && cut && wave && !BossArena.BossDefeated(3));
            Assert.True(EngineLoop.RunUntil(() => BossRushESAsync.Single.GetCompleted(BossId.Sword, BossDifficulty.Mythic), 10f));
            AssertNoErrors(_out);
        }

        // In a boss rush the King's fall reports to the run the share of the gems still whole.
        [Fact]
        public void SwordKingReportsTheKingsDefeatToTheBossRush()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["nHearts"] = 4 });
            BossArena.BossRush(k, BossId.Sword, BossDifficulty.Normal);
            BossSwordScene.Build(2);
            // The King is killed as soon as the fight starts, before any gem breaks.
            Assert.True(EngineLoop.RunUntil(() => LevelManager.Instance.ReloadLevelOnPlayerDeath, 10f));
            k.Health.Kill();
            Assert.Equal(40, BossRushESAsync.Single.GetRecord(BossId.Sword, BossDifficulty.Normal));
            AssertNoErrors(_out);
        }
    }
}
