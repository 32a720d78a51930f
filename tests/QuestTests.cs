/*
 * Quest behaviour is checked by running the game through EngineLoop. Each test first seeds
 * localized texts, managers and save keys through the QuestScene helpers. It then drives one entry
 * point: a Fungus flowchart, the quest log under stick input, a DLC check, or a feedback. Results
 * are read from the saved "Quest.<id>" keys, the pop-up's or log's TextMeshPro text, and the
 * QuestManager singleton. Every test ends by asserting that the loop logged no errors.
 */
using System.Collections.Generic;
using Fungus;
using MoreMountains.Feedbacks;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using Tests.Scenes;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class QuestTests : GameTest
    {
        // A flowchart's quest commands set a stage (saved, and stored in its variable), read it back and pop up the quest.
        [Fact]
        public void FungusQuestCommandsSetReadAndAnnounceAStage()
        {
            // Each string pairs a localization key with its text, split at the comma. The pop-up
            // builds its line from the quest's title and "Quest.New".
            QuestScene.Texts("Quest.Quest1.title,The Graveyard's Master", "Quest.New,New");
            QuestScene.Managers();
            var popup = QuestScene.QuestPopup();
            var flowchart = new GameObject("Flowchart").AddComponent<Flowchart>();
            var stage = flowchart.gameObject.AddComponent<IntegerVariable>();
            var read = flowchart.gameObject.AddComponent<IntegerVariable>();
            var set = flowchart.gameObject.AddComponent<SetQuestStage>();
            // The commands' serialized fields are set by name, as the inspector would set them.
            KingScene.Set(set, "questId", QuestManager.QuestId.Quest1);
            KingScene.Set(set, "stage", 1);
            KingScene.Set(set, "updateVariable", stage);
            var get = flowchart.gameObject.AddComponent<GetQuestStage>();
            KingScene.Set(get, "questId", QuestManager.QuestId.Quest1);
            KingScene.Set(get, "storeVariable", read);
            var launch = flowchart.gameObject.AddComponent<LaunchQuestPopUp>();
            KingScene.Set(launch, "questId", QuestManager.QuestId.Quest1);
            var block = flowchart.gameObject.AddComponent<Block>();
            block.BlockName = "Talk";
            // Order matters: GetQuestStage runs after SetQuestStage, so it reads back stage 1.
            // Reversed, it would store the stage from before the set.
            block.CommandList.AddRange(new Command[] { set, get, launch });

            flowchart.ExecuteBlock("Talk");
            var text = popup.GetComponentInChildren<TextMeshProUGUI>(true);
            // RunUntil steps frames until the pop-up text ends with the quoted "New". It returns
            // false if that never happens in time.
            Assert.True(EngineLoop.RunUntil(() => text.text.EndsWith("New\"")));

            Assert.Equal(1, ESAsync.Load("Quest.Quest1", 0));
            // Besides the stage, SetQuestStage saves a per-quest "Updated" flag.
            Assert.True(ESAsync.Load("Quest.Quest1.Updated", false));
            Assert.Equal(1, stage.Value);
            Assert.Equal(1, read.Value);
            // The localized title comes first, then the quoted status in its colour tag.
            Assert.Equal("<color=\"white\">The Graveyard's Master - <color=#934EFF>\"New\"", text.text);
            // A bit over three seconds is needed for the pop-up to clear its text.
            EngineLoop.Run(3.1f);
            Assert.Equal("", text.text);
            Assert.Empty(EngineLoop.Errors);
        }

        // The quest log lists the saved game's started quests first, shows the selected one's stages, and the stick moves
        // the selection down.
        [Fact]
        public void QuestLogListsStartedQuestsAndDescribesTheSelectedOne()
        {
            // The titles are chosen so that alphabetical order (A, B, C) differs from id order
            // (Quest1, Quest2, Quest28). This shows the log sorts started quests by title.
            QuestScene.Texts("Quest.Quest1.title,B graveyard", "Quest.Quest2.title,A crypt", "Quest.Quest28.title,C light",
                "Quest.Quest1.stage_1.description,Find the key", "Quest.Quest1.stage_2.description,Open the gate");
            // After the difficulty come save key/value pairs: Quest1 at stage 2, Quest2 at stage
            // 1, Quest28 at stage 3.
            QuestScene.Managers(Difficulty.Normal, "Quest.Quest1", 2, "Quest.Quest2", 1, "Quest.Quest28", 3);
            var log = QuestScene.QuestLog();
            EngineLoop.Step(2);

            var items = log.GetComponentsInChildren<QuestItem>(true);
            // The log holds 40 items whatever the save. Past the three started quests, item 3's
            // first child is inactive.
            Assert.Equal(40, items.Length);
            Assert.Equal(new[] { "A crypt", "B graveyard", "C light" }, new[] { items[0].name, items[1].name, items[2].name });
            Assert.False(items[3].transform.GetChild(0).gameObject.activeSelf);
            Assert.True(items[0].Selected);

            // The axis is held down for a single frame and then released. The 20 steps let the
            // selection settle on the next item.
            Rewired.RewiredInput.SetAxis("UIVertical", -1f);
            EngineLoop.Step();
            Rewired.RewiredInput.SetAxis("UIVertical", 0f);
            EngineLoop.Step(20);
            Assert.True(items[1].Selected);
            // Item 1 is "B graveyard", Quest1 at stage 2. Its description shows the current stage
            // ("Open the gate") first. A sprite line follows, then the earlier stage 1 under an
            // alpha tag.
            Assert.Equal("<align=\"left\">Open the gate\n<align=\"center\"><sprite index=0>\n"
                + "<align=\"left\"><alpha=#4D>Find the key\n",
                log.transform.Find("Description").GetComponent<TextMeshProUGUI>().text);
            // Selecting a quest saves its "Read" flag.
            Assert.True(ESAsync.Load("Quest.Quest1.Read", false));
            Assert.Empty(EngineLoop.Errors);
        }

        // The Boss Rush quest opens only when the DLC check finds the content owned.
        [Fact]
        public void BossRushQuestStartsOnlyWhenTheDlcIsOwned()
        {
            QuestScene.Managers();
            // The external content controller is initialized before either DLC controller is
            // added.
            new _0___Telvitor.Scripts.Controller.ExternalContent.ExternalContentController().Initialize();
            var quests = PersistentSingleton<QuestManager>.Instance;
            // Quest3 is set the same way before both checks, so only ownership differs between the
            // two runs.
            quests.SetQuestStage(QuestManager.QuestId.Quest3, 3);

            new GameObject("DLC").AddComponent<DLCBossRushQuestController>();
            EngineLoop.Run(3.1f);
            Assert.Equal(0, quests.GetQuestStage(QuestManager.QuestId.Quest40));
            // The loaded default is true, so reading false proves the failed check wrote the
            // global flag.
            Assert.False(ESAsync.LoadGlobal("ValidatedContentBossRush", true));

            // Content 0 is marked owned. A fresh controller is then added so the check runs again.
            Steamworks.SteamStandIn.SetOwned(0, true);
            new GameObject("DLC").AddComponent<DLCBossRushQuestController>();
            EngineLoop.Run(3.1f);
            Assert.Equal(1, ESAsync.Load("Quest.Quest40", 0));
            Assert.Empty(EngineLoop.Errors);
        }

        // A quest feedback finishes a saved quest: the stage is saved, the coins and dark matter of its reward are paid
        // (the pebbles fly to the King) and the pop-up announces it done under its localized title.
        [Fact]
        public void QuestFeedbackFinishesAQuestAndPaysItsReward()
        {
            QuestScene.Texts("Quest.Quest19.title,A Peculiar Merchant", "Quest.Done,Done");
            // The save starts Quest19 at stage 3.
            var king = QuestScene.RewardedKing(new Dictionary<string, object> { ["Quest.Quest19"] = 3 });
            var popup = QuestScene.QuestPopup();
            var feedbacks = new GameObject("QuestDone").AddComponent<MMFeedbacks>();
            var done = feedbacks.gameObject.AddComponent<SetQuestStageFeedback>();
            KingScene.Set(done, "questId", QuestManager.QuestId.Quest19);
            // With addOneToStage set, the stage goes from the saved 3 to 4, as asserted below.
            KingScene.Set(done, "addOneToStage", true);
            KingScene.Set(done, "launchQuestInfoText", true);
            // The coins are read before playing, so the check below isolates the 500 that the
            // reward adds.
            int coins = king.Game.currentCoins;
            feedbacks.PlayFeedbacks();
            var text = popup.GetComponentInChildren<TextMeshProUGUI>(true);
            Assert.True(EngineLoop.RunUntil(() => text.text.EndsWith("A Peculiar Merchant - <color=#00FF8D>\"Done\"")));
            Assert.True(popup.transform.Find("DonePopup").gameObject.activeSelf);
            // Three more seconds let the reward finish paying out before the totals are checked.
            EngineLoop.Run(3f);

            Assert.Equal(4, ESAsync.Load("Quest.Quest19", 0));
            Assert.Equal(coins + 500, king.Game.currentCoins);
            Assert.Equal(500, ESAsync.Load("DarkMatter.CurrentDarkMatter", 0));
            // Index 18 of QuestList holds Quest19, whose Title now comes from the localized text.
            Assert.Equal("A Peculiar Merchant", PersistentSingleton<QuestManager>.Instance.QuestList[18].Title);
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
