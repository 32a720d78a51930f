using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using Com.LuisPedroFonseca.ProCamera2D;
using Fungus;
using TMPro;
using UnityEngine.Timeline;
using UnityEngine;
using UnityEngine.Audio;
using static Tests.Scenes.KingScene;

namespace Tests.Scenes
{
    // The audio, dialogue, HUD and effect objects that a level holds, built from the game's classes as its scene wires them.
    public static class MediaScene
    {
        // The game's audio mixer: one group per audio type, each with its exposed volume (dB).
        public static readonly string[] MixerParameters =
            { "musicVolume", "ambientVolume", "sfxVolume", "guiVolume", "dialogVolume", "kingDialogVolume", "masterDialogVolume" };

        /// <summary>
        /// Builds one mixer whose exposed parameters all start at 0 dB, and five groups on it.
        /// kingDialogVolume and masterDialogVolume have no group of their own.
        /// </summary>
        public static AudioMixerGroup[] MixerGroups()
        {
            var values = new Dictionary<string, float>();
            foreach (var p in MixerParameters) values[p] = 0f;
            var mixer = new AudioMixer(values) { name = "MainMixer" };
            // The order is fixed because AudioManager reads indexes 0 to 4 as music, ambient, sfx,
            // gui and dialog. Db on any of these groups reads the same shared mixer.
            return System.Array.ConvertAll(new[] { "Music", "Ambient", "Sfx", "Gui", "Dialog" }, n => new AudioMixerGroup(mixer, n));
        }

        // A scene's AudioManager with its music and ambient clips on the mixer's groups (inactive until the scene wakes).
        public static GameObject AudioManager(AudioMixerGroup[] groups, bool kingExists, params (AudioClip clip, float volume, bool ambient)[] clips)
        {
            // Kept inactive so the AudioManager's fields are all set before it wakes. Added to an
            // active object, it would wake with empty fields.
            var go = new GameObject("AudioManager");
            go.SetActive(false);
            var music = new List<Audio>();
            var ambient = new List<Audio>();
            // Each clip goes to the ambient or the music list by its flag. Within each list, clips
            // keep the order given.
            foreach (var (clip, volume, isAmbient) in clips) (isAmbient ? ambient : music).Add(new Audio { clip = clip, volume = volume });
            // `groups` must hold at least five entries. kingNoExist is the inverse of
            // `kingExists`.
            Add<global::AudioManager>(go, ("musicMixerGroup", groups[0]), ("ambientMixerGroup", groups[1]), ("sfxMixerGroup", groups[2]),
                ("guiMixerGroup", groups[3]), ("dialogMixerGroup", groups[4]), ("musicClips", music.ToArray()),
                ("ambientClips", ambient.ToArray()), ("kingNoExist", !kingExists), ("musicLoop", true), ("ambientLoop", true));
            return go;
        }

        // The King's footstep, stop and landing sounds on his feedbacks, as his prefab holds them; gives the left footstep's.
        public static RandomAudioFeedback KingSounds(KingScene king, AudioClip clip)
        {
            // Every feedback gets its own RandomAudioFeedback, all with the same single clip.
            RandomAudioFeedback Sound(MMFeedbacks feedbacks)
            {
                var audio = feedbacks.gameObject.AddComponent<RandomAudioFeedback>();
                audio.Clips = new[] { clip };
                return audio;
            }
            // Right footstep, stop and landing are set up first. The left footstep's feedback is
            // returned so the caller can watch that one.
            var movement = king.King.GetComponent<CharacterHorizontalMovement>();
            Sound(movement.runFootStepFeedbackRight);
            Sound(movement.stopRunFeedback);
            Sound(king.King.GetComponent<CharacterJump>().JustGroundedFeedbacks);
            return Sound(movement.runFootStepFeedbackLeft);
        }

