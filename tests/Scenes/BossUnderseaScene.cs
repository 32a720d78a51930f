/*
 * Builds the undersea boss fight for tests and drives it with the King's sword. Build puts the
 * boss's parts under one inactive root and sets their fields through the helpers. It switches the
 * root on only once every reference is in place. Phase and Minion build the state settings that
 * Build hands to the boss and to each minion. DefeatPhases loops over OpenCore and the boss's own
 * health, and stops with false as soon as one of its waits does.
 */
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;
using static Tests.Scenes.BossArenaScene;
using static Tests.Scenes.KingScene;

namespace Tests.Scenes
{
    // The undersea boss's room as its scene holds it: the boss (its core, four batteries and their decals) with the two
    // minions children of their joined body, the walls they bounce on, the healing arena, and the King on the floor.
    // Short waits of the fight's own settings keep the test short.
    public class BossUnderseaScene
    {
        public KingScene S;
        public UnderseaBossController Boss;
        public Health BossHealth;
        public UnderseaBossMinionController Left, Right;
        public UnderseaBossBatteryController[] Batteries = new UnderseaBossBatteryController[4];
        public Animator Animator;
        public MMFeedbacks DecalFeedbacks;

        // bossRush: the room as a Boss Rush scene, with a run of this boss in course; v2: the boss's second room, where lasers
        // sweep the room while the minions fight and an aimed shot hunts the King while the joined body attacks.
        public static BossUnderseaScene Build(bool bossRush = false, bool v2 = false)
        {
            var b = new BossUnderseaScene { S = King() };
            if (bossRush) BossRush(b.S, BossId.AI);
            // Each tuple is (x, y, width, height): a ceiling 30 wide at height 16, and two side
            // walls 20 tall at x -12 and 12, centred at height 8, all on the Platforms layer.
            foreach (var (x, y, w, h) in new[] { (0f, 16f, 30f, 1f), (-12f, 8f, 1f, 20f), (12f, 8f, 1f, 20f) })
                Box<BoxCollider2D>(Obj("Wall", x, y, null, "Platforms"), w, h);

            var root = Obj("UnderseaBoss", 0f, 0f);
            // Kept inactive until every component below has its fields set, since Unity runs no
            // Awake or OnEnable on an inactive object.
            root.SetActive(false);
            b.Animator = root.AddComponent<Animator>();
            var core = Obj("Boss", 0f, 12f, root, "Enemies");
            Box<CircleCollider2D>(core, 3f, 3f);
            b.BossHealth = Add<Health>(core, ("DestroyOnDeath", false));
            // Created ahead of its settings so the minions and the decals controller can be handed
            // this reference.
            b.Boss = core.AddComponent<UnderseaBossController>();

            var joined = Obj("MinionsJoined", 0f, 8f, root, "Enemies");
            // Kinematic, so forces and gravity do not move the joined body; the boss gets this
            // Rigidbody2D as minionsJoined.
            Add<Rigidbody2D>(joined, ("m_BodyType", RigidbodyType2D.Kinematic));
            Box<BoxCollider2D>(joined, 4f, 2f);
            var joinedHealth = Obj("JoinedHealth", 0f, 8f, joined, "Enemies");
            Box<BoxCollider2D>(joinedHealth, 4f, 2f);
            // The joined pair has a Health of its own, 50 at start, on a child sharing the body's
            // 4 by 2 box.
            Add<Health>(joinedHealth, ("InitialHealth", 50), ("DestroyOnDeath", false));
            b.Left = Minion("LeftMinion", -6f, joined, b.Boss);
            b.Right = Minion("RightMinion", 6f, joined, b.Boss);
            // Each minion is linked to the other, so both must exist before either link is set.
            Set(b.Left, "otherMinion", b.Right);
            Set(b.Right, "otherMinion", b.Left);

            // The four batteries (one a phase) and the decals of the boss's health.
            var phases = new object[4];
            // Called once, outside the loop, so all four phases share the same state settings
            // objects, and the healing arena and prefabs made by Phase exist only once.
            var config = Phase();
            for (int i = 0; i < 4; i++)
            {
                // Batteries sit at x = -3 + 2i, so -3, -1, 1 and 3, at height 14; each gets its
                // index, the boss's Health and Animator, and its own bar renderer.
                b.Batteries[i] = Add<UnderseaBossBatteryController>(Obj("Battery" + i, -3f + 2f * i, 14f, root), ("batteryIndex", i),
                    ("bossHealth", b.BossHealth), ("bossAnimator", b.Animator), ("_healthBar", Add<SpriteRenderer>(Obj("Bar", 0f, 14f, root))));
                phases[i] = New(typeof(UnderseaBossController.PhaseConfig), ("battery", b.Batteries[i]),
                    ("greenStateConfig", config.green), ("purpleStateConfig", config.purple), ("blueStateConfig", config.blue),
                    ("vulnerableStateConfig", config.vulnerable), ("joinConfig", config.join));
            }
            var decals = Obj("Decals", 0f, 12f, root);
            for (int i = 0; i < 4; i++) Obj("Decal" + i, i, 12f, decals);
            b.DecalFeedbacks = Add<MMFeedbacks>(Obj("DecalFeedbacks", 0f, 0f, root));

            // Every difficulty and Boss Rush get the same 100 health; phasesConfig is built as an
            // array of the nested PhaseConfig type from the four objects above.
            Add<UnderseaBossController>(core, ("phasesConfig", Array(typeof(UnderseaBossController), "PhaseConfig", phases)),
                ("easyHealth", 100), ("normalHealth", 100), ("hardHealth", 100), ("bossRushHealth", 100), ("timeToDisableAlarmOnDeath", 1f),
                ("damageTrailPrefab", EngineLoop.Prefab("DamageTrail").transform), ("leftMinion", b.Left), ("rightMinion", b.Right),
                ("minionsJoined", joined.GetComponent<Rigidbody2D>()), ("lightIKTarget", Obj("LightIKTarget", 0f, 12f, root).transform),
                ("dialogSpawnFeedbacks", Add<MMFeedbacks>(Obj("DialogFeedbacks", 0f, 0f, root))),
                ("totalDeathFeedbacks", Add<MMFeedbacks>(Obj("TotalDeathFeedbacks", 0f, 0f, root))));
            if (v2)
            {
                // Builds a laser from a fresh prefab with a moving platform and an animated
                // Detector child, and returns its LaserCentinelV2.
                LaserCentinelV2 Laser(string name)
                {
                    var laser = EngineLoop.Prefab(name);
                    laser.AddComponent<MovingPlatform>();
                    Add<Animator>(Child(laser, "Detector"));
                    return laser.AddComponent<LaserCentinelV2>();
                }
                // The aimed shot spends 0.3 s in each of its four waits, chases at speed 5, and
                // can appear at either spawn point at height 14, x -10 or 10.
                var aim = EngineLoop.Prefab("AimShot");
                aim.AddComponent<Animator>();
                aim.AddComponent<MoreMountains.Tools.MMFollowTarget>();
                Add<UnderseaBossController>(core, ("v2Mode", true), ("horizontalLaser", Laser("HorizontalLaser")), ("verticalLaser", Laser("VerticalLaser")),
                    ("horzLaserSpawnPosition", Obj("HorizontalLaserSpawn", -10f, 4f, root).transform),
                    ("vertLaserSpawnPosition", Obj("VerticalLaserSpawn", -10f, 14f, root).transform),
                    ("aimShoot", Add<AimShootController>(aim, ("prepareTime", 0.3f), ("aimingTime", 0.3f), ("timeBeforeExplosion", 0.3f),
                        ("timeAfterExplosion", 0.3f), ("chaseSpeed", 5f))),
                    ("aimShootSpawnPoints", new[] { Obj("AimSpawn0", -10f, 14f, root).transform, Obj("AimSpawn1", 10f, 14f, root).transform }));
            }
            // Added after the boss's settings are in, with the same feedbacks object exposed as
            // DecalFeedbacks.
            Add<UnderseaBossDecalsController>(decals, ("boss", b.Boss), ("spriteRenderer", Add<SpriteRenderer>(decals)),
                ("decalFeedbacks", b.DecalFeedbacks));
            // Switching the root on wakes the boss, batteries, minions and decals together, now
            // that all their references are set.
            root.SetActive(true);
            EngineLoop.Step();
            return b;
        }

