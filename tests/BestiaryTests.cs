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
        // An enemy's death feedback counts the kill: saved, and the boss shows in the collection's percentage.
        [Fact]
        public void DeathFeedbackCountsTheKillIntoTheCollection()
        {
            QuestScene.Managers();
            var death = new GameObject("SlimeQueenDeath").AddComponent<MMFeedbacks>();
            death.gameObject.AddComponent<DeathRegisterFeedback>().mob = "HR.SlimeQueen";
            death.PlayFeedbacks();

            Assert.Equal(1, ESAsync.Load("HR.SlimeQueen", 0));
            Assert.Equal(34f, MobsCollectionController.CurrentCollectionPercentage);
            Assert.Equal(new[] { "HR.SlimeQueen" }, MobsCollectionController.MobsCollection.GetEnemyVisible());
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
            Assert.Equal("???", cards[0].GetComponentsInChildren<TextMeshProUGUI>()[0].text);
            Assert.Equal("0 / 1", cards[0].GetComponentsInChildren<TextMeshProUGUI>()[3].text);
            Assert.Null(bestiary.transform.Find("Picture").GetComponent<Image>().overrideSprite);

            Rewired.RewiredInput.Press("UIZoomIn");
            EngineLoop.Step(2);
            Assert.True(cards[4].Selected);
            Assert.Equal("mob4", bestiary.transform.Find("Picture").GetComponent<Image>().overrideSprite.name);
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
