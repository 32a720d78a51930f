using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;
using static Tests.Scenes.BossArenaScene;
using static Tests.Scenes.KingScene;
using QG = QueenGeneralBossController;

namespace Tests.Scenes
{
    // The Queen General's hall and the Queen's throne room, as their scenes hold them: the boss with its states' settings
    // (short waits of the fight's own), its points, prefabs and flowcharts whose blocks call back into the boss.
    public static class BossQueenScene
    {
        public static Health Body(GameObject go, int health)
        {
            Box<BoxCollider2D>(go, 2f, 3f);
            go.AddComponent<Animator>();
            return Add<Health>(go, ("InitialHealth", health), ("MaximumHealth", health), ("DestroyOnDeath", false));
        }

        // A shot of the bosses: a trigger that flies where it is sent.
        public static BouncingMissileController Shot(string name, float speed = 10f)
        {
            var p = EngineLoop.Prefab(name);
            p.layer = LayerMask.NameToLayer("EnemyProjectiles");
            Add<Rigidbody2D>(p);
            Box<CircleCollider2D>(p, 0.5f, 0.5f, true);
            return Add<BouncingMissileController>(p, ("speed", speed), ("timeAlive", 3f));
        }

        static Transform P(GameObject room, string name, float x, float y) => Obj(name, x, y, room).transform;