        // The King brings both minions down, and the core opens to his sword.
        public bool OpenCore() =>
            HitUntil(Left, 30, () => Left.CurrentState == UnderseaBossMinionController.State.Death, 30f)
            && HitUntil(Right, 30, () => Right.CurrentState == UnderseaBossMinionController.State.Death, 30f)
            && EngineLoop.RunUntil(() => Boss.CurrentState == UnderseaBossController.State.Vulnerable, 2f);

        // Opens the core and takes phases with the King's sword until the boss's last phase is gone.
        public bool DefeatPhases(int from)
        {
            // Phases run from the one after from up to 4. Each opens the core, then hits the boss
            // until the next battery is enabled, or in phase 4 until TotalDeath. For from 2, phase
            // 3 waits on Batteries[3] and phase 4 on TotalDeath. From 4 or more leaves the loop
            // empty and returns true.
            for (int phase = from + 1; phase <= 4; phase++)
                if (!OpenCore() || !HitUntil(BossHealth, 100, () => phase < 4 ? Batteries[phase].Enabled
                    : Boss.CurrentState == UnderseaBossController.State.TotalDeath, 10f)) return false;
            return true;
        }

        // The states' settings, the same in every phase of this room.
        static (object green, object purple, object blue, object vulnerable, object join) Phase()
        {
            var t = typeof(UnderseaBossController);
            // One arena enemy with a 1 by 1 box makes up the single wave, spawned at (5, 1).
            var enemy = Prefab<Health>("ArenaEnemy");
            Box<BoxCollider2D>(enemy.gameObject, 1f, 1f);
            var wave = New<ArenaWave>(("enemies", new List<ArenaEnemy> { New<ArenaEnemy>(("enemyPrefab", enemy), ("enemiesAmount", 1),
                ("enemiesSpawnPoint", Obj("ArenaSpawn", 5f, 1f).transform)) }));
            // The arena neither saves nor starts when something enters its collider, and has no
            // doors to close or open.
            var arena = Add<ArenaSystem>(Obj("HealingArena", 0f, 5f), ("enableSave", false), ("startOnEnterCollider", false),
                ("doorsToClose", new List<Animator>()), ("doorsToOpen", new List<Animator>()), ("waves", new List<ArenaWave> { wave }));
            var beam = EngineLoop.Prefab("EnemyBeam");
            Add<UnderseaBossEnemyBeam>(beam, ("animator", beam.AddComponent<Animator>()),
                ("mainSpriteRenderer", Add<SpriteRenderer>(Child(beam, "Main"))), ("childSpriteRenderer", Add<SpriteRenderer>(Child(beam, "Child"))));
            var wavePrefab = EngineLoop.Prefab("BossWave");
            wavePrefab.AddComponent<Animator>();
            wavePrefab.AddComponent<SpriteRenderer>();
            wavePrefab.AddComponent<DamageOnTouch>();
            var laser = EngineLoop.Prefab("VulnerableLaser");
            laser.AddComponent<Animator>();
            laser.AddComponent<BoxCollider2D>();
            laser.AddComponent<MovingPlatform>();
            // Green heals 40 after a 0.5 s wait and a 4 s cast; purple has one wave; blue moves at
            // 8 for 1 s; vulnerable lasts 3 s; joining and disjoining each take a count of 1.
            return (New(t, "GreenStateConfig", ("timeBeforeHealingCast", 0.5f), ("healingCastDuration", 4f), ("healingAmount", 40),
                    ("repulseMaxDistance", 10f), ("repulseMaxSpeed", 2f), ("wallBounceForce", 2f), ("enemyBeamPrefab", beam.GetComponent<UnderseaBossEnemyBeam>()),
                    ("arenaSystem", arena), ("minionsPosition", Obj("GreenPosition", 0f, 10f).transform)),
                New(t, "PurpleStateConfig", ("goCenterSpeed", 10f), ("timeBeforeWaves", 0.2f), ("wavesAmount", 1f), ("targetAngle", new Vector2(-90f, -90f)),
                    ("openAngle", new Vector2(60f, 60f)), ("loadDuration", 0.6f), ("wavePrefab", wavePrefab.AddComponent<UnderseaBossWaveController>())),
                New(t, "BlueStateConfig", ("moveSpeed", 8f), ("duration", 1f), ("timeBetweenDamageTrail", 0.2f)),
                New(t, "VulnerableStateConfig", ("duration", 3f), ("laserCentinelPrefab", laser.AddComponent<LaserCentinelController>()),
                    ("laserCentinelSpawnPosition", Obj("LaserSpawn", 0f, 3f).transform)),
                New(t, "JoinConfig", ("attackToJoin", 1), ("attackToDisjoin", 1)));
        }

