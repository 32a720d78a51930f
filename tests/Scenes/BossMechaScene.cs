/*
 * Builds the Mecha King and Queen fight around the King and returns its controllers, the core's
 * health, the glass platforms and the floor's checkpoint. Eight glass platforms over a damaging
 * floor come first, then a MechaReferences object with the room's marker points, which the king,
 * the queen and the global controller all share. The Mecha King's cannons and shot prefabs and the
 * Mecha Queen's hands and fingers are built next, each with short attack configs, and the global
 * controller is given both of them, the core and the particle sets. The king and queen are then
 * pointed back at the global controller. The global object is left inactive while the room is
 * turned on, so only the global controller stays off.
 */
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using static Tests.Scenes.BossArenaScene;
using static Tests.Scenes.KingScene;

namespace Tests.Scenes
{
    // The Mecha King and Queen's room as its scene holds it: the global controller with its core, the King's six cannons and
    // the Queen's six fingers on their hands, the room's points (cannon and finger places, the core's path, out of screen),
    // a row of glass platforms over the damaging floor, and the King on the floor. The fight waits inactive, as the room
    // holds it until its trigger turns it on; short settings keep the attacks short.
    public class BossMechaScene
    {
        /// <summary>
        /// The King's scene this room is built around.
        /// </summary>
        public KingScene S;
        public MechaGlobalController Global;
        public MechaKingController MechaKing;
        public MechaQueenController MechaQueen;
        public Health Core;
        public Animator Animator;
        public MechaGlassPlatformController[] Glass;
        public MechaFloorDamageController Floor;
        public CheckPoint FloorCheckPoint;

