/*
 * Drives the King through item pickups in a built world scene and checks the counts kept in the
 * game state and in the ESAsync save. Each test seeds save values when it builds the scene, then
 * adds item objects and sets their fields through the shared Add, Thing, Place and Set helpers.
 * Each item is switched on only after its components are in place. The engine is then moved with
 * WalkUntil, Step, Run and RunUntil, and the live components and saved keys are checked. Both
 * tests end by checking that no errors were logged.
 */
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using Rewired;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static Tests.Scenes.KingScene;
using static Tests.Scenes.WorldScene;

namespace Tests
{
    public class PickupTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public PickupTests(ITestOutputHelper o) { _out = o; }

        /// <summary>
        /// Both tests end with this check, which hands the xunit output helper to AssertNoErrors.
        /// </summary>
        void NoErrors() => AssertNoErrors(_out);

        // The King walks through the level's items: his lost soul, a coin, a potion, a dark portal charge, a heart, a weapon
        // and the wall jump; each is counted and saved.
        [Fact]
        public void TheKingPicksTheLevelsItemsAndTheyAreSaved()
        {
            // The seeded save puts a lost soul holding 500 dark matter in this level at (2, 1).
            // Potions start at 1 of 2 loads and portal charges at 0 of 1, so each pickup below has
            // room to add one load.
            var s = WorldScene.Build(new Dictionary<string, object> { ["CharacterSoul.DarkMatter"] = 500,
                ["CharacterSoul.SoulScene"] = Level, ["CharacterSoul.SoulPosition"] = new Vector3(2f, 1f, 0f),
                ["PotionMaxLoads"] = 2, ["PotionCurrentLoads"] = 1, ["DarkPortalMaxLoads"] = 1, ["DarkPortalCurrentLoads"] = 0 });
            // The soul is not held yet. The scene's soul item gets a trigger collider so the King
            // can touch it by walking through.
            Assert.False(s.Soul.HasSoul);
            var soul = Object.FindObjectOfType<CharacterSoulItem>();
            Add<CircleCollider2D>(soul.gameObject).isTrigger = true;

            // The items sit at increasing x (soul 2, coin 4, potion 7, portal charge 10, heart 12,
            // scythe 14, wall jump 17), so walking right meets them in that order.
            var coin = Thing("Coin", new Vector3(4f, 1f, 0f));
            coin.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            Add<CoinItem>(coin, ("value", 10));
            coin.SetActive(true);
            var potion = Thing("Potion", new Vector3(7f, 1f, 0f));
            // The potion's MMFeedbackEvents play event is wired to FeedbacksUtils.AddPotion, so
            // playing its pick feedbacks is what adds the load. The portal charge below is wired
            // the same way to AddDarkPortal.
            Add<MMFeedbackEvents>(potion).PlayEvents.AddListener(Add<FeedbacksUtils>(potion).AddPotion);
            Add<PotionItem>(potion, ("PickFeedbacks", Add<MMFeedbacks>(potion)));
            potion.SetActive(true);
            var portal = Thing("DarkPortalCharge", new Vector3(10f, 1f, 0f));
            Add<MMFeedbackEvents>(portal).PlayEvents.AddListener(Add<FeedbacksUtils>(portal).AddDarkPortal);
            Add<DarkPortalItem>(portal, ("PickFeedbacks", Add<MMFeedbacks>(portal)));
            portal.SetActive(true);
            Place<NewHeart>("Heart", new Vector3(12f, 1f, 0f));
            var weapon = Thing("Scythe", new Vector3(14f, 1f, 0f));
            Add<FreezeKingScript>(weapon);
            var sprite = Child(weapon, "Sprite");
            // With DisableObjectOnPick false the scythe keeps its object after the pick. Its
            // Sprite child going inactive is the sign the first walk waits for.
            Add<GotWeaponItem>(weapon, ("_sprite", sprite), ("_variableToSave", "HaveScythe"), ("DisableObjectOnPick", false));
            weapon.SetActive(true);
            var wallJump = Thing("WallJump", new Vector3(17f, 1f, 0f));
            Add<FreezeKingScript>(wallJump);
            var flowchart = Add<Fungus.Flowchart>(Child(wallJump, "Tutorial"));
            Add<Fungus.Block>(flowchart.gameObject, ("blockName", "Init"));   // run once he is free (a missing block logs an error)
            Add<GotWallJump>(wallJump, ("_sprite", Child(wallJump, "Sprite")), ("_flowchart", flowchart), ("DisableObjectOnPick", false));
            wallJump.SetActive(true);

            // The walk stops at the scythe at x = 14, before the wall jump at 17. By then the
            // soul, coin, potion, charge and heart have all been passed.
            Assert.True(WalkUntil(() => !sprite.activeSelf, seconds: 5f));
            Assert.True(s.Soul.HasSoul);
            // The soul's 500 dark matter is moved to the current total, and the soul's own key is
            // gone from the save.
            Assert.False(ESAsync.KeyExists("CharacterSoul.DarkMatter"));
            Assert.Equal(500, ESAsync.Load("DarkMatter.CurrentDarkMatter", 0));
            Assert.Equal(10, s.Game.currentCoins);
            // Potion loads go from 1 to 2, the seeded maximum, and portal charges go from 0 to 1.
            Assert.Equal(2, s.Skills.potionCurrentLoads);
            Assert.Equal(2, ESAsync.Load("PotionCurrentLoads", 0));
            Assert.Equal(1, ESAsync.Load("DarkPortalCurrentLoads", 0));
            Assert.True(ESAsync.Load("HaveScythe", false));
            // After the scythe the King is held in ControlledMovement. The test waits up to 6 s
            // for Normal before walking on.
            Assert.Equal(CharacterStates.CharacterConditions.ControlledMovement, s.Character.ConditionState.CurrentState);

            // Coins and hearts are read from the save only after one more second of engine time,
            // unlike the potion and portal loads, which are checked straight after the walk.
            EngineLoop.Run(1f);
            Assert.Equal(10, ESAsync.Load("Currency.CurrentCoins", 0));
            Assert.Equal(5, ESAsync.Load("nHearts", 0));
            Assert.Equal(150, s.Health.MaximumHealth);
            Assert.True(EngineLoop.RunUntil(() => s.Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Normal, 6f));

            // Wall jump is not permitted before its pickup. The walk runs until HaveWallJump is
            // saved, and after that both wall jump and wall clinging must be permitted.
            Assert.False(s.King.GetComponent<CharacterWalljump>().AbilityPermitted);
            Assert.True(WalkUntil(() => ESAsync.Load("HaveWallJump", false), seconds: 2f));
            Assert.True(s.King.GetComponent<CharacterWalljump>().AbilityPermitted && s.King.GetComponent<CharacterWallClinging>().AbilityPermitted);
            Assert.True(EngineLoop.RunUntil(() => s.Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Normal, 7f));
            NoErrors();
        }

