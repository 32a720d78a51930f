// Builds the options of a level: the in-game options menu (MainMenuController in its in-game form, with the graphics,
// sound and game settings controllers on the same object, their widgets wired as the scene wires them, and the control
// mapper), the level's graphics checks (camera, volumes) and the audio manager with its mixer.
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Rewired;
using Rewired.UI.ControlMapper;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using static Tests.Scenes.SaveScene;

namespace Tests.Scenes
{
    /// <summary>
    /// Holds the built menu and the same widget objects that are wired into the controllers, so a
    /// test that sets a value on them goes through the controllers' own change handlers.
    /// </summary>
    public sealed class OptionsScene
    {
        public GameManager Game;
        public MainMenuController Menu;
        public TMP_Dropdown Resolutions, Fps, Language;
        public Toggle FullScreen, MotionBlur, Antialiasing, VSync, Subtitles, Vibration, DamageNumbers, SmoothControls, Crosshair;
        public Slider Brightness, RenderScale, Master, Music, Sfx;
        public ControlMapper Mapper;
        public LanguageData[] MapperLanguages;
        public AudioMixer Mixer;
        public UniversalRenderPipelineAsset Pipeline;
        public LiftGammaGain Gain;
        public GameObject MotionBlurVolume;

        // The level "WOTFTown" with its input manager, localization, graphics checks and audio manager, then the GameManager
        // prefab with its render pipelines; the options menu waits, inactive, under the pause screen.
        public static OptionsScene Build()
        {
            var s = new OptionsScene();
            // Level loads the scene and creates the MainCamera-tagged camera, the GUIManager with
            // its inactive pause screen, and the King. Camera.main and the GUIManager singleton
            // used further down depend on it.
            Level("WOTFTown");
            new GameObject("Rewired Input Manager").AddComponent<InputManager>();
            new GameObject("Localization").AddComponent<Localization>();
            s.Pipeline = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
            var camera = Camera.main.gameObject;
            camera.AddComponent<CheckAntialiasing>();
            camera.AddComponent<CheckRenderScale>();
            var volume = new GameObject("GlobalVolume").AddComponent<Volume>();
            volume.sharedProfile = ScriptableObject.CreateInstance<VolumeProfile>();
            // The profile holds exactly one component, so components[0] below is this
            // LiftGammaGain.
            volume.sharedProfile.components.Add(ScriptableObject.CreateInstance<LiftGammaGain>());
            volume.gameObject.AddComponent<CheckBrightness>();
            s.Gain = (LiftGammaGain)volume.profile.components[0];
            s.MotionBlurVolume = new GameObject("MotionBlurVolume");
            s.MotionBlurVolume.AddComponent<CheckMotionBlur>();
            s.Mixer = new AudioMixer();
            var audio = new GameObject("AudioManager");
            // The audio object stays inactive until the empty clip lists and all six mixer groups
            // are set, so AudioManager wakes with every group present.
            audio.SetActive(false);
            var manager = audio.AddComponent<AudioManager>().Set("musicClips", new Audio[0]).Set("ambientClips", new Audio[0]);
            foreach (var group in new[] { "music", "ambient", "sfx", "gui", "dialog", "dialogKing" })
                manager.Set(group + "MixerGroup", new AudioMixerGroup(s.Mixer, group));
            audio.SetActive(true);

            // SceneConfig is a non-public nested type, so the empty array is created through
            // Array.CreateInstance with that type instead of a typed array literal.
            var sceneConfig = typeof(PipelinesManager).GetNestedType("SceneConfig", System.Reflection.BindingFlags.NonPublic);
            // The callback adds PipelinesManager, with the pipeline asset and no scene configs, to
            // the manager object before it is activated.
            s.Game = Managers(go => go.AddComponent<PipelinesManager>().Set("defaultPipeline", s.Pipeline)
                .Set("sceneConfigs", System.Array.CreateInstance(sceneConfig, 0)));
            // Has to come after Level, because BuildMenu parents the menu under the GUIManager's
            // pause screen.
            BuildMenu(s);
            EngineLoop.Step(2);
            // The main menu chose the language on the game's first start.
            if (!ESAsync.KeyExistsGlobal("LanguageIndex")) ESAsync.SaveGlobal("LanguageIndex", 0);
            return s;
        }

