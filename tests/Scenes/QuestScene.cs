using System.Collections.Generic;
using System.IO;
using Fungus;
using MoreMountains.Feedbacks;
using MoreMountains.CorgiEngine;
using Scripts.Controller.AchievementControllers;
using Scripts.Controller.MobsCollectionControllers;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Tests.Scenes
{
    // What the quests, progress, bestiary and shop jobs read from a scene: the game manager's object and the texts.
    public static class QuestScene
    {
        static void Set(object target, string field, object value) => KingScene.Set(target, field, value);

        // In a level, the persistent game manager's object: the progress, bestiary and achievement controllers are
        // enabled before the GameManager wakes and opens save slot 0; the first frames run its Start and its
        // scene-loaded load.
        // `save`: keys already in slot 0 (a game saved before), as "key", value pairs.
        public static GameManager Managers(Difficulty difficulty = Difficulty.Normal, params object[] save)
        {
            // `save` alternates key and value, e.g. "Coins", 10, "Level", 2 saves two keys. Every
            // key must be a string, and an odd count throws on the last key.
            var file = new ES3File($"{Application.persistentDataPath}/savefile0.save", false);
            for (int i = 0; i < save.Length; i += 2) file.Save((string)save[i], save[i + 1]);
            // Written to disk before the manager opens slot 0.
            file.Sync();
            // Reset after the file is written and before anything in the scene reads it.
            ESAsync.ResetInitialized();
            SceneManager.LoadScene(KingScene.Level);
            // LoadScene finishes on the next frame, so this frame lets the level exist before the
            // managers are added.
            EngineLoop.Step();
            // The Steam manager exists before the GameManager wakes.
            new GameObject("Steam").AddComponent<SteamManager>();
            var go = new GameObject("GameManager");
            go.SetActive(false);
            go.AddComponent<ProgressController>();
            go.AddComponent<MobsCollectionController>();
            go.AddComponent<AchievementController>();
            go.AddComponent<ResetKingSkills>();
            // Added last, after the three controllers, and configured while the object is still
            // inactive.
            var manager = go.AddComponent<GameManager>();
            manager._difficulty = difficulty;
            // The scene table is read from the source tree on every call.
            var csv = KingScene.SourcePath("src/Assets/Scripts/Assembly-CSharp/MoreMountains/CorgiEngine/SceneConfigs.csv");
            Set(manager, "sceneConfigFile", new TextAsset(File.ReadAllText(csv)));
            go.SetActive(true);
            EngineLoop.Step(2);
            return manager;
        }

        // The Fungus localization, with the rows given as "key,text": the standard and English text (Fungus keeps the
        // active language's strings once loaded, through scene loads).
        public static Localization Texts(params string[] rows)
        {
            var csv = new System.Text.StringBuilder("Key,Description,Standard,en\n");
            foreach (var row in rows)
            {
                // A row is split at its first comma only. "q1,Find, the key" gives key "q1" and
                // text "Find, the key". A row without a comma throws.
                int comma = row.IndexOf(',');
                string text = row.Substring(comma + 1);
                // The text is quoted, so commas in it stay in one cell. The Description column is
                // left empty.
                csv.Append($"{row.Substring(0, comma)},,\"{text}\",\"{text}\"\n");
            }
            var localization = new GameObject("Localization").AddComponent<Localization>();
            localization.LocalizationFile = new TextAsset(csv.ToString());
            localization.SetActiveLanguage("en");
            return localization;
        }

        // A UI object (RectTransform) under a parent.
        public static GameObject Ui(string name, Transform parent = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // With no parent, the object stays at the scene root. Local position and scale are
            // kept as set.
            go.transform.SetParent(parent, false);
            return go;
        }

        // The HUD's quest pop-up: writes `title - "status"` letter by letter, a letter a frame, and the done panel.
        public static QuestInfoText QuestPopup()
        {
            var go = Ui("QuestInfo");
            var popup = go.AddComponent<QuestInfoText>();
            Set(popup, "textTMP", Ui("Text", go.transform).AddComponent<TextMeshProUGUI>());
            Set(popup, "_animator", go.AddComponent<Animator>());
            Set(popup, "questPopup", Ui("DonePopup", go.transform));
            // Waits one second after the text is written out.
            Set(popup, "timeAfterTextShows", 1f);
            return popup;
        }

        // The pause menu's quest log: a list of quest items (icon, title, animator) and the selected quest's description.
        public static QuestListMenuHUD QuestLog()
        {
            var item = EngineLoop.Prefab("QuestItem");
            item.AddComponent<RectTransform>();
            item.AddComponent<Animator>();
            item.AddComponent<QuestItem>();
            Ui("Icon", item.transform).AddComponent<Image>();
            Ui("Title", item.transform).AddComponent<TextMeshProUGUI>();
            var menu = Ui("QuestLog");
            var log = menu.AddComponent<QuestListMenuHUD>();
            Set(log, "itemPrefab", item.GetComponent<QuestItem>());
            foreach (var field in new[] { "listViewport", "listContent", "listScrollUpImage", "listScrollDownImage",
                         "descriptionViewport", "descriptionScrollUpImage", "descriptionScrollDownImage" })
                Set(log, field, Ui(field, menu.transform).transform);
            Set(log, "descriptionText", Ui("Description", menu.transform).AddComponent<TextMeshProUGUI>());
            return log;
        }

        // A blank sprite with a name to tell it by.
        public static Sprite Sprite(string name)
        {
            // A 1x1 texture with its pivot at the corner. Only the name tells these sprites apart.
            var sprite = UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            sprite.name = name;
            return sprite;
        }

        // The pause menu's bestiary: a card per enemy (icon, names, zone, kills) and the selected enemy's picture.
        public static MobsMenuUI Bestiary(int pictures)
        {
            var card = EngineLoop.Prefab("MobCard");
            card.AddComponent<RectTransform>();
            card.AddComponent<Animator>();
            var item = card.AddComponent<MobCardItem>();
            Set(item, "mobIcon", Ui("Icon", card.transform).AddComponent<Image>());
            foreach (var field in new[] { "mobName", "mobBrarolioName", "mobLocationName", "mobKills" })
                Set(item, field, Ui(field, card.transform).AddComponent<TextMeshProUGUI>());
            Set(item, "bossIcon", Sprite("boss"));
            var menu = Ui("Bestiary");
            // Stays inactive until the pause menu shows it.
            menu.SetActive(false);
            var bestiary = menu.AddComponent<MobsMenuUI>();
            Set(bestiary, "itemPrefab", item);
            foreach (var field in new[] { "listViewport", "listContent", "listScrollUpImage", "listScrollDownImage" })
                Set(bestiary, field, Ui(field, menu.transform).transform);
            Set(bestiary, "progressText", Ui("Progress", menu.transform).AddComponent<TextMeshProUGUI>());
            Set(bestiary, "mobImage", Ui("Picture", menu.transform).AddComponent<Image>());
            // One picture per enemy index, named "mob0", "mob1" and so on. A count of 0 gives
            // none, and a negative count throws.
            var sprites = new Sprite[pictures];
            for (int i = 0; i < pictures; i++) sprites[i] = Sprite("mob" + i);
            Set(bestiary, "mobsSprites", sprites);
            return bestiary;
        }

        // A shop's list (Asnur's or the blacksmith's): rows of the items given as (id, cost, feedbacks played on buying).
        public static Shop Shop(string shopId, params (string id, int cost, MMFeedbacks bought)[] items)
        {
            var row = EngineLoop.Prefab("ShopRow");
            row.AddComponent<RectTransform>();
            row.AddComponent<Animator>();
            var rowItem = row.AddComponent<ShopItemList>();
            Set(rowItem, "nameText", Ui("Name", row.transform).AddComponent<TextMeshProUGUI>());
            Set(rowItem, "costText", Ui("Cost", row.transform).AddComponent<TextMeshProUGUI>());
            Set(rowItem, "iconImage", Ui("Icon", row.transform).AddComponent<Image>());
            var go = Ui("Shop");
            var shop = go.AddComponent<Shop>();
            Set(shop, "shopId", shopId);
            Set(shop, "itemListPrefab", rowItem);
            foreach (var field in new[] { "listViewport", "listContent", "listScrollUpImage", "listScrollDownImage",
                         "descriptionViewport", "descriptionScrollUpImage", "descriptionScrollDownImage" })
                Set(shop, field, Ui(field, go.transform).transform);
            Set(shop, "shop", Ui("Panel", go.transform));
            Set(shop, "currencyGameObject", Ui("Currency", go.transform));
            Set(shop, "descriptionText", Ui("Description", go.transform).AddComponent<TextMeshProUGUI>());
            var shopItems = new Shop.ShopItem[items.Length];
            Set(shop, "items", shopItems);
            for (int i = 0; i < items.Length; i++)
            {
                shopItems[i] = new Shop.ShopItem();
                Set(shopItems[i], "id", items[i].id);
                Set(shopItems[i], "cost", items[i].cost);
                Set(shopItems[i], "buyFeedbacks", items[i].bought);
                // Each item gets its own ask and can't-buy feedbacks, with a say box prefab per
                // line.
                Set(shopItems[i], "askBuyFeedbacks", Said(go.transform, "Buy " + items[i].id + "?"));
                Set(shopItems[i], "cantBuyFeedbacks", Said(go.transform, "Not enough coins"));
                // Called after the item's id, cost and feedbacks are set, so the keys come from
                // them.
                shopItems[i].GenerateKeys(shop);
            }
            return shop;
        }

        // Feedbacks that show a line of dialogue (a say box instantiated from a prefab).
        static MMFeedbacks Said(Transform parent, string line)
        {
            // The prefab is named by the line, which lets a test tell which line was said.
            var box = EngineLoop.Prefab(line);
            var feedbacks = Ui("Says " + line, parent).AddComponent<MMFeedbacks>();
            feedbacks.gameObject.AddComponent<MMFeedbackInstantiateObject>().GameObjectToInstantiate = box;
            return feedbacks;
        }

        // The HUD's dark matter panel: percentage and ability points texts, a slider and the level-up animation.
        public static DarkMatterHUD DarkMatterHud()
        {
            var go = Ui("DarkMatterHUD");
            var hud = go.AddComponent<DarkMatterHUD>();
            Set(hud, "darkMatterPercentText", Ui("Percent", go.transform).AddComponent<TextMeshProUGUI>());
            Set(hud, "abilityPointsText", Ui("Points", go.transform).AddComponent<TextMeshProUGUI>());
            Set(hud, "slider", Ui("Slider", go.transform).AddComponent<UISlider>());
            Set(hud, "levelUpAnimator", Ui("LevelUp", go.transform).AddComponent<Animator>());
            return hud;
        }

        // The King (KingScene), with the parts of his prefab that the rewards reach and KingScene doesn't build yet: the
        // coins' magnet and the spawner of the coins and dark matter pebbles that fly to him (five points each). His
        // KingTransform wakes again to find them, as it finds them when the prefab wakes.
        public static KingScene RewardedKing(Dictionary<string, object> save = null)
        {
            var scene = KingScene.Build(save);
            var king = scene.King;
            king.AddComponent<CharacterMagnetItems>();
            var spawner = new GameObject("DarkMatterSpawner").AddComponent<DarkMatterSpawner>();
            spawner.transform.SetParent(king.transform, false);
            var points = new Transform[5];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new GameObject("Point" + i).transform;
                points[i].SetParent(spawner.transform, false);
                // Five points at local x = -2, -1, 0, 1, 2 and y = 2 above the King. Coins and
                // pebbles share them.
                points[i].localPosition = new Vector3(i - 2f, 2f, 0f);
            }
            var pebble = EngineLoop.Prefab("DarkMatterPebble").AddComponent<DarkMatterPebbleItem>();
            Set(pebble, "rigidbody2d", pebble.gameObject.AddComponent<Rigidbody2D>());
            // The pebble's collider is a trigger, so it passes through the King rather than
            // colliding with him.
            pebble.gameObject.AddComponent<CircleCollider2D>().isTrigger = true;
            var coin = EngineLoop.Prefab("Coin").AddComponent<CoinItem>();
            coin.gameObject.AddComponent<Rigidbody2D>();
            Set(spawner, "spawnPoints", points);
            Set(spawner, "coinSpawnPoints", points);
            Set(spawner, "darkMatterPrefab", pebble);
            Set(spawner, "coinItemPrefab", coin);
            // Removed at once, not at frame end, so the new KingTransform wakes alone and finds
            // the magnet and spawner.
            Object.DestroyImmediate(king.GetComponent<KingTransform>());
            king.AddComponent<KingTransform>();
            return scene;
        }
    }
}
