/*
 * Tests of the bestiary, driven through the scene helpers and the engine loop. The first test
 * opens the collection with a Fungus flowchart and then plays a boss's death feedback. Its asserts
 * follow the coins, the save, the percentage and the popup text. The second test builds the menu
 * with saved flags and checks its cards, its progress label and the picture before and after a
 * zoom input.
 */
using System.Collections.Generic;
using Fungus;
using MoreMountains.Feedbacks;
using Scripts.Controller.MobsCollectionControllers;
using Tests.Scenes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class BestiaryTests : GameTest
    {
        // The collector opens the bestiary and rewards the bosses already found; then a boss's death feedback counts its
        // kill (saved), raises the collection's percentage, pays its reward and pops up the new enemy's name.
        [Fact]
        public void DeathFeedbackCountsKillsAndTheOpenBestiaryRewardsThem()
        {
            // Each entry is a "key,value" pair, so "TF.Phoenix.Name" yields the "Phoenix" that the
            // popup wait below looks for.
            QuestScene.Texts("TMPRO.Text (TMP).-3016232,NEW ENEMY", "TF.Phoenix.Name,Phoenix");
            var king = QuestScene.RewardedKing(new Dictionary<string, object> { ["HR.SlimeQueen"] = 1 });
            var popup = QuestScene.QuestPopup();
            var collector = new GameObject("Collector").AddComponent<Flowchart>();
            var open = collector.gameObject.AddComponent<SaveFungusBoolES3>();
            KingScene.Set(open, "ES3VariableName", "MobsMenuEnabled");
            var block = collector.gameObject.AddComponent<Block>();
            block.CommandList.Add(open);
            collector.ExecuteBlock(block);
            // Baseline taken after the flowchart ran, so each later assert measures only the
            // rewards: +2000 from the award, then +2000 more from the death, giving +4000.
            int coins = king.Game.currentCoins;
            collector.gameObject.AddComponent<FeedbacksUtils>().AwardWhenCollectionUnlocked();
            Assert.Equal(coins + 2000, king.Game.currentCoins);

            var death = new GameObject("PhoenixDeath").AddComponent<MMFeedbacks>();
            death.gameObject.AddComponent<DeathRegisterFeedback>().mob = "TF.Phoenix";
            death.PlayFeedbacks();
            // Passing true finds the text even while the popup object is inactive.
            var text = popup.GetComponentInChildren<TextMeshProUGUI>(true);
            // Polls frames until the name appears and fails the test if it never does.
            Assert.True(EngineLoop.RunUntil(() => text.text.EndsWith("\"Phoenix\"")));

            Assert.StartsWith("<color=\"white\">New enemy - ", text.text);
            // Loads with a default of 0, so 1 means exactly one saved kill.
            Assert.Equal(1, ESAsync.Load("TF.Phoenix", 0));
            Assert.Equal(67f, MobsCollectionController.CurrentCollectionPercentage);
            Assert.Equal(coins + 4000, king.Game.currentCoins);
            Assert.Empty(EngineLoop.Errors);
        }

        // The bestiary menu shows a card per enemy, the percentage, and the picture of a found enemy; zoom skips four.
        [Fact]
        public void BestiaryMenuShowsCardsAndFoundEnemies()
        {
            QuestScene.Texts("HR.SlimeQueen.Name,Slime Queen", "ZONE.HR,Heroes' Rest", "MobUI.UnknownName,???");
            QuestScene.Managers();
            ESAsync.Save("MobsMenuEnabled", true);
            ESAsync.Save("PotD.Garibaldi3", 1);
            ESAsync.SetCurrentSlot(0);
            var bestiary = QuestScene.Bestiary(5);
            bestiary.gameObject.SetActive(true);
            EngineLoop.Step(2);

            var cards = bestiary.GetComponentsInChildren<MobCardItem>();
            Assert.Equal(5, cards.Length);
            Assert.Equal("34 %", bestiary.transform.Find("Progress").GetComponent<TextMeshProUGUI>().text);
            // An enemy not found yet shows the "???" placeholder set in the Texts table.
            Assert.Equal("???", cards[0].GetComponentsInChildren<TextMeshProUGUI>()[0].text);
            Assert.Equal("0 / 1", cards[0].GetComponentsInChildren<TextMeshProUGUI>()[3].text);
            // No override sprite means the picture stays empty while no found enemy is selected.
            Assert.Null(bestiary.transform.Find("Picture").GetComponent<Image>().overrideSprite);

            Rewired.RewiredInput.Press("UIZoomIn");
            EngineLoop.Step(2);
            Assert.True(cards[4].Selected);
            Assert.Equal("mob4", bestiary.transform.Find("Picture").GetComponent<Image>().overrideSprite.name);
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