        public static BossMechaScene Build()
        {
            // The King's object is renamed to "The King" before the room is built.
            var b = new BossMechaScene { S = King() };
            b.S.King.name = "The King";
            var room = Obj("MechaRoom", 0f, 0f);
            room.SetActive(false);
            // Markers default to children of the room; glass teleport points pass their platform
            // as the parent instead.
            Transform P(string name, float x, float y, GameObject parent = null) => Obj(name, x, y, parent ?? room).transform;
            // Positions go x0 + dx * i at height y. Row("SlicerStart", 2, -16, 32, 12) gives (-16,
            // 12) and (16, 12); with dx = 0, as in SideLeft, all three points share one spot.
            Transform[] Row(string name, int n, float x0, float dx, float y) => Enumerable.Range(0, n).Select(i => P(name + i, x0 + dx * i, y)).ToArray();
            MMFeedbacks Feedbacks(GameObject parent, string name) => Add<MMFeedbacks>(Obj(name, 0f, 0f, parent));
            GameObject Damage(GameObject parent, string name)
            {
                // Made at the parent's x and y and hidden, so each damage object starts off.
                var d = Obj(name, parent.transform.position.x, parent.transform.position.y, parent);
                d.SetActive(false);
                return d;
            }

            // The glass platforms, left to right over the floor that damages.
            b.Glass = Enumerable.Range(0, 8).Select(i =>
            {
                // Eight platforms at x = -14 + 4i, from -14 to 14, on the Platforms layer.
                var glass = Obj("Glass" + i, -14f + 4f * i, 0f, room, "Platforms");
                // Each platform's inner collider is 3 by 1 on an "Inner" child, and its teleport
                // point is at the platform's x and y = 2.
                return Add<MechaGlassPlatformController>(glass, ("innerCollider2D", Box<BoxCollider2D>(Child(glass, "Inner"), 3f, 1f)),
                    ("kingTpPosition", P("Tp" + i, glass.transform.position.x, 2f, glass)), ("breakFeedbacks", Feedbacks(glass, "Break")));
            }).ToArray();
            var floor = Obj("DamageFloor", 0f, -3f, room);
            // A trigger 40 wide and 1 tall, covering the whole row of glass.
            Box<BoxCollider2D>(floor, 40f, 1f, true);
            b.FloorCheckPoint = Add<CheckPoint>(Obj("FloorCheckPoint", 0f, 2f, room));
            // The floor controller gets the same glass array that the references and the global
            // controller use, and the checkpoint it spawns at.
            b.Floor = Add<MechaFloorDamageController>(floor, ("mechaGlassList", b.Glass), ("spawnCheckPoint", b.FloorCheckPoint));

            // One references object shared by the king, the queen and the global controller.
            var references = Add<MechaReferences>(Obj("References", 0f, 0f, room), ("zeroPosition", P("Zero", 0f, 6f)),
                ("leftPosition", P("Left", -8f, 4f)), ("rightPosition", P("Right", 8f, 10f)), ("fingerProjectileY", P("FingerY", 0f, 12f)),
                ("glassPlatforms", b.Glass), ("slicerStartPoints", Row("SlicerStart", 2, -16f, 32f, 12f)),
                ("sideLeftCannon", Row("SideLeft", 3, -16f, 0f, 2f)), ("sideRightCannon", Row("SideRight", 3, 16f, 0f, 2f)),
                ("cornerLeftCannonUp", P("CornerLU", -14f, 12f)), ("cornerRightCannonUp", P("CornerRU", 14f, 12f)),
                ("cornerLeftCannonDown", P("CornerLD", -14f, 3f)), ("cornerRightCannonDown", P("CornerRD", 14f, 3f)),
                ("corePathWayPoints", Row("CorePoint", 2, -4f, 8f, 8f)), ("outOfScreen", Row("Out", 2, -30f, 60f, 8f)),
                ("backgroundBossPositionLeft", P("BackLeft", -10f, 14f)), ("backgroundBossPositionRight", P("BackRight", 10f, 14f)),
                ("coreStartPosition", P("CoreStart", 0f, 8f)), ("enemyMovementLeftReference", P("MoveLeftRef", -6f, 0f)),
                ("enemyMovementRightReference", P("MoveRightRef", 6f, 0f)), ("enemyMovementLeftEndPosition", P("MoveLeftEnd", -5f, 10f)),
                ("enemyMovementRightEndPosition", P("MoveRightEnd", 5f, 10f)));

            // The Mecha King's cannons, three on each hand.
            var mechaKing = Obj("MechaKing", 0f, 10f, room);
            // Each hand has three cannons at the hand's x and y = 6, 8 and 10, each with warning
            // and attack feedbacks.
            Animator[] Cannons(string hand, float x) => Enumerable.Range(0, 3).Select(i =>
            {
                var cannon = Obj(hand + "Cannon" + i, x, 6f + 2f * i, mechaKing);
                Add<MechaCannonReferences>(cannon, ("warning", Feedbacks(cannon, "Warning")), ("attack", Feedbacks(cannon, "Attack")));
                return Add<Animator>(cannon);
            }).ToArray();
            // The base cannon shot has a rigidbody and a circle collider. Its bouncing missile
            // script is added inside the split-shot call just below.
            var missile = EngineLoop.Prefab("CannonShot");
            missile.AddComponent<Rigidbody2D>();
            Box<CircleCollider2D>(missile, 0.5f, 0.5f);
            var split = EngineLoop.Prefab("SplitShot");
            split.AddComponent<Rigidbody2D>();
            Box<CircleCollider2D>(split, 1f, 1f);
            // The bouncing script goes on the cannon shot here, with a 1 second life, and the
            // split shot throws 4 of them. This line has to run before the async config's
            // GetComponent on the same prefab.
            Add<MechaSplitShotController>(split, ("projectilePrefab", Add<BouncingMissileController>(missile, ("timeAlive", 1f))), ("numberOfProjectiles", 4));
            // The split shot bounces too, and its destroy feedbacks come from an "Explosion"
            // child.
            Add<BouncingMissileController>(split, ("destroyInFeedbacks", true), ("destroyFeedbacks", Add<MMFeedbacks>(Child(split, "Explosion"))));
            var sideDamage = Damage(mechaKing, "SideDamage");
            // The controller is added with its full config, then linked to the global controller
            // at the end of Build.
            Add<MechaKingController>(mechaKing, ("timeBetweenAttacks", 0.3f), ("timeBeforeFirstAttack", 0.3f), ("timeToReposition", 0.5f),
                ("timeBetweenSupportAttacks", 0.5f), ("regularCamera", Obj("RegularCamera", 0f, 6f, room)), ("references", references),
                ("leftHandCannonAnimators", Cannons("Left", -6f)), ("rightHandCannonAnimators", Cannons("Right", 6f)),
                ("leftHandParent", Obj("LeftHand", -6f, 8f, mechaKing)), ("rightHandParent", Obj("RightHand", 6f, 8f, mechaKing)),
                ("leftHandCannonTransformsRef", Row("LeftCannonRef", 3, -6f, 0f, 6f)), ("rightHandCannonTransformsRef", Row("RightCannonRef", 3, 6f, 0f, 6f)),
                ("normalSideConfig", New<SideConfig>(("numberOfAttacks", 2), ("leftCannonSideAttackDamage", sideDamage),
                    ("rightCannonSideAttackDamage", Damage(mechaKing, "SideDamageRight")), ("timeToPosition", 0.2f), ("timeBetweenShots", 0.2f),
                    ("timeChargingShots", 0.2f), ("timeAfterShots", 0.2f))),
                ("normalAsyncConfig", New<AsyncConfig>(("asyncProjectilePrefab", missile.GetComponent<BouncingMissileController>()),
                    ("asyncProjectileLeftCannonInstantiatePositionUp", P("AsyncLU", -14f, 12f)), ("asyncProjectileRightCannonInstantiatePositionUp", P("AsyncRU", 14f, 12f)),
                    ("asyncProjectileLeftCannonInstantiatePositionDown", P("AsyncLD", -14f, 3f)), ("asyncProjectileRightCannonInstantiatePositionDown", P("AsyncRD", 14f, 3f)),
                    ("timeToPosition", 0.2f), ("timeAiming", 0.2f), ("timeAfterAllShoots", 0.2f), ("numberOfShootsPerCannon", 1), ("projectileSpeed", 20f))),
                ("normalSplitShotConfig", New<SplitShotConfig>(("numberOfAttacks", 1), ("timeToPosition", 0.2f), ("timeChargingShots", 0.2f),
                    ("timeToRotate", 0.2f), ("timeBetweenShoots", 0.2f), ("minTimeToDestroyBigProjectile", 0.5f), ("maxTimeToDestroyBigProjectile", 0.5f),
                    ("projectilePrefab", split.GetComponent<BouncingMissileController>()), ("bigProjectileSpeed", 5f),
                    ("leftCannonInstantiatePosition", P("SplitLeft", -14f, 6f)), ("rightCannonInstantiatePosition", P("SplitRight", 14f, 6f)))),
                ("normalVerticalConfig", New<VerticalConfig>(("numberOfAttacks", 1), ("timeBetweenAttacks", 0.2f), ("timeToPosition", 0.2f),
                    ("timePreCharge", 0.2f), ("timeToRespawnGlass", 1f))));

            // The Mecha Queen's fingers, three on each hand.
            var mechaQueen = Obj("MechaQueen", 0f, 14f, room);
            // A hand carries only its two warning feedbacks; the fingers are added under it
            // separately.
            GameObject Hand(string name, float x)
            {
                var hand = Obj(name, x, 8f, mechaQueen);
                Add<MechaHandFeedbacksController>(hand, ("warningScrappingFeedbacks", Feedbacks(hand, "WarningScrapping")),
                    ("warningSlicerFeedbacks", Feedbacks(hand, "WarningSlicer")));
                return hand;
            }
            // The fingers are at the hand's x - 1, x and x + 1; for the left hand that is -7, -6
            // and -5, all at y = 8.
            Animator[] Fingers(GameObject hand) => Enumerable.Range(0, 3).Select(i =>
            {
                // Each finger has three hidden damage objects: vertical, tip and scrapping.
                var finger = Obj(hand.name + "Finger" + i, hand.transform.position.x + i - 1f, 8f, hand);
                Add<MechaFingerFeedbacksAndDamageController>(finger, ("fingerVerticalDamage", Damage(finger, "VerticalDamage")),
                    ("fingerTipDamage", Damage(finger, "TipDamage")), ("fingerScrappingDamage", Damage(finger, "ScrappingDamage")));
                return Add<Animator>(finger);
            }).ToArray();
            var leftHand = Hand("LeftHand", -6f);
            var rightHand = Hand("RightHand", 6f);
            // The queen gets the same shared references and, like the king, is linked to the
            // global controller afterwards.
            Add<MechaQueenController>(mechaQueen, ("references", references), ("leftHandFingerAnimators", Fingers(leftHand)),
                ("rightHandFingerAnimators", Fingers(rightHand)), ("leftHandFingerTransformsREF", Row("LeftCutRef", 3, -1f, 1f, 0f)),
                ("rightHandFingerTransformsREF", Row("RightCutRef", 3, -1f, 1f, 0f)), ("leftParentIdleTransformsREF", P("LeftIdle", -6f, 8f)),
                ("rightParentIdleTransformsREF", P("RightIdle", 6f, 8f)), ("leftHandFingerCuttingREF", Row("LeftCutting", 3, -1f, 1f, 0f)),
                ("rightHandFingerCuttingREF", Row("RightCutting", 3, -1f, 1f, 0f)), ("leftHandFingerSlicerREF", Row("LeftSlicer", 3, 0f, 0f, 0f)),
                ("rightHandFingerSlicerREF", Row("RightSlicer", 3, 0f, 0f, 0f)), ("transitionTime", 4f), ("timeBetweenAttacks", 0.3f),
                ("timeBeforeFirstAttack", 0.3f), ("timeToReposition", 0.5f), ("timeBetweenSupportAttacks", 0.5f),
                ("leftHandSlicerDamage", Damage(leftHand, "SlicerDamage")), ("rightHandSlicerDamage", Damage(rightHand, "SlicerDamage")),
                ("leftHandParent", leftHand), ("rightHandParent", rightHand), ("warningScrappingPrefab", EngineLoop.Prefab("ScrappingWarning")),
                ("leftHandFingerTransformsRef", Row("LeftFingerRef", 3, -7f, 1f, 8f)), ("rightHandFingerTransformsRef", Row("RightFingerRef", 3, 5f, 1f, 8f)),
                ("normalFingerProjectileConfig", New<FingerProjectileConfig>(("timeBetween", 0.2f), ("timeToPosition", 0.2f), ("timePreCharge", 0.2f),
                    ("timeCharging", 0.3f), ("numberOfAttacks", 2))),
                ("normalScrappingConfig", New<ScrappingConfig>(("timeToPosition", 0.3f), ("timePreCharge", 0.3f), ("timeScrappingAttack", 1f), ("glassMargin", 1))),
                ("normalCuttingConfig", New<CuttingConfig>(("timeBetweenHands", 0.2f), ("timeBetweenHandsSupport", 0.2f), ("timeToPosition", 0.2f),
                    ("timePreCharge", 0.2f), ("timeCharge", 0.3f), ("numberOfDoubleAttacks", 1), ("numberOfDoubleAttacksSupport", 1))),
                ("normalSlicerConfig", New<SlicerConfig>(("timeBeforeThrow", 0.2f), ("timeBetweenThrows", 0.2f), ("speedSlicer", 30f), ("loopDuration", 0.2f))));

            // The global controller with the core the King must break.
            var global = Obj("MechaGlobal", 0f, 0f, room);
            // The core is a child of the global object, and its Health sits on a further child on
            // the Enemies layer.
            var core = Obj("Core", 0f, 8f, global);
            var coreHealth = Obj("CoreHealth", 0f, 8f, core, "Enemies");
            // Not destroyed on death, so the core object stays after its health runs out.
            b.Core = Add<Health>(coreHealth, ("DestroyOnDeath", false));
            // Each particle set has its own system, a pivot at the core's height and an emitter 4
            // units above it.
            ParticleSetDualTarget Particles(string name) => Add<ParticleSetDualTarget>(Obj(name, 0f, 8f, global),
                ("parSys", Add<ParticleSystem>(Obj(name + "System", 0f, 8f, global))), ("pivotPosition", P(name + "Pivot", 0f, 8f)),
                ("emitterPosition", P(name + "Emitter", 0f, 12f)));
            b.Animator = Add<Animator>(global);
            // The health is 300 for every difficulty and for Boss Rush, so tests see the same core
            // whatever mode they set.
            b.Global = Add<MechaGlobalController>(global, ("animator", b.Animator), ("mechaKingController", mechaKing.GetComponent<MechaKingController>()),
                ("mechaQueenController", mechaQueen.GetComponent<MechaQueenController>()), ("references", references),
                ("easyHealth", 300), ("normalHealth", 300), ("hardHealth", 300), ("bossRushHealth", 300), ("coreParent", core),
                ("coreHealth", b.Core), ("coreHealthCollider", Box<CircleCollider2D>(coreHealth, 2f, 2f)),
                ("vanishParticlesKing", Particles("VanishKing")), ("summonParticlesKing", Particles("SummonKing")),
                ("vanishParticlesQueen", Particles("VanishQueen")), ("summonParticlesQueen", Particles("SummonQueen")),
                ("coreScaler", core.transform), ("timeBetweenPoints", 0.5f), ("timeWaitingOnPoints", 1f), ("timeBeforeFirstMoveCore", 1f),
                ("timeToGoInFront", 0.5f), ("timeSwapBosses", 3f), ("timeToChangePosition", 0.5f), ("changePositionCooldown", 1f),
                ("lookAt", Add<MMFollowTarget>(Obj("LookAt", 0f, 8f, global))));
            // The helper hands back its target, so each controller is linked to the global
            // controller and stored in the same step.
            b.MechaKing = Set(mechaKing.GetComponent<MechaKingController>(), "global", b.Global);
            b.MechaQueen = Set(mechaQueen.GetComponent<MechaQueenController>(), "global", b.Global);
            // The global object is made inactive while the room is still off, so turning the room
            // on leaves it off.
            global.SetActive(false);
            room.SetActive(true);
            EngineLoop.Step();
            return b;
        }

        /// <summary>
        /// Calls KingScene.Set and returns the target, which lets Build write a field and keep the
        /// object in one expression.
        /// </summary>
        static T Set<T>(T target, string field, object value)
        {
            KingScene.Set(target, field, value);
            return target;
        }
    }
}
