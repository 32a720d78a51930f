/*
 * Builds the King-copy boss fight in the abyss room and returns the pieces a test reads: the boss,
 * its health, the room's animator, the HUD, the damage points and the flag the flowchart sets. The
 * room, walls, markers and flowchart block come first. The boss object is then made inactive, its
 * components added and every state config filled through reflection, because those config classes
 * are private types nested in the controller. The HUD is wired back to the controller, and only
 * then is the boss turned on, so its start-up code sees a complete set of fields.
 */
using System;
using System.Linq;
using System.Reflection;
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;
using static Tests.Scenes.BossArena;
using static Tests.Scenes.KingScene;

namespace Tests.Scenes
{
    // The abyss room of the King's copy: the room's animator and walls, its damage floor and walls, the katana trails, the
    // boss (a child of the room) with its state configs and prefabs (dark Bob, scythe, arrows, barriers, spear and katana
    // waves), its HUD under a canvas that the boss shows, and the King's flowchart whose "After Combat" block it runs.
    public class BossKingCopyScene
    {
        /// <summary>
        /// Each field is filled by Build; nothing here changes after it returns.
        /// </summary>
        public KingCopyBossController Boss;
        public Health Health;
        public Animator Room;
        public KingCopyBossHUD Hud;
        public Transform DamageLeftWall, DamageFloor;
        public GameObject PowerFragment, FakeFloor;
        /// <summary>
        /// Set by the flowchart's "After Combat" block when the boss runs it, so a test can check
        /// the fight's end without reading the flowchart.
        /// </summary>
        public bool AfterCombat;

