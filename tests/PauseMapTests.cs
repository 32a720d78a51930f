/*
 * Drives the running game with simulated Rewired input and a fixed number of engine steps, then
 * checks pause, the pause menu's return to the main menu, the map with its markers and world map,
 * fast travel between thrones, and the fog-of-war mask. SaveScene builds the game, levels and map
 * rigs, and ESAsync chooses the save slot, so assertions on saved values read the slot a test
 * selects. Several tests reload a level and rebuild its map to prove state persisted rather than
 * only being held in memory. Pause and resume counts come from static GameManager events, so the
 * handlers are detached in a finally block.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using Rewired;
using Tests.Scenes;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;
using Conditions = MoreMountains.CorgiEngine.CharacterStates.CharacterConditions;

namespace Tests
{
    public class PauseMapTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public PauseMapTests(ITestOutputHelper o) { _out = o; }
        void NoErrors() => AssertNoErrors(_out);

        /// <summary>
        /// Counters filled by the static pause and resume events; xUnit creates a new class
        /// instance per test, so they start at zero.
        /// </summary>
        int _paused, _resumed;
        void OnPause() => _paused++;
        void OnResume() => _resumed++;

        [Fact]
        public void PauseButtonStopsTheGameUntilPressedAgain()
        {
            var game = SaveScene.Game("WOTFTown");
            var king = KingVariables._theKing;
            var gui = Singleton<GUIManager>.Instance;
            var cameraData = Camera.main.GetComponent<UniversalAdditionalCameraData>();
            // Handlers go on static events, and the finally block removes them even when an
            // assertion throws, so they cannot count pauses raised by other tests.
            GameManager.OnPause += OnPause;
            GameManager.OnResume += OnResume;
            try
            {
                EngineLoop.Step();
                RewiredInput.Press("Pause");
                EngineLoop.Step(2);
                // One press must stop time, flag the game paused, show the pause screen and raise
                // the pause event exactly once.
                Assert.Equal((0f, true, true, 1), (Time.timeScale, game.Paused, gui.PauseScreen.activeSelf, _paused));
                Assert.True(king.GetComponent<Animator>().GetBool("Pause"));
                Assert.Equal(Conditions.Paused, king.GetComponent<Character>().ConditionState.CurrentState);
                // While paused, post-processing is off and the main canvas renders in
                // ScreenSpaceCamera mode.
                Assert.Equal((false, RenderMode.ScreenSpaceCamera), (cameraData.renderPostProcessing, gui.MainCanvas.renderMode));

                RewiredInput.Press("Pause");
                // Resuming is given six steps, against two for pausing, before its state is
                // checked.
                EngineLoop.Step(6);
                Assert.Equal((1f, false, false, 1), (Time.timeScale, game.Paused, gui.PauseScreen.activeSelf, _resumed));
                Assert.False(king.GetComponent<Animator>().GetBool("Pause"));
                Assert.Equal(Conditions.Normal, king.GetComponent<Character>().ConditionState.CurrentState);
                // After resuming, the camera culls everything except the UI layer.
                Assert.Equal((true, ~LayerMask.GetMask("UI")), (cameraData.renderPostProcessing, Camera.main.cullingMask));
            }
            finally
            {
                GameManager.OnPause -= OnPause;
                GameManager.OnResume -= OnResume;
            }
            NoErrors();
        }

        [Fact]
        public void PauseMenuGoesBackToTheMainMenuAfterSaving()
        {
            SaveScene.Game("WOTFTown");
            // Slot 1 is selected so the save lands in savefile1.save, the file read back at the
            // end.
            ESAsync.SetCurrentSlot(1);
            var menu = SaveScene.Add<MenuPauseController>(Singleton<GUIManager>.Instance.PauseScreen, "PauseMenu");
            RewiredInput.Press("Pause");
            EngineLoop.Step(2);
            // The scene name is written after pausing, so the later file check proves returning to
            // the main menu flushed it to disk.
            ESAsync.Save("ActualSceneName", "WOTFTown");

            menu.gotoMainMenuNow();
            // RunUntil returns false if the main menu scene never becomes active.
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenuV2"));
            Assert.True(SaveScene.Saved());
            Assert.Equal("WOTFTown", new ES3File(SaveFolder + "/savefile1.save", true).Load("ActualSceneName", ""));
            NoErrors();
        }

        [Fact]
        public void MapShowsPlacedMarkersAndTheWorldMap()
        {
            var game = SaveScene.Game("WOTFTown");
            ESAsync.SetCurrentSlot(1);
            // Marking the zone discovered is what makes the world-map zone selectable further
            // down.
            ESAsync.Save("WorldZoneDiscoveredWF", true);
            var rig = SaveScene.Map("WOTFTown");
            EngineLoop.Step();
            // Picking up a blue marker gives one marker to place, which the map counts as 1/1.
            new GameObject("MarkerPickup").AddComponent<FeedbacksUtils>().GetBlueMarker();

            RewiredInput.Press("MapMenu");
            EngineLoop.Step(2);
            var camera = Camera.main;
            Assert.Equal((0f, true, true), (Time.timeScale, Singleton<GUIManager>.Instance.MapOpen, game.SelectMenuOpen));
            Assert.Equal((true, LayerMask.GetMask("UI")), (camera.orthographic, camera.cullingMask));
            // Holding the axis right for ten steps moves the cursor, so the marker is placed with
            // an x above 0.1.
            RewiredInput.SetAxis("UIHorizontal", 1f);
            EngineLoop.Step(10);
            RewiredInput.SetAxis("UIHorizontal", 0f);
            RewiredInput.Press("Marker");
            EngineLoop.Step(2);
            var placed = rig.Blue[0].transform.localPosition;
            Assert.True(rig.Blue[0].activeSelf);
            Assert.True(placed.x > 0.1f);
            // Only one marker was picked up, so the second one stays hidden.
            Assert.False(rig.Blue[1].activeSelf);
            Assert.Equal("1/1", rig.Map.yellowText.text);

            RewiredInput.Press("WorldMap");
            EngineLoop.Step(2);
            Assert.True(rig.World.gameObject.activeSelf);
            Assert.Same(rig.Zone, EventSystem.current.currentSelectedGameObject);
            Assert.True(rig.Zone.GetComponent<Selectable>().enabled);
            // Pressing zone 0 closes the world map and must return the view to the plain map mode.
            rig.World.OnPressedZone(0);
            EngineLoop.Step(2);
            Assert.False(rig.World.gameObject.activeSelf);
            Assert.Equal(TestMapScript.ViewMode.Map, rig.Map._currentMode);

            RewiredInput.Press("MapMenu");
            EngineLoop.Step(6);
            // Closing the map restores time and a perspective camera.
            Assert.Equal((1f, false, false, false), (Time.timeScale, Singleton<GUIManager>.Instance.MapOpen, game.SelectMenuOpen, camera.orthographic));
            Assert.Equal(~LayerMask.GetMask("UI"), camera.cullingMask);

            // Reloading the level and rebuilding the map checks that the marker's position and
            // count were persisted.
            SaveScene.Level("WOTFTown");
            rig = SaveScene.Map("WOTFTown");
            EngineLoop.Step(2);
            Assert.True(rig.Blue[0].activeSelf);
            Assert.Equal(placed, rig.Blue[0].transform.localPosition);
            Assert.Equal("1/1", rig.Map.yellowText.text);
            NoErrors();
        }

        // Once the King has the dash, the map of a throne he rests at takes him to another throne he has found: he rests in
        // the town, then at the forge's throne chooses the town's and is taken to its scene at its entry.
        [Fact]
        public void AtAThroneTheMapChoosesAnotherFoundThroneToTravelTo()
        {
            // GotDash is written straight into slot 0's file and synced before the game is built,
            // so the game reads it at startup.
            var save = new ES3File(SaveFolder + "/savefile0.save", false);
            save.Save("GotDash", true);
            save.Sync();
            var game = SaveScene.Game("WOTFTown");
            // Throne 0 is the town with entry 4 and throne 1 the forge with entry 2; the final
            // assertion expects entry 4.
            game.thrones = new[] { new KingThrone { sceneName = "WOTFTown", entryPointIndex = 4 }, new KingThrone { sceneName = "EntranceForge", entryPointIndex = 2 } };
            Assert.True(RestAtThrone("Throne of the Town"));
            SaveScene.Level("EntranceForge");
            Assert.True(RestAtThrone("Throne of the Forge"));
            var rig = SaveScene.Map("EntranceForge", fastTravel: true);
            EngineLoop.Step();

            RewiredInput.Press("MapMenu");
            EngineLoop.Step(2);
            RewiredInput.Press("FastTravel");
            EngineLoop.Step(2);
            // Fast travel starts from the throne the King last rested at, here the forge.
            Assert.Equal((TestMapScript.ViewMode.SelectTeleport, "EntranceForge"), (rig.Map._currentMode, game.ThroneFrom.sceneName));
            EngineLoop.Run(0.6f);
            RewiredInput.Press("Submit");
            EngineLoop.Step(2);
            RewiredInput.Press("Submit");
            EngineLoop.Step(2);
            // After the two submits the chosen destination is the town's throne, and the map has
            // closed.
            Assert.Equal("WOTFTown", game.ThroneTo.sceneName);
            Assert.False(Singleton<GUIManager>.Instance.MapOpen);
            // The scene change is given up to three seconds.
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "WOTFTown", 3f));
            Assert.Equal(4, game.GetPointsOfEntry("WOTFTown").PointOfEntryIndex);
            NoErrors();
        }

        [Fact]
        public void FogIsRevealedAroundTheKingAndKeptWhenLeavingTheLevel()
        {
            SaveScene.Game("WOTFTown");
            ESAsync.SetCurrentSlot(1);
            var rig = SaveScene.Map("WOTFTown");
            // After half a second the mask is cleared at the King's spot (50, 50) while (80, 50)
            // and the corner (5, 5) are still fogged.
            EngineLoop.Run(0.5f);
            var mask = rig.Fog.MaskTexture;
            Assert.Equal((0f, 1f, 1f), (mask.GetPixel(50, 50).a, mask.GetPixel(80, 50).a, mask.GetPixel(5, 5).a));

            // The King is placed at world (80, 50), and the test expects the mask pixel (80, 50)
            // to clear.
            KingVariables._theKing.transform.position = new Vector3(80f, 50f);
            EngineLoop.Run(1f);
            Assert.Equal(0f, mask.GetPixel(80, 50).a);
            Singleton<GUIManager>.Instance.SaveMap();
            var png = ESAsync.Load<byte[]>("FogOfWar.WOTFTownFog1", null);
            // The first four bytes must be the standard PNG signature, showing the mask was stored
            // as a PNG.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);

            // Going to another level and back forces the fog to be rebuilt from the save.
            SaveScene.Level("EntranceForge");
            SaveScene.Level("WOTFTown");
            rig = SaveScene.Map("WOTFTown");
            EngineLoop.Step();
            // After the reload both revealed pixels stay clear while the corner is still fogged.
            Assert.Equal((0f, 0f, 1f), (rig.Fog.MaskTexture.GetPixel(80, 50).a, rig.Fog.MaskTexture.GetPixel(65, 50).a, rig.Fog.MaskTexture.GetPixel(5, 5).a));
            NoErrors();
        }
    }
}