        /// <summary>
        /// Switches a component off and hands it back, so the shield and laser colliders can be
        /// passed inline already disabled.
        /// </summary>
        static T Off<T>(T c) where T : Behaviour
        {
            c.enabled = false;
            return c;
        }

        static UnderseaBossMinionController Minion(string name, float x, GameObject joined, UnderseaBossController boss)
        {
            var go = Obj(name, x, 8f, joined, "Enemies");
            // Gravity scale 0, so gravity does not pull the minion's body.
            Add<Rigidbody2D>(go, ("m_GravityScale", 0f));
            Box<CircleCollider2D>(go, 2f, 2f);
            Add<Health>(go, ("DestroyOnDeath", false));
            // Contact damage reaches only objects on the Player layer.
            Add<DamageOnTouch>(go, ("TargetLayerMask", (LayerMask)LayerMask.GetMask("Player")));
            var laser = Obj("Laser", x, 8f, go);
            var shield = Obj("Shield", x, 8f, go);
            var ray = Obj("ShieldRay", x, 8f, go);
            var t = typeof(UnderseaBossMinionController);
            // One join setting, 0.2 s per move, serves both joining and disjoining.
            var join = New(t, "JoinConfig", ("rotationDuration", 0.2f), ("goVerticalDuration", 0.2f), ("goHorizontalDuration", 0.2f));
            // The same phase object fills all four slots of phasesConfig, so the minion uses
            // identical settings in every phase.
            var phase = New(t, "PhaseConfig",
                ("greenStateConfig", New(t, "GreenStateConfig", ("lookRotationSpeed", 90f), ("timeBeforeShield", 0.2f), ("duration", 0.3f), ("timeAfterShield", 0.2f))),
                ("purpleStateConfig", New(t, "PurpleStateConfig", ("lookRotationSpeed", 90f), ("laserHitLayers", (LayerMask)LayerMask.GetMask("Platforms")),
                    ("laserMaxDistance", 30f), ("timeBeforePointing", 0.2f), ("numberOfShoot", 1), ("laserPointingLowDuration", 0.2f),
                    ("laserPointingFastDuration", 0.2f), ("laserShootingDuration", 0.3f), ("laserDisappearDuration", 0.2f), ("timeAfterDisappear", 0.2f))),
                ("blueStateConfig", New(t, "BlueStateConfig", ("lookRotationSpeed", 90f), ("timeBeforeAim", 0.2f), ("aimDuration", 0.2f),
                    ("shotHitLayers", (LayerMask)LayerMask.GetMask("Platforms")), ("shotMaxDistance", 3f), ("shotSpeed", 20f),
                    ("timeBetweenDamageTrail", 0.1f), ("retreatSpeed", 20f), ("timeAfterRetreat", 0.2f))),
                ("deathAndReviveStateConfig", New(t, "DeathAndReviveStateConfig", ("timeBeforeRevive", 1f), ("goInitPosDuration", 0.3f))),
                ("joinConfig", join), ("disjoinConfig", join));
            // 30 health in each difficulty; the join point sits at x/6, so -1 for the left minion
            // (x -6) and 1 for the right (x 6).
            return Add<UnderseaBossMinionController>(go, ("phasesConfig", Array(t, "PhaseConfig", phase, phase, phase, phase)),
                ("easyHealth", 30), ("normalHealth", 30), ("hardHealth", 30), ("damageTrailPrefab", EngineLoop.Prefab("MinionTrail").transform),
                ("mainBoss", boss),
                ("joinPoint", Obj("JoinPoint", x / 6f, 8f, go).transform), ("joinParent", joined.transform),
                ("shieldRenderer", Add<MeshRenderer>(shield)), ("shieldCollider", Off(Box<CircleCollider2D>(shield, 3f, 3f))),
                ("laserSprite", Add<SpriteRenderer>(Child(laser, "Sprite"))), ("laserAnimator", Add<Animator>(laser)),
                ("laserCollider", Off(Add<BoxCollider2D>(Child(laser, "Damage")))), ("laserImpact", Child(laser, "Impact").transform),
                ("shieldRayAnimator", Add<Animator>(ray)), ("shieldRaySprite", Add<SpriteRenderer>(ray)),
                ("shieldRaySpriteChild", Add<SpriteRenderer>(Child(ray, "Child"))), ("roomCenter", Obj("RoomCenter", 0f, 8f).transform));
        }
    }
}