        public static BossKingCopyScene Build()
        {
            var s = new BossKingCopyScene();
            var room = Obj("AbyssRoom", null, 0f, 14.5f);
            s.Room = Add<Animator>(room);
            // Two walls, at x = -20 and x = 20, each 30 tall on the Platforms layer; the walls are
            // named with the number, as "Wall-20" and "Wall20".
            foreach (var x in new[] { -20f, 20f })
            {
                var wall = Obj("Wall" + x, room, x, 10f);
                wall.layer = LayerMask.NameToLayer("Platforms");
                Add<BoxCollider2D>(wall).size = new Vector2(1f, 30f);
            }
            s.DamageFloor = Point(room, "DamageFloor", 0f, -5f);
            s.DamageLeftWall = Point(room, "DamageLeftWall", -25f, 5f);
            // The fragment and the fake floor start hidden and are passed to the boss below, which
            // can show them later.
            s.PowerFragment = Obj("PowerFragment", room);
            s.PowerFragment.SetActive(false);
            s.FakeFloor = Obj("FakeFloor", room);
            s.FakeFloor.SetActive(false);
            var flowchart = Add<Flowchart>(Obj("KingFlowchart", room));
            // The block's action only sets the flag.
            Block(flowchart, "After Combat", () => s.AfterCombat = true);

            // Made inactive before any component goes on, so the components don't wake until
            // SetActive(true) at the end, after the reflection writes below have filled their
            // fields.
            var boss = new GameObject("KingCopy");
            boss.SetActive(false);
            boss.transform.SetParent(room.transform, false);
            Add<BoxCollider2D>(boss).size = new Vector2(1f, 2f);
            Add<Animator>(boss);
            s.Health = Add<Health>(boss, ("DestroyOnDeath", false));
            Add<FeedbacksUtils>(boss);
            s.Hud = BuildHud();

            var arrow = Missile("BobArrowShot");
            // The field's element type is private, so the array is made through
            // Array.CreateInstance and filled with SetValue. With i = 0 the barrier runs at x = -5
            // from y 1 to y 10; with i = 1 it runs at x = 5.
            var barriers = Array.CreateInstance(Nested("BarriersConfig"), 2);
            for (int i = 0; i < 2; i++)
                barriers.SetValue(New("BarriersConfig", ("speed", 5f), ("topLimit", Point(room, "BarrierTop" + i, i * 10f - 5f, 10f)),
                    ("botLimit", Point(room, "BarrierBot" + i, i * 10f - 5f, 1f))), i);
            s.Boss = Add<KingCopyBossController>(boss, ("normalInitialHearts", 10), ("appearWarning", EngineLoop.Prefab("AppearWarning")),
                ("healingConfig", New("HealingStateConfig", ("castHealDuration", 0.3f), ("timeBetweenBarriers", 0.05f), ("timeAfterCastHeal", 0.1f),
                    ("bloodPerHit", 100f), ("repulseForce", new Vector2(30f, 2f)), ("barriers", barriers), ("appearWarningDuration", 0.1f),
                    ("barrierPrefab", BarrierPrefab()), ("bossPosition", Point(room, "HealingPosition", 0f, 5f)))),
                ("scytheConfig", New("ScytheStateConfig", ("scytheTimeAlive", 0.5f), ("timeBeforeScythe", 0.1f), ("timeAfterScythe", 0.1f),
                    ("appearWarningDuration", 0.1f), ("scythePrefab", Missile("Scythe")), ("bossPosition", Point(room, "ScythePosition", 0f, 8f)))),
                ("darkBobConfig", New("DarkBobStateConfig", ("pathsCount", 2), ("aimDuration", 0.1f), ("shotAmount", 3), ("appearWarningDuration", 0.1f),
                    ("darkBobPrefab", DarkBobPrefab()), ("darkBobArrowPrefab", Add<MultipleArrowController>(EngineLoop.Prefab("BobArrow"),
                        ("arrowsAmount", 2), ("angleRange", new Vector2(-30f, 30f)), ("arrowPrefab", arrow))),
                    ("darkBobTarget", Obj("DarkBobTarget", boss).transform))),
                ("meleeConfig", New("MeleeStateConfig", ("attacksAmountRange", new Vector2(3f, 4f)), ("topPointOffset", new Vector2(0f, 4f)),
                    ("leftPointOffset", new Vector2(-3f, 0f)), ("rightPointOffset", new Vector2(3f, 0f)), ("initialWarningDuration", 0.1f),
                    ("timeBetweenAttacks", 0.1f), ("spearSpeed", 40f), ("basicMovement", 1f), ("meleeWarningDuration", 0.1f),
                    ("spearWarningDuration", 0.1f), ("spearTimeBetween", 0.1f), ("timeAfterHardAttack", 0.1f),
                    ("spearWavePrefab", Waves<KingCopyBossSpearWave>("SpearWave", "leftWave", "rightWave")),
                    ("spearLowerPosition", Point(room, "SpearLower", 0f, 1f)), ("damageLeftWallPosition", Point(room, "DamageLeftIn", -18f, 5f)),
                    ("damageRightWallPosition", Point(room, "DamageRightIn", 18f, 5f)))),
                ("katanaConfig", New("KatanaStateConfig", ("warningDuration", 0.1f), ("attacksAmount", 2), ("aimDuration", 0.2f), ("aimSpeed", 10f),
                    ("timeAfterAim", 0.3f), ("attackSpeed", 80f), ("timeBetweenAttacks", 0.1f), ("appearWarningDuration", 0.1f),
                    ("timeAfterAllAttacks", 0.1f), ("katanaWavePrefab", Waves<KingCopyBossKatanaWave>("KatanaWave", "topWave", "botWave")),
                    ("floorSpikes", Obj("FloorSpikes", room).transform), ("katanaTrail", Trail(room, "KatanaTrail")),
                    ("katanaTrailUp", Trail(room, "KatanaTrailUp")), ("katanaTrailDown", Trail(room, "KatanaTrailDown")),
                    ("fakeFloor", Obj("KatanaFakeFloor", room)), ("damageZone", Part<Animator>(room, "DamageZone")),
                    ("bossAimTopLeftLimit", Point(room, "AimTL", -15f, 8f)), ("bossAimBotLeftLimit", Point(room, "AimBL", -15f, 2f)),
                    ("bossAimTopRightLimit", Point(room, "AimTR", 15f, 8f)), ("bossAimBotRightLimit", Point(room, "AimBR", 15f, 2f)),
                    ("bossAttackLeftLimit", Point(room, "AttackL", -18f, 2f)), ("bossAttackRightLimit", Point(room, "AttackR", 18f, 2f)),
                    ("damageFloorPosition", Point(room, "DamageFloorIn", 0f, 0f)))),
                ("codeTransform", boss.transform), ("spriteRoot", Obj("Sprite", boss).transform), ("bossHud", s.Hud),
                ("bossDeath", Obj("BossDeath", room).transform), ("bossDeathParticles", Part<ParticleSystem>(room, "BossDeathParticles")),
                ("fakeKingDeath", Obj("FakeKingDeath", room).transform), ("fakeFloor", s.FakeFloor), ("shadow", Obj("Shadow", boss)),
                ("roomCenter", Point(room, "Center", 0f, 5f)), ("topLeftCorner", Point(room, "TopLeft", -19f, 12f)),
                ("topRightCorner", Point(room, "TopRight", 19f, 12f)), ("botLeftCorner", Point(room, "BotLeft", -19f, 0f)),
                ("botRightCorner", Point(room, "BotRight", 19f, 0f)), ("damageFloor", s.DamageFloor), ("damageLeftWall", s.DamageLeftWall),
                ("damageRightWall", Point(room, "DamageRightWall", 25f, 5f)), ("_kingFlowchart", flowchart), ("_powerFragment", s.PowerFragment));
            // The HUD and the boss each hold the other. The HUD link goes in after the boss exists
            // but before it is turned on.
            Set(s.Hud, "bossController", s.Boss);
            boss.SetActive(true);
            return s;
        }

