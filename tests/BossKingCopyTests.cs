using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class BossKingCopyTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public BossKingCopyTests(ITestOutputHelper o) { _out = o; }

        void NoErrors() => AssertNoErrors(_out);

        // The King's copy shows its HUD and waits for its flowchart's start; it goes through scythe, dark Bob, melee (with
        // its spear waves) and katana (with its waves), then heals behind its barriers with the blood its hits on the King
        // gave it; each hit takes a heart; its death records the boss, hides its HUD, shows the power fragment, runs the
        // King's "After Combat" block and saves its key.
        [Fact]
        public void KingCopyFightsItsStatesHealsAndDies()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["difficulty"] = Difficulty.Normal });
            BossArena.Story(k);
            var s = BossKingCopyScene.Build();
            // The fight starts only once Heart9 shows 1; Heart10 stays at 0 throughout.
            Assert.True(EngineLoop.RunUntil(() => s.Hud.transform.Find("Heart9").GetComponent<Animator>().GetInteger("heart") == 1, 10f));
            Assert.Equal(0, s.Hud.transform.Find("Heart10").GetComponent<Animator>().GetInteger("heart"));
            Assert.False(k.LevelManager.ReloadLevelOnPlayerDeath);
            s.Boss.StartBossMethod();
            // Two frames pass before the level manager and the room animator are checked.
            EngineLoop.Step(2);
            Assert.True(k.LevelManager.ReloadLevelOnPlayerDeath);
            Assert.Equal(1, s.Room.GetInteger("roomStatus"));

            // Damaging the King with the boss as the source gives the copy its one healing load.
            k.Health.Damage(10, s.Boss.gameObject, 0f, 0f);
            Assert.Equal(1, s.Hud.CurrentHealingLoads);
            BossArena.Hit(s.Health, 1);
            // A hit of 1 still takes a whole heart: 2000 down to 1800, and Heart9 moves to 2.
            Assert.Equal(1800, s.Health.CurrentHealth);
            Assert.Equal(2, s.Hud.transform.Find("Heart9").GetComponent<Animator>().GetInteger("heart"));

            var seen = new HashSet<string>();
            bool Seen(params string[] names)
            {
                foreach (var n in new[] { "Scythe(Clone)", "BobArrow(Clone)", "SpearWave(Clone)", "KatanaWave(Clone)", "Barrier(Clone)" })
                    if (GameObject.Find(n) != null) seen.Add(n);
                return names.All(seen.Contains);
            }
            // Every attack object and the barrier must be seen, and health must be back at 2000.
            // If this times out, the message lists what was seen.
            Assert.True(EngineLoop.RunUntil(() => Seen("Scythe(Clone)", "BobArrow(Clone)", "SpearWave(Clone)", "KatanaWave(Clone)", "Barrier(Clone)")
                && s.Health.CurrentHealth == 2000, 120f), string.Join(",", seen));
            // The healing spent the load that the hit on the King gave.
            Assert.Equal(0, s.Hud.CurrentHealingLoads);

            // The boss is hit on every frame until it dies, because each hit takes only one heart.
            Assert.True(EngineLoop.RunUntil(() => { BossArena.Hit(s.Health, 1); return !s.Health.IsAlive; }, 60f));
            Assert.True(EngineLoop.RunUntil(() => BossArena.BossDefeated(10), 2f));
            Assert.True(EngineLoop.RunUntil(() => ESAsync.Load("AbyssBossDead", false), 20f));
            Assert.True(s.AfterCombat && s.PowerFragment.activeSelf);
            Assert.False(s.Hud.transform.parent.gameObject.activeSelf);
            Assert.Equal(2, s.Room.GetInteger("roomStatus"));
            Assert.False(k.LevelManager.ReloadLevelOnPlayerDeath);
            NoErrors();
        }
    }
}
