/*
 * Builds, for the Boss Rush tests, the data and scene objects the game reads: boss and group
 * configs, the manager holding them, the two kinds of run room and the altar's choice HUD. Most
 * builders create their objects inactive and fill fields through Add's name and value pairs. Only
 * then do they activate the objects, so each component wakes with its references already in place.
 * Room takes the objects returned by PreFightObjects or FightObjects and wakes them in one pass
 * with the level's managers, camera, floor, spawn, HUD and King. Hud builds its two circular
 * selectors from SingleItem and GroupItem, which share the common parts built by Item.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Com.LuisPedroFonseca.ProCamera2D;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Tests.Scenes.KingScene;

namespace Tests.Scenes
{
    // What the Boss Rush jobs read from the scenes: the bosses' configs, the manager (on the persistent game managers), the
    // altar's choice HUD with its circular selectors and item prefabs, and the run's rooms.
    public static class BossRushScene
    {
        // A boss's config with its four difficulties, each fought in the level "<boss><difficulty>"; Hard and Mythic ask
        // for more hearts to unlock and give them in the run.
        public static SingleBossConfig Boss(BossId id, string bossName)
        {
            var boss = ScriptableObject.CreateInstance<SingleBossConfig>();
            boss.id = id;
            boss.bossName = bossName;
            boss.image = QuestScene.Sprite(bossName);
            boss.diffConfigs = new List<SingleBossDiffConfig>();
            // The difficulties are added in this order, so diffConfigs holds Easy, Normal, Hard
            // and Mythic at indexes 0 to 3.
            foreach (BossDifficulty diff in new[] { BossDifficulty.Easy, BossDifficulty.Normal, BossDifficulty.Hard, BossDifficulty.Mythic })
            {
                // The same list object is used as both unlockConditions and battleConditions, so a
                // change made through one is seen through the other.
                var hearts = new List<BossConditionConfig> { new() { skill = BossSkill.Hearts, requirement = diff >= BossDifficulty.Hard ? 6 : 4 } };
                // questConditions is an empty list rather than null, and every difficulty gives
                // the one gem CrosshairBob.
                boss.diffConfigs.Add(new SingleBossDiffConfig { bossDifficulty = diff, levelName = bossName + diff, unlockConditions = hearts,
                    questConditions = new List<BossQuestCondition>(), battleConditions = hearts, gems = new List<BossGems> { BossGems.CrosshairBob } });
            }
            return boss;
        }

        /// <summary>
        /// Every boss in the group gets the same difficulty, one GroupBossDiffConfig per boss in
        /// argument order; with no bosses the list stays empty.
        /// </summary>
        public static GroupBossConfig Group(string name, BossDifficulty diff, params SingleBossConfig[] bosses)
        {
            var group = ScriptableObject.CreateInstance<GroupBossConfig>();
            group.groupName = name;
            group.groupBossConfigs = new List<GroupBossDiffConfig>();
            foreach (var boss in bosses) group.groupBossConfigs.Add(new GroupBossDiffConfig { bossDifficulty = diff, singleBossConfig = boss });
            return group;
        }

        // The Boss Rush manager, on the game managers kept from the menu on.
        public static BossRushManager Manager(SingleBossConfig[] singles, params GroupBossConfig[] groups)
        {
            var go = new GameObject("BossRushManager");
            // Unity holds back Awake on an inactive object, so the manager only wakes once both
            // config lists are set and the object is activated below.
            go.SetActive(false);
            // The arrays are copied into new lists, so later changes to the caller's arrays don't
            // reach the manager.
            var manager = Add<BossRushManager>(go, ("singleBossConfigs", new List<SingleBossConfig>(singles)),
                ("groupBossConfigs", new List<GroupBossConfig>(groups)));
            go.SetActive(true);
            return manager;
        }

        // Feedbacks that leave a "<name> played" object behind when played.
        public static MMFeedbacks Feedbacks(GameObject parent, string name)
        {
            // Within each builder the names differ (Easy, Normal, Hard, Mythic and Common on the
            // fight start), so the object left behind tells which of a parent's feedbacks played.
            var feedbacks = Add<MMFeedbacks>(Child(parent, name));
            Add<MMFeedbackInstantiateObject>(feedbacks.gameObject).GameObjectToInstantiate = EngineLoop.Prefab(name + " played");
            return feedbacks;
        }

        #region The run's rooms

        // The room that the game has just loaded (the pre-fight room or a boss's level) as its scene holds it: the level's
        // copy of the game managers (the persistent one loads the King's skills from the run's slot), the level manager,
        // camera, floor and spawn, and KingScene's HUD and King (its own builders, by reflection: KingScene.Build makes the
        // whole game anew, slot 0 included); then the room's own objects, all woken together.
        public static KingScene Room(bool bossFight, params GameObject[] objects)
        {
            // roots starts with the caller's objects, so those come first in the activation loop,
            // ahead of the level's managers, camera and King.
            var roots = new List<GameObject>(objects);
            var s = new KingScene();
            // Root makes each level object inactive and records it, so nothing wakes before the
            // whole room is built.
            GameObject Root(string name)
            {
                var go = new GameObject(name);
                go.SetActive(false);
                roots.Add(go);
                return go;
            }
            var copy = Root("GameManagers (level)");
            // The level's GameManager reads SceneConfigs.csv from the source tree;
            // File.ReadAllText throws if the path is missing, so the room fails before anything
            // wakes.
            Add<GameManager>(copy, ("sceneConfigFile", new TextAsset(File.ReadAllText(SourcePath("src/Assets/Scripts/Assembly-CSharp/MoreMountains/CorgiEngine/SceneConfigs.csv")))));
            Add<ResetKingSkills>(copy);
            // Exactly one of the two flags is true: a boss fight room is the Boss Rush scene, and
            // any other room is the pre-fight room.
            s.LevelManager = Add<LevelManager>(Root("LevelManager"), ("IsBossRushScene", bossFight), ("IsBossRushPreFightRoom", !bossFight));
            var camera = Root("Main Camera");
            // The MainCamera tag lets Camera.main find this camera.
            camera.tag = "MainCamera";
            Add<Camera>(camera);
            Add<ProCamera2D>(camera);
            Add<ProCamera2DShake>(camera);
            Add<ProCamera2DNumericBoundaries>(camera);
            s.Floor = Root("Floor");
            s.Floor.layer = LayerMask.NameToLayer("Platforms");
            // Worked numbers: the floor's center is at y -0.5 and it is 1 high, so its top is at y
            // 0 and it spans x -100 to 100. The spawn, one unit up, sits just above it.
            s.Floor.transform.position = new Vector3(0f, -0.5f, 0f);
            Add<BoxCollider2D>(s.Floor).size = new Vector2(200f, 1f);
            s.Spawn = Add<CheckPoint>(Root("Spawn"));
            s.Spawn.transform.position = Vector3.up;
            // BuildHud and BuildKing are private static methods of KingScene found by name at run
            // time. Renaming them or adding an overload fails here, with a null or ambiguous
            // match, rather than at compile time. Their objects go into roots so they wake with
            // the rest, and BuildKing also receives s.
            FromKingScene("BuildHud", roots);
            FromKingScene("BuildKing", s, roots);
            foreach (var root in roots) root.SetActive(true);
            // Gives the woken scene 0.2 of EngineLoop time before the caller gets it.
            EngineLoop.Run(0.2f);
            return s;
        }

        static void FromKingScene(string builder, params object[] args) =>
            typeof(KingScene).GetMethod(builder, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

        /// <summary>
        /// Works like Room's Root but records nothing; the callers return these objects so that
        /// Room can add them to its roots and wake them.
        /// </summary>
        static GameObject Inactive(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        // The pre-fight room's heal tree (its zone's event calls the healing's long rest), the portal with the current
        // boss's picture and its difficulty crystals, and the run's progress on the HUD.
        public static GameObject[] PreFightObjects()
        {
            var tree = Inactive("HealTree");
            // The tree's only item is its Fruit child, and the collider is added inline and passed
            // as the collider2D field.
            Add<BossRushHealTree>(tree, ("items", new[] { Child(tree, "Fruit") }), ("collider2D", Add<BoxCollider2D>(tree)));
            Add<BossRushHealingPreFight>(tree, ("feedbacks", new[] { Feedbacks(tree, "Rest") }));
            var portal = Inactive("Portal");
            Add<BossRushPortalController>(portal, ("meshRenderer", Add<MeshRenderer>(Child(portal, "Picture"))),
                ("level1Crystals", new List<GameObject> { Child(portal, "Crystal1") }), ("level2Crystals", new List<GameObject> { Child(portal, "Crystal2") }));
            // Ui returns the Progress child. The array therefore returns its parent, the inactive
            // ProgressHUD root, because returning the child would leave that root asleep when Room
            // wakes the list.
            var progress = Ui(Inactive("ProgressHUD"), "Progress");
            Add<HUDBossRushProgress>(progress, ("title", Text(progress, "Title")), ("progress", Text(progress, "Count")));
            return new[] { tree, portal, progress.transform.parent.gameObject };
        }

        // A boss's level: its fight start (difficulty feedbacks) and the run's resume screen.
        public static GameObject[] FightObjects()
        {
            var start = Inactive("FightStart");
            var fight = Add<BossRushFightStartController>(start);
            // v1, v2 and v3 get the feedbacks named Easy, Normal and Hard, so the name of the
            // object left behind shows which of these fields was played.
            fight.v1Feedbacks = Feedbacks(start, "Easy");
            fight.v2Feedbacks = Feedbacks(start, "Normal");
            fight.v3Feedbacks = Feedbacks(start, "Hard");
            fight.mythicFeedbacks = Feedbacks(start, "Mythic");
            fight.commonFeedbacks = Feedbacks(start, "Common");
            var resume = Ui(Inactive("ResumeHUD"), "Resume");
            // images and reflections start as empty lists rather than null, and Up and Down each
            // get one text.
            Add<HUDBossRushResume>(resume, ("canvasGroup", Add<CanvasGroup>(resume)), ("images", new List<Image>()),
                ("meshImage", MeshImage(resume, "Picture")), ("animator", Add<Animator>(resume)),
                ("upTexts", new List<TextMeshProUGUI> { Text(resume, "Up") }), ("downTexts", new List<TextMeshProUGUI> { Text(resume, "Down") }),
                ("reflections", new List<TextMeshProUGUI>()));
            // As in PreFightObjects, the ResumeHUD root is returned rather than its Resume child,
            // so Room wakes the whole HUD.
            return new[] { start, resume.transform.parent.gameObject };
        }

        #endregion

        #region The choice HUD

        // The altar's HUD, inactive until the altar's zone opens it: the single boss and group selectors.
        public static HUDBossRushController Hud()
        {
            // Ui returns the Panel child, so hud is the panel while the HUDBossRush root stays
            // active. The controller is added to the inactive panel and wakes only when the panel
            // is first activated.
            var hud = Ui(new GameObject("HUDBossRush"), "Panel");
            hud.SetActive(false);
            // The altar zone is a separate active root whose trigger collider goes to the
            // controller as operatedZoneCollider.
            var zone = Add<BoxCollider2D>(new GameObject("BossRushAltar"));
            zone.isTrigger = true;
            return Add<HUDBossRushController>(hud, ("canvasGroup", Add<CanvasGroup>(hud)),
                ("singleCircularSelector", Selector<HUDSingleBossCircularSelector>(hud, "Single", SingleItem())),
                ("groupCircularSelector", Selector<HUDGroupBossCircularSelector>(hud, "Group", GroupItem())),
                ("operatedZoneCollider", zone), ("hudAnimator", Add<Animator>(hud)), ("openFeedbacks", Feedbacks(hud, "Open")),
                ("closeFeedbacks", Feedbacks(hud, "Close")), ("changeModeFeedbacks", Feedbacks(hud, "ChangeMode")));
        }

        /// <summary>
        /// Both selectors share this layout and differ only in component type, name and item
        /// prefab. The prefab is passed as object so either item type fits. Items go under the
        /// Items child, with white for normal, gray for disabled and yellow for completed.
        /// </summary>
        static T Selector<T>(GameObject hud, string name, object prefab) where T : Component
        {
            var go = Ui(hud, name);
            return Add<T>(go, ("canvasGroup", Add<CanvasGroup>(go)), ("circularRadius", 300f), ("prefab", prefab),
                ("parent", Ui(go, "Items").transform), ("aura", Add<Image>(Ui(go, "Aura"))), ("hole", Add<Image>(Ui(go, "Hole"))),
                ("normalColor", Color.white), ("disabledColor", Color.gray), ("completedColor", Color.yellow),
                ("changeItemFeedbacks", Feedbacks(go, "ChangeItem")));
        }

        static HUDSingleBossRushItem SingleItem()
        {
            var item = EngineLoop.Prefab("SingleBossItem");
            var diffs = new List<HUDBossRushDifficulty>();
            // The four tiles, Diff0 to Diff3, match the four difficulties of each boss config, and
            // each tile's images list holds the Image on the tile itself.
            for (int i = 0; i < 4; i++)
            {
                var tile = Ui(item, "Diff" + i);
                diffs.Add(Add<HUDBossRushDifficulty>(tile, ("title", Text(tile, "Title")), ("selector", Ui(tile, "Selector")),
                    ("locked", Ui(tile, "Locked")), ("completed", Ui(tile, "Completed")), ("inProgress", Ui(tile, "InProgress")),
                    ("requirementCanvasGroup", Add<CanvasGroup>(Ui(tile, "Requirement"))), ("requirementText", Text(tile, "RequirementText")),
                    ("images", new List<Image> { Add<Image>(tile) })));
            }
            return Item<HUDSingleBossRushItem>(item, ("imageMesh", MeshImage(item, "Image")), ("bossRushDifficulties", diffs));
        }

        static HUDGroupBossRushItem GroupItem()
        {
            var item = EngineLoop.Prefab("GroupBossItem");
            var multi = Ui(item, "Multi");
            var sections = new List<HUDGroupBossSection>();
            // The item gets three sections under Multi plus one under SingleImage, so it carries
            // both the multi-image and the single-image layout.
            for (int i = 0; i < 3; i++) sections.Add(Section(multi, "Section" + i));
            var diffs = new List<HUDBossRushGroupDifficulty>();
            // A group item has only two difficulty tiles, each with an empty images list.
            for (int i = 0; i < 2; i++)
            {
                var tile = Ui(item, "Diff" + i);
                diffs.Add(Add<HUDBossRushGroupDifficulty>(tile, ("title", Text(tile, "Title")), ("selector", Ui(tile, "Selector")),
                    ("locked", Ui(tile, "Locked")), ("completed", Ui(tile, "Completed")), ("inProgress", Ui(tile, "InProgress")),
                    ("images", new List<Image>())));
            }
            var single = Ui(item, "SingleImage");
            return Item<HUDGroupBossRushItem>(item, ("multiImageParent", multi), ("imageMeshList", sections), ("singleImageParent", single),
                ("singleImageMesh", Section(single, "Section")), ("titleImageMesh", MeshImage(item, "Title")), ("bossRushDifficulties", diffs));
        }

        static HUDGroupBossSection Section(GameObject parent, string name)
        {
            var go = Ui(parent, name);
            // Each section has Hard and Mythic marker objects and its own picture.
            return Add<HUDGroupBossSection>(go, ("hard", Ui(go, "Hard")), ("mythic", Ui(go, "Mythic")), ("imageBossRush", MeshImage(go, "Image")));
        }

        // The parts that every item has: its rect, canvas groups, attempts and record, feedbacks; then its own.
        static T Item<T>(GameObject item, params (string, object)[] own) where T : Component
        {
            // These parts are built in the order listed. The item's own parts are appended after
            // them, and all are passed to Add in one call.
            var parts = new List<(string, object)> { ("rectTransform", item.AddComponent<RectTransform>()), ("canvasGroup", Add<CanvasGroup>(item)),
                ("focusCanvasGroups", new List<CanvasGroup> { Add<CanvasGroup>(Ui(item, "Focus")) }), ("attemptsParent", Ui(item, "Attempts")),
                ("attemptText", Text(item, "AttemptsText")), ("recordParent", Ui(item, "Record")), ("recordText", Text(item, "RecordText")),
                ("submitFeedbacks", Feedbacks(item, "Submit")), ("errorFeedbacks", Feedbacks(item, "Error")), ("scrollFeedbacks", Feedbacks(item, "Scroll")),
                ("reflectionText", Text(item, "Reflection")), ("nameText", new[] { Text(item, "Name") }), ("diffParent", Ui(item, "Diffs")),
                ("lockedSprite", QuestScene.Sprite("locked")), ("images", new List<Image>()) };
            parts.AddRange(own);
            return Add<T>(item, parts.ToArray());
        }

        static TextMeshProUGUI Text(GameObject parent, string name) => Add<TextMeshProUGUI>(Ui(parent, name));

        // A boss picture drawn on a quad mesh with the boss rush material.
        static CustomMeshImageBossRush MeshImage(GameObject parent, string name)
        {
            // The sprite is looked up by the object's own name, such as Picture, Image or Title.
            var image = Add<CustomMeshImageBossRush>(Ui(parent, name), ("bossSprite", QuestScene.Sprite(name)));
            // Worked vertices: (0,0), (0,1), (1,1) and (1,0) form a unit square, drawn as the two
            // triangles 0-1-2 and 2-3-0 with all four corners white.
            image.mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up, Vector3.one, Vector3.right },
                colors = new[] { Color.white, Color.white, Color.white, Color.white }, triangles = new[] { 0, 1, 2, 2, 3, 0 } };
            image.material = new Material(Shader.Find("BossRush")) { name = "BossRush" };
            return image;
        }

        #endregion
    }
}