        // A platform whose AudioOverride changes the sounds while the King stands on it.
        public static AudioOverride AudioOverrideZone(Vector3 position, params (string field, object value)[] fields)
        {
            var go = new GameObject("AudioOverridePlatform");
            go.layer = LayerMask.NameToLayer("Platforms");
            go.transform.position = position;
            // A 10 by 1 unit collider, centred on `position`.
            go.AddComponent<BoxCollider2D>().size = new Vector2(10f, 1f);
            return Add<AudioOverride>(go, fields);
        }

        // Another component of the type on the object (blocks and commands stand side by side), with its fields set.
        public static T New<T>(GameObject go, params (string field, object value)[] fields) where T : Component
        {
            // AddComponent adds a further instance even when the object already has one of this
            // type. The fields are set after it is added, so on an active object Awake has already
            // run with the defaults.
            var c = go.AddComponent<T>();
            foreach (var (field, value) in fields) Set(c, field, value);
            return c;
        }

        // A block of the flowchart running the given commands (components on the flowchart's object) in order.
        public static Block Block(Flowchart flowchart, string name, params Command[] commands)
        {
            var block = New<Block>(flowchart.gameObject, ("blockName", name));
            // The commands run in the order given, after any the block already lists.
            block.CommandList.AddRange(commands);
            return block;
        }

        // The scene's localization with its table, in the language given.
        public static Localization Localization(string csv, string language)
        {
            var localization = new GameObject("Localization").AddComponent<Localization>();
            // The file must be in place before the language is chosen, because that language's
            // strings come from it.
            localization.LocalizationFile = new TextAsset(csv) { name = "Localization" };
            localization.SetActiveLanguage(language, true);
            return localization;
        }

        // The scene's say dialog, writing into its story text.
        public static SayDialog SayDialog(out TMP_Text storyText)
        {
            var go = new GameObject("SayDialog");
            go.AddComponent<CanvasGroup>();
            // The caller also gets the text so it can read what the dialog writes.
            storyText = Ui(go, "StoryText").AddComponent<TextMeshProUGUI>();
            return Add<SayDialog>(go, ("storyText", storyText));
        }

        // The main camera with ProCamera2D and its shake extension.
        public static ProCamera2D Camera()
        {
            var go = new GameObject("Main Camera");
            // The tag lets Camera.main find this camera.
            go.tag = "MainCamera";
            // An orthographic size of 10 shows 20 world units vertically.
            go.AddComponent<UnityEngine.Camera>().orthographicSize = 10f;
            var camera = go.AddComponent<ProCamera2D>();
            go.AddComponent<ProCamera2DShake>();
            return camera;
        }

        // A timeline whose ProCamera2D track adds the director's "door" target as the camera's target at the given second.
        public static TimelineAsset CameraTargetTimeline(float start)
        {
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            var clip = timeline.CreateTrack<PC2DAddOrRemoveCameraTargetTrack>("Camera").CreateClip<PC2DAddOrRemoveCameraTargetClip>();
            // The clip lasts one second from `start`. For example, a start of 3 covers seconds 3
            // to 4.
            clip.start = start;
            clip.duration = 1f;
            var asset = (PC2DAddOrRemoveCameraTargetClip)clip.asset;
            // The director must bind a Transform under the name "door". Without that binding the
            // clip has no target to add.
            asset.cameraTarget = new ExposedReference<Transform> { exposedName = "door" };
            asset.template.action = PC2DAddOrRemoveCameraTarget.Add;
            return timeline;
        }

