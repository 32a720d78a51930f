using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class BossSlimeTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public BossSlimeTests(ITestOutputHelper o) { _out = o; }

        void NoErrors() => AssertNoErrors(_out);

        /// <summary>
        /// Small slimes are the live objects tagged BossSlimeEnemy; dead ones still in the scene
        /// are excluded.
        /// </summary>
        static IEnumerable<Health> SmallSlimes() => Object.FindObjectsOfType<Health>().Where(h => h.CompareTag("BossSlimeEnemy") && h.IsAlive);

        // Started by her call, the Slime Queen lands in her room and jumps, spits and rains acid, throwing out small slimes
        // when hit; at her death she splits into two halves that fight side by side and burst into small slimes; when both
        // are gone she records the boss, sets the quest, takes the King before her, kills the small slimes and runs her
        // flowchart's After block.
        [Fact]
        public void SlimeQueenFightsSplitsAndDies()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["difficulty"] = Difficulty.Normal });
            BossArena.Story(k);
            var s = BossSlimeScene.QueenRoom();
            // One frame first, so the room's objects have started before the boss is called.
            EngineLoop.Step();
            s.Queen.StartBoss();
            Assert.True(s.Queen.Health.Invulnerable && k.LevelManager.ReloadLevelOnPlayerDeath);
            var seen = new HashSet<string>();
            // Collects the animator status and the projectiles present on every call; the names
            // count as seen even if they came on earlier frames.
            bool Seen(SlimeBossController boss, params string[] names)
            {
                seen.Add("status" + boss.CharacterAnimator.GetInteger("status"));
                foreach (var n in new[] { "Spit(Clone)", "AcidDrop(Clone)" })
                    if (GameObject.Find(n) != null) seen.Add(n);
                return names.All(seen.Contains);
            }
            // The failure message lists what was seen within the 60 s.
            Assert.True(EngineLoop.RunUntil(() => Seen(s.Queen, "status3", "status2", "status1", "Spit(Clone)", "AcidDrop(Clone)"), 60f), string.Join(",", seen));
            // Her attacks alone leave her health at its full 600.
            Assert.Equal(600, s.Queen.Health.CurrentHealth);

            BossArena.Hit(s.Queen.Health, 300);
            Assert.True(EngineLoop.RunUntil(() => SmallSlimes().Any(), 1f));
            // The second 300 takes her from 600 to 0 and starts the split.
            BossArena.Hit(s.Queen.Health, 300);
            Assert.True(EngineLoop.RunUntil(() => s.Left.isActiveAndEnabled && s.Right.isActiveAndEnabled, 30f));
            Assert.Equal(4, s.Queen.CharacterAnimator.GetInteger("status"));
            seen.Clear();
            Assert.True(EngineLoop.RunUntil(() => Seen(s.Left, "status3", "status2") && !s.Left.Health.Invulnerable, 60f), string.Join(",", seen));
            Assert.Equal(600, s.Left.Health.CurrentHealth);

            BossArena.Hit(s.Left.Health, 600);
            BossArena.Hit(s.Right.Health, 600);
            // Destroyed Unity objects compare equal to null, which is what this waits for.
            Assert.True(EngineLoop.RunUntil(() => s.Left == null && s.Right == null, 30f));
            // The King is placed exactly at KingPosition, so x is compared for equality.
            Assert.True(EngineLoop.RunUntil(() => k.King.transform.position.x == s.KingPosition.position.x, 10f));
            Assert.True(BossArena.BossDefeated(1));
            Assert.Equal(10, MoreMountains.Tools.PersistentSingleton<QuestManager>.Instance.GetQuestStage(QuestManager.QuestId.Quest3));
            Assert.True(EngineLoop.RunUntil(() => !SmallSlimes().Any(), 5f));
            Assert.True(EngineLoop.RunUntil(() => s.AfterRun, 40f));
            // Level reloading on the King's death is switched off once the fight is over.
            Assert.False(k.LevelManager.ReloadLevelOnPlayerDeath);
            NoErrors();
        }

        // In the old slime room the slime goes to a corner and jumps at the King, spits and rains acid; hit to half health it
        // jumps to the middle and splits in two; each half runs to its corner and fights the same way until, hit to half
        // health, it bursts into small slimes; with no BossSlime left the room opens and the King is set at its end.
        [Fact]
        public void SlimeSplitsInTwoThenIntoSmallSlimesAndTheRoomOpens()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["difficulty"] = Difficulty.Normal });
            var s = BossSlimeScene.OldRoom(oldBoss: false);
            var animator = s.Boss.GetComponent<Animator>();
            var seen = new HashSet<string>();
            bool Seen(Animator a, params string[] names)
            {
                if (a != null) seen.Add("status" + a.GetInteger("status"));
                foreach (var n in new[] { "FallingBall(Clone)", "BallSpitLeft(Clone)", "BallSpitRight(Clone)", "JumpImpact(Clone)" })
                    if (GameObject.Find(n) != null) seen.Add(n);
                return names.All(seen.Contains);
            }
            // A spit is named by its side, so either side counts.
            Assert.True(EngineLoop.RunUntil(() => Seen(animator, "status1", "status2", "status3", "status4", "FallingBall(Clone)", "JumpImpact(Clone)")
                && seen.Any(n => n.StartsWith("BallSpit")), 90f), string.Join(",", seen));
            // The boss is at one of the corners, between 14 and 17.5 from the middle.
            Assert.InRange(Mathf.Abs(s.Boss.transform.position.x), 14f, 17.5f);

            // 100 damage is enough to take it to half health and the split.
            BossArena.Hit(s.Boss.GetComponent<Health>(), 100);
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<SplitBossSlimeController>().Length == 2, 30f));
            Assert.True(s.Boss == null);
            var halves = Object.FindObjectsOfType<SplitBossSlimeController>();
            // Both halves are invulnerable while they run to their corners.
            Assert.True(halves.All(h => h._health.Invulnerable));
            Assert.True(EngineLoop.RunUntil(() => halves.All(h => h._corgiController.State.IsGrounded && Mathf.Abs(h.transform.position.x) > 14f), 10f));
            // Signs summing to 0 means one half is on each side.
            Assert.Equal(0f, halves.Sum(h => Mathf.Sign(h.transform.position.x)));
            seen.Clear();
            // The non-short-circuit | records both animators on every frame, while only the second
            // call checks the names against the shared set.
            Assert.True(EngineLoop.RunUntil(() => Seen(halves[0].animator) | Seen(halves[1].animator, "status1", "status2", "status3", "status4"), 60f),
                string.Join(",", seen));
            Assert.True(EngineLoop.RunUntil(() => halves.All(h => !h._health.Invulnerable), 5f));
            foreach (var half in halves) BossArena.Hit(half._health, 100);
            Assert.True(EngineLoop.RunUntil(() => halves.All(h => h == null), 30f));
            // Four small slimes in all come out of the two halves.
            Assert.Equal(4, SmallSlimes().Count());
            EngineLoop.Step(2);
            Assert.Equal(1, s.Room.GetInteger("status"));
            Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(k.King.transform.position, s.KingPosition.position) < 0.2f, 2f));
            Assert.True(EngineLoop.RunUntil(() => k.Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.ControlledMovement, 2f));
            NoErrors();
        }

        // The first slime boss jumps at the King again and again; its animator's events make it rain acid and spit; when
        // the King dies the doors' controller removes it, has the doors go back when he respawns and gives him his skills.
        [Fact]
        public void FirstSlimeBossAttacksAndTheKingsDeathResetsTheDoors()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["difficulty"] = Difficulty.Normal });
            var s = BossSlimeScene.OldRoom(oldBoss: true);
            var events = s.Boss.GetComponentInChildren<BossSlimeAnimatorController>();
            EngineLoop.Run(4.5f);
            // After 4.5 s the boss stands at x = 10, checked to one decimal.
            Assert.Equal(10f, s.Boss.transform.position.x, 1);
            var body = s.Boss.GetComponent<CorgiController>();
            Assert.True(EngineLoop.RunUntil(() => !body.State.IsGrounded, 1f));
            Assert.True(EngineLoop.RunUntil(() => body.State.JustGotGrounded, 5f));
            // The jump lands it left of x = 9.
            Assert.True(s.Boss.transform.position.x < 9f);

            // The animator's events are called directly rather than waited for.
            events.acidRain();
            events.spite();
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("FallingBall(Clone)") != null && GameObject.Find("BallSpitLeft(Clone)") != null, 2f));
            EngineLoop.Run(0.5f);
            // After 0.5 s the left spit is more than 2.5 units left of the boss.
            Assert.True(GameObject.Find("BallSpitLeft(Clone)").transform.position.x < s.Boss.transform.position.x - 2.5f);
            events.stopAllInvoke();

            // The skills are disabled before the death, so the enabled check below shows that the
            // doors' controller turned them back on.
            k.Skills.DisableController();
            k.Health.Kill();
            EngineLoop.Step(2);
            Assert.True(s.Boss == null);
            Assert.True(s.LeftDoor.ResetPositionWhenPlayerRespawns && s.RightDoor.ResetPositionWhenPlayerRespawns);
            Assert.True(k.Skills.enabled && k.Character.enabled);
            NoErrors();
        }

        // In a Mythic boss rush the queen has the rush's health and doubles the damage; the King's fall reports the share
        // of her health left.
        [Fact]
        public void SlimeQueenReportsTheKingsDefeatToTheBossRush()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["difficulty"] = Difficulty.Normal });
            BossArena.BossRush(k, BossId.Slime, BossDifficulty.Mythic);
            var s = BossSlimeScene.QueenRoom();
            EngineLoop.Step();
            s.Queen.StartBoss();
            Assert.True(EngineLoop.RunUntil(() => !s.Queen.Health.Invulnerable, 15f));
            // Mythic in a boss rush sets the enemy damage multiplier to 2.
            Assert.Equal(2, k.Game.enemyDamageMultiplier);
            BossArena.Hit(s.Queen.Health, 500);
            k.Health.Kill();
            EngineLoop.Step();
            // After 500 damage, the King's fall records 75, the percent of her health left.
            Assert.Equal(75, BossRushESAsync.Single.GetRecord(BossId.Slime, BossDifficulty.Mythic));
            NoErrors();
        }
    }
}
