/*
 * Builds small scenes around the King and checks that each hazard hurts or kills him only when he
 * is caught: spear and tower traps, blades, a pit's kill zone, falling rocks, the eye and the
 * laser sentinel. Each test builds the world, gives a hazard's objects their components and named
 * field values, activates them, then moves the King with the horizontal axis while the engine loop
 * runs for set times or until a condition holds. The health asserts start from 120, and each test
 * ends by failing on any logged error.
 */
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using Rewired;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static Tests.Scenes.KingScene;
using static Tests.Scenes.WorldScene;

namespace Tests
{
    public class HazardTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public HazardTests(ITestOutputHelper o) { _out = o; }

        void NoErrors() => AssertNoErrors(_out);

        /// <summary>
        /// Unlike WalkUntil, walks for a fixed time whatever happens, then releases the axis so the
        /// King stops before the next check.
        /// </summary>
        static void Walk(float axis, float seconds)
        {
            RewiredInput.SetAxis("Horizontal", axis);
            EngineLoop.Run(seconds);
            RewiredInput.SetAxis("Horizontal", 0f);
        }

        // A spear trap in the floor at x: its zone wakes it, its spear rises through the zone and kills what it meets.
        static SpearTrap Spear(float x)
        {
            // The zone is a 1 by 1 box around (x, 1.5), while every moving part is placed below it
            // at y -2.
            var trap = Thing("SpearTrap", new Vector3(x, 1.5f, 0f), true, new Vector2(1f, 1f));
            GameObject Part(string name, GameObject parent, float y)
            {
                var go = Child(parent, name);
                go.transform.position = new Vector3(x, y, 0f);
                return go;
            }
            var pivot = Part("Pivot", trap, -2f);
            var body = Part("Spear", pivot, -2f);
            body.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            Add<KillPlayerOnTouch>(body);
            var collider = Add<BoxCollider2D>(Part("Shaft", body, -2f));
            collider.isTrigger = true;
            var fields = new List<(string, object)> { ("spearPivot", pivot.transform), ("spearBody", body.transform), ("spearCollider", collider),
                ("spearRenderer", Add<SpriteRenderer>(body)), ("coolDown", 1f), ("warnDistance", 1f), ("warnSpeed", 10f), ("warnWaitTime", 0.2f),
                ("attackDistance", 5f), ("attackSpeed", 20f), ("attackWaitTime", 0.3f), ("retractSpeed", 10f), ("accuracy", 1f) };
            // Adds deco1 and deco2 fields, each a pivot, a body under it and a renderer on that
            // body, to the same list of named values.
            for (int i = 1; i <= 2; i++)
            {
                var decoPivot = Part("Deco" + i, trap, -2f);
                var decoBody = Part("Body", decoPivot, -2f);
                fields.AddRange(new (string, object)[] { ($"deco{i}Pivot", decoPivot.transform), ($"deco{i}Body", decoBody.transform),
                    ($"deco{i}Renderer", Add<SpriteRenderer>(decoBody)) });
            }
            var spear = Add<SpearTrap>(trap, fields.ToArray());
            // The trap is activated only once SpearTrap and its fields are in place, so the
            // component starts with them set.
            trap.SetActive(true);
            return spear;
        }

        // A spear trap kills the King who stands in its zone and not the one who stays away; a tower trap, woken by its
        // trigger, shoots after its delay and hurts him while its shot's damage is on.
        [Fact]
        public void TrapsHurtTheKingOnlyWhenCaught()
        {
            var s = WorldScene.Build();
            Spear(6f);
            var root = new GameObject("TowerTrapRoot");
            var trigger = Thing("TrapTrigger", new Vector3(-3f, 1f, 0f));
            trigger.transform.SetParent(root.transform);
            Add<TrapTrigger>(trigger);
            var tower = Thing("TowerTrap", new Vector3(-6f, 1f, 0f), true, new Vector2(4f, 2f));
            tower.transform.SetParent(root.transform);
            var animator = Add<Animator>(tower);
            // The shot hurts only objects on the Player layer, 30 per hit, and starts disabled
            // until EnableDamage.
            var shot = Add<DamageOnTouch>(tower, ("TargetLayerMask", (LayerMask)LayerMask.GetMask("Player")), ("DamageCaused", 30));
            shot.enabled = false;
            Add<TowerTrap>(tower, ("activeDelay", 0.3f));
            tower.SetActive(true);
            trigger.SetActive(true);

            // Two seconds with the King away from both traps must leave the full 120.
            EngineLoop.Run(2f);
            Assert.Equal(120, s.Health.CurrentHealth);
            // Half a second walking left takes him toward the trigger at x -3; 0.4 s more passes
            // the tower's 0.3 s activeDelay, so its status reads 1 while his health is untouched.
            Walk(-1f, 0.5f);
            EngineLoop.Run(0.4f);
            Assert.Equal(1, animator.GetInteger("status"));
            Assert.Equal(120, s.Health.CurrentHealth);
            tower.SendMessage("EnableDamage");   // the shot's animation events
            EngineLoop.Step(2);
            tower.SendMessage("DisableDamage");
            // Two frames with damage on cost one hit only: 120 - 30 = 90.
            Assert.Equal(90, s.Health.CurrentHealth);

            // He then walks right into the spear's zone at x 6 and dies there; the last assert
            // rounds his x to a whole 6.
            Assert.True(WalkUntil(() => s.King.transform.position.x > 5.7f, seconds: 2f));
            Assert.True(EngineLoop.RunUntil(() => !s.Health.IsAlive, 2f));
            Assert.Equal(6f, s.King.transform.position.x, 0);
            NoErrors();
        }
    
