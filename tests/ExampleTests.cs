/*
 * Drives the main menu through a MenuHost fed with named input lines, then checks the scene it
 * loads and the slot files it writes in the test's save folder. Each test starts from GameTest's
 * empty folder, so a slot file exists only once the menu or the test writes it. The third test
 * starts the menu twice to see that a setting outlives the first run.
 */
using System.IO;
using Example;
using MoreMountains.CorgiEngine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    // The start: the example's own scene and input lines, through the main menu's code.
    public class ExampleTests : GameTest
    {
        /// <summary>
        /// The menu starts before any line is fed, and each line is sent in order; the host comes
        /// back unfinished so a test can keep sending input before Finish.
        /// </summary>
        static MenuHost Play(params string[] lines)
        {
            var host = new MenuHost(null);
            host.Start();
            foreach (var line in lines) host.Input(line);
            return host;
        }

        /// <summary>
        /// Slot n lives in savefile{n}.save inside the test's own save folder; slot 1 is
        /// savefile1.save.
        /// </summary>
        string SlotFile(int slot) => Path.Combine(SaveFolder, $"savefile{slot}.save");

        [Fact]
        public void NewGameInAnEmptySlotWritesTheSlotAndLoadsTheNewGameScene()
        {
            // Files, slot 1, then Hard among Easy, Normal, Hard.
            Play("UISubmit", "UISubmit", "UIHorizontal+", "UISubmit").Finish();

            Assert.Equal(MainMenuScene.NewGameScene, SceneManager.GetActiveScene().name);
            var file = new ES3File(SlotFile(1), true);
            Assert.Equal("WOTFTown", file.Load("ActualSceneName", ""));
            Assert.Equal(Difficulty.Hard, file.Load("difficulty", Difficulty.Normal));
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void UsedSlotsAreDeletedOnlyAfterConfirmationAndContinueFromTheirScene()
        {
            // Slots 2 and 3 start as used games in the same scene with five hearts, and Sync puts
            // each on disk before the menu starts.
            foreach (var slot in new[] { 2, 3 })
            {
                var saved = new ES3File(SlotFile(slot), true);
                saved.Save("ActualSceneName", "OrbTempleOutside");
                saved.Save("nHearts", 5);
                saved.Sync();
            }

            // Files, slot 3: delete, cancel, delete, confirm.
            var host = Play("UISubmit", "UIHorizontal+", "UIHorizontal+", "UIDelete", "UICancel");
            Assert.True(ESAsync.SlotExists(3));
            host.Input("UIDelete");
            host.Input("UISubmit");
            Assert.False(new ES3File(SlotFile(3), true).KeyExists("ActualSceneName"));

            // Slot 2: start it, confirm.
            foreach (var line in new[] { "UIHorizontal-", "UISubmit", "UISubmit" }) host.Input(line);
            host.Finish();
            Assert.Equal("OrbTempleOutside", SceneManager.GetActiveScene().name);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void AVolumeSetOnTheSoundPageReachesTheMixerAndIsFoundAgainOnTheNextStart()
        {
            // Options, Sound, the music slider one step down, back (the menu saves).
            var host = Play("UIVertical-", "UISubmit", "UIVertical-", "UIVertical-", "UISubmit", "UIHorizontal-", "UICancel");
            host.Finish();
            host.Scene.Mixer.GetFloat("musicVolume", out float music);
            // One step down on the music slider reads -3 in the mixer, and the restarted menu must
            // find both that value and a slider at 9.
            Assert.Equal(-3f, music, 3);

            host = Play();
            host.Scene.Mixer.GetFloat("musicVolume", out music);
            Assert.Equal(-3f, music, 3);
            Assert.Equal(9f, GameObject.Find("Music").GetComponent<UnityEngine.UI.Slider>().value);
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
