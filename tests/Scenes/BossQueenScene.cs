/*
 * Builds the test scenes for the Queen General's hall and the Queen's throne room, entirely in
 * code. Each builder keeps its room inactive while it creates points, prefabs, attack configs and
 * flowcharts, and assigns them to the boss controller by setting name. It wires the flowchart
 * blocks to boss callbacks, then activates the room. Shared helpers make a boss body (collider,
 * Animator, Health), an enemy shot prefab and a named point under a room. QueenRoom also fills the
 * game manager's throne list on the given KingScene. It returns a Queen record of handles for
 * tests, including a flag that the after-combat flowchart sets.
 */
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine.Video;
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
        /// <summary>
        /// Gives a boss body a 2×3 box collider and an Animator. Its Health starts full (initial
        /// equals maximum) and is not destroyed on death, so tests can still inspect the object
        /// after it dies.
        /// </summary>
        public static Health Body(GameObject go, int health)
        {
            Box<BoxCollider2D>(go, 2f, 3f);
            go.AddComponent<Animator>();
            return Add<Health>(go, ("InitialHealth", health), ("MaximumHealth", health), ("DestroyOnDeath", false));
        }

        // A shot of the bosses: a trigger that flies where it is sent.
        public static BouncingMissileController Shot(string name, float speed = 10f)
        {
            // Each call makes a new prefab. It is put on the EnemyProjectiles layer and gets a
            // Rigidbody2D and a 0.5 trigger circle. The missile controller lives for 3 s at the
            // given speed, which is 10 by default.
            var p = EngineLoop.Prefab(name);
            p.layer = LayerMask.NameToLayer("EnemyProjectiles");
            Add<Rigidbody2D>(p);
            Box<CircleCollider2D>(p, 0.5f, 0.5f, true);
            return Add<BouncingMissileController>(p, ("speed", speed), ("timeAlive", 3f));
        }

        /// <summary>
        /// Makes an empty child of the room at (x, y) and returns its transform, for use as a
        /// position marker.
        /// </summary>
        static Transform P(GameObject room, string name, float x, float y) => Obj(name, x, y, room).transform;

        /// <summary>
        /// The room stays inactive until the end, so the controllers wake up only after every
        /// setting and block is assigned.
        /// </summary>
        public static QG QueenGeneral()
        {
            var room = Obj("QueenGeneralRoom", 0f, 0f);
            room.SetActive(false);
            var boss = Obj("QueenGeneral", 0f, 5f, room, "Enemies");
            Body(boss, 100);
            var fc = Add<Flowchart>(Obj("QueenGeneralFlowchart", 0f, 0f, room));
            // The two side rectangles run from (-12, 3) to (-8, 6) on the left and from (8, 3) to
            // (12, 6) on the right. The genkidama, guided-shot and multi-shot configs all share
            // them.
            Transform L1 = P(room, "LeftMin", -12f, 3f), L2 = P(room, "LeftMax", -8f, 6f), R1 = P(room, "RightMin", 8f, 3f), R2 = P(room, "RightMax", 12f, 6f);
            Transform center = P(room, "Center", 0f, 6f), spawn = P(boss, "ShotSpawn", 0f, 6f);
            // Makes an inactive child of the room, for parts that the boss switches on itself,
            // such as the damage floor and walls.
            GameObject Off(string name) { var go = Obj(name, 0f, 0f, room); go.SetActive(false); return go; }
            var rebound = EngineLoop.Prefab("Rebound");
            // The rebound prefab carries its vanish feedbacks on a child named "FB Vanish".
            Add<MMFeedbacks>(Child(rebound, "FB Vanish"));
            var fake = EngineLoop.Prefab("FakeGeneral");
            var fakeBody = Obj("Body", 0f, 0f, fake, "Enemies");
            // The fake general's 4×4 explosion trigger starts disabled and is handed to its
            // controller as explosionCollider. The fake has its own 10-point Body and fires four
            // shots.
            var explosion = Box<CircleCollider2D>(fakeBody, 4f, 4f, true);
            explosion.enabled = false;
            Add<FakeGeneralBossController>(fakeBody, ("animator", fakeBody.AddComponent<Animator>()), ("health", Body(fakeBody, 10)),
                ("projectilePrefab", Shot("FakeGeneralShot")), ("warning", Add<MMFeedbacks>(Child(fakeBody, "Warning"))),
                ("explosionPrefab", EngineLoop.Prefab("FakeGeneralExplosion")), ("explosionCollider", explosion), ("numberOfProjectiles", 4),
                ("timeCastingBeforeWarning", 1f), ("timeWarning", 0.5f));
            Add<QueenGeneralMythicController>(fakeBody, ("guidedPrefab", Shot("GeneralGuidedShot")), ("timeBeforeMoving", 0.3f));

            // One genkidama config serves both the normal and the mythic slot; the bullet-hell and
            // rebound configs below are shared the same way.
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
                ("damageWallLDisabledPos", P(room, "WallLOff", -16f, 5f)),
                ("reboundPositions", new[] { P(room, "Rebound0", -5f, 8f), P(room, "Rebound1", 5f, 8f) }));
            // Nine markers at x = -12 + 3i and y = 4: i = 0 gives -12 and i = 8 gives 12. The same
            // array is passed as both quadrantMin and quadrantMax.
            var quadrants = Enumerable.Range(0, 9).Select(i => P(room, "Quadrant" + i, -12f + 3f * i, 4f)).ToArray();

            // Every difficulty's health is 100, and totalNumberOfGenerals is 3. The spawn config
            // is left at its defaults.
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
            // Both intro blocks, "BeforeCombat" and "AlreadyDone", call isSpawnAnimationDone, so
            // either flowchart path hands the fight back to the boss.
            BossArena.Block(fc, "BeforeCombat", qg.isSpawnAnimationDone);
            BossArena.Block(fc, "AlreadyDone", qg.isSpawnAnimationDone);
            // The "AfterCombat" block calls Death.
            BossArena.Block(fc, "AfterCombat", qg.Death);
            room.SetActive(true);
            return qg;
        }

        /// <summary>
        /// Holds the pieces of the throne room that tests need. AfterCombat becomes true once the
        /// after-combat flowchart runs its Init block.
        /// </summary>
        public class Queen
        {
            public QueenBossController Boss;
            public Health Health;
            public Animator Animator, Platforms;
            public GameObject KingPlatform;
            public bool AfterCombat;
        }

        // The Queen's throne room: its floor below and its platforms above (the King fights her second phase up there and falls
        // when she breaks the platform under him), her three phases sharing the room's attacks, the two flowcharts, the videos
        // of her death (whose end calls her back, as the scene wires them), and the game manager's thrones with the Queen's.
        public static Queen QueenRoom(KingScene k)
        {
            var q = new Queen();
            // Fills the game manager with 19 thrones, Throne0 to Throne18, each with entry point
            // 1.
            k.Game.thrones = Enumerable.Range(0, 19).Select(i => new KingThrone { sceneName = "Throne" + i, entryPointIndex = 1 }).ToArray();
            k.Game.saveLogo = Obj("SaveLogo", 0f, 0f);
            var room = Obj("QueenRoom", 0f, 0f);
            room.SetActive(false);
            var boss = Obj("Queen", 10f, 3f, room, "Enemies");
            q.Health = Body(boss, 100);
            q.Animator = boss.GetComponent<Animator>();
            var body = Obj("Body", 10f, 3f, boss);
            // The King's platform is at y 20 on the Platforms layer, with a 30×1 collider. It is
            // also passed to the boss as leftPlatform.
            q.KingPlatform = Obj("LeftPlatform", 0f, 20f, room, "Platforms");
            Box<BoxCollider2D>(q.KingPlatform, 30f, 1f);
            // Turns a flat list of coordinates into named points, two floats per point. For
            // example, Ps("BossPos", -12, 6, 12, 6) gives BossPos0 at (-12, 6) and BossPos1 at
            // (12, 6). With an odd count, the integer division drops the last value.
            Transform[] Ps(string name, params float[] xy) => Enumerable.Range(0, xy.Length / 2).Select(i => P(room, name + i, xy[2 * i], xy[2 * i + 1])).ToArray();
            Transform center = P(room, "Center", 0f, 8f), left = P(room, "Left", -15f, 3f), right = P(room, "Right", 15f, 3f);
            var sides = Ps("BossPos", -12f, 6f, 12f, 6f);
            var ring = EngineLoop.Prefab("QueenLightRing");
            Box<CircleCollider2D>(ring, 6f, 6f, true);
            // The light ring hurts only objects on the Player layer, for 30 damage, through a 6×6
            // trigger.
            Add<DamageOnTouch>(ring, ("TargetLayerMask", (LayerMask)LayerMask.GetMask("Player")), ("DamageCaused", 30));
            Add<QueenBossLightRing>(ring, ("borderSize", 0.5f));
            var portal = EngineLoop.Prefab("QueenSwordPortal");
            // The portal's trigger box is made with width 0 and height 1.
            Add<QueenBossSwordPortal>(portal, ("animator", portal.AddComponent<Animator>()), ("sword", Obj("Sword", 0f, 0f, portal).transform),
                ("boxCollider2D", Box<BoxCollider2D>(portal, 0f, 1f, true)), ("particlesRight", Add<ParticleSystem>(Obj("ParticlesR", 0f, 0f, portal))),
                ("particlesLeft", Add<ParticleSystem>(Obj("ParticlesL", 0f, 0f, portal))), ("warningParticles", Obj("Warning", 0f, 0f, portal)));
            var circle = EngineLoop.Prefab("QueenCircle");
            Obj("Sprite", 0f, 0f, circle).AddComponent<SpriteRenderer>();
            var zone = Obj("LightZone", 0f, 8f, room);
            zone.AddComponent<SpriteRenderer>();
            // Configures two circles of satellites with two projectiles each. One config object
            // serves both the normal and mythic slots of every phase; the portals and onrushes
            // configs below are shared the same way.
            var satellites = New<LightSatellitesConfig>(("projectilesPerCircle", new[] { 2, 2 }), ("warningDuration", 0.1f), ("timeBeforeBossAppear", 0.1f),
                ("distanceBetweenCircles", 2f), ("timeBeforeFirstCircle", 0.1f), ("timeBeforeBallsMove", 0.1f), ("timeBetweenCircles", 0.1f),
                ("circleRotationSpeed", 90f), ("timeBeforeFirstExplosion", 0.1f), ("timeBetweenExplosions", 0.1f), ("timeBeforeBossDisappear", 0.1f),
                ("circlePrefab", circle.AddComponent<Animator>()), ("projectilePrefab", EngineLoop.Prefab("QueenSatellite").transform), ("bossPosition", center));
            var portals = New<SwordPortalsConfig>(("warningDuration", 0.1f), ("timeBeforeBossAppear", 0.1f), ("portalAmount", 2), ("portalsRotationSpeed", 90f),
                ("portalsDistanceFromKing", 5f), ("timeBeforeFirstPortal", 0.1f), ("timeBetweenPortals", 0.2f), ("timeBeforeSword", 0.1f),
                ("swordSpeed", 40f), ("timeBeforeRetreatSword", 0.1f), ("maxSwordDistance", 8f), ("timeBeforeBossDisappear", 0.1f),
                ("portalPrefab", portal.GetComponent<QueenBossSwordPortal>()), ("bossPositions", sides));
            // The projectile and light-ring amounts use the same value in both vector components.
            var onrushes = New<OnrushesConfig>(("onrushesAmount", 2), ("timeBeforeFirstOnrush", 0.1f), ("timeBetweenOnrushes", 0.1f),
                ("enableProjectiles", true), ("projectilesAmount", new Vector2(3f, 3f)), ("projectilesSpeed", 20f), ("enableLightRings", true),
                ("lightRingsAmount", new Vector2(2f, 2f)), ("projectilePrefab", Prefab<Animator>("QueenOnrushShot")),
                ("lightRingPrefab", ring.AddComponent<Animator>()),
                ("bossBody", body.transform), ("laser", P(room, "Laser", 0f, 0f)), ("bossPositionTopLimit", P(room, "OnrushTop", 0f, 24f)),
                ("bossPositionBottomLimit", P(room, "OnrushBottom", 0f, 21f)), ("projectilesLeftLimit", left), ("projectilesRightLimit", right));
            // Each call makes new corner points and new sword-slash, light-dead and melee configs,
            // so each of the three phases owns its own copies. The satellites, portals and
            // onrushes configs stay shared. The hole list yields three holes, at y 1, 21 and 10,
            // matching holesAmount 3.
            QueenBossConfig Phase(QueenBossController.Attack attacks) => New<QueenBossConfig>(("enabledAttacks", attacks), ("easyHealth", 100),
                ("normalHealth", 100), ("hardHealth", 100), ("bossRushHealth", 100), ("roomCenter", center), ("topLeftCorner", P(room, "TopLeft", -15f, 14f)),
                ("topRightCorner", P(room, "TopRight", 15f, 14f)), ("botLeftCorner", P(room, "BotLeft", -15f, 0f)), ("botRightCorner", P(room, "BotRight", 15f, 0f)),
                ("swordSlashes", New<SwordSlashesConfig>(("slashAmount", new Vector2(1f, 1f)), ("warningDuration", 0.1f), ("timeBeforeBossAppear", 0.1f),
                    ("timeBeforeFirstSlash", 0.1f), ("timeBetweenSlashes", 0.1f), ("timeBeforeSlashExplosion", 0.1f), ("timeBeforeSlashDestroy", 0.1f),
                    ("timeBeforeBossDisappear", 0.2f), ("enableSaws", true), ("slashPrefab", Prefab<Animator>("QueenSlash")),
                    ("sawPrefab", Prefab<Animator>("QueenSaw")), ("bossPositions", sides), ("leftWallSawSpawn", left), ("rightWallSawSpawn", right))),
                ("lightDead", New<LightDeadConfig>(("warningDuration", 0.1f), ("timeBeforeBossAppear", 0.1f), ("attacksAmount", new Vector2(1f, 1f)),
                    ("holesAmount", 3), ("holesRadius", 2f), ("holesRadiusMythic", 2f), ("holesLoadDuration", 0.2f), ("holesVanishDuration", 0.2f),
                    ("timeBeforeFirstAttack", 0.1f), ("timeBetweenAttacks", 0.1f), ("timeBeforeBossDisappear", 0.1f), ("bossPositions", sides),
                    ("holesPositions", Ps("Hole", 0f, 1f, 0f, 21f, 0f, 10f)), ("lightZone", zone.AddComponent<Animator>()),
                    ("maskPosition1", P(room, "Mask1", 0f, 0f)), ("maskPosition2", P(room, "Mask2", 0f, 0f)), ("maskPosition3", P(room, "Mask3", 0f, 0f)))),
                ("lightSatellites", satellites), ("lightSatellitesMythic", satellites), ("swordPortals", portals), ("swordPortalsMythic", portals),
                ("onrushes", onrushes), ("onrushesMythic", onrushes),
                ("meleeAttacks", New<MeleeAttacksConfig>(("attacksAmount", 3), ("warningDuration", 0.1f), ("timeBeforeFirstAttack", 0.1f),
                    ("timeBetweenAttacks", 0.1f), ("distanceFromKing", 3f), ("enableLightRings", true), ("timeBeforeFirstRing", 0.1f),
                    ("timeBetweenRings", 0.5f), ("ringExplosionDelay", 0.3f), ("lightRingPositions", Ps("Ring", -12f, 21f, 12f, 21f)))));
            // Attack is combined with |, so each phase enables a set of attacks. Phase one uses
            // slashes, light dead and satellites. Phase two uses portals, onrushes and melee.
            // Phase three uses slashes and light dead again.
            var phases = new[] { Phase(QueenBossController.Attack.SwordSlashes | QueenBossController.Attack.LightDead | QueenBossController.Attack.LightSatellites),
                Phase(QueenBossController.Attack.SwordPortals | QueenBossController.Attack.Onrushes | QueenBossController.Attack.MeleeAttacks),
                Phase(QueenBossController.Attack.SwordSlashes | QueenBossController.Attack.LightDead) };

            var intro = Add<Flowchart>(Obj("QueenFlowchart", 0f, 0f, room));
            var after = Add<Flowchart>(Obj("AfterCombatFlowchart", 0f, 0f, room));
            VideoPlayer Video(string name)
            {
                var v = Add<VideoPlayer>(Obj(name, 0f, 0f, room));
                // The death videos must not start when the room activates; they are meant to be
                // played when the fight reaches them.
                v.playOnAwake = false;
                v.clip = new VideoClip(name, 1d);
                return v;
            }
            // The before-death player is kept in a variable because its end event is hooked up
            // below.
            var before = Video("BeforeDeath");
            q.Platforms = Obj("Platforms", 0f, 18f, room).AddComponent<Animator>();
            q.Boss = Add<QueenBossController>(boss, ("enemyBody", body), ("phases", phases), ("deathFeedbacks", Add<MMFeedbacks>(Obj("Death", 0f, 0f, room))),
                ("cameraTarget", P(room, "CameraTarget", 0f, 8f)), ("kingUpSpawn", P(room, "KingUp", 0f, 22f)), ("kingDownSpawn", P(room, "KingDown", 0f, 1f)),
                ("kingUpMinYPosition", P(room, "KingUpMin", 0f, 15f)), ("platformsAnimator", q.Platforms), ("leftPlatform", q.KingPlatform.transform),
                ("rightPlatform", P(room, "RightPlatform", 12f, 20f)), ("botLeftPlatform", P(room, "BotLeftPlatform", -12f, 17f)),
                ("botRightPlatform", P(room, "BotRightPlatform", 12f, 17f)), ("timeBetweenDestroyPlatforms", 0.2f), ("_flowchart", intro),
                ("_afterCombatFlowchart", after), ("beforeDeadAnime", before), ("afterDeadAnime", Video("AfterDeath")));
            // "Second" and "Wiped" both call SecondFungusIntroDone.
            BossArena.Block(intro, "First", q.Boss.FirstFungusIntroDone);
            BossArena.Block(intro, "Second", q.Boss.SecondFungusIntroDone);
            BossArena.Block(intro, "Wiped", q.Boss.SecondFungusIntroDone);
            BossArena.Block(after, "Init", () => q.AfterCombat = true);
            room.SetActive(true);
            // When the before-death video reaches its end, the handler calls animeDeath on the
            // boss.
            before.loopPointReached += _ => q.Boss.animeDeath();
            return q;
        }
    }
}