        // Blades: the King who falls on them loses a heart and comes back at his checkpoint, or dies on his last heart. A
        // pit's kill zone kills him once he leaves it.
        [Fact]
        public void BladesCostAHeartOrTheLifeAndPitsKill()
        {
            var s = WorldScene.Build();
            // Blades at x 3 with a 0.5 s timeToDie; walking past x 2.6 reaches them.
            Place<FreezeCameraOnCollisionScript>("Blades", new Vector3(3f, 1f, 0f), ("timeToDie", 0.5f));
            Assert.True(WalkUntil(() => s.King.transform.position.x > 2.6f, seconds: 2f));
            // A fall on the blades costs a heart of 30 (120 to 90) and sets the Dead condition,
            // yet he comes back alive at x 0.
            Assert.True(EngineLoop.RunUntil(() => s.Health.CurrentHealth == 90, 1f));
            Assert.Equal(CharacterStates.CharacterConditions.Dead, s.Character.ConditionState.CurrentState);
            Assert.True(EngineLoop.RunUntil(() => s.King.transform.position.x == 0f, 2f));
            Assert.True(s.Health.IsAlive);

            // At 30, his last heart, the same fall kills him for good: TotalDie is set, and within
            // 4 s he is alive again.
            s.Health.SetHealth(30);
            Assert.True(WalkUntil(() => s.King.transform.position.x > 2.6f, seconds: 2f));
            Assert.True(EngineLoop.RunUntil(() => !s.Health.IsAlive, 1f));
            Assert.True(s.Character.TotalDie);
            Assert.True(EngineLoop.RunUntil(() => s.Health.IsAlive, 4f));

            // An 8 by 8 kill zone on the origin: 0.3 s walking left keeps him inside and alive,
            // 0.5 s more takes him out and kills him.
            Place<KillPlayerOnExit>("PitKillZone", Vector3.zero, ("killZoneSize", new Vector2(8f, 8f)));
            Walk(-1f, 0.3f);
            Assert.True(s.Health.IsAlive);
            Walk(-1f, 0.5f);
            Assert.False(s.Health.IsAlive);
            NoErrors();
        }

        // Falling rocks: rocks drop from the ceiling onto the King's platform and hurt him; one that lands breaks.
        [Fact]
        public void FallingRocksHurtTheKing()
        {
            var s = WorldScene.Build();
            // A 20-wide platform far from the level, with the King put just above it.
            var platform = new GameObject("RockPlatform") { layer = LayerMask.NameToLayer("Platforms") };
            platform.transform.position = new Vector3(800f, -186f, 0f);
            platform.AddComponent<BoxCollider2D>().size = new Vector2(20f, 1f);
            s.King.transform.position = new Vector3(799.5f, -184.5f, 0f);
            // The rock prefab gets a trigger collider, a controller, a touch that deals 30 to the
            // Player layer and the ceiling rock script before FallingRocks takes it as rockSolid.
            var rock = EngineLoop.Prefab("Rock");
            rock.AddComponent<BoxCollider2D>().isTrigger = true;
            Add<CorgiController>(rock);
            Add<DamageOnTouch>(rock, ("TargetLayerMask", (LayerMask)LayerMask.GetMask("Player")), ("DamageCaused", 30));
            Add<RockCeilingController>(rock);
            Place<FallingRocksController>("FallingRocks", new Vector3(0f, 50f, 0f), ("rockSolid", rock),
                ("cooldownBigPlatform", 1f), ("cooldownLeftLittlePlatform", 1f), ("cooldownRightMediumPlatform", 1f));
            Assert.True(EngineLoop.RunUntil(() => s.Health.CurrentHealth < 120, 4f));
            RockCeilingController rock2 = null;
            Assert.True(EngineLoop.RunUntil(() => (rock2 = Object.FindObjectsOfType<RockCeilingController>()
                .FirstOrDefault(r => r.transform.position.x == 796.5f)) != null, 2f));
            float y = 0f;
            // The test needs the rock at x 796.5 destroyed while its last seen y is still above
            // the platform's -186, so it breaks on landing instead of falling through.
            Assert.True(EngineLoop.RunUntil(() => rock2 == null || (y = rock2.transform.position.y) < -200f, 2f));
            Assert.True(rock2 == null && y > -186f);
            NoErrors();
        }
    
