using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using Tests.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;
using static Tests.Scenes.BossArenaScene;

namespace Tests
{
    public class BossQueenTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public BossQueenTests(ITestOutputHelper o) { _out = o; }

        /// <summary>
        /// With four hearts the King starts the Queen fight at 120.
        /// </summary>
        static Dictionary<string, object> Save => new Dictionary<string, object> { ["difficulty"] = Difficulty.Normal, ["nHearts"] = 4 };

        // The Queen General holds the King through her spawn and her flowchart's first dialogue, then teleports through her
        // six attacks (the King's hits cancel her genkidama); beaten, she casts her hard bullet hell, hands over to the
        // flowchart, and on its call dies: the boss saved as defeated and the camera given back to the hall.
        [Fact]
        public void QueenGeneralFightsHerStatesToHerDefeat()
        {
            var k = King(Save);
            var qg = BossQueenScene.QueenGeneral();
            var animator = qg.GetComponent<Animator>();
            var health = qg.GetComponent<Health>();
            var seen = new HashSet<int>();
            bool Watch(bool done) { seen.Add(animator.GetInteger("status")); return done; }

            // Status -1 is the spawn; the wait ends when she reaches 0 after it.
            Assert.True(EngineLoop.RunUntil(() => Watch(seen.Contains(-1) && animator.GetInteger("status") == 0), 12f));
            Assert.True(ESAsync.Load("QueenGeneralDialogueDone", false));
            // The King is still held in controlled movement after the first dialogue.
            Assert.Equal(CharacterStates.CharacterConditions.ControlledMovement, k.Character.ConditionState.CurrentState);
            Assert.True(EngineLoop.RunUntil(() => Watch(animator.GetInteger("status") == 7), 40f));
            // Status 7 is the genkidama. Two hits, 1.2 s and 1.8 s into it, cancel it into status
            // 8.
            EngineLoop.Run(1.2f);
            Hit(qg, 10);
            EngineLoop.Run(0.6f);
            Hit(qg, 10);
            Assert.True(EngineLoop.RunUntil(() => Watch(animator.GetInteger("status") == 8), 2f));
            Assert.True(EngineLoop.RunUntil(() => Watch(new[] { 1, 2, 3, 4, 5, 6, 9 }.All(seen.Contains)), 60f));
            // The two hits of 10 are her only damage: 100 less 20 leaves 80, so one hit of 80 ends
            // her.
            Assert.Equal(80, health.CurrentHealth);
            Assert.True(HitUntil(qg, 80, () => !health.IsAlive, 2f));
            // Status 15 follows the hard bullet hell and the hand-over, statuses 12 to 14.
            Assert.True(EngineLoop.RunUntil(() => Watch(animator.GetInteger("status") == 15), 40f));
            Assert.True(new[] { 12, 13, 14 }.All(seen.Contains));
            Assert.True(BossArena.BossDefeated(13) && ESAsync.Load("LightGeneralBossDefeated", false));
            // The 8 s wait lets the camera return to the hall, with the boss boundaries off.
            EngineLoop.Run(8f);
            Assert.False(qg.transform.parent.Find("BossBoundaries").gameObject.activeSelf);
            AssertNoErrors(_out);
        }

