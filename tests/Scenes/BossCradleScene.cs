/*
 * Builds the Cradle of Light boss room in code for tests. It makes the room animator, two
 * monologue objects, an optional boss rush room with its wall and floor damage objects, and the
 * boss object with its controller. The boss stays inactive while its components are added and its
 * controller is given its room points, short timings and the prefabs made by the static helpers
 * below. It is switched on only at the end of Build, so its scripts start with all of these in
 * place. The returned scene keeps the pieces a test checks or drives.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;
using static Tests.Scenes.BossArena;
using static Tests.Scenes.KingScene;

namespace Tests.Scenes
{
    // The Cradle of Light's boss room: the room's animator, the boss as its prefab holds it (fingers, hands, lasers, the
    // turret and the moving saws of its second form), with short timings.
    public class BossCradleScene
    {
        /// <summary>
        /// The controller added to the boss in Build; its settings are handed over as name-value
        /// pairs.
        /// </summary>
        public CradleBossController Boss;
        public Health Health;
        /// <summary>
        /// Animator is the boss's own and Room is the room's. Ice and Lava are children of the
        /// boss, and the same two are given to the controller as iceAnimator and
        /// lavaParentAnimator.
        /// </summary>
        public Animator Animator, Room, Ice, Lava;
        /// <summary>
        /// Stays null unless Build is called with bossRushRoom true.
        /// </summary>
        public CradleBossRushRoomReferences BossRushRoom;
        /// <summary>
        /// All three are created inactive; DeathV2 is a child of the boss and is also given to the
        /// controller as deathBossV2.
        /// </summary>
        public GameObject MonologueLeft, MonologueRight, DeathV2;

        /// <summary>
        /// modeV2 goes straight to the controller, while bossRushRoom only decides whether the boss
        /// rush room references are built.
        /// </summary>
        public static BossCradleScene Build(bool modeV2, bool bossRushRoom = false)
        {
            var s = new BossCradleScene();
            s.Room = Add<Animator>(Obj("BossRoomAnim"));
            // The monologue objects are made here and left inactive; nothing in Build turns them
            // on.
            s.MonologueLeft = Obj("MonologueKingLeft");
            s.MonologueRight = Obj("MonologueKingRight");
            s.MonologueLeft.SetActive(false);
            s.MonologueRight.SetActive(false);
            if (bossRushRoom)
            {
                // The three damage objects are children of this object, found by name and handed
                // over as GameObjects rather than Transforms.
                var refs = Obj("BossRushRoom");
                s.BossRushRoom = Add<CradleBossRushRoomReferences>(refs, ("leftWallDamage", Part<Transform>(refs, "LeftWall", false).gameObject),
                    ("rightWallDamage", Part<Transform>(refs, "RightWall", false).gameObject),
                    ("floorFireDamage", Part<Transform>(refs, "FloorFire", false).gameObject));
            }

            var room = Obj("CradleRoom");
            var boss = new GameObject("CradleBoss");
            // Kept inactive until the end of Build. Unity runs an inactive object's Awake and
            // OnEnable only when it is switched on, so the controller first sees its fields once
            // all are set, including the six finger slots filled after it is added.
            boss.SetActive(false);
            boss.transform.position = new Vector3(10f, 2f, 0f);
            // A negative x scale mirrors the boss on the x axis.
            boss.transform.localScale = new Vector3(-1f, 1f, 1f);
            Add<BoxCollider2D>(boss).size = new Vector2(4f, 4f);
            s.Animator = Add<Animator>(boss);
            // With DestroyOnDeath off, the boss object stays in the scene after its health runs
            // out.
            s.Health = Add<Health>(boss, ("DestroyOnDeath", false));
            var touch = Part<DamageOnTouch>(boss, "BodyDamage");
            s.Ice = Part<Animator>(boss, "Ice");
            s.Lava = Part<Animator>(boss, "LavaParent", false);
            s.DeathV2 = Obj("DeathBossV2", boss);
            s.DeathV2.SetActive(false);
            var hands = HandsPrefab();
            // healthPhases has a single entry and attacksAmount is 1, and most waits are a tenth
            // of a second or less. The room points are spread around the room: the charge points
            // sit at x -10 and 10 on height 2, and the finger origins span x -20 to 20.
            s.Boss = Add<CradleBossController>(boss, ("modeV2", modeV2), ("normalHealth", 1000), ("bossRushHealth", 2000),
                ("healthPhases", new[] { 50f }), ("antennaPhasesDuration", 0.5f), ("antennaCooldown", 4f),
                ("attacksAmount", 1), ("fingerBetweenTime", 0.05f), ("fingersTimeBeforeShoot", 0.1f), ("fingersNextAttackTime", 0.1f),
                ("preFingersTime", 0.1f), ("recoverFingersTime", 0.1f),
                ("fingerBottomLeftOrigin", Point(room, "FingerBL", -20f, 0f)), ("fingerTopRightOrigin", Point(room, "FingerTR", 20f, 20f)),
                ("fingerBottomLeftCut", Point(room, "CutBL", -5f, 0f)), ("fingerTopRightCut", Point(room, "CutTR", 5f, 5f)),
                ("preFingersFeedbacks", Fb(boss, "PreFingers")),
                ("chargeAmount", 2f), ("chargeSpeed", 200f), ("timetoFlip", 0.05f), ("chargeGoStartPointSpeed", 200f),
                ("timeAfterlastCharge", 0.05f), ("preChargeTime", 0.05f), ("preChargeWaitingTime", 0.05f), ("recoverChargeTime", 0.05f),
                ("timeAfterAllCharges", 0.05f), ("turret", TurretPrefab()), ("turretCenterSpawn", Point(room, "TurretSpawn", 0f, 12f)),
                ("chargeLeftPoint", Point(room, "ChargeLeft", -10f, 2f)), ("chargeRightPoint", Point(room, "ChargeRight", 10f, 2f)),
                ("takeOffTime", 0.05f), ("timeStillAfterTakeOff", 0.05f), ("landingTime", 0.05f), ("waitTimeBeforeFirstDecide", 0.1f),
                ("centerPoint", Point(room, "Center", 0f, 2f)),
                ("handsGoCenterPointSpeed", 200f), ("preArmsTime", 0.1f), ("floorDamageSpawnTime", 0.1f), ("handsLaserTime", 0.1f),
                ("recoverArmsTime", 0.1f), ("laserRightFeedbacks", Fb(boss, "LaserRight", hands)), ("laserLeftFeedbacks", Fb(boss, "LaserLeft", hands)),
                ("preLaserTime", 0.1f), ("recoverLaserTime", 0.1f), ("laserActive", 0.2f), ("waitForCrystal", 0.05f),
                ("rotatingLaserGoCenterPointSpeed", 200f), ("rotatingLaserPoint", Point(room, "RotatingLaser", 0f, 6f)),
                ("movingDamageSpawnPositionUp", Point(room, "SawUp", 0f, 15f)), ("movingDamageSpawnPositionDown", Point(room, "SawDown", 0f, -1f)),
                ("movingDamageUp", SawPrefab("SawUp")), ("movingDamageDown", SawPrefab("SawDown")),
                ("underLaserController", UnderLaserPrefab()), ("underLaserBossRush", EngineLoop.Prefab("UnderLaserBossRush")),
                ("preLaserShotTime", 0.1f), ("recoverLaserShotTime", 0.1f), ("chargeLaserShotTime", 0.05f),
                ("bouncingLaserPrefab", BouncingLaserPrefab()), ("bouncingLaserFeedbacks", Fb(boss, "BouncingLaser")),
                ("lavaParentAnimator", s.Lava), ("iceAnimator", s.Ice), ("body", Add<SpriteRenderer>(boss)), ("_animator", s.Animator),
                ("_cablesAnimator", Part<Animator>(boss, "Cables")), ("timeOnIdle", 0.05f), ("turnTime", 0.05f),
                ("rightDamage", Part<DamageOnTouch>(boss, "RightDamage", false).gameObject),
                ("leftDamage", Part<DamageOnTouch>(boss, "LeftDamage", false).gameObject), ("laserShotSpawn", Obj("LaserShotSpawn", boss)),
                ("deathBossV2", s.DeathV2));
            // One finger prefab fills all six slots, fingerPrefab1 to fingerPrefab6; this must run
            // before the boss is switched on below.
            var fingers = FingerPrefab();
            foreach (var i in new[] { 1, 2, 3, 4, 5, 6 }) Set(s.Boss, "fingerPrefab" + i, fingers);
            boss.SetActive(true);
            // Set after activation; it limits the body's touch damage to the Player layer.
            touch.TargetLayerMask = LayerMask.GetMask("Player");
            return s;
        }

        /// <summary>
        /// A finger is a trigger box collider with touch damage, plus its controller, which gets
        /// its speed, timings and the sprites and particles found under it by name.
        /// </summary>
        static CradleBossFingerController FingerPrefab()
        {
            var p = EngineLoop.Prefab("Finger");
            Add<BoxCollider2D>(p).isTrigger = true;
            Add<DamageOnTouch>(p);
            return Add<CradleBossFingerController>(p, ("speed", 40f), ("time", 0.2f), ("retractWaitTime", 0.1f),
                ("fingerSpriteRenderer", Part<SpriteRenderer>(p, "Finger")), ("SparkSpriteRenderer", Part<SpriteRenderer>(p, "Spark1")),
                ("SparkSpriteRenderer2", Part<SpriteRenderer>(p, "Spark2")), ("SparkSpriteRenderer3", Part<SpriteRenderer>(p, "Spark3")),
                ("SparksParticles", Part<ParticleSystem>(p, "Sparks")), ("NailSpriteRenderer", Part<SpriteRenderer>(p, "Nail")),
                ("pathSpriteRenderer", Part<SpriteRenderer>(p, "Path")));
        }

        /// <summary>
        /// The boss's hands: a left and a right hand, two arms each with a sprite and a box
        /// collider, three lasers per arm plus a center one, and their feedbacks. The GameObject is
        /// returned, not the controller.
        /// </summary>
        static GameObject HandsPrefab()
        {
            var p = EngineLoop.Prefab("Hands");
            // _boxColliders is built from arms[0] and arms[1], so each collider sits on the arm at
            // the same index as its sprite in _spriteRenderers.
            var arms = Parts<SpriteRenderer>(p, "Arm", 2);
            Add<CradleBossHandsController>(p, ("speed", 40f), ("time", 0.1f), ("timeBetweenRaysInSameSequence", 0.02f),
                ("timeBetweenRaysInFirstPhase", 0.02f), ("timeBetweenSequences", 0.05f), ("retractWaitTime", 0.05f),
                ("hands", new[] { Obj("HandLeft", p), Obj("HandRight", p) }), ("_spriteRenderers", arms),
                ("_boxColliders", new[] { Add<BoxCollider2D>(arms[0].gameObject), Add<BoxCollider2D>(arms[1].gameObject) }),
                ("laserAimTime", 0.05f), ("laserActive", 0.05f), ("leftArmLasers", Parts<DamageOnTouch>(p, "LeftLaser", 3, false)),
                ("rightArmLasers", Parts<DamageOnTouch>(p, "RightLaser", 3, false)), ("centerArmLaser", Part<DamageOnTouch>(p, "CenterLaser", false)),
                ("laserFeedbacks", Fb(p, "LaserFb")), ("laserCenterFeedbacks", Fb(p, "LaserCenterFb")));
            return p;
        }

        /// <summary>
        /// The under laser is a flying character with health and a laser sprite that gets its own
        /// box collider. Its barrel, laser animation and impact point are handed to its controller.
        /// </summary>
        static UnderLaserController UnderLaserPrefab()
        {
            var p = EngineLoop.Prefab("UnderLaser");
            Add<Health>(p);
            Add<CharacterFly>(p);
            var laser = Part<SpriteRenderer>(p, "Laser");
            Add<BoxCollider2D>(laser.gameObject);
            return Add<UnderLaserController>(p, ("barrel", Obj("Barrel", p).transform), ("laser", laser),
                ("laserAnim", Part<Animator>(p, "LaserAnim")), ("shotImpact", Obj("ShotImpact", p).transform));
        }

        /// <summary>
        /// A bouncing laser shot: a trigger circle with a rigidbody and touch damage, with
        /// bounceAmount 2 and destroyTime 1. Its ray limit point sits 2 units along x from the
        /// shot.
        /// </summary>
        static CradleBossBouncingLaserController BouncingLaserPrefab()
        {
            var p = EngineLoop.Prefab("BouncingLaser");
            Add<CircleCollider2D>(p).isTrigger = true;
            Add<Rigidbody2D>(p);
            Add<DamageOnTouch>(p);
            return Add<CradleBossBouncingLaserController>(p, ("speed", 30f), ("bounceAmount", 2), ("destroyTime", 1f),
                ("rayCastLimit", Point(p, "RayLimit", 2f, 0f)));
        }

        /// <summary>
        /// Used for both the up and the down saw. The collider starts disabled, and no settings are
        /// given to the moving platform here.
        /// </summary>
        static GameObject SawPrefab(string name)
        {
            var p = EngineLoop.Prefab(name);
            Add<CircleCollider2D>(p).enabled = false;
            Add<Animator>(p);
            Add<MovingPlatform>(p);
            return p;
        }

        /// <summary>
        /// The turret's collider starts disabled, and its health keeps the object on death. Its
        /// shield is a child with its own health and animator, and the cannon is another child.
        /// </summary>
        static TurretEnemy TurretPrefab()
        {
            var p = EngineLoop.Prefab("Turret");
            Add<BoxCollider2D>(p).enabled = false;
            Add<Animator>(p);
            Add<Health>(p, ("DestroyOnDeath", false));
            var shield = Obj("Shield", p);
            return Add<TurretEnemy>(p, ("enemyBody", p), ("shield", Add<MecDefensorShield>(shield, ("shieldHealth", Add<Health>(shield)),
                ("shieldAnimator", Add<Animator>(shield)))),
                ("cannonFather", Obj("Cannon", p).transform));
        }
    }
}