        // The pause menu's Options choice: the in-game options menu opens and its controllers start.
        public static OptionsScene Opened()
        {
            var s = Build();
            // Pauses through the input helper, then calls GoToOptionsMenu directly instead of
            // pressing a button. The five frames let the menu and its controllers run their first
            // updates.
            RewiredInput.Press("Pause");
            EngineLoop.Step(2);
            s.Menu.GoToOptionsMenu();
            EngineLoop.Step(5);
            return s;
        }

        // Backs out of an options page with the cancel button: the menu saves the game.
        public static bool Leave()
        {
            // Presses cancel, then waits in Saved for up to 20 s of real time. It returns false if
            // the save is still being written after that.
            RewiredInput.Press("UICancel");
            EngineLoop.Step(2);
            return Saved();
        }

        static void BuildMenu(OptionsScene s)
        {
            var go = Child(Singleton<GUIManager>.Instance.PauseScreen, "InGameOptions");
            // Kept inactive so that MainMenuController and the controllers added to this same
            // object don't wake before their fields are wired.
            go.SetActive(false);
            var menu = s.Menu = go.AddComponent<MainMenuController>();
            menu.inGameMenu = true;
            menu.optionsMenuCanvas = Add<Animator>(go, "OptionsCanvas");
            menu.graphicMenuCanvas = Add<Animator>(go, "GraphicsCanvas");
            menu.soundMenuCanvas = Add<Animator>(go, "SoundCanvas");
            menu.gameSettingsMenuCanvas = Add<Animator>(go, "GameSettingsCanvas");
            // The five in-game buttons are plain child objects assigned by field name.
            foreach (var name in new[] { "inGameContinue", "inGameOptions", "inGameHowToPlay", "inGameDifficulty", "inGameExit" })
                menu.Set(name, Child(go, name));
            s.Mapper = menu.controlMapper = Add<ControlMapper>(go, "ControlMapper");
            // Ten blank LanguageData assets are created. The same array goes to
            // languageControlsList and MapperLanguages, so a test can find which entry the menu
            // picks.
            s.MapperLanguages = new LanguageData[10];
            for (int i = 0; i < s.MapperLanguages.Length; i++) s.MapperLanguages[i] = ScriptableObject.CreateInstance<LanguageData>();
            menu.languageControlsList = s.MapperLanguages;
            var highlight = go.AddComponent<HighlightOptionsController>();
            foreach (var list in new[] { "baseMenuBTNs", "graphicMenuBTNs", "soundMenuBTNs", "gameSettingsMenuBTNs" })
                highlight.Set(list, new[] { Child(go, list + "0"), Child(go, list + "1"), Child(go, list + "2"), Child(go, list + "3") });

            var graphics = go.AddComponent<GraphicOptionsController>();
            // Private fields are set through Set, and public ones are assigned directly. In both
            // cases the widget's listener calls the controller's handler.
            graphics.Set("_dropdownResolutions", s.Resolutions = Dropdown(go, graphics.OnChangeValueResolutionDropdown));
            graphics.Set("_dropdownFPS", s.Fps = Dropdown(go, graphics.OnChangeValueFPSLimitDropdown));
            graphics._fullScreenToggle = s.FullScreen = Toggle(go, graphics.OnChangeValueFullScreen);
            graphics._motionBlurToggle = s.MotionBlur = Toggle(go, graphics.OnChangeValueMotionBlur);
            graphics._antialiasingToggle = s.Antialiasing = Toggle(go, graphics.OnChangeValueAntialiasing);
            graphics._VSyncToggle = s.VSync = Toggle(go, graphics.OnChangeValueVSync);
            graphics._brightnessSlider = s.Brightness = Slider(go, graphics.OnChangeValueBrightness);
            graphics._renderScaleSlider = s.RenderScale = Slider(go, graphics.OnChangeValueRenderScale);
            graphics._brightnessNumber = Add<TextMeshProUGUI>(go, "BrightnessNumber");
            graphics._renderScaleNumber = Add<TextMeshProUGUI>(go, "RenderScaleNumber");

            var sound = go.AddComponent<SoundOptionsController>();
            sound._masterSlider = s.Master = Slider(go, sound.OnChangeValueMasterVolume);
            sound._musicSlider = s.Music = Slider(go, sound.OnChangeValueMusicVolume);
            sound._sfxSlider = s.Sfx = Slider(go, sound.OnChangeValueSFXVolume);
            // The ambient, GUI and dialogue sliders are wired but not kept on the scene object.
            sound._ambientSlider = Slider(go, sound.OnChangeValueAmbientVolume);
            sound._guiSlider = Slider(go, sound.OnChangeValueGUIVolume);
            sound._dialoguesSlider = Slider(go, sound.OnChangeValueDialoguesVolume);
            // All six number labels share a single text object, so only the last label written can
            // be read back.
            sound._masterNumber = sound._musicNumber = sound._sfxNumber = sound._ambientNumber = sound._guiNumber = sound._dialoguesNumber =
                Add<TextMeshProUGUI>(go, "VolumeNumber");
            // The three feedback fields share a single MMFeedbacks object.
            sound.onChangeFeedbacks = sound.onChangeMusicFeedbacks = sound.onChangeSfxFeedbacks = Add<MMFeedbacks>(go, "VolumeFeedbacks");

            var settings = go.AddComponent<GameSettingsController>();
            settings.Set("languageDropdown", s.Language = Dropdown(go, settings.OnChangeValueLanguageDropdown));
            settings.Set("subtitlesToggle", s.Subtitles = Toggle(go, settings.OnChangeValueSubtitles));
            settings.Set("vibrationToggle", s.Vibration = Toggle(go, settings.OnChangeValueVibration));
            settings.Set("damageNumbersToggle", s.DamageNumbers = Toggle(go, settings.OnChangeValueDamageNumbers));
            settings.Set("smoothControlsToggle", s.SmoothControls = Toggle(go, settings.OnChangeValueSmoothControls));
            settings.Set("bowCrosshairToggle", s.Crosshair = Toggle(go, settings.OnChangeValueBowCrosshair));
        }

