using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static Tests.Scenes.BossArenaScene;

namespace Tests
{
    public class BossAlexanderTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public BossAlexanderTests(ITestOutputHelper o) { _out = o; }

        // The King steps into the StartFight trigger and Alexander comes 8 s later: he spawns, idles, raises platforms and
        // punches where the King stands (out of reach while he punches); two hits bring him down, where he throws grenades
        // that burst on the floor, mines that arm there and blow up, and fires his laser, then stands up again; his death
        // ends his states.
        [Fact]
        public void AlexanderFightsHisPhasesToHisDeath()
        {
            var k = King();
            BossAlexanderScene.Build();
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<AlexanderController>() != null, 9f));
            var alex = Object.FindObjectOfType<AlexanderController>();
            var animator = alex.GetComponent<Animator>();
            var health = alex.GetComponent<Health>();
            var seen = new HashSet<int>();
            bool grenade = false, mine = false;
            // Every polling call records the animator status and whether any grenade has landed or
            // any mine has armed, so phases that pass between checks are still caught.
            bool Watch(bool done)
            {
                seen.Add(animator.GetInteger("status"));
                grenade |= Object.FindObjectsOfType<AlexanderGrenadeController>().Any(g => g.GetComponent<CorgiController>().State.IsGrounded);
                mine |= Object.FindObjectsOfType<AlexanderMineController>().Any(m => m.GetComponent<Animator>().GetInteger("status") == 1);
                return done;
            }
            // Status 14 with a live punch is the moment he is out of reach.
            Assert.True(EngineLoop.RunUntil(() => Watch(animator.GetInteger("status") == 14 && GameObject.Find("AlexanderPunch(Clone)") != null), 10f));
            Hit(alex, 10);
            // A hit during the punch must be ignored, so his health is still full when the next
            // phase begins.
            Assert.True(health.Invulnerable);
            // Two hits of 10 take him from 100 to 80.
            Assert.True(HitUntil(alex, 10, () => Watch(health.CurrentHealth == 80), 10f));
            Assert.True(EngineLoop.RunUntil(() => Watch(seen.Contains(10) && grenade && mine), 40f));
            // Every one of these statuses must have appeared at least once during the fight.
            Assert.True(new[] { 0, 1, 2, 3, 4, 6, 7, 9, 12, 13 }.All(seen.Contains));
            Assert.True(HitUntil(alex, 100, () => !health.IsAlive, 10f));
            EngineLoop.Run(5f);
            Assert.False(alex.gameObject.activeSelf);
            // His death must also clear any mines left on the floor.
            Assert.Empty(Object.FindObjectsOfType<AlexanderMineController>());
            AssertNoErrors(_out);
        }
    }
}
