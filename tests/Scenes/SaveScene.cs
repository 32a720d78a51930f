// Builds what the game's scenes hold for the save system, the options, the pause menu and the maps: the GameManager
// prefab, the King and the level map with its fog of war.
using System;
using System.IO;
using System.Reflection;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using Scripts.Controller.AchievementControllers;
using Scripts.Controller.MobsCollectionControllers;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Tests.Scenes
{
    public static class SaveScene
    {
        // Sets a field as the scene would (private [SerializeField] ones by reflection, on the class or a base class).
        public static T Set<T>(this T target, string field, object value)
        {
            KingScene.Set(target, field, value);
            return target;
        }

        // Runs frames until the game's save is written: its file and PNG writes run on worker threads, so this waits on the
        // clock rather than on the game's time, which runs far faster here than in a player.
        public static bool Saved()
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (ESAsync.Saving && clock.Elapsed.TotalSeconds < 20)
            {
                EngineLoop.Step();
                System.Threading.Thread.Sleep(1);
            }
            return !ESAsync.Saving;
        }

        public static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name, components);
            if (parent != null) go.transform.SetParent(parent.transform, false);
            return go;
        }

        public static T Add<T>(GameObject parent, string name) where T : Component => Child(parent, name).AddComponent<T>();

        // Enters the level with what it holds for these jobs: its camera, GUI (main canvas, pause and map screens), event
        // system, level manager and, when asked, the King.
        public static void Level(string scene, bool king = true)
        {
            SceneManager.LoadScene(scene);
            EngineLoop.Step();
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            KingScene.CameraRig(camera);
            camera.GetComponent<Camera>().cullingMask = ~LayerMask.GetMask("UI");
            camera.AddComponent<UniversalAdditionalCameraData>().renderPostProcessing = true;
            var gui = Child(null, "GUI").AddComponent<GUIManager>();
            gui.MainCanvas = Add<Canvas>(gui.gameObject, "MainCanvas");
            gui.PauseScreen = Child(gui.gameObject, "PauseScreen");
            gui.MapScreen = Child(gui.gameObject, "MapScreen");
            gui.PauseScreen.SetActive(false);
            gui.MapScreen.SetActive(false);
            new GameObject("EventSystem").AddComponent<EventSystem>();
            if (king) King(new Vector3(50f, 50f));
            new GameObject("LevelManager").AddComponent<LevelManager>();
        }

        // The level, then the game managers.
        public static GameManager Game(string scene, bool king = true)
        {
            Level(scene, king);
            return Managers();
        }

        // The GameManager prefab woken as each scene holds it (its thumbnails, scene table and the controllers it reads on
        // Awake, and what `prefab` adds): it starts the save system and chooses slot 0.
        public static GameManager Managers(Action<GameObject> prefab = null)
        {
            ESAsync.ResetInitialized();
            var go = new GameObject("GameManagers");
            go.SetActive(false);
            go.AddComponent<ProgressController>();
            go.AddComponent<MobsCollectionController>();
            go.AddComponent<AchievementController>();
            go.AddComponent<ResetKingSkills>();
            var game = go.AddComponent<GameManager>()
                .Set("sceneConfigFile", new TextAsset(File.ReadAllText(KingScene.SourcePath("src/Assets/Scripts/Assembly-CSharp/MoreMountains/CorgiEngine/SceneConfigs.csv"))));
            game.save1Thumbnail = new Texture2D(32, 18) { name = "SaveThumbnail1" };
            game.save2Thumbnail = new Texture2D(32, 18) { name = "SaveThumbnail2" };
            game.save3Thumbnail = new Texture2D(32, 18) { name = "SaveThumbnail3" };
            game.save4Thumbnail = new Texture2D(32, 18) { name = "SaveThumbnail4" };
            game.save5Thumbnail = new Texture2D(32, 18) { name = "SaveThumbnail5" };
            prefab?.Invoke(go);
            go.SetActive(true);
            EngineLoop.Step();
            return game;
        }

        // The King as his prefab holds him, standing on a floor.
        static void King(Vector3 position)
        {
            var floor = new GameObject("Floor") { layer = LayerMask.NameToLayer("Platforms") };
            floor.transform.position = position - new Vector3(0f, 1.5f, 0f);
            floor.AddComponent<BoxCollider2D>().size = new Vector2(200f, 1f);
            KingScene.KingAt(position);
        }

        public sealed class MapRig
        {
            public TestMapScript Map;
            public FogOfWar2 Fog;
            public TestWorldMapScript World;
            public GameObject[] Blue;
            public GameObject Zone;
        }

        // The level map of a scene laid out on 100 x 100 units (SceneScale1 at 0,0 and SceneScale2 at 100,100), drawn as a
        // 1 x 1 sprite with its fog mask; two blue markers to place, and the world map with the zone WF. With `fastTravel`,
        // the thrones' fast travel: an icon for each throne of the GameManager, one beside the other.
        public static MapRig Map(string scene, bool fastTravel = false)
        {
            var sceneScale1 = Child(null, "SceneScale1").transform;
            var sceneScale2 = Child(null, "SceneScale2").transform;
            sceneScale2.position = new Vector3(100f, 100f);
            var root = new GameObject("MapUpdater");
            root.SetActive(false);
            var zoom = Child(root, "MapZoom");
            var mapGo = Child(zoom, "LevelMap");
            var sprite = Add<SpriteRenderer>(mapGo, scene);
            sprite.sprite = Sprite.Create(new Texture2D(100, 100), new Rect(0f, 0f, 100f, 100f), new Vector2(0.5f, 0.5f), 100f);
            Child(sprite.gameObject, "MapScale1").transform.localPosition = new Vector3(-0.5f, -0.5f);
            Child(sprite.gameObject, "MapScale2").transform.localPosition = new Vector3(0.5f, 0.5f);
            var mono = Child(sprite.gameObject, "Mono", typeof(RectTransform)).AddComponent<SpriteRenderer>();
            var fogGo = Child(sprite.gameObject, "Fog");
            fogGo.AddComponent<SpriteRenderer>();
            var fog = fogGo.AddComponent<FogOfWar2>()
                .Set("mono", mono.transform)
                .Set("maskCollider", Add<PolygonCollider2D>(mapGo, "FogMask"));
            for (int slot = 1; slot <= 5; slot++)
                fog.Set($"save{slot}FogSprite", new AssetReferenceT<Sprite>($"{scene}Fog{slot}"));

            var rig = new MapRig { Fog = fog, Blue = new GameObject[2] };
            for (int i = 0; i < rig.Blue.Length; i++)
            {
                rig.Blue[i] = Child(mapGo, $"BlueMarker{i}");
                Child(rig.Blue[i], "Label");
                rig.Blue[i].SetActive(false);
            }
            var worldGo = Child(root, "WorldMap");
            worldGo.SetActive(false);
            rig.Zone = Child(worldGo, "ZoneWF", typeof(Button));
            rig.World = worldGo.AddComponent<TestWorldMapScript>();
            rig.World.worldMapZones = new[] { new WorldZone { zoneBTN = rig.Zone, zone = ZonesEnums.WF, zoneRef = Child(mapGo, "RefWF") } };
            rig.World.zoneText = Add<TextMeshProUGUI>(worldGo, "ZoneText");
            rig.World.mapZoomObject = zoom;

            var map = rig.Map = mapGo.AddComponent<TestMapScript>();
            map.actualSceneSprite = sprite;
            map.monoRenderer = mono;
            map.center = Add<SpriteRenderer>(root, "Center");
            map.monoSoul = (RectTransform)Child(root, "MonoSoul", typeof(RectTransform)).transform;
            map.monoSoulArrowIndicator = Child(root, "SoulArrow", typeof(RectTransform)).AddComponent<UIArrowIndicator>();
            map.BluePIList = rig.Blue;
            map.RedPIList = new GameObject[0];
            map.GreenPIList = new GameObject[0];
            map.EmblemsList = new RectTransform[0];
            map.yellowText = Add<TextMeshProUGUI>(root, "YellowCount");
            map.redText = Add<TextMeshProUGUI>(root, "RedCount");
            map.greenText = Add<TextMeshProUGUI>(root, "GreenCount");
            map.legend = Child(root, "Legend");
            map.worldMapLegend = Child(root, "WorldMapLegend");
            map.firstTimePopup = Child(root, "FirstTimePopup");
            map.Set("characterButton", Child(root, "CharacterButton"));
            map.testWorldMapScript = rig.World;
            map.sceneScale1 = sceneScale1;
            map.sceneScale2 = sceneScale2;
            map.mapScale1 = sprite.transform.Find("MapScale1");
            map.mapScale2 = sprite.transform.Find("MapScale2");
            map.lockLeft = map.lockDown = 10f;
            map.lockRight = map.lockUp = -10f;
            map.minZoom = 0.05f;
            map.maxZoom = 1f;
            rig.World.testMapScript = map;
            if (fastTravel)
            {
                var thrones = new MapThrone[GameManager.Instance.thrones.Length];
                for (int i = 0; i < thrones.Length; i++)
                {
                    thrones[i] = Add<MapThrone>(mapGo, "MapThrone" + i).Set("sceneName", GameManager.Instance.thrones[i].sceneName);
                    thrones[i].transform.localPosition = new Vector3(0.3f * i - 0.3f, 0f);
                    thrones[i].gameObject.AddComponent<SpriteRenderer>();
                    Add<Animator>(thrones[i].gameObject, "Icon");
                }
                var pointer = EngineLoop.Prefab("ThronePointer");
                mapGo.AddComponent<MapThroneScript>().Set("mapThrones", thrones)
                    .Set("backgroundTeleportMode", Child(root, "TeleportBackground", typeof(Animator)))
                    .Set("mapTeleportLegend", Child(root, "TeleportLegend")).Set("mapTeleportLegendInteract", Child(root, "TeleportLegendInteract"))
                    .Set("toolTipTeleport", Add<TextMeshProUGUI>(root, "TeleportToolTip")).Set("center", map.center.gameObject)
                    .Set("fastTravelButton", Child(root, "FastTravelButton")).Set("cancelButton", Child(root, "CancelButton"))
                    .Set("thronePointerPrefab", pointer.AddComponent<RectTransform>());
            }

            root.AddComponent<MapUpdater>().Set("pauseSplashObject", Child(root, "PauseSplash"));
            root.SetActive(true);
            return rig;
        }
    }
}