        public static QG QueenGeneral(out Flowchart flowchart)
        {
            var room = Obj("QueenGeneralRoom", 0f, 0f);
            room.SetActive(false);
            var boss = Obj("QueenGeneral", 0f, 5f, room, "Enemies");
            Body(boss, 100);
            var fc = flowchart = Add<Flowchart>(Obj("QueenGeneralFlowchart", 0f, 0f, room));
            Transform L1 = P(room, "LeftMin", -12f, 3f), L2 = P(room, "LeftMax", -8f, 6f), R1 = P(room, "RightMin", 8f, 3f), R2 = P(room, "RightMax", 12f, 6f);
            Transform center = P(room, "Center", 0f, 6f), spawn = P(boss, "ShotSpawn", 0f, 6f);
            GameObject Off(string name) { var go = Obj(name, 0f, 0f, room); go.SetActive(false); return go; }
            var rebound = EngineLoop.Prefab("Rebound");
            Add<MMFeedbacks>(Child(rebound, "FB Vanish"));
            var fake = EngineLoop.Prefab("FakeGeneral");
            var fakeBody = Obj("Body", 0f, 0f, fake, "Enemies");
            var explosion = Box<CircleCollider2D>(fakeBody, 4f, 4f, true);
            explosion.enabled = false;
            Add<FakeGeneralBossController>(fakeBody, ("animator", fakeBody.AddComponent<Animator>()), ("health", Body(fakeBody, 10)),
                ("projectilePrefab", Shot("FakeGeneralShot")), ("warning", Add<MMFeedbacks>(Child(fakeBody, "Warning"))),
                ("explosionPrefab", EngineLoop.Prefab("FakeGeneralExplosion")), ("explosionCollider", explosion), ("numberOfProjectiles", 4),
                ("timeCastingBeforeWarning", 1f), ("timeWarning", 0.5f));
            Add<QueenGeneralMythicController>(fakeBody, ("guidedPrefab", Shot("GeneralGuidedShot")), ("timeBeforeMoving", 0.3f));

            var genki = New<QG.GenkidamaConfig>(("loadDuration", 3f), ("hitsForCancel", 2), ("timeAfter", 0.1f), ("leftSideLeftBottom", L1),
                ("leftSideRightTop", L2), ("rightSideLeftBottom", R1), ("rightSideRightTop", R2),
                ("genkiDamageCollider", EngineLoop.Prefab("GenkiDamage")), ("genkiDmgPosition", center));
            var hell = New<QG.BulletHellConfig>(("burstsAmount", 1), ("shotsPerBurst", 4), ("angleAfterBurst", 10f), ("timeBetweenShots", 0.05f),
                ("timeAfter", 0.1f), ("projectilePrefab", Shot("BulletHellShot")), ("bossPosition", center), ("bossPositionMythic", center),
                ("startFireModeFeedbacks", Add<MMFeedbacks>(Obj("FireMode", 0f, 0f, room))));
            var reb = New<QG.ReboundConfig>(("projectilesAmount", 1), ("timeAfter", 0.1f), ("projectilePrefab", Shot("ReboundShot")),
                ("reboundPrefab", rebound), ("bossPosition", center), ("projectileSpawn", spawn), ("damageFloorEnabledPos", P(room, "FloorOn", 0f, 0f)),
                ("damageFloorDisabledPos", P(room, "FloorOff", 0f, -2f)), ("damageWallREnabledPos", P(room, "WallROn", 14f, 5f)),
                ("damageWallRDisabledPos", P(room, "WallROff", 16f, 5f)), ("damageWallLEnabledPos", P(room, "WallLOn", -14f, 5f)),
                ("damageWallLDisabledPos", P(room, "WallLOff", -16f, 5f)), ("reboundPositions", new[] { P(room, "Rebound0", -5f, 8f), P(room, "Rebound1", 5f, 8f) }));
            var quadrants = Enumerable.Range(0, 9).Select(i => P(room, "Quadrant" + i, -12f + 3f * i, 4f)).ToArray();

            var qg = Add<QG>(boss, ("enemyBody", Obj("Body", 0f, 5f, boss)), ("normalHealth", 100), ("easyHealth", 100), ("hardHealth", 100),
                ("bossRushHealth", 100), ("spawnConfig", New<QG.SpawnConfig>()), ("genkidamaConfig", genki), ("genkidamaConfigMythic", genki),
                ("guidedShotConfig", New<QG.GuidedShotConfig>(("projectilesAmount", 1), ("teleportWarningTime", 0.1f), ("timeBeforeTeleport", 0.1f),
                    ("timeToThrowProjectile", 0.1f), ("timeAfter", 0.1f), ("projectilePrefab", Shot("GuidedShot")), ("projectileSpawn", spawn),
                    ("leftSideLeftBottom", L1), ("leftSideRightTop", L2), ("rightSideLeftBottom", R1), ("rightSideRightTop", R2))),
                ("multiShotConfig", New<QG.MultiShotConfig>(("projectilesAmount", 2), ("timeBetweenProjectiles", 0.1f), ("timeAfter", 0.1f),
                    ("projectilePrefab", Shot("MultiShot")), ("projectileSpawn", spawn), ("leftSideLeftBottom", L1), ("leftSideRightTop", L2),
                    ("rightSideLeftBottom", R1), ("rightSideRightTop", R2))),
                ("bulletHellConfig", hell), ("bulletHellConfigMythic", hell),
                ("sealsConfig", New<QG.SealsConfig>(("sealsAmount", 2), ("timeBetweenSeals", 0.2f), ("projectileLoadDuration", 0.2f), ("timeAfter", 0.1f),
                    ("projectilePrefab", Shot("SealShot")), ("projectilePrefabMythic", Shot("SealShot")), ("leftBossPosition", L1),
                    ("rightBossPosition", R1), ("shurikensPositions", new[] { P(room, "Shuriken0", -3f, 9f), P(room, "Shuriken1", 3f, 9f) }))),
                ("reboundConfig", reb), ("reboundConfigMythic", reb),
                ("hardBulletHellConfig", New<QG.HardBulletHellConfig>(("burstsAmount", 1), ("shotsPerBurst", 4), ("lasersPerBurst", 2),
                    ("burstDuration", 0.4f), ("timeAfter", 0.1f), ("projectilePrefab", Shot("HardShot")), ("laserPrefab", EngineLoop.Prefab("HardLaser")),
                    ("bossPosition", center), ("auraGrowFeedbacks", Add<MMFeedbacks>(Obj("AuraGrow", 0f, 0f, room))))),
                ("_flowchart", fc), ("stump", Add<Rigidbody2D>(Obj("Stump", 0f, 5f, room))), ("damageFloor", Off("DamageFloor").transform),
                ("damageWallR", Off("DamageWallR").transform), ("damageWallL", Off("DamageWallL").transform), ("armIK", P(room, "ArmIK", 0f, 0f)),
                ("boosCameraBoundaries", Add<ProCamera2DTriggerBoundaries>(Off("BossBoundaries"))),
                ("defaultCameraBoundaries", Add<ProCamera2DTriggerBoundaries>(Obj("DefaultBoundaries", 0f, 0f, room))),
                ("slowFastBulletHell", Off("SlowFast")), ("slowFastParticles", Add<MMFeedbacks>(Obj("SlowFastParticles", 0f, 0f, room))),
                ("genkidamaMythicShield", Off("GenkiShield")), ("genkidamaMythicShieldSprite", Off("GenkiShieldSprite")),
                ("quadrantMin", quadrants), ("quadrantMax", quadrants), ("fakeGeneralPrefab", fake), ("totalNumberOfGenerals", 3));
            BossArena.Block(fc, "BeforeCombat", qg.isSpawnAnimationDone);
            BossArena.Block(fc, "AlreadyDone", qg.isSpawnAnimationDone);
            BossArena.Block(fc, "AfterCombat", qg.Death);
            room.SetActive(true);
            return qg;
        }
    }
}
