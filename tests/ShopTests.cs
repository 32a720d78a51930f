using MoreMountains.Feedbacks;
using Scripts.Controller.ProgressControllers;
using Tests.Scenes;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ShopTests : GameTest
    {
        // Asnur's shop: submitting on a row asks to buy it; once confirmed the coins are paid, the row is kept as bought,
        // Asnur's stock counts it and the skill point is given; a row the coins don't cover is refused.
        [Fact]
        public void BuyingFromAsnurPaysKeepsAndGivesTheItem()
        {
            QuestScene.Texts("ShopItem.SkillPoint.Name,Skill point");
            var game = QuestScene.Managers();
            // 1500 coins cover the 1000 skill point and leave 500, which then fall short of the
            // 2000 heart piece.
            game.currentCoins = 1500;
            QuestScene.DarkMatterHud();
            var asnur = new GameObject("Asnur").AddComponent<AsnurShopScript>();
            var bought = new GameObject("Bought").AddComponent<MMFeedbacks>();
            bought.gameObject.AddComponent<AsnurBoughtItemFeedback>().item = (ProgressConstants.AsnurBuyableItems)3;
            var shop = QuestScene.Shop("Asnur", ("SkillPoint", 1000, bought), ("HeartPiece", 2000, null));
            EngineLoop.Step();
            shop.OpenShop();
            Rewired.RewiredInput.Press("UISubmit");
            EngineLoop.Step(2);
            Assert.NotNull(GameObject.Find("Buy SkillPoint?(Clone)"));

            shop.BuyConfirmed();
            asnur.BuySkillPoint();
            EngineLoop.Run(1f);
            Assert.Equal(500, game.currentCoins);
            // The bought flag is keyed by shop, item and row index, so the second row's key ends
            // in ".1".
            Assert.True(ESAsync.Load("Shop.Asnur.SkillPoint.0", false));
            Assert.Equal(1, ESAsync.Load("Progress.AsnurItems", 0));
            Assert.Equal(1, ESAsync.Load("DarkMatter.CurrentAbilityPoints", 0));

            // Down for one step, then back to rest, moves the selection one row, onto HeartPiece.
            Rewired.RewiredInput.SetAxis("UIVertical", -1f);
            EngineLoop.Step();
            Rewired.RewiredInput.SetAxis("UIVertical", 0f);
            Rewired.RewiredInput.Press("UISubmit");
            EngineLoop.Step(3);
            shop.BuyConfirmed();
            Assert.NotNull(GameObject.Find("Not enough coins(Clone)"));
            // A refused row takes no coins.
            Assert.Equal(500, game.currentCoins);
            Assert.False(ESAsync.Load("Shop.Asnur.HeartPiece.1", false));
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
