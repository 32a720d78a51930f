/*
 * Checks HUD widgets against the game state they show: coins, dark matter and level-up, portal,
 * shield and potion charges, the guardian angel perk, the letter-by-letter zone and item texts,
 * and a boss health bar. Most tests build the King's scene from given save values, add a widget's
 * objects and component with named field values, then change the game state and run the engine
 * loop until the display follows. Several also read the save back through ESAsync to see that the
 * change was stored, and each fails on any logged error.
 */
using System.Collections.Generic;
using Fungus;
using MoreMountains.CorgiEngine;
using Tests.Scenes;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.Scenes.KingScene;

namespace Tests
{
    public class HudTests : GameTest
    {
        [Fact]
        public void CoinsPickedShowTheGainThenCountUpAndAreSaved()
        {
            // The save starts at 100 coins, so the first frame shows 100.
            var s = KingScene.Build(new Dictionary<string, object> { ["Currency.CurrentCoins"] = 100 });
            var hud = Ui(GameObject.Find("HUD"), "CurrencyHUD");
            var current = Add<TextMeshProUGUI>(Ui(hud, "Coins"));
            var gained = Add<TextMeshProUGUI>(Ui(hud, "NewCoins"));
            Add<CurrencyHUD>(hud, ("currentCoinsText", current), ("newCoinsText", gained), ("slider", Add<UISlider>(Ui(hud, "Slider"))),
                ("newCoinsWaitTime", 1.5f), ("coinsPerSecond", 200));
            EngineLoop.Step();
            Assert.Equal("100", current.text);

            // Adding 150 shows +150 within half a second and is already saved as 250, while the
            // total shown reaches 250 only after the 1.5 s newCoinsWaitTime and the count up at
            // 200 a second.
            s.Game.currentCoins += 150;
            EngineLoop.Run(0.5f);
            Assert.Equal("+150", gained.text);
            Assert.Equal(150 + 100, ESAsync.Load("Currency.CurrentCoins", 0));
            EngineLoop.Run(2.5f);
            Assert.Equal("250", current.text);

            // Coins spent while the gain waits: the total saved and shown is the one after spending.
            s.Game.currentCoins += 150;
            EngineLoop.Run(0.5f);
            // 150 gained, then 50 spent while the gain waits: 250 + 150 - 50 = 350, both shown and
            // saved.
            s.Game.currentCoins -= 50;
            EngineLoop.Run(4f);
            Assert.Equal("350", current.text);
            Assert.Equal(350, ESAsync.Load("Currency.CurrentCoins", 0));
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void DarkMatterGrowsThePercentShownAndALevelUpPlaysItsAnimation()
        {
            var s = KingScene.Build();
            var hud = Object.FindObjectOfType<DarkMatterHUD>();
            Set(hud, "growSpeed", 50f);
            var percent = GameObject.Find("Percent").GetComponent<TMP_Text>();
            var levelUp = GameObject.Find("LevelUp").GetComponent<Animator>();
            EngineLoop.Step();
            Assert.Equal("0.00%", percent.text);

            // Half the required dark matter still shows 0.00% one second later and 50.00% by
            // three, so the shown percent trails the value.
            s.Game.currentDarkMatter = s.Game.requiredDarkMatter / 2;
            EngineLoop.Run(1f);
            Assert.Equal("0.00%", percent.text);
            EngineLoop.Run(2f);
            Assert.Equal("50.00%", percent.text);

            // With one ability point, LevelUp shows the level-up object and a Points text of 1;
            // two seconds later the object is hidden again.
            s.Game.currentAbilityPoints = 1;
            hud.LevelUp(0.2f);
            EngineLoop.Run(0.5f);
            Assert.True(levelUp.gameObject.activeSelf);
            Assert.Equal("1", GameObject.Find("Points").GetComponent<TMP_Text>().text);
            EngineLoop.Run(2f);
            Assert.False(levelUp.gameObject.activeSelf);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void PortalShieldAndPotionHudsShowTheKingsChargesAndFollowThem()
        {
            // Portal at 1 of 2 loads, a shield, and potions at 1 of 2: the first charge and the
            // first two of three potion icons show, with only the first potion On.
            var s = KingScene.Build(new Dictionary<string, object> { ["HaveDarkPortal"] = true, ["DarkPortalMaxLoads"] = 2,
                ["DarkPortalCurrentLoads"] = 1, ["HaveDarkShield"] = true, ["PotionMaxLoads"] = 2, ["PotionCurrentLoads"] = 1 });
            var hud = GameObject.Find("HUD");
            var portal = Add<Animator>(Ui(hud, "DarkPortal"));
            var charges = new[] { Ui(hud, "Charge1"), Ui(hud, "Charge2") };
            var shield = Add<Animator>(Ui(hud, "DarkShield"));
            var potions = new[] { Add<Animator>(Ui(hud, "Potion1")), Add<Animator>(Ui(hud, "Potion2")), Add<Animator>(Ui(hud, "Potion3")) };
            // They start hidden so the asserts below see the HUDs turn them on.
            foreach (var go in new[] { portal.gameObject, charges[0], charges[1], shield.gameObject }) go.SetActive(false);
            Add<DarkPortalHUD>(hud, ("darkPortalAnimator", portal), ("charge1", charges[0]), ("charge2", charges[1]));
            Add<DarkShieldHUD>(hud, ("darkShieldAnimator", shield));
            Add<PotionHUDScript>(hud, ("potionAnimatorList", potions));
            EngineLoop.Run(0.5f);

            Assert.True(portal.GetBool("On"));
            Assert.True(charges[0].activeSelf);
            Assert.False(portal.GetBool("Charge1On"));
            Assert.False(charges[1].activeSelf);
            Assert.True(shield.gameObject.activeSelf);
            Assert.True(shield.GetBool("On"));
            Assert.Equal(new[] { true, true, false }, System.Array.ConvertAll(potions, p => p.gameObject.activeSelf));
            Assert.True(potions[0].GetBool("On"));
            Assert.False(potions[1].GetBool("On"));

            // One more portal load and a second potion show the second charge, set Charge2On and
            // turn the second potion On within two frames.
            s.Skills.DarkPortalAddLoad();
            s.Skills.potionCurrentLoads = 2;
            EngineLoop.Step(2);
            Assert.True(charges[1].activeSelf);
            Assert.True(portal.GetBool("Charge2On"));
            Assert.True(potions[1].GetBool("On"));
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void TheGuardianAngelHudAppearsOnceItsPerkIsAcquired()
        {
            var s = KingScene.Build();
            // Perks are reset so the angel starts unacquired and its parent stays hidden.
            KingPerks.ResetPerks();
            var hud = Ui(GameObject.Find("HUD"), "GuardianAngelHUD");
            hud.SetActive(false);
            var group = Add<CanvasGroup>(Ui(hud, "Parent"));
            var image = Add<UnityEngine.UI.Image>(Ui(group.gameObject, "Angel"));
            image.color = Color.clear;
            var particles = Child(hud, "Available");
            particles.SetActive(false);
            var angel = Add<GuardianAngelHUD>(hud, ("gaParent", group), ("gaImage", image), ("availableParticles", particles),
                ("consumeParticles", Add<ParticleSystem>(Child(hud, "Consume"))));
            Add<PerkApply>(hud, ("perks", new[] { KingPerks.PerkId.GuardianAngel }), ("applyTo", new MonoBehaviour[] { angel }));
            hud.SetActive(true);
            EngineLoop.Run(0.5f);
            Assert.False(group.gameObject.activeSelf);

            // With one ability point, acquiring the perk shows the parent fully opaque, turns the
            // available particles on and saves Perks.GuardianAngel.
            s.Game.currentAbilityPoints = 1;
            KingPerks.AcquirePerk(KingPerks.PerkId.GuardianAngel);
            EngineLoop.Run(0.5f);
            Assert.True(group.gameObject.activeSelf);
            Assert.Equal(1f, group.alpha, 3);
            Assert.Equal(1f, image.color.a, 3);
            Assert.True(particles.activeSelf);
            Assert.True(ESAsync.Load("Perks.GuardianAngel", false));
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void TheZoneNameAndTheItemObtainedAreWrittenLetterByLetterInTheLanguageChosen()
        {
            // The map's scene sprites stay active (the zone text looks its pivot up among active objects); its script runs once opened.
            var map = new GameObject("Map");
            var sceneSprite = Add<SpriteRenderer>(Child(map, "TownSquare"));
            Add<MapPivotScript>(Child(sceneSprite.gameObject, "Pivot"), ("fileKey", "ZONEMAP.Town.Square"), ("zoneName", "Town"), ("sceneName", "Square"));
            map.SetActive(false);
            var testMap = map.AddComponent<TestMapScript>();
            testMap.enabled = false;
            map.SetActive(true);
            testMap.actualSceneSprite = sceneSprite;
            var hud = new GameObject("HUD");
            var zoneText = Add<TextMeshProUGUI>(Ui(hud, "ZoneText"));
            var zoneAnimator = Add<Animator>(hud);
            Add<ZoneInfoTextScript>(hud, ("textTMP", zoneText), ("_testMapScript", testMap), ("timeBetweenLetters", 0.02f),
                ("timeBeforeShowingText", 0.5f), ("timeAfterTextShows", 1f), ("_animator", zoneAnimator));
            var itemText = Add<TextMeshProUGUI>(Ui(hud, "ItemText"));
            var items = Add<ItemObtainedInfoText>(Child(hud, "Items"), ("textTMP", itemText), ("timeBetweenLetters", 0.02f),
                ("timeBeforeShowingText", 0.1f), ("timeAfterTextShows", 1f), ("_animator", Add<Animator>(Child(hud, "ItemAnimator"))));

            // The table loads with es chosen, so lookups take the last column: the zone key gives
            // Pueblo#Plaza, the item keys Impulso and obtenido.
            MediaScene.Localization("Key,Description,Standard,en,es\n" +
                "ZONEMAP.Town.Square,,Town#Square,Town#Square,Pueblo#Plaza\n" +
                "Item.Dash,,Dash,Dash,Impulso\nItem.Obtained,,obtained,obtained,obtenido\n", "es");
            // At 0.5 s, the timeBeforeShowingText, the text is shown but empty; by 1.2 s all 14
            // letters of Pueblo - Plaza are written at 0.02 s each, the # shown as a spaced dash.
            EngineLoop.Run(0.5f);
            Assert.True(zoneText.gameObject.activeSelf);
            Assert.Equal("", zoneText.text);
            EngineLoop.Run(0.7f);
            Assert.Equal("Pueblo - Plaza", zoneText.text);
            // The animator's status turns 1 within 1.5 s, and 2.1 s later the zone text is hidden.
            Assert.True(EngineLoop.RunUntil(() => zoneAnimator.GetInteger("status") == 1, 1.5f));
            EngineLoop.Run(2.1f);
            Assert.False(zoneText.gameObject.activeSelf);

            items.ItemObtainedText("Dash");
            EngineLoop.Run(0.8f);
            // The translated item name comes back yellow and in quotes, then the translated word
            // for obtained.
            Assert.Equal("<color=\"yellow\">\"Impulso\" obtenido", itemText.text);
            EngineLoop.Run(3.5f);
            Assert.False(itemText.gameObject.activeSelf);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void TheBossHealthBarFollowsTheBossHealth()
        {
            var hud = new GameObject("BossHUD");
            var lower = Child(hud, "Lower");
            var upper = Child(hud, "Upper");
            // Only the upper point is moved; the asserts read the bar at x 10 for full health and
            // 0 for none.
            upper.transform.position = new Vector3(10f, 0f, 0f);
            var bar = Child(hud, "Bar");
            var boss = new GameObject("Boss");
            boss.SetActive(false);
            var health = Add<Health>(boss, ("InitialHealth", 400), ("MaximumHealth", 400), ("DestroyOnDeath", false));
            boss.SetActive(true);
            Add<HealthBarAeternum>(hud, ("health", health), ("healthBar", bar.transform), ("lowerHealthBarPoint", lower.transform),
                ("upperHealthBarPoint", upper.transform), ("healthBarSpeed", 20f));
            EngineLoop.Run(1f);
            Assert.Equal(10f, bar.transform.position.x, 3);

            // 100 of 400 lost leaves 300/400 of 10 = 7.5; just after the hit the bar is still
            // above 7.5, so it slides at healthBarSpeed instead of jumping.
            health.Damage(100, boss, 0f, 0f);
            EngineLoop.Run(0.05f);
            Assert.True(bar.transform.position.x > 7.5f);
            EngineLoop.Run(0.5f);
            Assert.Equal(7.5f, bar.transform.position.x, 3);
            // The last 300 empty the health and the bar ends at x 0.
            health.Damage(300, boss, 0f, 0f);
            EngineLoop.Run(1f);
            Assert.Equal(0f, bar.transform.position.x, 3);
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
