using System.Linq;
using MoreMountains.CorgiEngine;
using UnityEngine;
using static Tests.Scenes.BossArenaScene;
using static Tests.Scenes.KingScene;

namespace Tests.Scenes
{
    // The Infinite Sea boss's room as its scene holds it: the boss (its model, the room's animator above it), the sea spikes
    // of its waves, the places of its projectiles and illusions with the two fake bosses, and the King on the floor. The
    // boss waits for the room's start call; short settings of its three phases keep the states short.
    public class BossInfiniteSeaScene
    {
        public KingScene S;
        public InfiniteSeaBossController Boss;
        public Health Health;
        public Health[] Fakes;
        public Animator Animator;

        // bossRush: the room as a Boss Rush scene, with a run of this boss in course.
        public static BossInfiniteSeaScene Build(bool bossRush = false)
        {
            var b = new BossInfiniteSeaScene { S = King() };
            if (bossRush) BossRush(b.S, BossId.Devourer);
            var room = Obj("InfiniteSeaRoom", 0f, 0f);
            // The room stays inactive while it is filled, so no component under it wakes before
            // every field is set; it is switched on again at the end.
            room.SetActive(false);
            b.Animator = room.AddComponent<Animator>();
            Transform P(string name, float x, float y) => Obj(name, x, y, room).transform;
            Transform Spikes(string name, float y)
            {
                var t = P(name, 0f, y);
                // Both spike rows start inactive and are handed only to the waves config.
                t.gameObject.SetActive(false);
                return t;
            }

            var boss = Obj("InfiniteSeaBoss", 0f, 8f, room, "Enemies");
            Box<CircleCollider2D>(boss, 3f, 3f);
            b.Health = Add<Health>(boss, ("InitialHealth", 1000), ("MaximumHealth", 1000), ("Invulnerable", true));
            // The two fakes sit far from the room's points, at (20, 20) and (20, 25), each 5 units
            // above the last.
            b.Fakes = Enumerable.Range(0, 2).Select(i =>
            {
                var fake = Obj("FakeBoss" + i, 20f, 20f + 5f * i, room, "Enemies");
                Box<CircleCollider2D>(fake, 3f, 3f);
                return Add<Health>(fake, ("Invulnerable", true));
            }).ToArray();
            var projectile = EngineLoop.Prefab("SeaProjectile");
            Box<CircleCollider2D>(projectile, 0.5f, 0.5f, true);
            var t = typeof(InfiniteSeaBossController);
            // One phase config is built and passed three times below, so a change here applies to
            // all three phases.
            var phase = New(t, "PhaseConfig",
                ("wavesStateConfig", New(t, "WavesStateConfig", ("timeBeforeBossAppear", 0.2f), ("timeBeforeFirstWave", 0.5f), ("wavesAmount", 2),
                    ("wavesSpeed", 60f), ("timeBetweenWaves", 0.3f), ("wavesPrefabs", new[] { EngineLoop.Prefab("SeaWave") }),
                    ("leftTopLimit", P("LeftTop", -10f, 10f)), ("leftBopLimit", P("LeftBottom", -10f, 2f)), ("rightTopLimit", P("RightTop", 10f, 10f)),
                    ("rightBopLimit", P("RightBottom", 10f, 2f)), ("waveSpawnPoint", P("WaveSpawn", 0f, 5f)),
                    ("bottomSpikes", Spikes("BottomSpikes", -14f)), ("topSpikes", Spikes("TopSpikes", 18f)))),
                ("projectilesStateConfig", New(t, "ProjectilesStateConfig", ("amount", 6), ("timeBeforeBossAppear", 0.2f),
                    ("speedRange", new Vector2(5f, 8f)), ("timeBeforeStop", 0.5f), ("timeBeforeGoBoss", 0.2f), ("goBossDuration", 0.3f),
                    ("projectilePrefab", projectile.AddComponent<Rigidbody2D>()), ("bossPosition", P("ProjectilesBoss", 0f, 8f)))),
                ("illusionsStateConfig", New(t, "IllusionsStateConfig", ("timeBeforeBossAppear", 0.2f), ("timeBeforeDisappear", 3f),
                    ("possiblesPositions", new[] { P("Illusion0", -6f, 6f), P("Illusion1", 0f, 10f), P("Illusion2", 6f, 6f) }),
                    ("fakesBosses", b.Fakes))));
            b.Boss = Add<InfiniteSeaBossController>(boss, ("bossModel", Obj("Model", 0f, 8f, boss).transform), ("roomCenter", P("RoomCenter", 0f, 6f)),
                ("phasesConfig", Array(t, "PhaseConfig", phase, phase, phase)));
            room.SetActive(true);
            // One engine step after activation, so the scene is returned after a first frame.
            EngineLoop.Step();
            return b;
        }
    }
}