        // The eye: once woken it opens while the King is out of its shadow and closes while he hides in it; fully open, it
        // kills him.
        [Fact]
        public void TheEyeKillsTheKingWhoStaysOutOfItsShadow()
        {
            var s = WorldScene.Build();
            // The shadow is a 2 by 3 box around x 4; the clip's speed follows EyeMultiplier.
            var eye = Thing("EyeShadow", new Vector3(4f, 1f, 0f), true, new Vector2(2f, 3f));
            var clip = new AnimationClip { name = "EyeOpening", length = 9.15f, speedParameter = "EyeMultiplier" };
            var animator = Add<Animator>(Child(eye, "Eye"));
            animator.runtimeAnimatorController = new RuntimeAnimatorController(clip);
            var mechanic = Add<EyeMechanicScript>(eye, ("animator", animator), ("pupil", Child(eye, "Pupil").transform), ("openTime", 2f),
                ("growClip", new AudioClip("EyeGrow", 9.15f)), ("downClip", new AudioClip("EyeDown", 9.15f)));
            eye.SetActive(true);
            // Before StartEyeMechanic, three seconds out of the shadow do him no harm.
            EngineLoop.Run(3f);
            Assert.True(s.Health.IsAlive);

            mechanic.StartEyeMechanic();
            EngineLoop.Run(1f);
            // Hidden past x 3.8 he lives through 4 s; half a second walking right takes him out,
            // and the eye kills him within 2.5 s.
            Assert.True(WalkUntil(() => s.King.transform.position.x > 3.8f, seconds: 2f));
            EngineLoop.Run(4f);
            Assert.True(s.Health.IsAlive);
            Walk(1f, 0.5f);
            Assert.True(EngineLoop.RunUntil(() => !s.Health.IsAlive, 2.5f));
            NoErrors();
        }
    
        // The laser sentinel: after its warm-up it patrols its rail slowly with the laser off, then turns the laser on and
        // speeds up, in turns, until it is destroyed.
        [Fact]
        public void TheLaserSentinelSwitchesItsLaserInTurns()
        {
            WorldScene.Build();
            var sentinel = Thing("LaserSentinel", new Vector3(0f, 6f, 0f));
            var laser = Add<Animator>(Child(sentinel, "Laser"));
            var rail = Add<MovingPlatform>(sentinel, ("CycleOption", MovingPlatform.CycleOptions.BackAndForth),
                ("PathElements", new List<MoreMountains.Tools.MMPathMovementElement> { new() { PathElementPosition = Vector3.zero },
                    new() { PathElementPosition = new Vector3(30f, 0f, 0f) } }));
            var controller = Add<LaserCentinelV2>(sentinel, ("patrolModeSpeed", 2f), ("damageModeSpeed", 6f), ("damageOnDuration", 1f),
                ("prepareTime", 0.5f), ("changeModeDuration", 2f));
            sentinel.SetActive(true);
            // Traced: after the 0.5 s prepareTime it runs at 2 with the laser off (0.6 s); after
            // changeModeDuration 2 it runs at 6 with the laser on (2.6 s); after damageOnDuration
            // 1 it is back at 2, off (3.6 s).
            EngineLoop.Run(0.6f);
            Assert.Equal((2f, false), (rail.MovementSpeed, laser.GetBool("laserOn")));
            EngineLoop.Run(2f);
            Assert.Equal((6f, true), (rail.MovementSpeed, laser.GetBool("laserOn")));
            EngineLoop.Run(1f);
            Assert.Equal((2f, false), (rail.MovementSpeed, laser.GetBool("laserOn")));
            controller.DestroyObject();
            EngineLoop.Run(4.1f);
            // Unity's == reports a destroyed component as null, so this holds once DestroyObject
            // has run its course.
            Assert.True(controller == null);
            NoErrors();
        }
    }
}