        // An enemy drops blood when hit and, killed, coins, dark matter, blood and a potion; a chest throws out its coins; with
        // the magnet gems the coins and the blood, and the dark matter always, chase the King (ItemsChasePlayerJobManager)
        // until he picks them.
        [Fact]
        public void AnEnemysDropsChaseTheKingAndArePicked()
        {
            // The seeded save turns on life steal, three healing loads and both magnet perks, with
            // potions at 1 of 2.
            var s = WorldScene.Build(new Dictionary<string, object> { ["HaveLifeSteal"] = true, ["CharacterHealing.MaxLoads"] = 3,
                ["Perks.MagnetMoney"] = true, ["Perks.MagnetBlood"] = true, ["PotionMaxLoads"] = 2, ["PotionCurrentLoads"] = 1 });
            // Each coin is worth 1, so the coin total ends equal to the number of coins dropped.
            // Each blood shard gives 5 healing resource.
            var coin = ItemPrefab<CoinItem>("Coin", ("value", 1), ("magnetMinDistance", 8f), ("magnetSpeed", 10f));
            var blood = ItemPrefab<HealingShardItem>("Blood", ("healingResourceAmount", 5), ("magnetMinDistance", 20f), ("magnetSpeed", 10f));
            var pebble = ItemPrefab<DarkMatterPebbleItem>("DarkMatter", ("travelSpeed", 10f));
            // The pebble's rigidbody2d field is filled by hand with its own Rigidbody2D.
            Set(pebble, "rigidbody2d", pebble.GetComponent<Rigidbody2D>());
            // This is the game state's potion prefab, which the death drop with
            // dropChancePercentPotions 100 is expected to spawn.
            s.Game.potionPrefab = ItemPrefab<PotionItem>("Potion").gameObject;

            // The enemy stands at x = 3 with 100 health. Ranges with equal bounds (2..2 shards on
            // hit, 4..4 pebbles on death) make those counts fixed.
            var enemy = Enemy("Enemy", new Vector3(3f, 1f, 0f), 100);
            Add<DropItemOnHit>(enemy.gameObject, ("itemPrefab", blood.gameObject), ("dropChancePercent", 100f), ("dropAmountRange", new Vector2(2f, 2f)));
            Add<DropItemOnDeath>(enemy.gameObject, ("itemPrefab", blood.gameObject), ("dropChancePercent", 100f), ("dropChancePercentPotions", 100f));
            Add<DropDarkMatterOnDeath>(enemy.gameObject, ("darkMatterPrefab", pebble), ("pebblesAmountRange", new Vector2(4f, 4f)));
            Add<DropCoinsOnDeath>(enemy.gameObject, ("coinItemPrefab", coin));
            enemy.gameObject.SetActive(true);
            EngineLoop.Step();

            // 40 damage leaves the enemy alive and drops two shards, which give 2 × 5 = 10 healing
            // once both are collected.
            enemy.Damage(40, s.King, 0f, 0f);
            EngineLoop.Step();
            Assert.Equal(2, Object.FindObjectsOfType<HealingShardItem>().Length);
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<HealingShardItem>().Length == 0, 3f));
            Assert.Equal(10f, s.Healing.CurrentHealingResource);

            // The remaining 60 damage kills it, and the eight steps let the death drops spawn.
            enemy.Damage(60, s.King, 0f, 0f);
            EngineLoop.Step(8);
            Assert.NotNull(Object.FindObjectOfType<PotionItem>());
            Assert.Equal(4, Object.FindObjectsOfType<DarkMatterPebbleItem>().Length);
            // The number of coins varies but must be at least three. Each is worth 1, so the final
            // total must equal this count.
            int coins = Object.FindObjectsOfType<CoinItem>().Length;
            Assert.True(coins >= 3);
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<DarkMatterPebbleItem>().Length == 0
                && Object.FindObjectsOfType<CoinItem>().Length == 0 && Object.FindObjectsOfType<HealingShardItem>().Length == 0, 4f));
            Assert.Equal(coins, s.Game.currentCoins);
            Assert.Equal(120, ESAsync.Load("DarkMatter.CurrentDarkMatter", 0)); // its health, and a fifth more on easy
            // The expected 30 is the earlier 10 plus 20 more from the death's shards, which is
            // four shards' worth at 5 each.
            Assert.Equal(30f, s.Healing.CurrentHealingResource);

            // A chest's coins, thrown out as it opens.
            var chest = new GameObject("Chest");
            // A chest drop needs no enemy. Calling Drop directly throws out five coins (range
            // 5..5), which takes the total from coins to coins + 5.
            var chestCoins = Add<DropCoinsMethod>(Child(chest, "Coins"), ("coinItemPrefab", coin), ("dropChancePercent", 100f),
                ("dropAmountRange", new Vector2(5f, 5f)), ("isChest", true));
            chestCoins.Drop();
            EngineLoop.Step(3);
            Assert.NotEmpty(Object.FindObjectsOfType<CoinItem>());
            Assert.True(EngineLoop.RunUntil(() => s.Game.currentCoins == coins + 5, 4f));
            // The live total is reached first, and the saved Currency value is checked only after
            // two more seconds.
            EngineLoop.Run(2f);
            Assert.Equal(coins + 5, ESAsync.Load("Currency.CurrentCoins", 0));
            NoErrors();
        }
    }
}