        // The boss's HUD, under its canvas (kept hidden until the fight shows it): the blood, the loads, the hearts, the arrows.
        static KingCopyBossHUD BuildHud()
        {
            // The canvas gets a RectTransform so its children are UI objects. It stays inactive
            // here.
            var canvas = Obj("BossHudCanvas");
            canvas.SetActive(false);
            canvas.AddComponent<RectTransform>();
            var hud = Ui(canvas, "KingCopyHUD");
            // Three load animators and twenty heart animators. Their counts are not tied to
            // maxHealingLoads or to the boss's heart count anywhere in this code.
            var fields = new (string, object)[] { ("maxHealingResource", 100f), ("maxHealingLoads", 3),
                ("bloodImage", Ui(hud, "Blood").GetComponent<RectTransform>()), ("bloodPositionRange", new Vector2(-1f, 1f)), ("bloodSpeed", 5f),
                ("loadsImages", Enumerable.Range(0, 3).Select(i => Add<Animator>(Ui(hud, "Load" + i))).ToArray()),
                ("hudAnimator", Add<Animator>(hud)), ("hearts", Enumerable.Range(0, 20).Select(i => Add<Animator>(Ui(hud, "Heart" + i))).ToArray()) };
            var h = Add<KingCopyBossHUD>(hud, fields);
            // Fills the fields cd1 through cd3, each with a background Image and an animated Arrow
            // object under its own hidden Cd object; the field names are built from the loop's
            // number.
            for (int i = 1; i <= 3; i++)
            {
                var cd = Ui(hud, "Cd" + i);
                cd.SetActive(false);
                Set(h, $"cd{i}BackgroundImage", Add<Image>(Ui(cd, "Background")));
                var image = Ui(cd, "Arrow");
                Add<Animator>(image);
                Set(h, $"cd{i}Image", image);
            }
            return h;
        }

        /// <summary>
        /// Looks only at non-public nested types. A public one, or a wrong name, gives null, and
        /// Activator.CreateInstance then throws.
        /// </summary>
        static Type Nested(string name) => typeof(KingCopyBossController).GetNestedType(name, BindingFlags.NonPublic);

        // A state config of the boss (its own private serializable classes), as the inspector fills it.
        static object New(string name, params (string field, object value)[] fields)
        {
            // The true argument lets a non-public parameterless constructor be used. Fields are
            // then written one by one by name.
            var config = Activator.CreateInstance(Nested(name), true);
            foreach (var (field, value) in fields) Set(config, field, value);
            return config;
        }

        static BouncingMissileController Missile(string name)
        {
            // A trigger circle on a rigidbody, moving at speed 10. Used for the arrow shot and for
            // the scythe.
            var p = EngineLoop.Prefab(name);
            Add<Rigidbody2D>(p);
            Add<CircleCollider2D>(p).isTrigger = true;
            return Add<BouncingMissileController>(p, ("speed", 10f));
        }

        static Animator DarkBobPrefab()
        {
            var p = EngineLoop.Prefab("DarkBob");
            Add<MMFollowTarget>(p);
            Add<KingCopyMinionArrows>(p, ("arrowsAnimators", Enumerable.Range(0, 3).Select(i => Add<Animator>(Obj("Arrow" + i, p))).ToArray()));
            // Returns the animator added last, on the same prefab that carries the follow script
            // and the three arrow animators.
            return Add<Animator>(p);
        }

        static KingCopyBossBarrier BarrierPrefab()
        {
            var p = EngineLoop.Prefab("Barrier");
            Add<Animator>(p);
            Add<BoxCollider2D>(p).isTrigger = true;
            return Add<KingCopyBossBarrier>(p);
        }

        /// <summary>
        /// The caller names the two transform fields, since the spear wave uses leftWave/rightWave
        /// and the katana wave uses topWave/botWave. The children are always named A and B.
        /// </summary>
        static T Waves<T>(string name, string first, string second) where T : MonoBehaviour
        {
            var p = EngineLoop.Prefab(name);
            return Add<T>(p, ("speed", 20f), ("lifeTime", 0.5f), (first, Obj("A", p).transform), (second, Obj("B", p).transform));
        }

        /// <summary>
        /// The particle system and the damage collider are made as children of the room, not of the
        /// trail object.
        /// </summary>
        static KingCopyKatanaTrailController Trail(GameObject room, string name) =>
            Add<KingCopyKatanaTrailController>(Obj(name, room), ("particleSystems", new[] { Part<ParticleSystem>(room, name + "Particles") }),
                ("damageCollider", Add<BoxCollider2D>(Obj(name + "Damage", room))));
    }
}
