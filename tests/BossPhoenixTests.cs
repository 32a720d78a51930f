using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class BossPhoenixTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public BossPhoenixTests(ITestOutputHelper o) { _out = o; }

        void NoErrors() => AssertNoErrors(_out);

        // Started by its tower, the Phoenix goes through its wings, swoop, feathers and projectiles; at the room's health
        // share the lava rises with its rocks until the King reaches the floor above, where the fight goes on; at half health
        // in the last room its demo flowchart resumes it into its death: the boss recorded, the King set down, the power
        // fragment shown and its key saved.
        [Fact]
        public void PhoenixFightsUpItsTowerAndDies()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["difficulty"] = Difficulty.Normal });
            BossArena.Story(k);
            var s = BossPhoenixScene.Build();
            // One frame runs before StartBoss, in this test and the reload test alike.
            EngineLoop.Step();
            s.Boss.StartBoss();
            Assert.True(k.LevelManager.ReloadLevelOnPlayerDeath);
            var seen = new HashSet<string>();
            bool Seen(params string[] names)
            {
                seen.Add("status" + s.Animator.GetInteger("status"));
                foreach (var n in new[] { "FenixWave(Clone)", "Feather(Clone)", "FenixProjectile(Clone)", "LavaRock(Clone)" })
                    if (GameObject.Find(n) != null) seen.Add(n);
                return names.All(seen.Contains);
            }
            // Status 11 must be reached along with every attack object. If this times out, the
            // message lists what was seen.
            Assert.True(EngineLoop.RunUntil(() => Seen("FenixWave(Clone)", "Feather(Clone)", "FenixProjectile(Clone)", "status11"), 60f), string.Join(",", seen));
            // No attack has hurt the boss yet, so it is still at 2000.
            Assert.Equal(2000, s.Health.CurrentHealth);

            // This hit reaches the room's health share, which raises the lava (status 10).
            BossArena.Hit(s.Health, 500);
            Assert.True(EngineLoop.RunUntil(() => Seen("LavaRock(Clone)", "status10"), 30f), string.Join(",", seen));
            // y = 14 puts the King on the floor above, where the fight goes on.
            k.King.transform.position = new Vector3(0f, 14f, 0f);
            // 1667 is 2000 less a sixth (333.3), rounded: health settles at the room's mark, not
            // 1500.
            Assert.True(EngineLoop.RunUntil(() => s.Health.CurrentHealth == 1667, 30f));
            Assert.True(s.Floor.GetComponent<BoxCollider2D>().enabled && s.Floor.gameObject.layer == LayerMask.NameToLayer("Platforms"));

            // 1667 - 667 = 1000, half of 2000, the mark that resumes the demo flowchart.
            BossArena.Hit(s.Health, 667);
            Assert.True(EngineLoop.RunUntil(() => BossArena.BossDefeated(5), 30f));
            // The boss stays invulnerable while its death plays out.
            Assert.True(s.Health.Invulnerable);
            Assert.True(EngineLoop.RunUntil(() => ESAsync.Load("FenixDone", false), 30f));
            Assert.True(s.PowerFragment.activeSelf);
            Assert.False(k.LevelManager.ReloadLevelOnPlayerDeath);
            NoErrors();
        }

        // The King's fall in the fight shows the room's death feedbacks and the level is loaded again.
        [Fact]
        public void PhoenixKingsDefeatReloadsTheTower()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["difficulty"] = Difficulty.Normal });
            BossArena.Story(k);
            var s = BossPhoenixScene.Build();
            EngineLoop.Step();
            s.Boss.StartBoss();
            EngineLoop.Run(1f);
            k.Health.Kill();
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("DeathScreen(Clone)") != null, 1f));
            // The reload destroys the King; the active scene is the King's level again.
            Assert.True(EngineLoop.RunUntil(() => k.King == null, 10f));
            Assert.Equal(KingScene.Level, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            NoErrors();
        }
    }
}
