/*
 * Builds the wasteland boss fight for tests: a King scene, a room object whose children hold the
 * points, paths, spawners and lasers, and the boss, whose controller receives them all in one Add
 * call. Local helpers keep the room as the parent of what they make, and they build paths,
 * inactive objects, spawners and prefabs. The hardMode argument is passed straight to the
 * controller and is the only difference between builds. One engine step runs before the scene is
 * returned.
 */
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;
using static Tests.Scenes.BossArenaScene;
using static Tests.Scenes.KingScene;

namespace Tests.Scenes
{
    // The wasteland boss's room (east; normal mode, or the hard mode a Boss Rush room sets) as its scene holds it: the boss on the ceiling with the paths it walks
    // between ceiling, walls and floor, the spawners and lasers of its five attacks, and the King on the floor. The boss
    // waits inactive, as the room holds it until its trigger lets it in; short settings keep the attacks short.
    public class BossWastelandScene
    {
        public KingScene S;
        public WastelandBossController Boss;
        public Health Health;
        public Animator MovingLaser;

        public static BossWastelandScene Build(bool hardMode = false)
        {
            // The King's scene is built with the setting nHearts at 4.
            var b = new BossWastelandScene { S = King(new Dictionary<string, object> { ["nHearts"] = 4 }) };
            var room = Obj("WastelandRoom", 0f, 0f);
            Transform P(string name, float x, float y) => Obj(name, x, y, room).transform;
            // Reads xy as three (x, y) pairs: for FloorToLeftWall, (-5, 1), (-9, 2) and (-9, 6)
            // become Point0 to Point2. Fewer than six numbers throws, and extra ones are ignored.
            Transform Path(string name, params float[] xy)
            {
                var path = P(name, 0f, 0f);
                for (int i = 0; i < 3; i++) Obj("Point" + i, xy[2 * i], xy[2 * i + 1], path.gameObject);
                return path;
            }
            // Used for the damage floors, ceilings and side damage objects, which the controller
            // receives switched off.
            Transform Off(string name, float x, float y)
            {
                var t = P(name, x, y);
                t.gameObject.SetActive(false);
                return t;
            }
            // Returns the root, not the spawner, so the controller gets the object holding the
            // configured Spawner child.
            Transform Spawners<T>(string name, float x, float y, params (string, object)[] fields) where T : Component
            {
                var root = P(name, x, y);
                Add<T>(Obj("Spawner", x, y, root.gameObject), fields);
                return root;
            }
            // Shadows EngineLoop.Prefab inside Build and adds each listed component type to the
            // new prefab.
            GameObject Prefab(string name, params System.Type[] components)
            {
                var go = EngineLoop.Prefab(name);
                foreach (var c in components) go.AddComponent(c);
                return go;
            }

            var boss = Obj("WastelandBoss", 0f, 13f, null, "Enemies");
            // Inactive from the start, so its components do not wake while their fields are set;
            // Build never activates it.
            boss.SetActive(false);
            Add<Rigidbody2D>(boss, ("m_BodyType", RigidbodyType2D.Kinematic));
            Box<BoxCollider2D>(boss, 3f, 2f);
            b.Health = Add<Health>(boss, ("DestroyOnDeath", false));

            var softSoul = Prefab("AbsorbSoul", typeof(Health));
            Add<MMFeedbacks>(Child(softSoul, "EatFeedbacks"));
            var sideSoul = Prefab("SideSoul");
            Child(sideSoul, "Soft");
            Child(sideSoul, "Hard");
            var projectile = Prefab("SoulProjectile");
            Box<CircleCollider2D>(projectile, 0.5f, 0.5f, true);
            var platform = Prefab("Platform", typeof(MovingPlatform), typeof(SpriteRenderer));
            var buoy = Prefab("Buoy", typeof(SpriteRenderer));
            Child(buoy, "Eye");
            Child(buoy, "Closed");
            // The absorb spawner is made as this pivot's child, 4 units to its right at (4, 2).
            var spawnerPivot = P("AbsorbSpawnerPivot", 0f, 2f);
            // Each laser is a room object at height 13 whose Animator goes to its controller as
            // laserAnim; the moving one is at x 9, the fixed ones at -9 and 9.
            WastelandBossLaserController Laser(string name, float x)
            {
                var laser = Obj(name, x, 13f, room);
                return Add<WastelandBossLaserController>(laser, ("laserAnim", Add<Animator>(laser)));
            }
            var movingLaser = Laser("MovingLaser", 9f);
            b.MovingLaser = movingLaser.GetComponent<Animator>();
            var leftLaser = Laser("LeftLasers", -9f);
            var rightLaser = Laser("RightLasers", 9f);
            var buoys = P("Buoys", 0f, 8f);
            // Three buoy spawn points at x -4, 0 and 4, height 8.
            for (int i = 0; i < 3; i++) Obj("BuoySpawn" + i, -4f + 4f * i, 8f, buoys.gameObject);

            // Normal and hard state lists come from identical Enum calls, and east health is 100
            // in every difficulty.
            b.Boss = Add<WastelandBossController>(boss, ("spriteRenderer", Add<SpriteRenderer>(Child(boss, "Sprite"))),
                ("anim", Add<Animator>(boss)), ("normalStates", Enum(typeof(WastelandBossController), "State", 31)),
                ("hardMode", hardMode), ("hardModeStates", Enum(typeof(WastelandBossController), "State", 31)), ("eastEasyHealth", 100),
                ("eastNormalHealth", 100), ("eastHardHealth", 100), ("roomCenter", P("RoomCenter", 0f, 7f)),
                ("fromFloorToLeftWall", Path("FloorToLeftWall", -5f, 1f, -9f, 2f, -9f, 6f)),
                ("fromFloorToRightWall", Path("FloorToRightWall", 5f, 1f, 9f, 2f, 9f, 6f)),
                ("fromLeftWallToCeil", Path("LeftWallToCeil", -9f, 10f, -8f, 13f, 0f, 13f)),
                ("fromRightWallToCeil", Path("RightWallToCeil", 9f, 10f, 8f, 13f, 0f, 13f)),
                ("fromCeilToLeftWall", Path("CeilToLeftWall", -5f, 13f, -9f, 12f, -9f, 8f)),
                ("fromCeilToRightWall", Path("CeilToRightWall", 5f, 13f, 9f, 12f, 9f, 8f)),
                ("fromLeftWallToFloor", Path("LeftWallToFloor", -9f, 3f, -8f, 1f, 0f, 1f)),
                ("fromRightWallToFloor", Path("RightWallToFloor", 9f, 3f, 8f, 1f, 0f, 1f)),
                ("absorbSoulsSpawnerRotateSpeed", 360f), ("absorbSoulsSpawnTimeBetween", 0.2f), ("absorbSoulsSpawnAmount", 2),
                ("absorbSoulsRotateSpeed", 360f), ("absorbSoulsToMouthSpeed", 10f), ("absorbSoulsSoftSoulPrefab", softSoul),
                ("absorbSoulsSpawner", Obj("AbsorbSpawner", 4f, 2f, spawnerPivot.gameObject).transform),
                ("absorbSoulsPivot", P("AbsorbPivot", 0f, 2f)), ("blackMassRotationPrefab", Prefab("BlackMassRotation", typeof(Animator))),
                ("sideSoulsTimeBeforeSpawning", 0.2f), ("lasersDamageSideR", Off("SideDamageR", 10f, 7f)), ("lasersDamageSideL", Off("SideDamageL", -10f, 7f)),
                ("sideSoulsSpawningDuration", 1f), ("sideSoulsSoftSoulPrefab", sideSoul),
                ("sideSoulsLeftSpawners", Spawners<WastelandBossSoulSpawnerConfig>("LeftSoulSpawners", -9f, 4f, ("spawnFrequencyRange", new Vector2(0.3f, 0.3f)),
                    ("soulSpeedRange", new Vector2(30f, 30f)), ("distance", 18f))),
                ("sideSoulsRightSpawners", Spawners<WastelandBossSoulSpawnerConfig>("RightSoulSpawners", 9f, 4f, ("spawnFrequencyRange", new Vector2(0.3f, 0.3f)),
                    ("soulSpeedRange", new Vector2(30f, 30f)), ("distance", 18f))),
                ("soulProjectilesTimeFirstShot", 0.2f), ("soulProjectilesTimeBetweenShots", 0.2f), ("soulProjectilesShotAmount", 2f),
                ("soulProjectilesPrefab", Add<WastelandBossProjectileController>(projectile, ("speed", 10f), ("timeAlive", 0.5f),
                    ("soulPrefab", Prefab("ProjectileSoul")), ("soulAmount", 3), ("soulSpeed", 20f), ("soulDistance", 4f)).gameObject),
                ("blackMassChargePrefab", Prefab("BlackMassCharge", typeof(Animator))), ("soulProjectilesShotSpawner", P("ShotSpawner", 0f, 11f)),
                ("platformSpawningDuration", 1f), ("platformWaitBeforeDamageFloor", 0.2f), ("platformDamageFloor", Off("DamageFloor", 0f, -1f)), ("platformDamageCeil", Off("DamageCeil", 0f, 17f)),
                ("platformSpawners", Spawners<WastelandBossPlatformSpawnerConfig>("PlatformSpawners", -4f, 0f, ("initialSpeed", new Vector2(10f, 10f)),
                    ("initialDistance", new Vector2(4f, 4f)), ("timeBetweenSpawns", new Vector2(0.3f, 0.3f)), ("platformPrefab", platform),
                    ("hardModeInitialDistance", new Vector2(4f, 4f)), ("waitBeforeMove", new Vector2(0.2f, 0.2f)), ("speed", new Vector2(10f, 10f)), ("distance", 4f))),
                ("lasersCyclesAmount", 1), ("lasersTimeBetweenCycles", 0.2f), ("lasersTimeBeforeActive", 0.2f), ("laserTimeBeforeMove", 0.1f),
                ("lasersMoveSpeed", 30f), ("lasersBuoyPrefab", Add<Health>(buoy)), ("lasersLeft", leftLaser), ("lasersLeftAnim", leftLaser.GetComponent<Animator>()),
                ("lasersRight", rightLaser), ("lasersRightAnim", rightLaser.GetComponent<Animator>()), ("lasersMoving", movingLaser),
                ("lasersMovingLeftLimit", P("LaserLeftLimit", -9f, 17f)), ("lasersMovingRightLimit", P("LaserRightLimit", 9f, 17f)),
                ("lasersBuoysSpawnersRoot", buoys), ("lasersDamageFloor", Off("LasersDamageFloor", 0f, -3f)), ("lasersDamageCeil", Off("LasersDamageCeil", 0f, 17f)));
            // The engine advances once before the scene is returned, with the boss still inactive.
            EngineLoop.Step();
            return b;
        }
    }
}
