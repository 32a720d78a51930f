/*
 * Tests that drive an arena through the stepped engine loop. Each test builds the world scene,
 * builds a fresh arena with Arena(), and holds the Horizontal axis for 0.6 s so the King walks
 * right into it. It then advances time with EngineLoop.Run, Step or RunUntil and checks the door
 * Animator bools, the count of living enemies, the coins and the saved "Arena" + Level flag.
 * Enemies() is re-queried after each step, so counts always reflect the current scene rather than
 * a captured array.
 */
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using Rewired;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static Tests.Scenes.KingScene;
using static Tests.Scenes.WorldScene;

namespace Tests
{
    public class ArenaTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public ArenaTests(ITestOutputHelper o) { _out = o; }

        void NoErrors() => AssertNoErrors(_out);

        // An arena of two waves: the first of two enemies, the second of one after the first is cleared, with two coins of
        // loot; its doors close when the King walks in and open when he has picked the loot.
        static ArenaSystem Arena(out Animator entrance, out Animator exit, bool pickableLoot = true)
        {
            var enemy = EngineLoop.Prefab("Skeleton");
            enemy.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
            Add<Character>(enemy, ("CharacterType", Character.CharacterTypes.AI));
            // 30 health matches the 30 damage every test deals, so a single Damage call kills an
            // enemy.
            Add<Health>(enemy, ("InitialHealth", 30), ("MaximumHealth", 30), ("CurrentHealth", 30));
            var brain = Add<AIBrain>(enemy);
            // Two coins of value 10 give the 20 coins the first test expects. That test also sets
            // Perks.MagnetMoney and never walks the King to the loot, so it relies on these magnet
            // settings to collect them.
            var coin = ItemPrefab<CoinItem>("Coin", ("value", 10), ("magnetMinDistance", 20f), ("magnetSpeed", 15f));
            var spawn = new GameObject("EnemySpawn").transform;
            spawn.position = new Vector3(8f, 1f, 0f);

            // As the scene holds a wave, its events there even when empty.
            ArenaWave Wave(int enemies, int coins) => new ArenaWave
            {
                onStartIndividualWave = new(), closePortals = new(), onAllEnemiesDead = new(), onAllLootPicked = new(),
                WaitFrom = WaitTimeType.FromEnemiesKilledLastWave, WaitTime = 0.5f,
                Enemies = new List<ArenaEnemy> { new ArenaEnemy { EnemyPrefab = enemy.GetComponent<Health>(), EnemiesAmount = enemies, EnemiesSpawnPoint = spawn } },
                Loot = new List<ArenaLoot> { new ArenaLoot { LootPrefab = coins == 0 ? null : pickableLoot ? coin.gameObject : EngineLoop.Prefab("Rock"), LootAmount = coins, LootSpawnPoint = spawn } }
            };
            // The entrance starts open so a test can see it close as the King enters. The exit is
            // left unset and must read false until the arena ends.
            entrance = Add<Animator>(new GameObject("EntranceDoor"));
            exit = Add<Animator>(new GameObject("ExitDoor"));
            entrance.SetBool("open", true);
            var arena = Thing("Arena", new Vector3(6f, 1f, 0f), true, new Vector2(4f, 4f));
            // Only the second wave carries loot, because Wave(2, 0) sets no prefab and an amount
            // of 0. With openDoorsOnPickLoot on, the exit therefore waits for those two coins
            // rather than for the last kill.
            var system = Add<ArenaSystem>(arena, ("doorsToClose", new List<Animator> { entrance }), ("doorsToOpen", new List<Animator> { exit }),
                ("spawnDelay", 0.2f), ("enemyFreezeDuration", 0.5f), ("spawnDelayBetweenEnemies", 0.1f), ("openDoorsOnPickLoot", true),
                ("waves", new List<ArenaWave> { Wave(2, 0), Wave(1, 2) }));
            // Activated only after ArenaSystem's fields are set, so its start-up runs with the
            // waves and doors already in place.
            arena.SetActive(true);
            return system;
        }

        /// <summary>
        /// Counts only objects whose name starts with Skeleton and whose Health is alive, so killed
        /// enemies drop out at once even before they are removed.
        /// </summary>
        static Health[] Enemies() => Object.FindObjectsOfType<Health>().Where(h => h.name.StartsWith("Skeleton") && h.IsAlive).ToArray();