        // The piano with its UI: its octave's notes, two note sources, the panels, the note grid, a prompt prefab (a button
        // and its success and fail marks per platform), and the music sheets list with the given items.
        public static PianoController Piano(AudioClip[] notes, params MusicSheetsListItem[] items)
        {
            var go = new GameObject("Piano");
            // Stays inactive while built and when returned, so PianoController wakes only once the
            // caller activates it.
            go.SetActive(false);
            go.AddComponent<Animator>();
            var ui = Ui(go, "PianoUI");
            RectTransform Rect(string name) => Ui(ui, name).GetComponent<RectTransform>();
            var prompt = EngineLoop.Prefab("PianoPrompt");
            var content = Child(prompt, "Content");
            // The prompt holds 4 platforms of 14 buttons each, 56 in all. Every button has Success
            // and Fail children and starts hidden.
            for (int p = 0; p < 4; p++)
            {
                var platform = Child(content, "Platform" + p);
                for (int b = 0; b < 14; b++)
                {
                    var button = Child(platform, "Button" + b);
                    Child(button, "Success");
                    Child(button, "Fail");
                    button.SetActive(false);
                }
            }
            var promptScript = Add<PianoPrompt>(prompt, ("content", content.transform), ("sharpText", Add<TextMeshProUGUI>(Child(prompt, "Sharp"))));
            var list = Ui(ui, "MusicSheets");
            // The list is inactive while the items are moved in and MusicSheetsList is added. It
            // wakes on the next line with its fields and items already in place.
            list.SetActive(false);
            var listContent = Ui(list, "Content");
            foreach (var item in items)
            {
                // The items are reparented without keeping world position, so they take the list's
                // layout.
                item.transform.SetParent(listContent.transform, false);
                item.gameObject.SetActive(true);
            }
            var sheets = Add<MusicSheetsList>(list, ("listViewport", list.GetComponent<RectTransform>()),
                ("listContent", listContent.GetComponent<RectTransform>()));
            list.SetActive(true);
            GameObject Button(string name) => Ui(ui, name);
            // There is one selectable octave, order 0. Each Rect call makes a new child, so there
            // are 12 rows and 8 columns, all named "Row" or "Col". The int arrays only set the
            // count.
            return Add<PianoController>(go, ("octaves", new[] { new PianoController.Octave { order = 0, selectable = true, notes = notes } }),
                ("pianoPromptPrefab", promptScript), ("audioSources", new[] { Add<AudioSource>(Child(go, "Note1")), Add<AudioSource>(Child(go, "Note2")) }),
                ("kingTargetPosition", Child(go, "KingSeat").transform), ("leftPanel", Rect("Left")), ("rightPanel", Rect("Right")),
                ("bottomPanel", Rect("Bottom")), ("scaleText", Add<TextMeshProUGUI>(Button("Scale"))), ("sharpText", Add<TextMeshProUGUI>(Button("Sharp"))),
                ("pcSharpTones", Button("PcSharp")), ("sharpTonesButton", Button("SharpButton")), ("acceptButton", Button("Accept")),
                ("backButton", Button("Back")), ("stopButton", Button("Stop")), ("musicSheetsList", sheets),
                ("notesRows", System.Array.ConvertAll(new int[12], _ => Rect("Row"))), ("notesCols", System.Array.ConvertAll(new int[8], _ => Rect("Col"))),
                ("audienceAnimator", Add<Animator>(Child(go, "Audience"))), ("pianoFlowChartCollider", Add<BoxCollider2D>(go)));
        }

        // A music sheet of the piano's list: its notes and the song the King then plays.
        public static MusicSheetsListItem MusicSheet(string id, AudioClip song, params PianoController.PianoNote[] notes)
        {
            var go = new GameObject(id);
            // Stays inactive until Piano reparents and activates it.
            go.SetActive(false);
            go.AddComponent<RectTransform>();
            go.AddComponent<Animator>();
            // There are no octave entries, only notes. The song plays at volume 0.7.
            return Add<MusicSheetsListItem>(go, ("id", id), ("nameText", Add<TextMeshProUGUI>(Ui(go, "Name"))), ("musicClip", song),
                ("volume", 0.7f), ("musicSheet", new PianoController.MusicSheetNotes { notes = notes, octaves = new int[0] }));
        }

        /// <summary>
        /// Reads an exposed parameter through the group's mixer.
        /// </summary>
        public static float Db(AudioMixerGroup group, string parameter)
        {
            group.audioMixer.GetFloat(parameter, out var value);
            return value;
        }
    }
}
