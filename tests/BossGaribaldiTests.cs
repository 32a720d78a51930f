using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class BossGaribaldiTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public BossGaribaldiTests(ITestOutputHelper o) { _out = o; }

        void NoErrors() => AssertNoErrors(_out);

        // Started by his flowchart's call, Garibaldi in the crypt strikes from above, from the sides and with his spears;
        // under three quarters of his health he enrages; under half he vanishes, sets the quest on, runs his door's flowchart
        // and lets the King die again without reloading the level.
        [Fact]
        public void HeroRestGaribaldiFightsEnragesAndYields()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["nHearts"] = 4, ["difficulty"] = Difficulty.Normal });
            var s = BossGaribaldiScene.HeroRest();
            EngineLoop.Step();
            Assert.Equal(1000, s.Health.CurrentHealth);
            // Before the fight, death reloads the level and the dark portal is closed; his yield
            // reverses both.
            Assert.True(k.LevelManager.ReloadLevelOnPlayerDeath && !k.LevelManager.DarkPortalAllowed);
            Assert.Equal(120, ESAsync.Load("currentHealth", 0));

            s.Boss.GetComponent<HeroRestBossController>().StartFight();
            var seen = new HashSet<int>();
            bool Seen(params int[] states)
            {
                seen.Add(s.Animator.GetInteger("status"));
                // 100 is added whenever any spear has status 1, so a raised spear counts alongside
                // his own statuses.
                if (s.Spears.Any(a => a.GetInteger("status") == 1)) seen.Add(100);
                return states.All(seen.Contains);
            }
            // Either status 2 or 9 is enough, since either strike may come first.
            Assert.True(EngineLoop.RunUntil(() => Seen(1, 10, 100) && (seen.Contains(2) || seen.Contains(9)), 90f), string.Join(",", seen));

            // 300 of 1000 leaves 700, under three quarters, which sets ParticleMode 2.
            BossArena.Hit(s.Health, 300);
            Assert.True(EngineLoop.RunUntil(() => s.Animator.GetInteger("ParticleMode") == 2, 30f));
            // A further 300 leaves 400, under half, which makes him vanish and run his door's
            // block.
            BossArena.Hit(s.Health, 300);
            Assert.True(EngineLoop.RunUntil(() => s.BlockRun, 30f));
            Assert.Equal(4, MoreMountains.Tools.PersistentSingleton<QuestManager>.Instance.GetQuestStage(QuestManager.QuestId.Quest1));
            Assert.Equal(6, s.Animator.GetInteger("introStatus"));
            Assert.False(k.LevelManager.ReloadLevelOnPlayerDeath);
            Assert.True(k.LevelManager.DarkPortalAllowed);
            NoErrors();
        }

        // In the Pit of the Damned his start shuts the door behind the King; he strikes from the sides and above, raises
        // his spears and calls minions through portals; enraged under three quarters, at half health he vanishes, his minions
        // die, his flowchart speaks, the door opens and his death is saved with the quest, and the way down lowered.
        [Fact]
        public void PitOfTheDamnedGaribaldiCallsMinionsAndDies()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["nHearts"] = 4, ["difficulty"] = Difficulty.Normal });
            var s = BossGaribaldiScene.PitOfTheDamned();
            EngineLoop.Step();
            s.Boss.GetComponent<PitOfTheDamnedGaribaldiController>().StartFight();
            // Starting the fight takes movement from the King while the door shuts.
            Assert.Equal(CharacterStates.CharacterConditions.ControlledMovement, k.Character.ConditionState.CurrentState);
            var seen = new HashSet<string>();
            bool Seen(params string[] names)
            {
                seen.Add("status" + s.Animator.GetInteger("status"));
                if (s.Spears.Any(a => a.GetInteger("status") == 1)) seen.Add("spears");
                foreach (var n in new[] { "MinionPortal(Clone)", "Minion(Clone)" })
                    if (GameObject.Find(n) != null) seen.Add(n);
                return names.All(seen.Contains);
            }
            Assert.True(EngineLoop.RunUntil(() => Seen("status9", "status2", "status1", "spears", "MinionPortal(Clone)", "Minion(Clone)"), 120f),
                string.Join(",", seen));
            Assert.True(s.Boss.GetComponent<Animator>().GetInteger("introDeathStatus") == 2);

            BossArena.Hit(s.Health, 300);
            Assert.True(EngineLoop.RunUntil(() => s.Animator.GetInteger("ParticleMode") == 4, 30f));
            BossArena.Hit(s.Health, 300);
            Assert.True(EngineLoop.RunUntil(() => s.BlockRun, 30f));
            // His minions must already be gone once his block has run.
            Assert.Null(GameObject.Find("Minion(Clone)"));
            Assert.True(EngineLoop.RunUntil(() => ESAsync.Load("GaribaldiV2Dead", false), 30f));
            Assert.Equal(3, MoreMountains.Tools.PersistentSingleton<QuestManager>.Instance.GetQuestStage(QuestManager.QuestId.Quest38));
            Assert.True(GameObject.Find("DoorToLower") != null);
            Assert.False(k.LevelManager.ReloadLevelOnPlayerDeath);
            NoErrors();
        }

        // The last Garibaldi enters, talks and fights: walls, two hands, sword, charges, safe-zone and side spears, tired
        // between combos; his death sets the King before him, saves his death and the maps, sets the quest, and after
        // Ultima's scenes takes the King to the next level.
        [Fact]
        public void LastGaribaldiFightsItsStatesAndDies()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["difficulty"] = Difficulty.Normal });
            BossArena.Story(k);
            var s = BossGaribaldiScene.Last("FinalCredits");
            EngineLoop.Step();
            s.Boss.GetComponent<LastGaribaldiEnemyController>().StartEnter();
            var states = new[] { "WallAttack", "TwoHandsAttack", "SwordAttack1", "ChargeAttack", "Cast_front", "Cast_side", "Tired" };
            bool spears = false;
            // Spears are sampled on every call because they lower again, while the attack flags
            // stay set.
            bool Seen() { spears |= s.Spears.Any(a => a.GetInteger("status") == 1); return spears && states.All(s.Animator.GetBool); }
            Assert.True(EngineLoop.RunUntil(Seen, 120f), string.Join(",", states.Where(a => !s.Animator.GetBool(a))) + spears);
            Assert.Equal(1000, s.Health.MaximumHealth);
            Assert.True(k.LevelManager.ReloadLevelOnPlayerDeath);

            // 1000 damage matches his maximum health, so one hit kills him.
            BossArena.Hit(s.Health, 1000);
            EngineLoop.Step();
            // One step after the kill, the King must already be placed before him.
            Assert.Equal(new Vector3(-10f, 1f, 0f), k.King.transform.position);
            Assert.True(EngineLoop.RunUntil(() => ESAsync.Load("FinalGaribaldiDead", false), 5f));
            Assert.True(ESAsync.Load("POTDAreaMap", false) && ESAsync.Load("POTDSecretsMap", false));
            Assert.Equal(9, MoreMountains.Tools.PersistentSingleton<QuestManager>.Instance.GetQuestStage(QuestManager.QuestId.Quest38));
            // The name passed to Last is the scene expected to be loaded at the end.
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "FinalCredits", 60f));
            NoErrors();
        }

        // On Hard the last Garibaldi fights as on Normal.
        [Fact]
        public void OnHardTheLastGaribaldiFights()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["difficulty"] = Difficulty.Hard });
            BossArena.Story(k);
            var s = BossGaribaldiScene.Last("FinalCredits");
            EngineLoop.Step();
            s.Boss.GetComponent<LastGaribaldiEnemyController>().StartEnter();
            // Either opening attack is enough to show the fight running on Hard.
            Assert.True(EngineLoop.RunUntil(() => s.Animator.GetBool("WallAttack") || s.Animator.GetBool("TwoHandsAttack"), 60f));
            NoErrors();
        }

        // In a boss rush the King's fall reports the share of Garibaldi's shown health bar (half of his real one) left.
        [Fact]
        public void HeroRestGaribaldiReportsTheKingsDefeatToTheBossRush()
        {
            var k = KingScene.Build(new Dictionary<string, object> { ["difficulty"] = Difficulty.Normal });
            BossArena.BossRush(k, BossId.Garibaldi, BossDifficulty.Normal);
            var s = BossGaribaldiScene.HeroRest();
            EngineLoop.Step();
            // In a boss rush the room starts at status -1.
            Assert.Equal(-1, s.Room.GetInteger("status"));
            BossArena.Hit(s.Health, 250);
            k.Health.Kill();
            EngineLoop.Step();
            // 250 damage is expected to be reported as 50 left.
            Assert.Equal(50, BossRushESAsync.Single.GetRecord(BossId.Garibaldi, BossDifficulty.Normal));
            NoErrors();
        }
    }
}
