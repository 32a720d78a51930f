using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using Rewired;
using Tests.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;
using static Tests.Scenes.KingScene;
using static Tests.Scenes.WorldScene;

namespace Tests
{
    public class TravelTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public TravelTests(ITestOutputHelper o) { _out = o; }

        void NoErrors() => AssertNoErrors(_out);

        static string Scene => SceneManager.GetActiveScene().name;

        // A level door: the King presses Interact at its key zone, the door opens, he walks in and the next level is loaded
        // with the door's point of entry.
        [Fact]
        public void ADoorTakesTheKingToTheNextLevelsEntry()
        {
            var s = WorldScene.Build();
            var door = new GameObject("Door");
            // Components added to an inactive object wait to wake until it is activated, so every
            // field is set before the door is switched on.
            door.SetActive(false);
            door.transform.position = new Vector3(4f, 1f, 0f);
            var animator = Add<Animator>(door);
            Add<FreezeKingScript>(door);
            Add<GoToLevelEntryPoint>(door);
            var key = Thing("KeyAction", door.transform.position);
            key.transform.SetParent(door.transform);
            var maud = Add<MAUDoorScript>(door, ("keyActionGameObject", key), ("distanceReferenceGameObject", door),
                ("openDoorAnimationTime", 1f), ("kingWalkBackgroundTime", 1f), ("goToLevelName", "WOTFTown"), ("entryPointNumber", 2));
            var opened = Add<MMFeedbacks>(Child(key, "OpenFeedbacks"));
            // The feedback's play event is what starts the door-opening coroutine; without this
            // listener Interact would open nothing.
            Add<MMFeedbackEvents>(opened.gameObject).PlayEvents.AddListener(maud.StartOpenDoorCoroutine);
            Add<ButtonActivated>(key, ("ActivationFeedback", opened));
            // The key is activated before its parent, so it wakes with the door.
            key.SetActive(true);
            door.SetActive(true);

            // Walk right for 0.6 s, then stand 0.3 s, to come to rest in the key zone at x = 4.
            RewiredInput.SetAxis("Horizontal", 1f);
            EngineLoop.Run(0.6f);
            RewiredInput.SetAxis("Horizontal", 0f);
            EngineLoop.Run(0.3f);
            RewiredInput.Press("Interact");
            EngineLoop.Step(2);
            Assert.False(key.activeSelf);
            Assert.True(animator.GetBool("OpenDoor"));
            Assert.Equal(CharacterStates.CharacterConditions.ControlledMovement, s.Character.ConditionState.CurrentState);
            // 1.1 s is just past openDoorAnimationTime (1 s), when the walk into the background
            // should have begun.
            EngineLoop.Run(1.1f);
            Assert.True(s.King.GetComponent<Animator>().GetBool("WalkBackground"));
            Assert.True(EngineLoop.RunUntil(() => Scene == "WOTFTown", 3f));
            // The door's entryPointNumber 2 becomes WOTFTown's point of entry.
            Assert.Equal(2, s.Game.GetPointsOfEntry("WOTFTown").PointOfEntryIndex);
            NoErrors();
        }

        // The fortress teleport: entering it freezes the King and opens its menu; the floor chosen is loaded at its entry.
        [Fact]
        public void TheFortressTeleportTakesTheKingToTheChosenFloor()
        {
            var s = WorldScene.Build();
            var menu = new GameObject("TeleportMenu");
            // The menu starts inactive; its becoming active shows the teleport fired.
            menu.SetActive(false);
            var teleport = Thing("Teleport", new Vector3(2f, 1f, 0f));
            // With AutoActivation, walking into the teleport is enough, without pressing Interact.
            var button = Add<ButtonTeleportFortress>(teleport, ("flowchart", menu), ("AutoActivation", true),
                ("_goToLevelEntryPointSC", s.Game.GetComponent<GoToLevelEntryPoint>()));
            teleport.SetActive(true);

            Assert.True(WalkUntil(() => menu.activeSelf, seconds: 1f));
            Assert.Equal(CharacterStates.CharacterConditions.ControlledMovement, s.Character.ConditionState.CurrentState);
            button.GoToB2();
            Assert.True(EngineLoop.RunUntil(() => Scene == "UnderseaFortressB2", 3f));
            // Entry index 6 comes from GoToB2, not from the test.
            Assert.Equal(6, s.Game.GetPointsOfEntry("UnderseaFortressB2").PointOfEntryIndex);
            NoErrors();
        }

        // The loading scene: its SceneLoader loads the scene the game manager holds.
        [Fact]
        public void TheLoadingSceneLoadsTheSceneToLoad()
        {
            var s = WorldScene.Build();
            s.Game.sceneToLoad = "WOTFTown";
            SceneManager.LoadScene("LoadingScreenTutorial");
            // The loader is created one step after LoadScene, once the loading scene is active, so
            // it belongs to that scene.
            EngineLoop.Step();
            new GameObject("SceneLoader").AddComponent<SceneLoader>();
            Assert.True(EngineLoop.RunUntil(() => Scene == "WOTFTown", 2f));
            NoErrors();
        }
    
        // The Oracle's eye: the King's three keys go into it one by one (saved as used), its portal opens and takes him to
        // the story's next cinematic.
        [Fact]
        public void TheOraclesKeysOpenItsPortal()
        {
            // The first key is already used, so only the second and third go into the eye, and it
            // starts on Key1 alone.
            var s = WorldScene.Build(new Dictionary<string, object> { ["FirstOracleKey"] = true, ["SecondOracleKey"] = true,
                ["ThirdOracleKey"] = true, ["FirstOracleKeyUsed"] = true });
            var oracle = Thing("Oracle", new Vector3(3f, 1f, 0f));
            var eye = Add<Animator>(Child(oracle, "Eye"));
            var portal = Add<BoxCollider2D>(Child(oracle, "Portal"));
            // The portal stays closed until the keys open it.
            portal.enabled = false;
            var keys = Add<OracleKeyScript>(oracle, ("oracleEyeAnimator", eye), ("portalCollider", portal),
                ("_goToLevelEntryPoint", Add<GoToLevelEntryPoint>(Child(oracle, "Exit"))));
            oracle.SetActive(true);
            EngineLoop.Step();
            Assert.True(eye.GetBool("Key1") && !eye.GetBool("Key2"));

            keys.CheckOracleKeys();
            Assert.True(eye.GetBool("Key2Appear"));
            EngineLoop.Run(2.1f);
            Assert.True(eye.GetBool("Key3Appear"));
            // About 2 s after the third key appears it is still unsaved; it is saved as used about
            // 2 s later.
            Assert.False(ESAsync.KeyExists("ThirdOracleKeyUsed"));
            EngineLoop.Run(2f);
            Assert.True(ESAsync.Load("ThirdOracleKeyUsed", false));
            Assert.True(eye.GetBool("PortalOpen"));
            Assert.True(EngineLoop.RunUntil(() => Scene == "StoryAnimations04", 6f));
            Assert.Equal(0, s.Game.GetPointsOfEntry("StoryAnimations04").PointOfEntryIndex);
            NoErrors();
        }
    }
}
