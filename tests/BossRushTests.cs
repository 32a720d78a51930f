using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using Rewired;
using Tests.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class BossRushTests : GameTest
    {
        /// <summary>
        /// Only Slime and Queen are met in the scenes below; Phoenix has no save key, so its item
        /// shows as locked.
        /// </summary>
        readonly SingleBossConfig Slime, Queen, Phoenix;

        public BossRushTests()
        {
            // The second argument must match the boss's HUD item name and the start of its level
            // names ("SlimeBoss" + "Hard" gives "SlimeBossHard").
            Slime = BossRushScene.Boss(BossId.Slime, "SlimeBoss");
            Queen = BossRushScene.Boss(BossId.Queen, "QueenBoss");
            Phoenix = BossRushScene.Boss(BossId.Phoenix, "Phoenix");
        }

        // The altar's HUD shows each boss's and group's attempts and record from the game's slot; the mode button turns to
        // the groups, and submit starts the chosen group's run in the run's own slot, in the pre-fight room.
        [Fact]
        public void HudShowsRecordsAndSubmitStartsTheChosenRun()
        {
            // Single records are percentages and group records are bosses defeated out of the
            // group's size, so 1 of the 2-boss duo reads "1/2".
            QuestScene.Texts("BossRush.Attempts,Attempts: {0}", "BossRush.Record.Single,Record: {0}%",
                "BossRush.Record.Group,Record: {0}/{1}", "BossRush.Locked,Locked");
            // Save keys follow "BossRush.Single.<boss>.<difficulty>.*" and
            // "BossRush.Group.<group>.Heal.*"; these values are what the HUD must show below.
            var scene = KingScene.Build(new Dictionary<string, object> { ["nHearts"] = 6, ["SlimeBoss"] = 1, ["QueenBoss"] = 1,
                ["BossRush.Single.Slime.Hard.Attempts"] = 3, ["BossRush.Single.Slime.Hard.Record"] = 40,
                ["BossRush.Group.Duo.Heal.Attempts"] = 2, ["BossRush.Group.Duo.Heal.Record"] = 1 });
            var duo = BossRushScene.Group("Duo", BossDifficulty.Hard, Slime, Queen);
            // Queen is in the group but not in the singles list, so the single items are SlimeBoss
            // and Phoenix.
            BossRushScene.Manager(new[] { Slime, Phoenix }, duo);
            var hud = BossRushScene.Hud();

            // While the HUD is open the King's condition is ControlledMovement, which the next
            // assert checks after the opening time.
            hud.Open(); // as the altar's zone does
            EngineLoop.Run(0.6f);
            var slime = hud.transform.Find("Single/Items/SlimeBoss");
            Assert.Equal(CharacterStates.CharacterConditions.ControlledMovement, scene.Character.ConditionState.CurrentState);
            Assert.True(slime.GetComponent<HUDSingleBossRushItem>().Selected);
            // Holding down for 0.3 s and then releasing is one step of input; the texts read after
            // it are the Hard keys' values (3 and 40).
            RewiredInput.SetAxis("Vertical", -1f);
            EngineLoop.Run(0.3f);
            RewiredInput.SetAxis("Vertical", 0f);
            EngineLoop.Step();
            Assert.Equal(("Attempts: 3", "Record: 40%"), (Text(slime, "AttemptsText"), Text(slime, "RecordText")));
            Assert.Equal("Locked", Text(hud.transform.Find("Single/Items/Phoenix"), "Name"));

            // The mode button switches to the group items; the 1.1 s lets the switch finish before
            // the group item is read.
            RewiredInput.Press("UILegend");
            EngineLoop.Run(1.1f);
            var group = hud.transform.Find("Group/Items/Duo").GetComponent<HUDGroupBossRushItem>();
            Assert.True(group.Selected);
            // The group item reads the Heal keys, and the run it starts has canHeal set.
            Assert.Equal(("Attempts: 2", "Record: 1/2"), (Text(group, "AttemptsText"), Text(group, "RecordText")));
            RewiredInput.Press("UISubmit");
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == BossRushManager.PreFightRoom));

            // After submit the run lives in its own slot, and the run's data is loaded from there.
            Assert.Equal(BossRushESAsync.RunSlotOffset, ESAsync.CurrentSlot);
            var run = BossRush.Load("BossRush");
            Assert.Equal(("Duo", BossRushMode.Group, true, 2), (run.id, run.mode, run.canHeal, run.bossList.Count));
            // The run's loadout replaces the King's gems with this single gem.
            Assert.Equal(new[] { BossGems.CrosshairBob }, BossRushUtils.GetPlayerGems());
            Assert.Empty(EngineLoop.Errors);
        }

        // A single boss's run: the King enters the pre-fight room with the run's loadout, the heal tree's rest heals him, the
        // portal shows the boss at its difficulty and leads to its level (an attempt counted), where the fight starts with the
        // difficulty's feedbacks and no inputs until they end; the boss's defeat shows the victory, records the completion and
        // takes the King back to where the run began, in his game's slot.
        [Fact]
        public void SingleRunGoesThroughThePreFightRoomAndRecordsTheVictory()
        {
            QuestScene.Texts("BossRushResume.Victory.Up,Victory");
            KingScene.Build(new Dictionary<string, object> { ["SlimeBoss"] = 1 });
            var manager = BossRushScene.Manager(new[] { Slime });
            // InitBossRush takes the config and difficulty; it returns before the pre-fight room
            // loads, hence the RunUntil.
            manager.InitBossRush(Slime, BossDifficulty.Hard); // as the altar's submit does
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == BossRushManager.PreFightRoom));
            var objects = BossRushScene.PreFightObjects();
            var room = BossRushScene.Room(false, objects);
            Assert.Equal(180, room.Health.MaximumHealth);
            var portal = objects[1].transform;
            // At Hard, Crystal1 is lit and Crystal2 is not.
            Assert.Equal((true, false), (portal.Find("Crystal1").gameObject.activeSelf, portal.Find("Crystal2").gameObject.activeSelf));
            var block = new MaterialPropertyBlock();
            portal.Find("Picture").GetComponent<MeshRenderer>().GetPropertyBlock(block);
            // The property block must hold the config's own texture instance, not a copy.
            Assert.Same(Slime.image.texture, block.GetTexture("_BossPic"));

            // The long rest adds 120 here: 30 becomes 150, still below the 180 maximum.
            room.Health.CurrentHealth = 30;
            objects[0].GetComponent<BossRushHealingPreFight>().BossRushLongRest(); // as the heal tree's zone does
            Assert.Equal(150, room.Health.CurrentHealth);
            manager.GoToBossFight(); // as the portal does
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "SlimeBossHard"));
            // The attempt is counted on entering the level, so it reads 1 before any fight
            // outcome.
            Assert.Equal((1, BossDifficulty.Hard), (BossRushESAsync.Single.GetAttempts(BossId.Slime, BossDifficulty.Hard), GameManager.Instance.BossDifficulty));

            var fight = BossRushScene.FightObjects();
            BossRushScene.Room(true, fight);
            var maps = ReInput.players.GetPlayer(0).controllers.maps;
            Assert.NotNull(GameObject.Find("Hard played(Clone)"));
            // Every input map stays off while the difficulty's feedbacks play; only EnableInputs
            // turns them back on.
            Assert.DoesNotContain(maps.GetAllMaps(), map => map.enabled);
            fight[0].GetComponent<BossRushFightStartController>().EnableInputs(); // its feedbacks' event, at their end
            Assert.All(maps.GetAllMaps(), map => Assert.True(map.enabled));
            // The argument is the delay before the victory shows; running 5.1 s gets just past it.
            manager.BossDefeated(5f); // as the boss does when it falls
            EngineLoop.Run(5.1f);
            Assert.Equal("Victory", Text(fight[1].transform.GetChild(0), "Up"));
            // A won single run is marked completed and records 0, the share of the boss left.
            Assert.Equal((true, 0), (BossRushESAsync.Single.GetCompleted(BossId.Slime, BossDifficulty.Hard), BossRushESAsync.Single.GetRecord(BossId.Slime, BossDifficulty.Hard)));
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == KingScene.Level));
            // Leaving the run switches back to slot 0, the game's slot.
            Assert.Equal(0, ESAsync.CurrentSlot);
            Assert.False(BossRushManager.BossRushOnCourse());
            Assert.Empty(EngineLoop.Errors);
        }

        // A group's run without healing: each boss defeated brings the King back to the pre-fight room one boss further on,
        // where the heal tree is gone after the first room; the King's fall ends the run with the defeat shown, and the group's
        // attempt and record (the bosses defeated) are kept in the game's slot.
        [Fact]
        public void GroupRunAdvancesWithEachBossAndEndsWhenTheKingFalls()
        {
            QuestScene.Texts("BossRushResume.Defeat.Up,Defeat");
            KingScene.Build(new Dictionary<string, object> { ["SlimeBoss"] = 1, ["QueenBoss"] = 1 });
            var duo = BossRushScene.Group("Duo", BossDifficulty.Normal, Slime, Queen);
            var manager = BossRushScene.Manager(new[] { Slime, Queen }, duo);
            // This run is started without healing.
            manager.InitBossRush(duo, false);
            string[] progress = new string[2];
            bool[] tree = new bool[2];
            for (int i = 0; i < 2; i++)
            {
                Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == BossRushManager.PreFightRoom));
                var objects = BossRushScene.PreFightObjects();
                BossRushScene.Room(false, objects);
                // The counter shows the bosses already defeated out of the group's size: "0/2" in
                // the first room and "1/2" in the second.
                progress[i] = Text(objects[2].transform.GetChild(0), "Count");
                // The heal tree's collider is on only in the first room.
                tree[i] = objects[0].GetComponent<BoxCollider2D>().enabled;
                manager.GoToBossFight();
                Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == new[] { "SlimeBossNormal", "QueenBossNormal" }[i]));
                var fight = BossRushScene.FightObjects();
                BossRushScene.Room(true, fight);
                // Both calls take a delay; the King's defeat on the second boss ends the run
                // instead of leading to a third room.
                if (i == 0) manager.BossDefeated(5f);
                else manager.KingDefeated(30f); // as the boss does when the King falls
            }
            Assert.Equal(new[] { "0/2", "1/2" }, progress);
            Assert.Equal(new[] { true, false }, tree);
            Assert.Equal("Defeat", Text(Object.FindObjectOfType<HUDBossRushResume>().transform, "Up"));
            // One attempt and a record of 1, the boss defeated before the fall; the run is not
            // completed.
            Assert.Equal((1, 1, false), (BossRushESAsync.Group.GetAttempts("Duo", true), BossRushESAsync.Group.GetRecord("Duo", true),
                BossRushESAsync.Group.GetCompleted("Duo", true)));
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == KingScene.Level));
            Assert.Equal(0, ESAsync.CurrentSlot);
            Assert.Empty(EngineLoop.Errors);
        }

        // The pause menu's leave item gives up a run in a fight (the group's record keeps the bosses defeated) or in the
        // pre-fight room; either way the King is back where the run began, in his game's slot, with the inputs on again.
        [Fact]
        public void PauseMenuLeavesARunFromAFightOrThePreFightRoom()
        {
            KingScene.Build(new Dictionary<string, object> { ["SlimeBoss"] = 1, ["QueenBoss"] = 1 });
            var duo = BossRushScene.Group("Duo", BossDifficulty.Easy, Slime, Queen);
            var manager = BossRushScene.Manager(new[] { Slime, Queen }, duo);
            manager.InitBossRush(duo, true);
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == BossRushManager.PreFightRoom));
            manager.GoToBossFight();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "SlimeBossEasy"));
            manager.BossDefeated(5f);
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == BossRushManager.PreFightRoom));
            manager.GoToBossFight();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "QueenBossEasy"));
            // Leaving from the Queen's fight keeps the Slime victory, so the group record reads 1.
            PauseMenu().ResetOrLeaveBossRush();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == KingScene.Level));
            Assert.Equal((0, 1), (ESAsync.CurrentSlot, BossRushESAsync.Group.GetRecord("Duo", false)));

            manager.InitBossRush(Slime, BossDifficulty.Easy);
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == BossRushManager.PreFightRoom));
            PauseMenu().ResetOrLeaveBossRush();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == KingScene.Level));
            // One more frame passes after the load before the slot, run and input state are
            // checked.
            EngineLoop.Step();
            Assert.Equal(0, ESAsync.CurrentSlot);
            Assert.False(BossRushManager.BossRushOnCourse());
            Assert.All(ReInput.players.GetPlayer(0).controllers.maps.GetAllMaps(), map => Assert.True(map.enabled));
            Assert.Empty(EngineLoop.Errors);
        }

        // Behind the DLC check, the Boss Rush quest goes on when every boss is completed below Mythic (met in the game), then
        // when every boss's Mythic run is completed. (QuestTests covers the DLC quest's start behind the same check.)
        [Fact]
        public void BossRushQuestAdvancesWithTheCompletedBossesOnlyWhenTheDlcIsOwned()
        {
            // The quest is at stage 5 with both bosses met and only Slime's Mythic run completed.
            QuestScene.Managers(Difficulty.Normal, "Quest.Quest40", 5, "SlimeBoss", 1, "QueenBoss", 1,
                "BossRush.Single.Slime.Mythic.Completed", true);
            new _0___Telvitor.Scripts.Controller.ExternalContent.ExternalContentController().Initialize();
            var quests = MoreMountains.Tools.PersistentSingleton<QuestManager>.Instance;
            // Each call builds a fresh check and returns the quest stage it leaves.
            int Check()
            {
                var check = new GameObject("Completion");
                // The object is made inactive first, so the component's Awake and OnEnable wait
                // until its private list is set; activating it afterwards runs the check.
                check.SetActive(false);
                KingScene.Add<BossRushCompletionCheck>(check, ("singleBossConfigs", new List<SingleBossConfig> { Slime, Queen }));
                check.SetActive(true);
                return quests.GetQuestStage(QuestManager.QuestId.Quest40);
            }
            // Without DLC ownership the check changes nothing.
            Assert.Equal(5, Check());
            Steamworks.SteamStandIn.SetOwned(0, true);
            Assert.Equal(6, Check());
            // The test sets stage 7 itself; with Queen's Mythic run not yet completed, the check
            // leaves it there.
            quests.SetQuestStage(QuestManager.QuestId.Quest40, 7);
            Assert.Equal(7, Check());
            ESAsync.Save("BossRush.Single.Queen.Mythic.Completed", true);
            Assert.Equal(8, Check());
            // The advanced stage is also written to the save.
            Assert.Equal(8, ESAsync.Load("Quest.Quest40", 0));
            Assert.Empty(EngineLoop.Errors);
        }

        // The pause menu of a level, its reset item hidden (its leave item's button calls ResetOrLeaveBossRush).
        static MenuPauseController PauseMenu()
        {
            var menu = new GameObject("PauseMenu").AddComponent<MenuPauseController>();
            // The reset item is made as the menu's only child, so child 0 below is that item.
            KingScene.Set(menu, "resetBossRushItem", KingScene.Child(menu.gameObject, "ResetBossRush"));
            menu.transform.GetChild(0).gameObject.SetActive(false);
            return menu;
        }

        /// <summary>
        /// Reads the TextMeshPro text of the named child; it throws if the child or the component
        /// is absent.
        /// </summary>
        static string Text(Component item, string name) => item.transform.Find(name).GetComponent<TMPro.TextMeshProUGUI>().text;
    }
}