        [Fact]
        public void TheArenasWavesComeOneAfterTheOtherAndItsDoorsOpenOnTheLoot()
        {
            var s = WorldScene.Build(new Dictionary<string, object> { ["Perks.MagnetMoney"] = true });
            var arena = Arena(out var entrance, out var exit);
            RewiredInput.SetAxis("Horizontal", 1f);
            EngineLoop.Run(0.6f);
            RewiredInput.SetAxis("Horizontal", 0f);
            // Two frames let the arena react to the King's entry before the entrance is checked.
            EngineLoop.Step(2);
            Assert.False(entrance.GetBool("open"));
            Assert.True(EngineLoop.RunUntil(() => Enemies().Length == 2, 4f));
            var first = Enemies();
            // enemyFreezeDuration is 0.5 s, so a freshly spawned enemy has decisions off, and
            // after a further 0.6 s they are on.
            Assert.False(first[0].GetComponent<AIBrain>().DecisionsEnabled);
            EngineLoop.Run(0.6f);
            Assert.True(first[0].GetComponent<AIBrain>().DecisionsEnabled);

            first[0].Damage(30, s.King, 0f, 0f);
            // Three seconds with one enemy of the first wave still alive must not bring the next
            // wave, as it waits from the last kill.
            EngineLoop.Run(3f);
            Assert.Single(Enemies());
            first[1].Damage(30, s.King, 0f, 0f);
            // After the first wave is cleared, the 0.5 s wait plus spawn delays bring the second
            // wave's single enemy within the 4 s limit.
            Assert.True(EngineLoop.RunUntil(() => Enemies().Length == 1, 4f));
            // No coins exist yet because the loot belongs to the second wave and only drops once
            // it is cleared.
            Assert.Empty(Object.FindObjectsOfType<CoinItem>());
            Enemies()[0].Damage(30, s.King, 0f, 0f);
            EngineLoop.Step(3);
            // Three frames after the last kill the exit is still shut, since it opens on picking
            // the loot and not on the kill.
            Assert.False(exit.GetBool("open"));
            Assert.True(EngineLoop.RunUntil(() => exit.GetBool("open"), 3f));
            Assert.Equal(20, s.Game.currentCoins);
            Assert.True(arena.Ended);
            Assert.True(ESAsync.Load("Arena" + Level, false));
            NoErrors();
        }

        // An arena whose loot cannot be picked opens its doors when its last enemy dies.
        [Fact]
        public void AnArenaWhoseLootCannotBePickedOpensOnItsLastEnemy()
        {
            var s = WorldScene.Build();
            var arena = Arena(out _, out var exit, pickableLoot: false);
            RewiredInput.SetAxis("Horizontal", 1f);
            EngineLoop.Run(0.6f);
            RewiredInput.SetAxis("Horizontal", 0f);
            Assert.True(EngineLoop.RunUntil(() => Enemies().Length == 2, 4f));
            // Both enemies of the first wave are killed together, so the second wave's wait starts
            // from this moment.
            foreach (var enemy in Enemies()) enemy.Damage(30, s.King, 0f, 0f);
            Assert.True(EngineLoop.RunUntil(() => Enemies().Length == 1, 4f));
            Enemies()[0].Damage(30, s.King, 0f, 0f);
            // The loot here is a Rock, which is not a CoinItem and cannot be picked, so the exit
            // must open without any pickup.
            Assert.True(EngineLoop.RunUntil(() => exit.GetBool("open"), 3f));
            Assert.True(arena.Ended);
            NoErrors();
        }
    
        // The King killed in the arena: it is put back as before (its enemies gone, its entrance open) to be fought again.
        // An arena already won starts ended, with its exit open.
        [Fact]
        public void AnArenaIsPutBackWhenTheKingDiesAndStaysWonOnceSaved()
        {
            var s = WorldScene.Build();
            Arena(out var entrance, out _);
            RewiredInput.SetAxis("Horizontal", 1f);
            EngineLoop.Run(0.6f);
            RewiredInput.SetAxis("Horizontal", 0f);
            Assert.True(EngineLoop.RunUntil(() => Enemies().Length == 2, 4f));
            // Killing the King while the first wave is alive must reset the arena, and the 3.5 s
            // run gives that reset time to finish.
            s.Health.Kill();
            EngineLoop.Run(3.5f);
            Assert.Empty(Enemies());
            Assert.True(entrance.GetBool("open"));

            // Saving the flag and rebuilding the world makes the next Arena() start from the won
            // state.
            ESAsync.Save("Arena" + Level, true);
            WorldScene.Build();
            var won = Arena(out entrance, out var exit);
            // Two frames are enough for a won arena to read its saved flag and mark itself ended.
            EngineLoop.Step(2);
            Assert.True(won.Ended);
            Assert.True(exit.GetBool("open"));
            NoErrors();
        }
    }
}