        /// <summary>
        /// Every call adds another child named "Dropdown", so these widgets can't be told apart by
        /// name, only through the returned references.
        /// </summary>
        static TMP_Dropdown Dropdown(GameObject menu, UnityEngine.Events.UnityAction changed)
        {
            var dropdown = Add<TMP_Dropdown>(menu, "Dropdown");
            // The new value is dropped and the handler takes no argument. A UI value set equal to
            // its current value raises no onValueChanged, so the handler does not run then.
            dropdown.onValueChanged.AddListener(_ => changed());
            return dropdown;
        }

        static Toggle Toggle(GameObject menu, UnityEngine.Events.UnityAction changed)
        {
            var toggle = Add<Toggle>(menu, "Toggle");
            toggle.onValueChanged.AddListener(_ => changed());
            return toggle;
        }

        static Slider Slider(GameObject menu, UnityEngine.Events.UnityAction changed)
        {
            var slider = Add<Slider>(menu, "Slider");
            // The range runs from 0 (the Slider default minimum) to 10, and wholeNumbers rounds
            // values. Setting 7.4 stores 7 before the handler runs.
            slider.maxValue = 10f;
            slider.wholeNumbers = true;
            slider.onValueChanged.AddListener(_ => changed());
            return slider;
        }
    }
}
