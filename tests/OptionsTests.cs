/*
 * Checks that the options menu applies each change immediately and that the values survive a
 * restart. Each test opens the options scene, sets UI controls directly, asserts the effect on
 * engine, mixer or game state with no engine step in between, and requires that leaving the menu
 * succeeds. It then calls EngineLoop.Reset to simulate a restart, reopens the menu and checks that
 * both the effects and the controls' own values were restored. The graphics checks are shared by
 * one helper so the same expectations hold before and after the restart.
 */
using MoreMountains.Tools;
using Rewired.UI.ControlMapper;
using Tests.Scenes;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class OptionsTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public OptionsTests(ITestOutputHelper o) { _out = o; }
        /// <summary>
        /// Routes any logged errors to the xUnit output so a failing test shows them.
        /// </summary>
        void NoErrors() => AssertNoErrors(_out);

        /// <summary>
        /// Pairs each control setting with its effect: resolution index 1 gives 1600x900, fps index
        /// 1 gives 60, brightness 8 gives a gain w of 0.48 and render scale 5 gives 0.5.
        /// </summary>
        static void AssertGraphicsApplied(OptionsScene s)
        {
            Assert.Equal((1600, 900, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
            Assert.Equal((60, 1), (Application.targetFrameRate, QualitySettings.vSyncCount));
            Assert.Equal(AntialiasingMode.SubpixelMorphologicalAntiAliasing, Camera.main.GetComponent<UniversalAdditionalCameraData>().antialiasing);
            // Float comparisons use four decimal places of precision.
            Assert.Equal(0.48f, s.Gain.gain.value.w, 4);
            Assert.Equal(0.5f, s.Pipeline.renderScale, 4);
        }

        [Fact]
        public void GraphicOptionsApplyAndAreFoundAgainAfterARestart()
        {
            var s = OptionsScene.Opened();
            s.Menu.GoToGraphicMenu();
            // Assigning the control values fires their handlers at once, which is why the helper
            // can assert the effects without stepping the loop.
            s.Resolutions.value = 1;
            s.Fps.value = 1;
            s.FullScreen.isOn = false;
            s.VSync.isOn = true;
            s.Antialiasing.isOn = true;
            s.MotionBlur.isOn = false;
            s.Brightness.value = 8f;
            s.RenderScale.value = 5f;
            AssertGraphicsApplied(s);
            // Leaving must report success before the restart; everything asserted afterwards has
            // to come back from what was stored.
            Assert.True(OptionsScene.Leave());

            EngineLoop.Reset();
            s = OptionsScene.Opened();
            AssertGraphicsApplied(s);
            // Motion blur was turned off, so its volume object must stay inactive after reloading.
            Assert.False(s.MotionBlurVolume.activeSelf);
            Assert.Equal((1, 1, false, true, true, false), (s.Resolutions.value, s.Fps.value, s.FullScreen.isOn, s.VSync.isOn, s.Antialiasing.isOn, s.MotionBlur.isOn));
            Assert.Equal((8f, 5f), (s.Brightness.value, s.RenderScale.value));
            NoErrors();
        }

        [Fact]
        public void VolumesReachTheMixerAndAreFoundAgainAfterARestart()
        {
            var s = OptionsScene.Opened();
            s.Menu.GoToSoundMenu();
            s.Music.value = 5f;
            s.Master.value = 8f;
            s.Mixer.GetFloat("musicVolume", out float music);
            // With music at 5 and master at 8, the mixer's music parameter is asserted at -18.
            Assert.Equal(-18f, music, 3);
            Assert.True(OptionsScene.Leave());

            EngineLoop.Reset();
            s = OptionsScene.Opened();
            s.Mixer.GetFloat("musicVolume", out music);
            s.Mixer.GetFloat("sfxVolume", out float sfx);
            // Mixer values are rounded to hundredths before comparing; the sfx slider was left at
            // 10, yet its mixer value reads -8.4.
            Assert.Equal((-18f, -8.4f), (Mathf.Round(music * 100f) / 100f, Mathf.Round(sfx * 100f) / 100f));
            Assert.Equal((8f, 5f, 10f), (s.Master.value, s.Music.value, s.Sfx.value));
            NoErrors();
        }

        [Fact]
        public void GameSettingsReachTheGameManagerAndTheControlMapper()
        {
            var s = OptionsScene.Opened();
            s.Menu.GoToGameSettingsMenu();
            // The aiming aid starts on, so turning the crosshair off below can be seen switching
            // it.
            Assert.True(MMFollowTarget.AimingAid);
            s.Language.value = 1;
            // Chained assignment turns all five toggles off in one statement; the crosshair toggle
            // drives the static aiming-aid flag.
            s.Subtitles.isOn = s.Vibration.isOn = s.DamageNumbers.isOn = s.SmoothControls.isOn = s.Crosshair.isOn = false;
            Assert.Equal(("Spanish", false, false, false, false, false),
                (s.Game.gameLanguage, s.Game.haveSubtitles, s.Game.haveVibration, s.Game.haveDamageNumbers, s.Game.smoothControl, MMFollowTarget.AimingAid));
            Assert.True(OptionsScene.Leave());
            // After leaving, the control mapper's language is the entry at the same index, 1, as
            // the chosen game language.
            Assert.Same(s.MapperLanguages[1], s.Mapper.language);
            s.Menu.GoToControlMenu();
            Assert.True(s.Mapper.isOpen);

            EngineLoop.Reset();
            s = OptionsScene.Opened();
            Assert.Equal((false, false, false, false), (s.Game.haveSubtitles, s.Game.haveVibration, s.Game.haveDamageNumbers, s.Game.smoothControl));
            Assert.Equal((1, false, false), (s.Language.value, s.Subtitles.isOn, s.Crosshair.isOn));
            Assert.Same(s.MapperLanguages[1], s.Mapper.language);
            // The language is read with LoadGlobal, so it is stored outside the save slots.
            Assert.Equal("Spanish", ESAsync.LoadGlobal("GameLanguage", ""));
            NoErrors();
        }
    }
}
