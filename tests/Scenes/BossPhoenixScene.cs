/*
 * Builds a test scene for the Phoenix boss fight out of plain GameObjects: a tower with lava, a
 * power fragment, a death point, a flowchart, two rooms and a middle floor, all set up in code.
 * Build keeps the boss inactive while its components are added and configured, and activates it
 * only at the end. The boss's demo feedback is an ExecuteBlockFeedback that runs the flowchart's
 * "FenixDemo" block, and that block calls back into FenixController.ResumeDemo. The private
 * helpers each build one prefab (wave, feather, projectile, rock) or one room controller that is
 * passed into the boss's settings.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;
using static Tests.Scenes.BossArena;
using static Tests.Scenes.KingScene;

namespace Tests.Scenes
{
    // A feedback that runs a flowchart's block (the Phoenix's "activate Fungus" feedbacks start its flowchart so).
    public class ExecuteBlockFeedback : MMFeedback
    {
        public Flowchart Flowchart;
        public string BlockName;
        /// <summary>
        /// Runs the block named BlockName on Flowchart. Both fields must be set before the feedback
        /// plays; Build assigns them right after adding the component.
        /// </summary>
        protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1f) => Flowchart.ExecuteBlock(BlockName);
    }

    // The Phoenix's tower: two rooms, the lower with the health share that sends the fight up through the lava, the floor
    // between them, the rising lava, the room's animators and the boss with its prefabs (waves, feathers, projectiles,
    // rocks), short timings; its demo flowchart's block calls back into the boss.
    public class BossPhoenixScene
    {
        /// <summary>
        /// Public handles that tests use to drive the fight and check it; Build fills them in.
        /// </summary>
        public FenixController Boss;
        public Health Health;
        public Animator Animator;
        public FenixFloorController Floor;
        public GameObject PowerFragment;
        public Transform DeadPoint;

        /// <summary>
        /// Order matters: the boss stays inactive until every component and setting is in place, so
        /// its Awake and OnEnable only run once the configuration is complete. The demo feedback
        /// and flowchart block are wired before that activation too.
        /// </summary>
        public static BossPhoenixScene Build()
        {
            var s = new BossPhoenixScene();
            var room = Obj("PhoenixTower");
            // The lava sits 20 units below the tower's origin. Its MovingPlatform is handed to the
            // boss as lavaMovingPlatform, so the boss moves it.
            var lava = Obj("Lava", room, 0f, -20f);
            Add<Animator>(lava);
            Add<MovingPlatform>(lava);
            s.PowerFragment = Obj("PowerFragment", room);
            // The fragment starts hidden and is passed to the boss as _powerfragment.
            s.PowerFragment.SetActive(false);
            s.DeadPoint = Point(room, "DeadPoint", 3f, 12f);
            var flowchart = Add<Flowchart>(Obj("PhoenixFlowchart", room));

            var boss = new GameObject("Phoenix");
            boss.SetActive(false);
            boss.transform.position = new Vector3(0f, 8f, 0f);
            Add<BoxCollider2D>(boss).size = new Vector2(3f, 3f);
            s.Animator = Add<Animator>(boss);
            s.Health = Add<Health>(boss, ("DestroyOnDeath", false));
            Add<FreezeKingScript>(boss);
            // Room1 has its centre at y 4 with a nextFloorHealthPercent of 50, and Room2 at y 14
            // with 0. Each Room call builds its own wave, feather and projectile prefabs.
            var rooms = new[] { Room(room, "Room1", 4f, 50f), Room(room, "Room2", 14f, 0f) };
            // Nearly every wait and warning is 0.1 s, so a test passes through each state within a
            // few frames. The lava trails, damage collider, bullet-hell point and DemoFungus
            // objects are made as children of the boss.
            s.Boss = Add<FenixController>(boss, ("normalHealth", 1000), ("bossRushHealth", 2000), ("introTime", 0.1f), ("idleTime", 0.1f),
                ("enterWavesTime", 0.1f), ("exitWavesTime", 0.1f), ("waitIntroTimeWaves", 0.1f), ("bulletHellEnterTime", 0.1f),
                ("bulletHellExitTime", 0.1f), ("bulletHellWaitAfterAttackTime", 0.1f), ("phaseChangeTime", 0.1f),
                ("timeBetweenAnimationAndFirstRock", 0.1f), ("timeBetweenRocksStartAndFirstPhoenixAttack", 0.1f), ("timeWithIndicatorVisible", 0.1f),
                ("deadPoint", s.DeadPoint), ("indicadorInterfase", Obj("Indicator", room)), ("rooms", rooms),
                ("lavaMovingPlatform", lava.GetComponent<MovingPlatform>()), ("FloorLavaTrail", Obj("LavaTrail", boss)),
                ("FloorLavaTrailBossRush", Obj("LavaTrailBossRush", boss)), ("FloorLavaTrailSmall", Obj("LavaTrailSmall", boss)),
                ("FloorLavaDamageCollider", Obj("LavaDamage", boss)), ("projectileParticles", Part<Animator>(boss, "ProjectileParticles", false)),
                ("roomParticles", Part<Animator>(room, "RoomParticles")), ("interfaseAni", Part<Animator>(room, "Interphase")),
                ("bulletHellInstantiatePoint", Obj("BulletHellPoint", boss)), ("swoopWarningTime", 0.1f), ("featherWarningTime", 0.1f),
                ("bulletHellwarningTime", 0.1f), ("timeBetweenSwoops", 0.1f), ("interphaseCameraTarget", Obj("InterphaseTarget", room)),
                ("_powerfragment", s.PowerFragment), ("demoActivateFungusFeedbacks", Fb(boss, "DemoFungus")),
                ("FB_KingisDead", KingIsDead(room)));
            // transform.Find searches only the boss's direct children by name. The DemoFungus
            // object made by Fb in the boss's settings must keep that name and parent, or Find
            // returns null and .gameObject throws.
            var demo = Add<ExecuteBlockFeedback>(s.Boss.transform.Find("DemoFungus").gameObject);
            demo.Flowchart = flowchart;
            demo.BlockName = "FenixDemo";
            // Closes the loop: the boss plays its demo feedback, that feedback runs "FenixDemo",
            // and the block calls back into ResumeDemo.
            Block(flowchart, "FenixDemo", s.Boss.ResumeDemo);

            // Floor2 sits at y 10, between Room1 (y 4) and Room2 (y 14). Its 40-wide collider
            // starts disabled, so at first the floor does not block anything.
            var floor = Obj("Floor2", room, 0f, 10f);
            var floorCollider = Add<BoxCollider2D>(floor);
            floorCollider.size = new Vector2(40f, 1f);
            floorCollider.enabled = false;
            // The floor controller gets the boss, plus the camera boundaries it moves from
            // (Bounds1) and to (Bounds2).
            s.Floor = Add<FenixFloorController>(floor, ("fenix", s.Boss), ("boundariesFrom", Part<ProCamera2DTriggerBoundaries>(room, "Bounds1")),
                ("boundariesTo", Part<ProCamera2DTriggerBoundaries>(room, "Bounds2", false)));
            boss.SetActive(true);
            return s;
        }

        /// <summary>
        /// All of a room's points are placed relative to its y. For example, in Room1 (y 4)
        /// WaveLeft is at (-12, 2) and the feather points are at y 10. The name floorCenter is
        /// given to a child made at offset (0, y) under a room that is already at y.
        /// </summary>
        static FenixRoomController Room(GameObject tower, string name, float y, float nextFloorPercent)
        {
            var r = Obj(name, tower, 0f, y);
            var rock = RockPrefab();
            // A single rock prefab serves all seven lava rock sizes, so every size spawns the same
            // object.
            return Add<FenixRoomController>(r, ("nextFloorHealthPercent", nextFloorPercent), ("nextFloorWaitTime", 0.2f),
                ("floorCenter", Point(r, "Center", 0f, y)), ("camera2DTriggerBoundaries", Part<ProCamera2DTriggerBoundaries>(r, "Bounds")),
                ("wingsWavesAmount", 2), ("wingsWavesTimeBetween", 0.1f), ("wingsWavesWindForce", 20f),
                ("wingsWaveLeftPoint", Point(r, "WaveLeft", -12f, y - 2f)), ("wingsWaveRightPoint", Point(r, "WaveRight", 12f, y - 2f)),
                ("wingsWavePrefab", WavePrefab()), ("swoopSpeed", 60f), ("swoopRotationSpeed", 720f), ("swoopAmount", 2f),
                ("swoopInitLeftPoint", Point(r, "SwoopInitL", -20f, y + 6f)), ("swoopMiddleLeftPoint", Point(r, "SwoopMidL", -5f, y - 2f)),
                ("swoopFinalLeftPoint", Point(r, "SwoopEndL", 20f, y - 2f)), ("swoopInitRightPoint", Point(r, "SwoopInitR", 20f, y + 6f)),
                ("swoopMiddleRightPoint", Point(r, "SwoopMidR", 5f, y - 2f)), ("swoopFinalRightPoint", Point(r, "SwoopEndR", -20f, y - 2f)),
                ("feathersSpeed", 60f), ("feathersFlightsAmount", 2f), ("timeBetweenFeatherAttacks", 0.1f),
                ("feathersLeftPoint", Point(r, "FeathersL", -20f, y + 6f)), ("feathersRightPoint", Point(r, "FeathersR", 20f, y + 6f)),
                ("feathersTimeBetween", 0.05f), ("feathersThrowLeftPoint", Point(r, "ThrowL", -10f, y + 6f)),
                ("feathersThrowRightPoint", Point(r, "ThrowR", 10f, y + 6f)), ("feathersPrefab", FeatherPrefab()),
                ("projectilesLeftPoint", Point(r, "ProjL", -15f, y + 4f)), ("projectilesRightPoint", Point(r, "ProjR", 15f, y + 4f)),
                ("projectilesBurstAmount", 2f), ("projectilesBurstAngles", 2f), ("projectilesBurstTimeBetween", 0.1f),
                ("projectilesAmountPerBurst", 3f), ("projectilesPrefab", ProjectilePrefab()),
                ("lavaLeftPoint", Point(r, "LavaL", -20f, y)), ("lavaRightPoint", Point(r, "LavaR", 20f, y)), ("lavaFlightSpeed", 100f),
                ("lavaFlightTimeBetween", 0.1f), ("lavaRocksTimeBetween", 0.1f), ("lava1RockPoint", Point(r, "Rock1", -8f, y)),
                ("lava2RockPoint", Point(r, "Rock2", -4f, y)), ("lava3RockPoint", Point(r, "Rock3", 0f, y)), ("lava4RockPoint", Point(r, "Rock4", 4f, y)),
                ("lava5RockPoint", Point(r, "Rock5", 8f, y)), ("lava10RockPrefab", rock), ("lava20RockPrefab", rock), ("lava30RockPrefab", rock),
                ("lava40RockPrefab", rock), ("lava50RockPrefab", rock), ("lava60RockPrefab", rock), ("lava70RockPrefab", rock));
        }

        // The room's feedbacks for the King's death: they show the death screen.
        static MMFeedbacks KingIsDead(GameObject room)
        {
            // EventOnKingDie receives the same feedbacks it sits on; the feedbacks carry the
            // DeathScreen prefab.
            var fb = Fb(room, "KingIsDead", EngineLoop.Prefab("DeathScreen"));
            Add<EventOnKingDie>(fb.gameObject, ("feedbacks", fb));
            return fb;
        }

        static FenixWaveController WavePrefab()
        {
            var p = EngineLoop.Prefab("FenixWave");
            // The wave's capsule collider starts disabled.
            Add<CapsuleCollider2D>(p).enabled = false;
            return Add<FenixWaveController>(p, ("speed", 20f), ("lifeTime", 1f), ("minWidth", 1f), ("maxWidth", 2f), ("minHeight", 1f), ("maxHeight", 2f));
        }

        static FenixFeatherController FeatherPrefab()
        {
            var p = EngineLoop.Prefab("Feather");
            // The sway Animator sits on a Pivot child, which is also passed as pivot.
            var pivot = Add<Animator>(Obj("Pivot", p));
            pivot.runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip { name = "FeatherSway" });
            Add<BoxCollider2D>(p).isTrigger = true;
            // A downed feather drops the Blood prefab through DropItemMethod.
            Add<DropItemMethod>(p, ("itemPrefab", EngineLoop.Prefab("Blood")));
            var explosion = Obj("Explosion", p);
            // Each explosion child starts hidden, in this prefab and in the projectile's.
            explosion.SetActive(false);
            return Add<FenixFeatherController>(p, ("minFallSpeed", 5f), ("maxFallSpeed", 10f), ("pivot", pivot), ("feather", Obj("Sprite", p)),
                ("explosion", explosion), ("size", new Vector2(0.5f, 1f)), ("particles", Obj("Particles", p)));
        }

        static FenixProjectileController ProjectilePrefab()
        {
            var p = EngineLoop.Prefab("FenixProjectile");
            Add<CircleCollider2D>(p).isTrigger = true;
            var explosion = Obj("Explosion", p);
            explosion.SetActive(false);
            return Add<FenixProjectileController>(p, ("speed", 20f), ("explosion", explosion), ("sprite", Part<SpriteRenderer>(p, "Sprite")));
        }

        /// <summary>
        /// Unlike the other prefab helpers, this one returns the GameObject, because the room
        /// settings take the rock as a GameObject.
        /// </summary>
        static GameObject RockPrefab()
        {
            var p = EngineLoop.Prefab("LavaRock");
            Add<FenixRockController>(p, ("rock", Obj("Rock", p).transform));
            return p;
        }
    }
}