        // Mythic, in her boss rush level (no dialogue there): her copies come as fake generals that cast (and throw their guided shots) and explode, or
        // burst into shots when the King kills them first; beaten, she reports her defeat to the run, which ends completed.
        [Fact]
        public void QueenGeneralMythicCopiesAndReportsToTheBossRush()
        {
            // The run is registered before the boss rush level loads, so the room picks it up.
            BossArena.BossRush(KingScene.Build(Save), BossId.Queen, BossDifficulty.Mythic);
            SceneManager.LoadScene("BossRushQueenGeneral");
            EngineLoop.Step();
            var k = BossRushScene.Room(true);
            var qg = BossQueenScene.QueenGeneral();
            var health = qg.GetComponent<Health>();
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<FakeGeneralBossController>().Length == 2, 90f));
            // Mythic difficulty doubles enemy damage.
            Assert.Equal(2, GameManager.Instance.enemyDamageMultiplier);
            var fakes = Object.FindObjectsOfType<FakeGeneralBossController>();
            // The test calls the casting animation's event itself.
            fakes[0].GetComponent<QueenGeneralMythicController>().ThrowGuidedProjectile(); // its casting animation's event
            // fakes[1] is killed first so it bursts into shots, while fakes[0] explodes on its
            // own.
            Assert.True(HitUntil(fakes[1], 10, () => fakes[1].GetComponent<Health>().CurrentHealth == 0, 1f));
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("FakeGeneralShot(Clone)") != null, 1.5f));
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("FakeGeneralExplosion(Clone)") != null, 2f));
            EngineLoop.Run(1f);
            // Both fakes are gone one second after the explosion.
            Assert.Empty(Object.FindObjectsOfType<FakeGeneralBossController>());
            var guided = GameObject.Find("GeneralGuidedShot(Clone)").GetComponent<BouncingMissileController>();
            Assert.True(guided.Speed > 0f && guided.Target == k.King.transform);

            Assert.True(HitUntil(qg, 100, () => !health.IsAlive, 2f));
            Assert.True(EngineLoop.RunUntil(() => BossRushESAsync.Single.GetCompleted(BossId.Queen, BossDifficulty.Mythic), 40f));
            // The boss rush run leaves the story saves untouched: no boss bit, no dialogue key.
            Assert.False(BossArena.BossDefeated(13) || ESAsync.KeyExists("QueenGeneralDialogueDone"));
            AssertNoErrors(_out);
        }

        // In a boss rush the King's fall reports to the run the share of the Queen General's health left.
        [Fact]
        public void QueenGeneralReportsTheKingsDefeatToTheBossRush()
        {
            var k = KingScene.Build(Save);
            BossArena.BossRush(k, BossId.Queen, BossDifficulty.Normal);
            var qg = BossQueenScene.QueenGeneral();
            EngineLoop.Run(1f);
            // 25 of her 100 health taken leaves a record of 75.
            BossArena.Hit(qg.GetComponent<Health>(), 25);
            k.Health.Kill();
            Assert.Equal(75, BossRushESAsync.Single.GetRecord(BossId.Queen, BossDifficulty.Normal));
            AssertNoErrors(_out);
        }

        // The Queen's first meeting runs her two intro blocks and powers the King up; her first phase slashes (with saws),
        // floods the room with deadly light (the King safe in a hole) and throws satellites; beaten, she takes the King up to
        // her platforms, where she opens sword portals around him, rushes (leaving shots and light rings) and strikes in melee
        // with rings whose border hurts him; beaten again, she breaks the platform under him and he falls back down; the
        // third time she dies: the throne saved as the King's, and after the video her death flowchart runs.
        [Fact]
        public void QueenFightsHerThreePhasesToHerDefeat()
        {
            var k = King(Save);
            var q = BossQueenScene.QueenRoom(k);
            var seen = new HashSet<int>();
            bool sword = false, saw = false, shot = false;
            bool Watch(bool done)
            {
                seen.Add(q.Animator.GetInteger("status"));
                saw |= GameObject.Find("QueenSaw(Clone)") != null;
                shot |= GameObject.Find("QueenOnrushShot(Clone)") != null;
                sword |= Object.FindObjectsOfType<QueenBossSwordPortal>().Any(p => p.BoxCollider2D.enabled && p.BoxCollider2D.size.x > 1f);
                // The test does here what the platform's breaking clip does once the platform tips
                // left.
                if (q.Platforms.GetBool("PlatSideLeft")) q.KingPlatform.SetActive(false); // what the platform's breaking clip does
                return done;
            }
            Assert.True(EngineLoop.RunUntil(() => Watch(ESAsync.KeyExists("FirstStartQueenDone")), 30f));
            Assert.True(new[] { -2, -1 }.All(seen.Contains));
            Assert.True(EngineLoop.RunUntil(() => Watch(new[] { 1, 2, 3, 4 }.All(seen.Contains)), 60f));
            // The King is still at full health, having sat out the light flood in the hole.
            Assert.Equal(120, k.Health.CurrentHealth);
            // Her invulnerability marks the end of a phase.
            Assert.True(HitUntil(q.Health, 100, () => q.Health.Invulnerable, 2f));
            // Above y = 15 the King is on her platforms, and the next phase starts once she can be
            // hurt again.
            Assert.True(EngineLoop.RunUntil(() => Watch(k.King.transform.position.y > 15f && !q.Health.Invulnerable), 40f));
            // The wait also requires the King to be hurtable, so the border's damage shows.
            Assert.True(EngineLoop.RunUntil(() => Watch(GameObject.Find("QueenLightRing(Clone)") != null && !k.Health.Invulnerable), 60f));
            // 2.8 units to the right puts him on the ring's border.
            k.King.transform.position = GameObject.Find("QueenLightRing(Clone)").transform.position + Vector3.right * 2.8f;
            Assert.True(EngineLoop.RunUntil(() => Watch(k.Health.CurrentHealth < 120), 0.5f));
            Assert.True(EngineLoop.RunUntil(() => Watch(new[] { 5, 6 }.All(seen.Contains) && sword && shot), 60f));
            Assert.True(HitUntil(q.Health, 100, () => q.Health.Invulnerable, 2f));
            // Below y = 2 he has fallen back down.
            Assert.True(EngineLoop.RunUntil(() => Watch(k.King.transform.position.y < 2f && !q.Health.Invulnerable), 60f));
            Assert.True(HitUntil(q.Health, 100, () => !q.Health.IsAlive, 2f));
            Assert.True(EngineLoop.RunUntil(() => Watch(q.AfterCombat), 20f));
            // The saw is checked only here, since Watch kept collecting it through every phase.
            Assert.True(saw && ESAsync.Load("QueenBossDeath", false) && ESAsync.Load("Throne.Throne18.PalaceThrone", false));
            AssertNoErrors(_out);
        }

        // In a boss rush the King's fall reports to the run the share of the Queen's health left.
        [Fact]
        public void QueenReportsTheKingsDefeatToTheBossRush()
        {
            var k = KingScene.Build(Save);
            BossArena.BossRush(k, BossId.Queen, BossDifficulty.Normal);
            var q = BossQueenScene.QueenRoom(k);
            EngineLoop.Step();
            // A hit of 25 reports 75, so the Queen's health here is 100.
            BossArena.Hit(q.Health, 25);
            k.Health.Kill();
            Assert.Equal(75, BossRushESAsync.Single.GetRecord(BossId.Queen, BossDifficulty.Normal));
            AssertNoErrors(_out);
        }
    }
}
