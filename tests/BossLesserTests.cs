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
    public class BossLesserTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public BossLesserTests(ITestOutputHelper o) { _out = o; }

        // The Spatial Titan Cow's brain aims and fires a missile at the King, sweeps its laser, sends its electro shocks and
        // turns around; only its weak point's hits hurt its body, and a hit during a shock hurts the King too; it dies from them.
        [Fact]
        public void SpatialTitanCowAttacksAndDiesFromItsWeakPoint()
        {
            var k = King();
            var (body, weak, shock) = BossLesserScene.TitanCow();
            bool missile = false, laser = false;
            // A missile counts only once it targets the King. On frames without one, the
            // null-conditional makes the comparison false.
            bool Watch(bool done)
            {
                missile |= GameObject.Find("TitanMissile(Clone)")?.GetComponent<MissileController>().Target == k.King.transform;
                laser |= body.transform.Find("Laser").gameObject.activeSelf;
                return done;
            }
            // The wait stops at the first shock, so the weak-point hit below lands during it.
            Assert.True(EngineLoop.RunUntil(() => Watch(shock.activeSelf), 5f));
            Assert.True(missile && laser);
            // A direct hit on the body leaves it at 50.
            Hit(body, 10);
            Assert.Equal(50, body.CurrentHealth);
            // The weak point's hit of 10 passes to the body, 50 to 40.
            Hit(weak, 10);
            Assert.Equal(40, body.CurrentHealth);
            // Landing during the shock, the same hit costs the King health too, leaving him at
            // 110.
            Assert.Equal(110, k.Health.CurrentHealth);
            Assert.True(EngineLoop.RunUntil(() => !body.GetComponent<Character>().IsFacingRight, 3f));
            Assert.True(HitUntil(weak, 10, () => !body.IsAlive, 10f));
            Assert.False(body.gameObject.activeSelf);
            AssertNoErrors(_out);
        }

        // The Mec Defensor shields itself while the King is in its sight: his hits land on the shield; a light arrow's hit
        // breaks it (the Mec stops and can be hurt) until it recovers and shields again; out of sight it lowers the shield.
        [Fact]
        public void MecDefensorShieldsItselfUntilBrokenAndDies()
        {
            var k = King();
            var mec = BossLesserScene.MecDefensor();
            var animator = mec.GetComponent<Animator>();
            var health = mec.GetComponent<Health>();
            var shield = mec.transform.Find("Shield");
            // Status 4 is the shielded state while the King is in sight.
            Assert.True(EngineLoop.RunUntil(() => animator.GetInteger("status") == 4, 3f));
            Assert.True(health.Invulnerable && shield.GetComponent<Animator>().GetBool("Shield"));
            Hit(mec, 10);
            Assert.Equal(30, health.CurrentHealth);
            Assert.InRange(shield.Find("ImpactPivot").eulerAngles.z, 90f, 270f);

            // This stands in for the light arrow's collision; one frame lets the break take
            // effect.
            mec.LightArrowImpact(); // the scene's call when a light arrow strikes the shield
            EngineLoop.Step();
            // Status 3 is the broken state: the Mec stops flying and can be hurt.
            Assert.Equal(3, animator.GetInteger("status"));
            Assert.Equal(0f, mec.GetComponent<CharacterFly>().FlySpeed);
            Hit(mec, 10);
            Assert.Equal(20, health.CurrentHealth);
            Assert.True(EngineLoop.RunUntil(() => animator.GetInteger("status") == 4, 3f));
            // Once it shields again, its fly speed is back to 2.
            Assert.Equal(2f, mec.GetComponent<CharacterFly>().FlySpeed);

            // At x = -20 the King is out of its sight, so it lowers the shield and returns to
            // status 0.
            k.King.transform.position = new Vector3(-20f, 1f, 0f);
            Assert.True(EngineLoop.RunUntil(() => animator.GetInteger("status") == 0, 3f));
            Assert.False(health.Invulnerable || shield.GetComponent<Animator>().GetBool("Shield"));
            Assert.True(HitUntil(mec, 10, () => !health.IsAlive, 3f));
            AssertNoErrors(_out);
        }

        // With the King in sight, the Cosmos Mini Chaos casts its element's shot at him and changes element between casts
        // (the ice shot bursts into shrapnel), while its melee kin throws itself at him; killed, each plays its death and
        // is put away for its respawn. Its light spares the King wholly inside it and kills him at its border.
        [Fact]
        public void CosmosMiniChaosCastsItsElementsAndDies()
        {
            var k = King();
            var (caster, melee) = BossLesserScene.MiniChaos();
            var elements = new HashSet<CosmosMiniChaosEnemyController.State>();
            bool Watch(bool done)
            {
                // The element of every live projectile is collected. Two or more distinct elements
                // show the caster changed element between casts.
                foreach (var p in Object.FindObjectsOfType<CosmosMiniChaosProjectileController>()) elements.Add(p.State);
                return done;
            }
            Assert.True(EngineLoop.RunUntil(() => Watch(elements.Count >= 2 && GameObject.Find("IceShrapnel(Clone)") != null), 30f));
            Assert.True(melee.GetComponent<CosmosMiniChaosMeleeProjectileController>().enabled);
            // The melee kin has moved right of x = -5 and the King has lost health, so it reached
            // him.
            Assert.True(melee.transform.position.x > -5f && k.Health.CurrentHealth < 120);
            Assert.True(HitUntil(caster, 10, () => !caster.GetComponent<Health>().IsAlive, 3f));
            Assert.True(HitUntil(melee, 10, () => !melee.GetComponent<Health>().IsAlive, 3f));
            Assert.Equal(2, melee.GetComponent<Animator>().GetInteger("status"));
            // The 1.1 s wait covers the death before both are put away.
            EngineLoop.Run(1.1f);
            Assert.False(caster.gameObject.activeSelf || melee.gameObject.activeSelf);
            var light = BossLesserScene.MiniChaosLight(k.King.transform.position);
            // Placed at the light's own position, the King stays wholly inside it for three
            // frames. It does not go off and he lives.
            EngineLoop.Step(3);
            Assert.True(!light.Activate && k.Health.IsAlive);
            // 2.8 units to the right puts him on the light's border, which kills him within half a
            // second.
            k.King.transform.position += Vector3.right * 2.8f;
            Assert.True(EngineLoop.RunUntil(() => !k.Health.IsAlive, 0.5f));
            AssertNoErrors(_out);
        }

        // The flying queens lay eggs that hatch an enemy where they land: the new queen when the King comes under it, the
        // skeleton queen from its brain, which then spits a shot at him; both die from his hits.
        [Fact]
        public void FlyingQueensLayEggsThatHatchAndDie()
        {
            var k = King();
            var (queen, skeleton) = BossLesserScene.FlyingQueens();
            // A disabled egg controller marks an egg that has landed. Two of them must each have
            // hatched one enemy.
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<EggFlyingQueenController>().Count(e => !e.enabled) >= 2, 10f));
            Assert.Equal(2, Object.FindObjectsOfType<Health>().Count(h => h.name == "EggEnemy(Clone)"));
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("QueenSpit(Clone)")?.GetComponent<MissileController>().Target == k.King.transform, 5f));
            Assert.True(HitUntil(queen, 10, () => !queen.GetComponent<Health>().IsAlive, 3f));
            Assert.True(HitUntil(skeleton.transform, 10, () => !skeleton.GetComponent<Health>().IsAlive, 3f));
            AssertNoErrors(_out);
        }

        // The undersea miniboss patrols until it sees the King, then stops and attacks in turn with its laser, its rays and
        // its bullet hell; when he leaves it takes off again; killed, it plays its death and is put away for its respawn.
        [Fact]
        public void UnderseaMiniBossAttacksWhileTheKingIsInSight()
        {
            var k = King();
            var boss = BossLesserScene.UnderseaMiniBoss();
            var animator = boss.GetComponent<Animator>();
            var seen = new HashSet<int>();
            bool laser = false;
            bool Watch(bool done)
            {
                seen.Add(animator.GetInteger("status"));
                // The laser counts only when its collider is on, not merely drawn.
                laser |= boss.transform.Find("Laser/LaserSprite").GetComponent<BoxCollider2D>().enabled;
                return done;
            }
            // Statuses 2, 3 and 4 are its three attacks. All of them, plus a live laser, must be
            // seen while the King is in sight.
            Assert.True(EngineLoop.RunUntil(() => Watch(new[] { 2, 3, 4 }.All(seen.Contains) && laser), 30f));
            Assert.Equal(0f, boss.GetComponent<CharacterHorizontalMovement>().MovementSpeed);
            k.King.transform.position = new Vector3(30f, 1f, 0f);
            // Out of sight at x = 30, it returns to status 0 and patrols at speed 2.
            Assert.True(EngineLoop.RunUntil(() => animator.GetInteger("status") == 0 && boss.GetComponent<CharacterHorizontalMovement>().MovementSpeed == 2f, 10f));
            Assert.True(HitUntil(boss, 10, () => !boss.GetComponent<Health>().IsAlive, 3f));
            // The laser's renderer must be off as well, not just the boss.
            Assert.False(boss.gameObject.activeSelf || boss.transform.Find("Laser/LaserSprite").GetComponent<SpriteRenderer>().enabled);
            AssertNoErrors(_out);
        }
    }
}
