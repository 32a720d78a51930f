/*
 * Runs all game audio as a component kept across scene loads, grouping sources into music,
 * ambient, sfx, GUI and dialog channels that each feed an AudioMixerGroup whose exposed dB
 * parameter carries the user volume. When a scene brings its own manager, Awake makes it the
 * instance. It takes over the previous manager's sources that play clips it also lists and builds
 * sources for the rest, and SceneTransition crossfades old against new before destroying the old
 * manager. Clips started at runtime are registered by controller instance id so callers can pause,
 * stop or retune them. Standing on an AudioOverride swaps volumes, mixer groups and movement clips
 * until the player steps off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.DevTools.Extensions;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Fields named ...Volume hold linear 0–1 user levels. The Set...Volume methods map them onto mixer
/// dB between a floor and a per-channel ceiling, and ChangeVolume or ChangeDialogVolume reapply
/// them whenever an inspector slider moves.
/// </summary>
public class AudioManager : MonoBehaviour
{
    #region Singleton Settings

    /// <summary>
    /// Overwritten by every Awake, so it points at the newest manager; the one it replaced is held
    /// in _oldInstance until SceneTransition destroys it.
    /// </summary>
    private static AudioManager _instance;

    /// <summary>
    /// No lazy creation or lookup happens here: reads return null until some manager has run Awake.
    /// </summary>
    public static AudioManager Instance
    {
        get
        {
            return _instance;
        }
    }

    #endregion

    #region Public

    #region Inspector Fields

    /// <summary>
    /// Has no initializer, so it is 0 until LoadPersistentData reads the saved value. It multiplies
    /// music, ambient, sfx, GUI and the dialog master level before they are mapped to dB, but not
    /// the separate dialog and king dialog levels.
    /// </summary>
    [SerializeField, Range(0f, 1f), Label("User volume"), OnValueChanged(nameof(ChangeVolume)), BoxGroup("Master")]
    private float masterVolume;

    [SerializeField, Range(0f, 1f), Label("User volume"), OnValueChanged(nameof(ChangeVolume)), BoxGroup("Music")]
    private float musicVolume = 0.5f;

    /// <summary>
    /// Not serialized, so these stay at one second. In TransitionMusic the old manager's fade-out
    /// and this manager's fade-in set both the fade lengths and the crossfade offset.
    /// </summary>
    private float musicFadeIn = 1;
    private float musicFadeOut = 1;

    /// <summary>
    /// Copied onto every music AudioSource this manager creates or takes over, and onto clips
    /// played with AudioType.Music.
    /// </summary>
    [SerializeField, Label("Bypass Reverb Zones"), BoxGroup("Music")]
    private bool musicBypassReverbZones = true;

    /// <summary>
    /// Loaded from the saved ambientVolume setting and re-sent to the mixer by SetMasterVolume,
    /// ChangeVolume and RestoreBackup.
    /// </summary>
    [SerializeField, Range(0f, 1f), Label("User volume"), OnValueChanged(nameof(ChangeVolume)), BoxGroup("Ambient")]
    private float ambientVolume = 0.5f;

    /// <summary>
    /// Not serialized, one second each. Besides TransitionAmbient, ambientFadeOut also times the
    /// sfx pause in InterTransitionScene.
    /// </summary>
    private float ambientFadeIn = 1;
    private float ambientFadeOut = 1;

    /// <summary>
    /// Applied to the sfx mixer parameter with sfxCurrentMaxDb as the ceiling; RestoreBackup puts
    /// back the value captured by BackupAudioSettings.
    /// </summary>
    [SerializeField, Range(0f, 1f), Label("User volume"), OnValueChanged(nameof(ChangeVolume)), BoxGroup("Sfx")]
    private float sfxVolume = 0.5f;

    [SerializeField, Range(0f, 1f), Label("User Volume"), OnValueChanged(nameof(ChangeVolume)), BoxGroup("GUI")]
    private float guiVolume = 1f;

    /// <summary>
    /// Drives the masterDialogVolume mixer parameter through SetMasterDialogVolume. It is also the
    /// value the saved dialogues setting loads into, and GetChaneVolume reports it for
    /// AudioType.Dialog.
    /// </summary>
    [SerializeField, Range(0f, 1f), Label("User volume"), OnValueChanged(nameof(ChangeDialogVolume)),
     BoxGroup("Dialog")]
    private float dialogMasterVolume = 1f;

    /// <summary>
    /// This level and the king level drive the dialogVolume and kingDialogVolume mixer parameters.
    /// Neither is multiplied by masterVolume, which reaches dialog only through the master dialog
    /// level.
    /// </summary>
    [SerializeField, Range(0f, 1f), Label("No King Volume"), OnValueChanged(nameof(ChangeDialogVolume)),
     BoxGroup("Dialog")]
    private float dialogVolume = 1f;

    [SerializeField, Range(0f, 1f), Label("King Volume"), OnValueChanged(nameof(ChangeDialogVolume)),
     BoxGroup("Dialog")]
    private float dialogKingVolume = 1f;
    #endregion
    
    /// <summary>
    /// Returns the linear loudness a caller should expect for a channel, combining the channel's
    /// user level with masterVolume; no mixer dB value is read here.
    /// </summary>
    public float GetChaneVolume(AudioType audioType)
    {
        // Dialog maps to dialogMasterVolume rather than dialogVolume, while KingDialog maps to the
        // king-specific level. Any value outside the six enum members throws
        // ArgumentOutOfRangeException.
        float volumeByType = audioType switch
        {
            AudioType.Music => musicVolume,
            AudioType.Ambient => ambientVolume,
            AudioType.Sfx => sfxVolume,
            AudioType.Gui => guiVolume,
            AudioType.Dialog => dialogMasterVolume,
            AudioType.KingDialog => dialogKingVolume,
            _ => throw new ArgumentOutOfRangeException(nameof(audioType), audioType, null)
        };

        // Example: musicVolume 0.5 and masterVolume 0.8 give 0.4; a master of 0 makes every
        // channel report 0.
        return volumeByType * masterVolume;
    }
    
    /// <summary>
    /// Reads the dB value currently on the exposed musicVolume parameter, which can be an
    /// in-between value while a TransitionMusicVolume fade is running.
    /// </summary>
    public float GetCurrentMaxDBMusic()
    {
        var dbVolume = 0f;
        // The bool that GetFloat returns is discarded, so the caller cannot tell whether the mixer
        // actually exposes this parameter.
        musicMixerGroup.audioMixer.GetFloat("musicVolume", out dbVolume);

        return dbVolume;
    }

    /// <summary>
    /// Same read as the music version, against the ambient mixer's exposed ambientVolume parameter.
    /// </summary>
    public float GetCurrentMaxDBAmbient()
    {
        var dbVolume = 0f;
        ambientMixerGroup.audioMixer.GetFloat("ambientVolume", out dbVolume);

        return dbVolume;
    }

    /// <summary>
    /// Same read against the sfx mixer's exposed sfxVolume parameter, which SetSfxVolume and
    /// TransitionSfxVolume write.
    /// </summary>
    public float GetCurrentMaxDBSFX()
    {
        var dbVolume = 0f;
        sfxMixerGroup.audioMixer.GetFloat("sfxVolume", out dbVolume);

        return dbVolume;
    }

    #region Music

    /// <summary>
    /// Sign selects the transition order in TransitionMusic. At 0 the old fade-out and new fade-in
    /// start together. A positive value delays the new fade-in by that fraction of the old
    /// fade-out, and a negative value delays the old fade-out by that fraction of the new fade-in.
    /// </summary>
    [SerializeField, Range(-1f, 1f), Label("CrossFade"), BoxGroup("Music")]
    private float musicCrossFade = 0;

    /// <summary>
    /// dB ceiling reached at full volume when a setter is called with safe true; with safe false
    /// the ceiling becomes 20 dB instead.
    /// </summary>
    [SerializeField, Range(-80f, 20f), Label("TopLimitDB"), BoxGroup("Music")]
    private float musicCurrentMaxDb;

    /// <summary>
    /// Applied to created music sources and also forced onto sources taken over from the previous
    /// manager.
    /// </summary>
    [SerializeField, Label("Loop"), BoxGroup("Music")]
    private bool musicLoop = false;

    /// <summary>
    /// When true, every remaining music source of the previous manager is taken over regardless of
    /// its clip or volume.
    /// </summary>
    [SerializeField, Label("Keep Old Clips"), BoxGroup("Music")]
    private bool forcePlayOldClips = false;

    [SerializeField, Required, Label("Mixer Group"), BoxGroup("Music")]
    private AudioMixerGroup musicMixerGroup;

    /// <summary>
    /// InitializeMusic first drops entries without a clip, and each remaining entry supplies the
    /// clip, target volume and the four controller flags of one source.
    /// </summary>
    [SerializeField, Label("Clips"), BoxGroup("Music"), ReorderableList]
    private Audio[] musicClips;

    #endregion

    #region Ambient

    /// <summary>
    /// Same sign rules as musicCrossFade, applied in TransitionAmbient.
    /// </summary>
    [SerializeField, Range(-1f, 1f), Label("CrossFade"), BoxGroup("Ambient")]
    private float ambientCrossFade = 0;

    /// <summary>
    /// dB ceiling for the ambient mapping when safe is true.
    /// </summary>
    [SerializeField, Range(-80f, 20f), Label("TopLimitDB"), BoxGroup("Ambient")]
    private float ambientCurrentMaxDb;

    [SerializeField, Label("Loop"), BoxGroup("Ambient")]
    private bool ambientLoop;

    [SerializeField, Label("Bypass Reverb Zones"), BoxGroup("Ambient")]
    private bool ambientBypassReverbZones = false;

    /// <summary>
    /// Marked Required, and replaced for every ambient source while an AudioOverride with an
    /// ambient mixer is active.
    /// </summary>
    [SerializeField, Required, Label("MixerGroup"), BoxGroup("Ambient")]
    private AudioMixerGroup ambientMixerGroup;

    /// <summary>
    /// Filtered of empty entries in InitializeAmbient. A clip already played by a taken-over source
    /// gets no new source.
    /// </summary>
    [SerializeField, Label("Clips"), BoxGroup("Ambient"), ReorderableList]
    private Audio[] ambientClips;

    #endregion

    #region Sfx

    [SerializeField, Label("Bypass Reverb Zones"), BoxGroup("Sfx")]
    private bool sfxBypassReverbZones;

    /// <summary>
    /// When true, InitializeSfx moves every live sfx source of the previous manager under this one
    /// so sounds in progress survive the scene change.
    /// </summary>
    [SerializeField, Label("Keep Old Clips"), BoxGroup("Sfx")]
    private bool keepSfxOldClips;

    [SerializeField, Required, Label("MixerGroup"), BoxGroup("Sfx")]
    private AudioMixerGroup sfxMixerGroup;

    /// <summary>
    /// Defaults to 3 dB below unity, so a full sfx slider with safe true writes -3 dB to the mixer.
    /// </summary>
    [SerializeField, Range(-80f, 20f), Label("TopLimitDB"), OnValueChanged(nameof(ChangeVolume)),
     BoxGroup("Sfx")]
    private float sfxCurrentMaxDb = -3f;

    #endregion

    #region GUI

    /// <summary>
    /// dB ceiling for the GUI mapping; GUI sources are created only by PlayClip.
    /// </summary>
    [SerializeField, Range(-80f, 20f), Label("TopLimitDB"), OnValueChanged(nameof(ChangeVolume)),
     BoxGroup("GUI")]
    private float guiCurrentMaxDb = 0;

    [SerializeField, Required, Label("GUI MixerGroup"), BoxGroup("GUI")]
    private AudioMixerGroup guiMixerGroup;

    #endregion

    #region Dialog

    /// <summary>
    /// Upper end of the master dialog mapping in SetMasterDialogVolume.
    /// SetAbsoluteDbDialogMasterVolume overwrites it and writes it to the mixer directly.
    /// </summary>
    [SerializeField, Range(-80f, 20f), Label("Master dB"), OnValueChanged(nameof(ChangeDialogVolume)),
     BoxGroup("Dialog")]
    private float absoluteDbDialogMaster;

    /// <summary>
    /// Routes AudioType.Dialog clips, and its mixer also owns the dialogVolume and
    /// masterDialogVolume parameters.
    /// </summary>
    [SerializeField, Required, Label("No King MixerGroup"), BoxGroup("Dialog")]
    private AudioMixerGroup dialogMixerGroup;

    /// <summary>
    /// InitializeDialog replaces a missing value with dialogMixerGroup, so king dialog then shares
    /// the regular dialog group.
    /// </summary>
    [SerializeField, Required, Label("King MixerGroup"), BoxGroup("Dialog")]
    private AudioMixerGroup dialogKingMixerGroup;

    [SerializeField, Label("Bypass Reverb Zones"), BoxGroup("Dialog")]
    private bool dialogBypassReverbZones;

    #endregion

    #region Default Values

    /// <summary>
    /// Written into the run footstep feedbacks during Awake, before Start's CreateBackup, so the
    /// backup captures these defaults rather than what the feedbacks held before.
    /// </summary>
    [SerializeField, BoxGroup("Default Values")]
    private AudioClip[] defaultStepClips;

    [SerializeField, BoxGroup("Default Values")]
    private AudioClip[] defaultStopRunClips;

    /// <summary>
    /// When set, Start skips CreateBackup, so no movement clips are saved and a later RestoreBackup
    /// writes back whatever the backup fields hold.
    /// </summary>
    [SerializeField]
    private bool kingNoExist;

    #endregion

    #endregion

    #region Private

    #region Scale Cache

    /// <summary>
    /// Pitch last requested through the Scale methods. Clips created later by PlayClip or
    /// PlaySpatialClip start at this pitch when they are scalable, so they match sources already
    /// scaled.
    /// </summary>
    private float _currentMusicScale = 1f;
    private float _currentAmbientScale = 1f;
    private float _currentSfxScale = 1f;
    private float _currentGuiScale = 1f;
    private float _currentDialogScale = 1f;

    #endregion

    #region Buffers

    /// <summary>
    /// The manager this one replaced. It lets the Initialize methods take its sources over and lets
    /// the transitions fade its remaining sources; SceneTransition destroys it and clears this
    /// field.
    /// </summary>
    private AudioManager _oldInstance;
    /// <summary>
    /// Per-channel parent objects under this manager. Created sources hang below them, so
    /// destroying the manager destroys its remaining sources too.
    /// </summary>
    private GameObject _musicGameObject;
    private GameObject _ambientGameObject;
    private GameObject _sfxGameObject;
    private GameObject _guiGameObject;
    private GameObject _dialogGameObject;

    /// <summary>
    /// Per-channel controllers that the Play, Pause, Stop, Mute and Scale methods walk.
    /// DestroyAudioSource prunes destroyed entries from all of them.
    /// </summary>
    private readonly List<AudioSourceController> _musicSources = new List<AudioSourceController>();
    private readonly List<AudioSourceController> _ambientSources = new List<AudioSourceController>();
    private readonly List<AudioSourceController> _sfxSources = new List<AudioSourceController>();
    private readonly List<AudioSourceController> _guiSources = new List<AudioSourceController>();
    private readonly List<AudioSourceController> _dialogSources = new List<AudioSourceController>();

    /// <summary>
    /// Runtime clips keyed by their controller's instance id, which is the handle PlayClip and
    /// PlaySpatialClip return. Removing a key ends id-based control but leaves the controller in
    /// its channel list.
    /// </summary>
    private readonly Dictionary<int, AudioSourceController> _additionalSources =
        new Dictionary<int, AudioSourceController>();

    /// <summary>
    /// Sources taken over from the previous manager. They are kept apart until SceneTransition has
    /// rerouted them to this manager's mixer groups and finished the crossfade, then merged into
    /// the channel lists.
    /// </summary>
    private readonly List<AudioSourceController> _conservedMusicSources = new List<AudioSourceController>();
    private readonly List<AudioSourceController> _conservedAmbientSources = new List<AudioSourceController>();

    /// <summary>
    /// Handles of the last pitch ramps per channel, so a new Scale call can stop ramps still
    /// running before it starts its own.
    /// </summary>
    private readonly List<Coroutine> _musicScaleCoroutines = new List<Coroutine>();
    private readonly List<Coroutine> _ambientScaleCoroutines = new List<Coroutine>();
    private readonly List<Coroutine> _sfxScaleCoroutines = new List<Coroutine>();

    /// <summary>
    /// Used as a cancellation marker: each volume transition stores its maxHzVariant and exits once
    /// a later setter stores a different value.
    /// </summary>
    private float _nextHzMusicVariant;
    private float _nextHzAmbientVariant;
    private float _nextHzSfxVariant;
    /// <summary>
    /// dB floors: any audible level is mapped starting from these, while levels under 0.01 are
    /// mapped starting from -80 dB.
    /// </summary>
    private readonly int dbCommonLimit = -30;
    private readonly int dbDialogLimit = -25;

    private List<AudioClip> _audioClips = new List<AudioClip>();

    /// <summary>
    /// Snapshot taken by BackupAudioSettings when the player first steps onto an AudioOverride, and
    /// written back by RestoreBackup.
    /// </summary>
    private float _masterVolumeBackup;
    private float _musicVolumeBackup;
    private float _ambientVolumeBackup;
    private float _sfxVolumeBackup;
    private AudioMixerGroup _musicMixerGroupBackup;
    private AudioMixerGroup _ambientMixerGroupBackup;
    private AudioMixerGroup _sfxMixerGroupBackup;
    private AudioMixerGroup _dialogMixerGroupBackup;

    /// <summary>
    /// Clip arrays of the footstep, stop-run and landing feedbacks as they were at Start, restored
    /// when an override ends.
    /// </summary>
    private AudioClip[] _footStepLeftClipsBackup;
    private AudioClip[] _footStepRightClipsBackup;
    private AudioClip[] _stopRunClipsBackup;
    private AudioClip[] _landingClipsBackup;

    #endregion

    #region Flags

    /// <summary>
    /// Set by InterTransitionScene. FadeIn stops early while it is true, and PlayClip or
    /// PlaySpatialClip with playInTransitions false refuse to play.
    /// </summary>
    private bool _isInterTransitionScene;
    /// <summary>
    /// True from Awake until SceneTransition finishes, and also blocks clips started with
    /// playInTransitions false.
    /// </summary>
    private bool _isInitializeAudio;
    /// <summary>
    /// True while LoadPersistentData waits for saved settings; SceneTransition waits for it to drop
    /// before starting any fade.
    /// </summary>
    private bool _isUserVolumeSettingsTransition = false;
    /// <summary>
    /// While true, SetMusicVolume, SetAmbientVolume and SetSfxVolume return at once, which also
    /// covers calls made from SetMasterVolume, ChangeVolume and RestoreBackup.
    /// </summary>
    private bool _isDialog = false;
    #endregion

    #endregion

    #region MonoBehaviour Callbacks

    #region Awake

    /// <summary>
    /// Override currently applied from the surface under the player, or null when the normal
    /// settings are active.
    /// </summary>
    private AudioOverride _currentAudioOverride;

    /// <summary>
    /// Runs when the scene's manager loads; an earlier manager kept alive by DontDestroyOnLoad is
    /// still present at this point.
    /// </summary>
    private void Awake()
    {
        // The old reference must be saved before overwriting the static, because the Initialize
        // methods read the old manager's source lists through it.
        _oldInstance = _instance;
        _instance = this;
        // Keeps this manager alive across later scene loads until a newer manager replaces and
        // destroys it.
        DontDestroyOnLoad(this);

        // Initialize must run first: it fills the conserved lists and creates the new sources that
        // SceneTransition then fades.
        Initialize();
        StartCoroutine(SceneTransition());
    }

    #endregion

    #region Start

    /// <summary>
    /// Start is called on the frame when a script is enabled just before any of the Update methods are called the first time.
    /// </summary>
    private void Start()
    {
        // With kingNoExist set only CreateBackupMenu runs, and its body is empty, so no movement
        // clips are captured.
        if (kingNoExist)
        {
            CreateBackupMenu();
            return;
        }

        // Reads the movement feedbacks through KingVariables, which must already be set when Start
        // runs.
        CreateBackup();
    }

    #endregion

    #region Update

    /// <summary>
    /// Update is called every frame, if the MonoBehaviour is enabled.
    /// </summary>
    private void Update()
    {
        // Does nothing until a character controller is registered in KingVariables.
        if (!KingVariables._corgiController) return;

        // Checks the object the character is standing on each frame for an AudioOverride
        // component.
        if (KingVariables._corgiController.StandingOn &&
            KingVariables._corgiController.StandingOn.TryGetComponent(out AudioOverride audioOverride))
        {
            if (_currentAudioOverride != audioOverride)
            {
                // The snapshot is taken only when leaving the normal state. Moving directly from
                // one override to another keeps the original settings as the restore target.
                if (!_currentAudioOverride) BackupAudioSettings();
                _currentAudioOverride = audioOverride;
                ApplyOverride(audioOverride);
            }
        }
        else
        {
            // Restores only once, when the player steps off the last override; standing on plain
            // ground afterwards does nothing.
            if (_currentAudioOverride)
            {
                _currentAudioOverride = null;
                RestoreBackup();
            }
        }
    }

    #endregion

    #endregion

    #region Initialize

    /// <summary>
    /// Order matters: the footstep defaults are set before Start's backup, and each channel's
    /// parent object exists before any source is created or taken over.
    /// </summary>
    private void Initialize()
    {
        // Runs as a coroutine, so the saved volumes arrive later than the channel setup below,
        // which keeps the flag it sets true until then.
        StartCoroutine(LoadPersistentData());

        InitializeDefaultStepClips();
        InitializeMusic();
        InitializeAmbient();
        InitializeSfx();
        InitializeGUI();
        InitializeDialog();
    }


    /// <summary>
    /// Loads the saved user volumes, stored on a 0–10 scale, and pushes them to the mixer once
    /// saving is ready.
    /// </summary>
    IEnumerator LoadPersistentData()
    {
        _isUserVolumeSettingsTransition = true;

        // Blocks until ESAsync reports it is initialized; until then the inspector values stay in
        // effect.
        yield return new WaitUntil(() => ESAsync.Initialized);

        // Each value is divided by 10. A missing key uses the default 10.0, giving full volume
        // 1.0, and a saved 7 becomes 0.7.
        masterVolume = ESAsync.LoadGlobal<float>("masterVolume", 10.0f) / 10.0f;
        musicVolume = ESAsync.LoadGlobal<float>("musicVolume", 10.0f) / 10.0f;
        ambientVolume = ESAsync.LoadGlobal<float>("ambientVolume", 10.0f) / 10.0f;
        sfxVolume = ESAsync.LoadGlobal<float>("sfxVolume", 10.0f) / 10.0f;
        guiVolume = ESAsync.LoadGlobal<float>("guiVolume", 10.0f) / 10.0f;
        dialogMasterVolume = ESAsync.LoadGlobal<float>("dialoguesVolume", 10.0f) / 10.0f;

        // A fade of 0 makes every setter write the mixer immediately instead of starting a
        // transition coroutine.
        ChangeVolume(0);

        // Clearing this releases SceneTransition, which waits on it before any crossfade starts.
        _isUserVolumeSettingsTransition = false;
    }

    /// <summary>
    /// Replaces the clip arrays of the first RandomAudioFeedback in the run footstep and stop-run
    /// feedback players, but only when the default arrays are non-empty.
    /// </summary>
    private void InitializeDefaultStepClips()
    {
        if (defaultStepClips is { Length: > 0 })
        {
            {
                // Only the first RandomAudioFeedback found in each player is changed; the inner
                // braces just keep the variable names separate.
                var runLeft =
                    KingVariables._characterHorizontalMovement.runFootStepFeedbackLeft.Feedbacks
                        .FirstOrDefault(fb => fb is RandomAudioFeedback) as RandomAudioFeedback;
                if (runLeft!) runLeft.Clips = defaultStepClips;
            }

            {
                var runRight =
                    KingVariables._characterHorizontalMovement.runFootStepFeedbackRight.Feedbacks
                        .FirstOrDefault(fb => fb is RandomAudioFeedback) as RandomAudioFeedback;
                if (runRight!) runRight.Clips = defaultStepClips;
            }
        }

        // Handled apart from the footsteps, so either array can be left empty without affecting
        // the other.
        if (defaultStopRunClips is { Length: > 0 })
        {
            {
                var stopRun = KingVariables._characterHorizontalMovement.stopRunFeedback.Feedbacks
                    .FirstOrDefault(fb => fb is RandomAudioFeedback) as RandomAudioFeedback;
                if (stopRun!) stopRun.Clips = defaultStopRunClips;
            }
        }
    }

    /// <summary>
    /// Builds the music channel. It first takes over old sources worth keeping, then creates one
    /// AudioSource with an AudioSourceController for each listed clip not already covered.
    /// </summary>
    private void InitializeMusic()
    {
        _musicGameObject = new GameObject("MusicAudioSources");
        _musicGameObject.transform.parent = transform;

        // Drops inspector entries whose clip is missing, so every later lookup can read clip.clip
        // safely.
        musicClips = musicClips.Where(audio => audio.clip != null).ToArray();

        // Runs only when an earlier manager exists and is a different object.
        if (_oldInstance && _oldInstance != this)
        {
            // An old source is kept if forcePlayOldClips is set, or if it is audible and this
            // scene lists the same clip. Example: a track at volume 0.6 that both scenes list
            // keeps playing without a restart.
            var oldControllers = _oldInstance._musicSources.Where(oldSource =>
                forcePlayOldClips ||
                (oldSource.AudioSource.volume > 0 && musicClips.Any(newClip =>
                    newClip.clip == oldSource.AudioSource.clip)));
            // ToArray copies the selection, because the loop removes items from the old list it
            // was filtered from.
            foreach (var audioSource in oldControllers.ToArray())
            {
                // Reparenting under this manager saves the source from being destroyed with the
                // old manager at the end of SceneTransition.
                audioSource.transform.parent = _musicGameObject.transform;
                audioSource.AudioSource.loop = musicLoop;
                audioSource.AudioSource.bypassReverbZones = musicBypassReverbZones;

                // Fade to new volume
                musicClips.Where(newClip =>
                        newClip.clip == audioSource.AudioSource.clip && newClip.volume != audioSource.AudioSource.volume)
                    .ToArray()
                    .ForEach(newClip =>
                    {
                        // Fades from the current volume to this scene's configured volume over 1
                        // second. FadeIn's default play flag restarts a source that is not
                        // currently playing.
                        if (newClip.volume != audioSource.AudioSource.volume)
                        {
                            StartCoroutine(FadeIn(audioSource.AudioSource, newClip.volume, 1f, -1,
                                audioSource.AudioSource.volume));
                        }
                    });

                // Removing the source from the old list keeps TransitionMusic from fading it out
                // as old music.
                _conservedMusicSources.Add(audioSource);
                _oldInstance._musicSources.Remove(audioSource);
            }
        }

        // With no previous manager every clip gets a source. Otherwise clips already played by a
        // taken-over source are skipped.
        foreach (var clip in musicClips.Where(ac =>
                     !_oldInstance || _conservedMusicSources.All(a => a.AudioSource.clip != ac.clip)).ToArray())
        {
            // The object is named after the clip and parented under the music parent object in the
            // initializer.
            var go = new GameObject(clip.clip.name)
            {
                transform =
                {
                    parent = _musicGameObject.transform
                }
            };

            // Create and configure AudioSource
            var source = go.AddComponent<AudioSource>();
            source.clip = clip.clip;
            // The AudioSource is not started here. TransitionMusic later plays it and fades it
            // from 0 up to this stored volume.
            source.volume = clip.volume;
            source.loop = musicLoop;
            source.bypassReverbZones = musicBypassReverbZones;
            source.outputAudioMixerGroup = musicMixerGroup;
            
            // Create AudioSource Controller

            var controller = go.AddComponent<AudioSourceController>();
            // The controller keeps the configured volume separately, because Play, UnMute and
            // Resume fade back to it after the AudioSource volume has been lowered.
            controller.Volume = clip.volume;
            controller.Stoppable = clip.stoppable;
            controller.Pausable = clip.pausable;
            controller.Mutable = clip.mutable;
            controller.Scalable = clip.scalable;
            controller.AudioSource = source;

            // Add AudioSource to music sources
            _musicSources.Add(controller);
        }
    }

    /// <summary>
    /// Same takeover-then-create process as music, with the ambient settings.
    /// </summary>
    private void InitializeAmbient()
    {
        _ambientGameObject = new GameObject("AmbientAudioSources");
        _ambientGameObject.transform.parent = transform;

        ambientClips = ambientClips.Where(audio => audio.clip != null).ToArray();

        if (_oldInstance && _oldInstance != this)
        {
            // Ambient takeover also skips destroyed entries and sources whose IsScaled is true,
            // and has no force option; the source must be audible and its clip listed here.
            var oldControllers = _oldInstance._ambientSources.Where(aSource => aSource &&
                                                                               (aSource.AudioSource.volume > 0 &&
                                                                                !aSource.IsScaled &&
                                                                                ambientClips.Any(newClip =>
                                                                                    newClip.clip ==
                                                                                    aSource.AudioSource.clip)));
            foreach (var audioSource in oldControllers.ToArray())
            {
                // Keeps only one taken-over source per clip; a second old source with the same
                // clip stays with the old manager and is faded out.
                if (_conservedAmbientSources.Any(conservedSource =>
                        conservedSource.AudioSource.clip == audioSource.AudioSource.clip)) continue;

                audioSource.transform.parent = _ambientGameObject.transform;
                audioSource.AudioSource.loop = ambientLoop;
                audioSource.AudioSource.bypassReverbZones = ambientBypassReverbZones;

                // Fade to new volume
                ambientClips.Where(newClip =>
                        newClip.clip == audioSource.AudioSource.clip && newClip.volume != audioSource.AudioSource.volume)
                    .ToArray()
                    .ForEach(newClip =>
                    {
                        if (newClip.volume != audioSource.AudioSource.volume)
                        {
                            StartCoroutine(FadeIn(audioSource.AudioSource, newClip.volume, 1f, -1f,
                                audioSource.AudioSource.volume));
                        }
                    });

                // Moved out of the old list for the same reason as music: TransitionAmbient fades
                // only what remains there.
                _conservedAmbientSources.Add(audioSource);
                _oldInstance._ambientSources.Remove(audioSource);
            }
        }

        // Selects the clips that no taken-over source already plays.
        var ambientClipsToUse = ambientClips.Where(ac =>
            !_oldInstance ||
            _conservedAmbientSources.All(a =>
                a.AudioSource.clip != ac.clip)).ToArray();

        foreach (var ambientClip in ambientClipsToUse)
        {
            // Repeats the taken-over-clip check inside the loop as well.
            if (_conservedAmbientSources.Any(controller => controller.AudioSource.clip == ambientClip.clip)) continue;

            var go = new GameObject(ambientClip.clip.name)
            {
                transform =
                {
                    parent = _ambientGameObject.transform
                }
            };

            // Create and configure AudioSource
            var source = go.AddComponent<AudioSource>();
            source.clip = ambientClip.clip;
            source.volume = ambientClip.volume;
            source.loop = ambientLoop;
            source.bypassReverbZones = ambientBypassReverbZones;
            source.outputAudioMixerGroup = ambientMixerGroup;
            
            // Create AudioSource Controller
            var controller = go.AddComponent<AudioSourceController>();
            controller.Volume = ambientClip.volume;
            controller.Stoppable = ambientClip.stoppable;
            controller.Pausable = ambientClip.pausable;
            controller.Mutable = ambientClip.mutable;
            controller.Scalable = ambientClip.scalable;
            controller.AudioSource = source;

            // Add AudioSource to ambient sources
            _ambientSources.Add(controller);
        }
    }

    /// <summary>
    /// Creates the sfx parent object and, if keepSfxOldClips is set, adopts the previous manager's
    /// sfx sources.
    /// </summary>
    private void InitializeSfx()
    {
        _sfxGameObject = new GameObject("SfxAudioSources");
        _sfxGameObject.transform.parent = transform;

        // Copy audio sources from old instance
        if (!keepSfxOldClips || !_oldInstance) return;

        // The old list is not emptied, but the moved sources now hang under this manager, so
        // destroying the old one leaves them alive.
        foreach (var audioSource in _oldInstance._sfxSources)
        {
            if (!audioSource) continue;

            audioSource.transform.parent = _sfxGameObject.transform;
            // Rerouted at once to this scene's sfx group, unlike music and ambient, which switch
            // only in SceneTransition.
            audioSource.AudioSource.outputAudioMixerGroup = sfxMixerGroup;
            _sfxSources.Add(audioSource);
            // One-shot sounds are destroyed after their remaining play time plus 0.5 s. Example: a
            // 3 s clip at 1.2 s is destroyed after 2.3 s; looping sources stay until stopped.
            if (!audioSource.AudioSource.loop)
                StartCoroutine(DestroyAudioSource(AudioType.Sfx, audioSource,
                    audioSource.AudioSource.clip.length - audioSource.AudioSource.time + 0.5f));
        }
    }

    /// <summary>
    /// GUI sources are created only by PlayClip, so this just prepares their parent object.
    /// </summary>
    private void InitializeGUI()
    {
        _guiGameObject = new GameObject("guiAudioSources");
        _guiGameObject.transform.parent = transform;
    }

    private void InitializeDialog()
    {
        _dialogGameObject = new GameObject("DialogAudioSources");
        _dialogGameObject.transform.parent = transform;

        // Falling back here lets PlayClip route KingDialog even when no king group was assigned.
        // TransitionDialogKingVolume then reads the regular dialog mixer.
        if (!dialogKingMixerGroup) dialogKingMixerGroup = dialogMixerGroup;
    }

    #endregion

    #region Scene Transition

    /// <summary>
    /// Hands audio from the previous manager to this one, in a fixed order: user volumes, mixer
    /// rerouting, crossfade, list merge, and finally destruction of the old manager.
    /// </summary>
    private IEnumerator SceneTransition()
    {
        // Keeps PlayClip calls with playInTransitions false silent until the end of this
        // coroutine.
        _isInitializeAudio = true;

        // Fading in before the saved volumes are applied would start new music at the inspector
        // levels.
        yield return new WaitWhile(() => _isUserVolumeSettingsTransition);

        // Wait 1 frame to let the GUI work
        yield return null;

        // Copies of the conserved lists are passed so the rerouting is not affected by later
        // changes to the originals; music and ambient run in parallel.
        var musicMixerTransition = StartCoroutine(TransitionAudioMixerGroupFixedUpdate(
            new List<AudioSourceController>(_conservedMusicSources), musicMixerGroup));
        var ambientMixerTransition = StartCoroutine(TransitionAudioMixerGroupFixedUpdate(
            new List<AudioSourceController>(_conservedAmbientSources), ambientMixerGroup));

        // Yielding a Coroutine waits for it to finish, so both reroutes are done before any fade
        // starts.
        yield return musicMixerTransition;
        yield return ambientMixerTransition;

        // Music and ambient transitions run side by side. Each finishes only when all of its
        // fades, including the old manager's fade-outs, are done.
        var musicTransition = StartCoroutine(TransitionMusic());
        var ambientCoroutine = StartCoroutine(TransitionAmbient());

        yield return musicTransition;
        yield return ambientCoroutine;

        // Only after the crossfade do taken-over sources join the normal lists, so the transitions
        // never faded them in or out.
        _musicSources.AddRange(_conservedMusicSources);
        _conservedMusicSources.Clear();

        _ambientSources.AddRange(_conservedAmbientSources);
        _conservedAmbientSources.Clear();
        
        // Destroying the old manager also destroys its parent objects and any sources still under
        // them, which have just faded to silence.
        if (_oldInstance)
        {
            Destroy(_oldInstance.gameObject);
            _oldInstance = null;
        }

        // From here on, clips requested with playInTransitions false can play again.
        _isInitializeAudio = false;
    }

    /// <summary>
    /// Hidden from the inspector and filled by other code; ClearPlayedSound unloads each entry.
    /// </summary>
    [HideInInspector] public List<AudioClip> audiosClipsToClear;

    /// <summary>
    /// Unloads every clip in audiosClipsToClear through Resources.UnloadAsset. The list itself is
    /// not cleared.
    /// </summary>
    public void ClearPlayedSound()
    {
        foreach (var clip in audiosClipsToClear)
        {
            // An exception is written to the console and rethrown, so clips after a failing one
            // are not unloaded.
            try
            {
               Resources.UnloadAsset(clip);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
    }

    /// <summary>
    /// Fades the previous manager's remaining music out and this manager's new music in, in the
    /// order musicCrossFade selects. Every fade runs on this manager, so it continues while the old
    /// one still exists.
    /// </summary>
    private IEnumerator TransitionMusic()
    {
        var coroutines = new List<Coroutine>();
        // Copied once so the branches below all refer to the same old manager.
        var oldManager = _oldInstance;

        // Start audio sources transition
        if (Mathf.Approximately(musicCrossFade, 0))
        {
            // Fade Out old music
            if (oldManager)
            {
                // Crossfade 0: old fade-outs and new fade-ins start in the same frame.
                foreach (var audioSource in oldManager._musicSources)
                {
                    coroutines.Add(StartCoroutine(FadeOut(audioSource.AudioSource, oldManager.musicFadeOut)));
                }
            }

            // Instantly Fade In new music
            foreach (var audioSource in _musicSources)
            {
                // Target is the volume InitializeMusic stored on the source, and the ramp starts
                // from 0 over musicFadeIn.
                coroutines.Add(StartCoroutine(FadeIn(audioSource.AudioSource, audioSource.AudioSource.volume,
                    musicFadeIn, -1, 0)));
            }
        }
        else if (musicCrossFade > 0)
        {
            // Positive crossfade: old music fades first. Example: an old fade-out of 1 s with
            // crossfade 0.5 starts the new music 0.5 s later.
            if (oldManager)
            {
                // Fade Out old music
                foreach (var audioSource in oldManager._musicSources)
                {
                    coroutines.Add(StartCoroutine(FadeOut(audioSource.AudioSource, oldManager.musicFadeOut)));
                }

                // The delay applies only when an old manager exists; otherwise new music starts at
                // once.
                yield return new WaitForSeconds(oldManager.musicFadeOut * musicCrossFade);
            }

            // Fade In new music
            foreach (var audioSource in _musicSources)
            {
                coroutines.Add(StartCoroutine(FadeIn(audioSource.AudioSource, audioSource.AudioSource.volume,
                    musicFadeIn, -1, 0)));
            }
        }
        else if (musicCrossFade < 0)
        {
            // Fade In new music
            foreach (var audioSource in _musicSources)
            {
                // Negative crossfade: new music starts first, then old music fades after fade-in
                // times the absolute crossfade, e.g. 1 s × 0.25 = 0.25 s.
                coroutines.Add(StartCoroutine(FadeIn(audioSource.AudioSource, audioSource.AudioSource.volume,
                    musicFadeIn, -1, 0)));
            }

            if (oldManager)
            {
                yield return new WaitForSeconds(musicFadeIn * Mathf.Abs(musicCrossFade));

                // Fade Out old music
                foreach (var audioSource in oldManager._musicSources)
                {
                    coroutines.Add(StartCoroutine(FadeOut(audioSource.AudioSource, oldManager.musicFadeOut)));
                }
            }
        }

        // Waits for every fade started above, so SceneTransition continues only when they are all
        // complete.
        foreach (var coroutine in coroutines)
        {
            yield return coroutine;
        }
    }

    /// <summary>
    /// Ambient counterpart of TransitionMusic, using ambientCrossFade and the ambient fade
    /// durations.
    /// </summary>
    private IEnumerator TransitionAmbient()
    {
        var coroutines = new List<Coroutine>();
        var oldManager = _oldInstance;

        // Start audio sources transition
        if (Mathf.Approximately(ambientCrossFade, 0))
        {
            // Fade Out old ambient
            if (oldManager)
            {
                foreach (var audioSource in oldManager._ambientSources)
                {
                    coroutines.Add(StartCoroutine(FadeOut(audioSource.AudioSource, oldManager.ambientFadeOut)));
                }
            }

            // Instantly Fade In new ambient
            foreach (var audioSource in _ambientSources)
            {
                coroutines.Add(StartCoroutine(FadeIn(audioSource.AudioSource, audioSource.AudioSource.volume,
                    ambientFadeIn, -1, 0)));
            }
        }
        else if (ambientCrossFade > 0)
        {
            if (oldManager)
            {
                // Fade Out old ambient
                foreach (var audioSource in oldManager._ambientSources)
                {
                    // In this branch destroyed old controllers are skipped before their source is
                    // touched.
                    if (!audioSource) continue;
                    coroutines.Add(StartCoroutine(FadeOut(audioSource.AudioSource, oldManager.ambientFadeOut)));
                }

                yield return new WaitForSeconds(oldManager.ambientFadeOut * ambientCrossFade);
            }

            // Fade In new ambient
            foreach (var audioSource in _ambientSources)
            {
                // In this branch sources already playing are left alone instead of being faded in
                // again from zero.
                if (audioSource.AudioSource.isPlaying) continue;

                coroutines.Add(StartCoroutine(FadeIn(audioSource.AudioSource, audioSource.AudioSource.volume,
                    ambientFadeIn, -1, 0)));
            }
        }
        else if (ambientCrossFade < 0)
        {
            // Fade In new ambient
            foreach (var audioSource in _ambientSources)
            {
                coroutines.Add(StartCoroutine(FadeIn(audioSource.AudioSource, audioSource.AudioSource.volume,
                    ambientFadeIn, -1, 0)));
            }

            if (oldManager)
            {
                // Waits this manager's fade-in length times the absolute crossfade before the old
                // ambient begins to fade.
                yield return new WaitForSeconds(ambientFadeIn * Mathf.Abs(ambientCrossFade));

                // Fade Out old ambient
                foreach (var audioSource in oldManager._ambientSources)
                {
                    coroutines.Add(StartCoroutine(FadeOut(audioSource.AudioSource, oldManager.ambientFadeOut)));
                }
            }
        }

        // Waits for all fades before SceneTransition goes on to merge the conserved sources.
        foreach (var coroutine in coroutines)
        {
            yield return coroutine;
        }
    }

    /// <summary>
    /// Ramps the exposed musicVolume dB parameter from its current value to the mapped target over
    /// duration seconds of scaled time.
    /// </summary>
    private IEnumerator TransitionMusicVolume(float volume, float duration, bool safe = true, float maxHzVariant = 0)
    {
        // Modify maxDB
        if (!musicMixerGroup.audioMixer.GetFloat("musicVolume", out float initialVolume)) yield break;

        // The same linear-to-dB mapping as the immediate path in SetMusicVolume, so a faded and an
        // instant set reach the same dB.
        volume *= masterVolume;
        // Example: 0.5 × master 1 with a 0 dB ceiling gives Lerp(-30, 0, 0.5) = -15 dB; 0.005 maps
        // from the -80 floor to -79.6 dB. Mathf.Lerp clamps t, so values above 1 give the ceiling.
        volume = Mathf.Lerp(volume < 0.01f ? -80 : dbCommonLimit, (safe ? musicCurrentMaxDb : 20) - maxHzVariant,
            volume);

        // Stores this call's marker; a later setter with a different maxHzVariant overwrites it
        // and stops this loop.
        _nextHzMusicVariant = maxHzVariant;

        // Uses scaled deltaTime, so the ramp does not advance while Time.timeScale is 0.
        for (var t = 0f; t <= 1f; t += Time.deltaTime / duration)
        {
            // Exits without the final write, leaving the newer caller in control of the parameter.
            if (_nextHzMusicVariant != maxHzVariant) yield break;

            musicMixerGroup.audioMixer.SetFloat("musicVolume", Mathf.Lerp(initialVolume, volume, t));
            yield return null;
        }

        // The final write lands exactly on the target, because the loop stops at the last step
        // with t at or below 1.
        musicMixerGroup.audioMixer.SetFloat("musicVolume", volume);
    }

    /// <summary>
    /// Same ramp for the exposed ambientVolume parameter with the ambient ceiling and cancellation
    /// marker.
    /// </summary>
    private IEnumerator TransitionAmbientVolume(float volume, float duration, bool safe = true, float maxHzVariant = 0)
    {
        // Modify maxDB
        if (!ambientMixerGroup.audioMixer.GetFloat("ambientVolume", out float initialVolume)) yield break;

        volume *= masterVolume;
        volume = Mathf.Lerp(volume < 0.01f ? -80 : dbCommonLimit, (safe ? ambientCurrentMaxDb : 20) - maxHzVariant,
            volume);

        _nextHzAmbientVariant = maxHzVariant;

        for (var t = 0f; t <= 1f; t += Time.deltaTime / duration)
        {
            if (_nextHzAmbientVariant != maxHzVariant) yield break;

            ambientMixerGroup.audioMixer.SetFloat("ambientVolume", Mathf.Lerp(initialVolume, volume, t));
            yield return null;
        }

        ambientMixerGroup.audioMixer.SetFloat("ambientVolume", volume);
    }

    /// <summary>
    /// Same ramp for the exposed sfxVolume parameter with sfxCurrentMaxDb as the ceiling.
    /// </summary>
    private IEnumerator TransitionSfxVolume(float volume, float duration, bool safe = true, float maxHzVariant = 0)
    {
        // Modify maxDB
        if (!sfxMixerGroup.audioMixer.GetFloat("sfxVolume", out float initialVolume)) yield break;

        volume *= masterVolume;
        volume = Mathf.Lerp(volume < 0.01f ? -80 : dbCommonLimit, (safe ? sfxCurrentMaxDb : 20) - maxHzVariant, volume);

        _nextHzSfxVariant = maxHzVariant;

        for (var t = 0f; t <= 1f; t += Time.deltaTime / duration)
        {
            if (_nextHzSfxVariant != maxHzVariant) yield break;

            sfxMixerGroup.audioMixer.SetFloat("sfxVolume", Mathf.Lerp(initialVolume, volume, t));
            yield return null;
        }

        sfxMixerGroup.audioMixer.SetFloat("sfxVolume", volume);
    }

    /// <summary>
    /// Same ramp for guiVolume, but with no cancellation marker, so overlapping GUI fades both keep
    /// writing until each ends.
    /// </summary>
    private IEnumerator TransitionGuiVolume(float volume, float duration, bool safe = true, float maxHzVariant = 0)
    {
        // Modify maxDB
        if (!guiMixerGroup.audioMixer.GetFloat("guiVolume", out float initialVolume)) yield break;

        volume *= masterVolume;
        volume = Mathf.Lerp(volume < 0.01f ? -80 : dbCommonLimit, (safe ? guiCurrentMaxDb : 20) - maxHzVariant, volume);

        for (var t = 0f; t <= 1f; t += Time.deltaTime / duration)
        {
            guiMixerGroup.audioMixer.SetFloat("guiVolume", Mathf.Lerp(initialVolume, volume, t));
            yield return null;
        }

        guiMixerGroup.audioMixer.SetFloat("guiVolume", volume);
    }

    /// <summary>
    /// Dialog ramp. The volume is not multiplied by masterVolume, and the safe ceiling is fixed at
    /// 0 dB.
    /// </summary>
    private IEnumerator TransitionDialogVolume(float volume, float duration, bool safe = true, float maxHzVariant = 0)
    {
        // Modify maxDB
        if (!dialogMixerGroup.audioMixer.GetFloat("dialogVolume", out float initialVolume)) yield break;

        // Example: 0.6 with safe true maps to Lerp(-30, 0, 0.6) = -12 dB.
        volume = Mathf.Lerp(volume < 0.01f ? -80 : dbCommonLimit, (safe ? 0 : 20) - maxHzVariant, volume);

        for (var t = 0f; t <= 1f; t += Time.deltaTime / duration)
        {
            dialogMixerGroup.audioMixer.SetFloat("dialogVolume", Mathf.Lerp(initialVolume, volume, t));
            yield return null;
        }

        dialogMixerGroup.audioMixer.SetFloat("dialogVolume", volume);
    }

    /// <summary>
    /// King dialog ramp on the kingDialogVolume parameter of dialogKingMixerGroup, which may be the
    /// regular dialog group after InitializeDialog.
    /// </summary>
    private IEnumerator TransitionDialogKingVolume(float volume, float duration, bool safe = true,
        float maxHzVariant = 0)
    {
        // Modify maxDB
        if (!dialogKingMixerGroup.audioMixer.GetFloat("kingDialogVolume", out float initialVolume)) yield break;

        volume = Mathf.Lerp(volume < 0.01f ? -80 : dbCommonLimit, (safe ? 0 : 20) - maxHzVariant, volume);

        for (var t = 0f; t <= 1f; t += Time.deltaTime / duration)
        {
            dialogKingMixerGroup.audioMixer.SetFloat("kingDialogVolume", Mathf.Lerp(initialVolume, volume, t));
            yield return null;
        }

        dialogKingMixerGroup.audioMixer.SetFloat("kingDialogVolume", volume);
    }

    /// <summary>
    /// Reroutes the given sources to one mixer group after the next physics step; SceneTransition
    /// uses it to switch taken-over sources to this scene's groups.
    /// </summary>
    private IEnumerator TransitionAudioMixerGroupFixedUpdate(List<AudioSourceController> audioSources,
        AudioMixerGroup audioMixerGroup)
    {
        // The reroute is deferred until after the next fixed update rather than done in the
        // current frame.
        yield return new WaitForFixedUpdate();

        audioSources.ForEach(source =>
        {
            if (source.AudioSource.outputAudioMixerGroup != audioMixerGroup)
            {
                source.AudioSource.outputAudioMixerGroup = audioMixerGroup;
            }
        });
    }

    #endregion

    #region General Fades

    /// <summary>
    /// Optionally starts playback, then ramps volume from startVolume to volume. Most play and
    /// resume paths go through this coroutine.
    /// </summary>
    private IEnumerator FadeIn(AudioSource audioSource, float volume = 1.0f, float fadeIn = -1, float delay = -1,
        float startVolume = 0, bool play = true, bool unpause = false, string clipTestName = null)
    {
        // Without a positive delay it still waits one frame, so playback never starts in the frame
        // the caller ran.
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        else yield return null;

        // A source destroyed meanwhile, or a scene change in progress, ends the fade before
        // anything plays.
        if (!audioSource || _isInterTransitionScene) yield break;

        // A source not yet playing starts silent, so the ramp begins from zero instead of jumping
        // to its old volume. unpause chooses UnPause, which keeps the playback position.
        if (play && !audioSource.isPlaying)
        {
            audioSource.volume = 0f;

            if (!unpause)
                audioSource.Play();
            else
                audioSource.UnPause();
        }

        // The ramp always starts at startVolume, so a source already playing loudly drops to it
        // first. Example: fadeIn 2 s at 60 fps takes about 120 frames.
        if (fadeIn > 0)
        {
            for (var t = 0f; t <= 1f; t += Time.deltaTime / fadeIn)
            {
                yield return null;

                // Checked again after every frame, since the source can be destroyed or a scene
                // change can begin mid-fade.
                if (!audioSource || _isInterTransitionScene) yield break;
                audioSource.volume = Mathf.Lerp(startVolume, volume, t);
            }
        }

        // Also the only volume write when fadeIn is not positive, giving an instant change.
        audioSource.volume = volume;
    }

    /// <summary>
    /// Ramps a source to silence, then stops it or pauses it. With both flags false it keeps
    /// playing at volume 0, which is how the Mute methods work.
    /// </summary>
    private IEnumerator FadeOut(AudioSource audioSource, float fadeOut = -1, bool stop = true, bool pause = false)
    {
        // The starting point is captured before the first frame, so the ramp runs from the volume
        // at call time.
        var initVolume = audioSource.volume;

        if (fadeOut > 0)
        {
            for (var t = 0f; t <= 1f; t += Time.deltaTime / fadeOut)
            {
                yield return null;
                if (!audioSource) yield break;

                audioSource.volume = Mathf.Lerp(initVolume, 0, t);
            }
        }

        // Runs even without a fade, so a non-positive fadeOut silences the source at once.
        audioSource.volume = 0;

        if (stop)
            audioSource.Stop();
        else if (pause)
            audioSource.Pause();
    }

    /// <summary>
    /// Fades to any volume, with optional play, stop, pause and destroy, timed on scaled or
    /// unscaled time.
    /// </summary>
    private IEnumerator UniversalFade(AudioSource audioSource, AudioType audioType, float newVolume, float fade = -1,
        float delay = -1, bool play = true, bool unpause = false, bool stop = false, bool pause = false,
        bool destroy = false, int audioSourceId = 0, bool unscaleTime = false)
    {
        // After a delay the source may be gone, so the coroutine checks again before reading it.
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
            if (!audioSource) yield break;
        }

        // Captured before Play forces the volume to 0, so a stopped source fades from the volume
        // it had before.
        var initVolume = audioSource.volume;

        if (play && !audioSource.isPlaying)
        {
            audioSource.volume = 0f;

            if (!unpause)
                audioSource.Play();
            else
                audioSource.UnPause();
        }

        if (fade > 0)
        {
            // Unscaled time lets the fade run while Time.timeScale is 0.
            var startTime = unscaleTime ? Time.unscaledTime : Time.time;

            for (var t = 0f; t <= 1f; t += ((unscaleTime ? Time.unscaledTime : Time.time) - startTime) / fade)
            {
                yield return null;
                if (!audioSource) yield break;

                audioSource.volume = Mathf.Lerp(initVolume, newVolume, t);
            }
        }

        audioSource.volume = newVolume;

        if (stop)
            audioSource.Stop();
        else if (pause)
            audioSource.Pause();

        // Destruction applies only to sources registered under audioSourceId. They are removed 0.5
        // s after the fade.
        if (destroy && audioSourceId != 0 && _additionalSources.TryGetValue(audioSourceId, out var aSource))
        {
            StartCoroutine(DestroyAudioSource(audioType, aSource, 0.5f));
        }
    }

    /// <summary>
    /// Waits, destroys the controller's object, and then removes it and any already destroyed
    /// entries from every channel list and from _additionalSources.
    /// </summary>
    private IEnumerator DestroyAudioSource(AudioType type, AudioSourceController audioSource, float delay)
    {
        // GUI sounds wait in real time, so they are still cleaned up while the game is paused;
        // every other channel waits in scaled time.
        if (type != AudioType.Gui)
        {
            yield return new WaitForSeconds(delay);
        }
        else
        {
            yield return new WaitForSecondsRealtime(delay);
        }

        // The object may already be gone, for example destroyed with an old manager, so
        // destruction is skipped and only the lists are cleaned.
        if (audioSource)
        {
            Destroy(audioSource.gameObject);
        }

        // Each RemoveAll also drops entries destroyed elsewhere, keeping the lists free of dead
        // controllers.
        _musicSources.RemoveAll(asc => !asc || asc == audioSource);
        _ambientSources.RemoveAll(asc => !asc || asc == audioSource);
        _sfxSources.RemoveAll(asc => !asc || asc == audioSource);
        _guiSources.RemoveAll(asc => !asc || asc == audioSource);
        _dialogSources.RemoveAll(asc => !asc || asc == audioSource);

        // Keys are collected into a list first, because removing from the dictionary while
        // enumerating it would throw.
        foreach (var key in _additionalSources.Where(pair => !pair.Value || pair.Value == audioSource)
                     .Select(pair => pair.Key).ToList())
            _additionalSources.Remove(key);
    }

    /// <summary>
    /// Ramps AudioSource.pitch to scale, using unscaled deltaTime by default so the ramp runs while
    /// the game is paused.
    /// </summary>
    private IEnumerator ScaleSource(AudioSource audioSource, float scale, float transitionDuration = -1,
        bool unscaledDT = true)
    {
        // Starts after the next fixed update; even with no transition the pitch changes only then.
        yield return new WaitForFixedUpdate();

        if (!audioSource) yield break;

        if (transitionDuration > 0)
        {
            // The ramp starts from the pitch at that moment, so a ramp that replaces a stopped one
            // continues from wherever that one left it.
            var initPitch = audioSource.pitch;

            for (var t = 0f; t <= 1f;
                 t += (unscaledDT ? Time.unscaledDeltaTime : Time.deltaTime) / transitionDuration)
            {
                if (!audioSource) yield break;

                audioSource.pitch = Mathf.Lerp(initPitch, scale, t);
                yield return null;
            }
        }

        // The source can be destroyed while the fixed update or the ramp is still pending.
        if (!audioSource) yield break;

        audioSource.pitch = scale;
    }

    #endregion

    #region Controll Music

    /// <summary>
    /// Stores the new master level and re-applies every channel so the mixer reflects it.
    /// </summary>
    public void SetMasterVolume(float volume, bool safe = true, float fadeDuration = -1)
    {
        masterVolume = volume;

        // onlyOverrideHz true makes each setter reuse its stored channel volume, so only the
        // master factor changes. These calls do nothing while IsDialog is true, except the GUI
        // one.
        SetMusicVolume(musicVolume, safe, fadeDuration, 0, true);
        SetAmbientVolume(ambientVolume, safe, fadeDuration, 0, true);
        SetSfxVolume(sfxVolume, safe, fadeDuration, 0, true);
        SetGuiVolume(guiVolume, safe, fadeDuration, 0, true);
        // Dialog levels are refreshed through ChangeDialogVolume, which uses its own fade lengths
        // instead of fadeDuration.
        ChangeDialogVolume();
    }

    /// <summary>
    /// Stores and applies the music user level. A positive fadeDuration ramps it; otherwise the
    /// mapped dB is written at once.
    /// </summary>
    public void SetMusicVolume(float volume, bool safe = true, float fadeDuration = -1,
        float maxHzVariant = 0, bool onlyOverrideHz = false)
    {
        // During dialog the stored music level and the mixer are both left untouched.
        if (_isDialog) return;
        
        // With onlyOverrideHz true the volume argument is ignored and the stored level is used, so
        // callers can change only the ceiling offset.
        volume = onlyOverrideHz ? musicVolume : volume;
        // Writing the marker also stops any running music ramp whose maxHzVariant differs.
        _nextHzMusicVariant = maxHzVariant;

        musicVolume = volume;

        if (fadeDuration > 0)
        {
            StartCoroutine(TransitionMusicVolume(volume, fadeDuration, safe, maxHzVariant));
        }
        else
        {
            // Modify music volume
            volume *= masterVolume;
            // maxHzVariant lowers the ceiling. Example: volume 1 with a 0 dB ceiling and
            // maxHzVariant 6 writes -6 dB.
            musicMixerGroup.audioMixer.SetFloat("musicVolume",
                Mathf.Lerp(volume < 0.01f ? -80 : dbCommonLimit, (safe ? musicCurrentMaxDb : 20) - maxHzVariant,
                    volume));
        }
    }

    /// <summary>
    /// Ambient counterpart of SetMusicVolume, with the same dialog guard and mapping against
    /// ambientCurrentMaxDb.
    /// </summary>
    public void SetAmbientVolume(float volume, bool safe = true, float fadeDuration = -1,
        float maxHzVariant = 0, bool onlyOverrideHz = false)
    {
        if (_isDialog) return;
        
        volume = onlyOverrideHz ? ambientVolume : volume;
        ambientVolume = volume;
        _nextHzAmbientVariant = maxHzVariant;

        if (fadeDuration > 0)
        {
            StartCoroutine(TransitionAmbientVolume(volume, fadeDuration, safe, maxHzVariant));
        }
        else
        {
            // Modify music volume
            volume *= masterVolume;
            ambientMixerGroup.audioMixer.SetFloat("ambientVolume",
                Mathf.Lerp(volume < 0.01f ? -80 : dbCommonLimit,
                    (safe ? ambientCurrentMaxDb : 20) - maxHzVariant, volume));
        }
    }

    /// <summary>
    /// Sfx counterpart with the same guard, using sfxCurrentMaxDb as the safe ceiling.
    /// </summary>
    public void SetSfxVolume(float volume, bool safe = true, float fadeDuration = -1,
        float maxHzVariant = 0, bool onlyOverrideHz = false)
    {
        if (_isDialog) return;
        
        volume = onlyOverrideHz ? sfxVolume : volume;
        sfxVolume = volume;
        _nextHzSfxVariant = maxHzVariant;

        if (fadeDuration > 0)
        {
            StartCoroutine(TransitionSfxVolume(volume, fadeDuration, safe, maxHzVariant));
        }
        else
        {
            // Modify music volume
            volume *= masterVolume;
            sfxMixerGroup.audioMixer.SetFloat("sfxVolume",
                Mathf.Lerp(volume < 0.01f ? -80 : dbCommonLimit, (safe ? sfxCurrentMaxDb : 20) - maxHzVariant,
                    volume));
        }
    }

    /// <summary>
    /// GUI level setter. It has no IsDialog guard, so GUI volume still changes during dialog.
    /// </summary>
    public void SetGuiVolume(float volume,
        bool safe = true, float fadeDuration = -1, float maxHzVariant = 0, bool onlyOverrideHz = false)
    {
        volume = onlyOverrideHz ? guiVolume : volume;
        guiVolume = volume;

        if (fadeDuration > 0)
        {
            StartCoroutine(TransitionGuiVolume(volume, fadeDuration, safe, maxHzVariant));
        }
        else
        {
            // Modify music volume
            volume *= masterVolume;
            guiMixerGroup.audioMixer.SetFloat("guiVolume",
                Mathf.Lerp(volume < 0.01f ? -80 : dbCommonLimit, (safe ? guiCurrentMaxDb : 20) - maxHzVariant,
                    volume));
        }
    }

    /// <summary>
    /// Regular dialog setter. Its level is not multiplied by masterVolume and its safe ceiling is 0
    /// dB.
    /// </summary>
    public void SetDialogVolume(float volume,
        bool safe = true, float fadeDuration = -1, float maxHzVariant = 0, bool onlyOverrideHz = false)
    {
        volume = onlyOverrideHz ? dialogVolume : volume;
        dialogVolume = volume;

        if (fadeDuration > 0)
        {
            StartCoroutine(TransitionDialogVolume(volume, fadeDuration, safe, maxHzVariant));
        }
        else
        {
            // Modify music volume
            dialogMixerGroup.audioMixer.SetFloat("dialogVolume",
                Mathf.Lerp(volume < 0.01f ? -80 : dbCommonLimit, (safe ? 0 : 20) - maxHzVariant,
                    volume));
        }
    }

    /// <summary>
    /// King dialog setter, writing kingDialogVolume on dialogKingMixerGroup with the same mapping
    /// as regular dialog.
    /// </summary>
    public void SetDialogKingVolume(float volume, bool safe = true, float fadeDuration = -1, float maxHzVariant = 0,
        bool onlyOverrideHz = false)
    {
        volume = onlyOverrideHz ? dialogKingVolume : volume;
        dialogKingVolume = volume;

        if (fadeDuration > 0)
        {
            StartCoroutine(TransitionDialogKingVolume(volume, fadeDuration, safe, maxHzVariant));
        }
        else
        {
            // Modify music volume
            dialogKingMixerGroup.audioMixer.SetFloat("kingDialogVolume",
                Mathf.Lerp(volume < 0.01f ? -80 : dbCommonLimit, (safe ? 0 : 20) - maxHzVariant,
                    volume));
        }
    }

    /// <summary>
    /// Waits 0.2 s of scaled time and then reapplies all dialog levels through ChangeDialogVolume.
    /// </summary>
    private IEnumerator DelayUpdateMasterDialogVolume()
    {
        yield return new WaitForSeconds(0.2f);
        ChangeDialogVolume();
    }

    /// <summary>
    /// Sets the dialog master level. It is mapped from the -25 dB dialog floor to
    /// absoluteDbDialogMaster rather than to a per-channel ceiling.
    /// </summary>
    public void SetMasterDialogVolume(float volume, float dbAbsolute = -1)
    {
        // -1 means no absolute value. Any other value is written to the mixer and then overwritten
        // by the mapped value below.
        if (dbAbsolute != -1) SetAbsoluteDbDialogMasterVolume(dbAbsolute);

        dialogMasterVolume = volume;
        volume *= masterVolume;

        // Example: volume 0.8 × master 0.5 = 0.4, which with absoluteDbDialogMaster 0 gives
        // Lerp(-25, 0, 0.4) = -15 dB.
        dialogMixerGroup.audioMixer.SetFloat("masterDialogVolume",
            Mathf.Lerp(volume < 0.01f ? -80 : dbDialogLimit, absoluteDbDialogMaster, volume));
    }

    /// <summary>
    /// Sets the dialog master parameter to an exact dB value and keeps it as the new top of the
    /// master dialog mapping.
    /// </summary>
    public void SetAbsoluteDbDialogMasterVolume(float dbAbsolute)
    {
        absoluteDbDialogMaster = dbAbsolute;
        dialogMixerGroup.audioMixer.SetFloat("masterDialogVolume", dbAbsolute);
    }

    /// <summary>
    /// Restarts music sources flagged as stopped or paused; sources in any other state are skipped.
    /// </summary>
    public void PlayMusic(float fadeIn = -1)
    {
        foreach (var audioSource in _musicSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.IsStopped &&
                !audioSource.IsPaused) continue;

            // Fades to the controller's stored Volume. unpause stays false, so a paused source is
            // started with Play rather than UnPause.
            StartCoroutine(FadeIn(audioSource.AudioSource, audioSource.Volume, fadeIn));
            audioSource.IsStopped = false;
            audioSource.IsPaused = false;
        }
    }

    public void PlayAmbient(float fadeIn = -1)
    {
        foreach (var audioSource in _ambientSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.IsStopped &&
                !audioSource.IsPaused) continue;

            StartCoroutine(FadeIn(audioSource.AudioSource, audioSource.Volume, fadeIn));
            audioSource.IsStopped = false;
            audioSource.IsPaused = false;
        }
    }

    /// <summary>
    /// Sfx version of PlayMusic, written with an equivalent condition.
    /// </summary>
    public void PlaySfx(float fadeIn = -1)
    {
        foreach (var audioSource in _sfxSources)
        {
            if (!audioSource || !audioSource.AudioSource || !(audioSource.IsStopped || audioSource.IsPaused)) continue;

            // The paused flag is passed as unpause, so a paused sfx source continues from its
            // position instead of being played again.
            StartCoroutine(FadeIn(audioSource.AudioSource, audioSource.Volume, fadeIn, -1, 0, true,
                audioSource.IsPaused));
            audioSource.IsStopped = false;
            audioSource.IsPaused = false;
        }
    }

    /// <summary>
    /// Restarts dialog sources flagged as stopped or paused, with Play as the music version does.
    /// </summary>
    public void PlayDialog(float fadeIn = -1)
    {
        foreach (var audioSource in _dialogSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.IsStopped &&
                !audioSource.IsPaused) continue;

            StartCoroutine(FadeIn(audioSource.AudioSource, audioSource.Volume, fadeIn));
            audioSource.IsStopped = false;
            audioSource.IsPaused = false;
        }
    }

    /// <summary>
    /// Pauses music sources that allow pausing and are neither paused nor stopped, after fading
    /// them to silence.
    /// </summary>
    public void PauseMusic(float fadeOut = -1)
    {
        foreach (var audioSource in _musicSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.Pausable || audioSource.IsPaused ||
                audioSource.IsStopped) continue;

            // stop false and pause true make FadeOut pause the source once it is silent, keeping
            // its playback position.
            StartCoroutine(FadeOut(audioSource.AudioSource, fadeOut, false, true));
            audioSource.IsPaused = true;
        }
    }

    public void PauseAmbient(float fadeOut = -1)
    {
        foreach (var audioSource in _ambientSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.Pausable || audioSource.IsPaused ||
                audioSource.IsStopped) continue;

            StartCoroutine(FadeOut(audioSource.AudioSource, fadeOut, false, true));
            audioSource.IsPaused = true;
        }
    }

    public void PauseSfx(float fadeOut = -1)
    {
        foreach (var audioSource in _sfxSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.Pausable || audioSource.IsPaused ||
                audioSource.IsStopped) continue;

            StartCoroutine(FadeOut(audioSource.AudioSource, fadeOut, false, true));
            audioSource.IsPaused = true;
        }
    }

    public void PauseDialog(float fadeOut = -1)
    {
        foreach (var audioSource in _dialogSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.Pausable || audioSource.IsPaused ||
                audioSource.IsStopped) continue;

            StartCoroutine(FadeOut(audioSource.AudioSource, fadeOut, false, true));
            audioSource.IsPaused = true;
        }
    }

    /// <summary>
    /// Stops every stoppable music source not already flagged as stopped. The flag is set at once,
    /// even though a fade may still be running.
    /// </summary>
    public void StopMusic(float fadeOut = -1)
    {
        foreach (var audioSource in _musicSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.Stoppable || audioSource.IsStopped) continue;

            // A paused source is already silent, so it is stopped without a fade.
            if (audioSource.IsPaused)
                audioSource.AudioSource.Stop();
            else
                StartCoroutine(FadeOut(audioSource.AudioSource, fadeOut));

            audioSource.IsStopped = true;
        }
    }

    /// <summary>
    /// Same stop rules for ambient sources.
    /// </summary>
    public void StopAmbient(float fadeOut = -1)
    {
        foreach (var audioSource in _ambientSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.Stoppable || audioSource.IsStopped) continue;

            if (audioSource.IsPaused)
                audioSource.AudioSource.Stop();
            else
                StartCoroutine(FadeOut(audioSource.AudioSource, fadeOut));

            audioSource.IsStopped = true;
        }
    }

    public void StopSfx(float fadeOut = -1)
    {
        foreach (var audioSource in _sfxSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.Stoppable || audioSource.IsStopped) continue;

            if (audioSource.IsPaused)
                audioSource.AudioSource.Stop();
            else
                StartCoroutine(FadeOut(audioSource.AudioSource, fadeOut));

            audioSource.IsStopped = true;
        }
    }

    /// <summary>
    /// Same stop rules for GUI sources; runtime GUI clips are the only members of this list.
    /// </summary>
    public void StopGui(float fadeOut = -1)
    {
        foreach (var audioSource in _guiSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.Stoppable || audioSource.IsStopped) continue;

            if (audioSource.IsPaused)
                audioSource.AudioSource.Stop();
            else
                StartCoroutine(FadeOut(audioSource.AudioSource, fadeOut));

            audioSource.IsStopped = true;
        }
    }

    public void StopDialog(float fadeOut = -1)
    {
        foreach (var audioSource in _dialogSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.Stoppable || audioSource.IsStopped) continue;

            if (audioSource.IsPaused)
                audioSource.AudioSource.Stop();
            else
                StartCoroutine(FadeOut(audioSource.AudioSource, fadeOut));

            audioSource.IsStopped = true;
        }
    }

    /// <summary>
    /// Silences mutable music sources without stopping them, so UnMuteMusic can fade them back
    /// while their playback position keeps moving.
    /// </summary>
    public void MuteMusic(float fadeOut = -1)
    {
        foreach (var audioSource in _musicSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.Mutable || audioSource.IsMuted) continue;

            // With stop false and pause left false, FadeOut only lowers the volume to 0.
            StartCoroutine(FadeOut(audioSource.AudioSource, fadeOut, false));
            audioSource.IsMuted = true;
        }
    }

    public void MuteAmbient(float fadeOut = -1)
    {
        foreach (var audioSource in _ambientSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.Mutable || audioSource.IsMuted) continue;

            StartCoroutine(FadeOut(audioSource.AudioSource, fadeOut, false));
            audioSource.IsMuted = true;
        }
    }

    public void MuteSfx(float fadeOut = -1)
    {
        foreach (var audioSource in _sfxSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.Mutable || audioSource.IsMuted) continue;

            StartCoroutine(FadeOut(audioSource.AudioSource, fadeOut, false));
            audioSource.IsMuted = true;
        }
    }

    public void MuteGui(float fadeOut = -1)
    {
        foreach (var audioSource in _guiSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.Mutable || audioSource.IsMuted) continue;

            StartCoroutine(FadeOut(audioSource.AudioSource, fadeOut, false));
            audioSource.IsMuted = true;
        }
    }

    public void MuteDialog(float fadeOut = -1)
    {
        foreach (var audioSource in _dialogSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.Mutable || audioSource.IsMuted) continue;

            StartCoroutine(FadeOut(audioSource.AudioSource, fadeOut, false));
            audioSource.IsMuted = true;
        }
    }

    /// <summary>
    /// Fades muted music back to each controller's stored Volume. Play stays enabled, so a source
    /// that has since stopped is started again.
    /// </summary>
    public void UnMuteMusic(float fadeIn = -1)
    {
        foreach (var audioSource in _musicSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.IsMuted) continue;

            StartCoroutine(FadeIn(audioSource.AudioSource, audioSource.Volume, fadeIn));
            audioSource.IsMuted = false;
        }
    }

    public void UnMuteAmbient(float fadeIn = -1)
    {
        foreach (var audioSource in _ambientSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.IsMuted) continue;

            StartCoroutine(FadeIn(audioSource.AudioSource, audioSource.Volume, fadeIn));
            audioSource.IsMuted = false;
        }
    }

    public void UnMuteSfx(float fadeIn = -1)
    {
        foreach (var audioSource in _sfxSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.IsMuted) continue;

            // Sfx and GUI unmute pass play false: a one-shot that ended while muted is not started
            // again, and only the volume is restored.
            StartCoroutine(FadeIn(audioSource.AudioSource, audioSource.Volume, fadeIn, -1, 0, false));
            audioSource.IsMuted = false;
        }
    }

    public void UnMuteGui(float fadeIn = -1)
    {
        foreach (var audioSource in _guiSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.IsMuted) continue;

            StartCoroutine(FadeIn(audioSource.AudioSource, audioSource.Volume, fadeIn, -1, 0, false));
            audioSource.IsMuted = false;
        }
    }

    public void UnMuteDialog(float fadeIn = -1)
    {
        foreach (var audioSource in _dialogSources)
        {
            if (!audioSource || !audioSource.AudioSource || !audioSource.IsMuted) continue;

            StartCoroutine(FadeIn(audioSource.AudioSource, audioSource.Volume, fadeIn));
            audioSource.IsMuted = false;
        }
    }

    /// <summary>
    /// Sets the pitch of every scalable music source, cancelling ramps from an earlier call first.
    /// </summary>
    public void ScaleMusic(float scale, float fade = -1)
    {
        // Stopping the old ramps keeps two coroutines from writing the same source's pitch.
        foreach (var coroutine in _musicScaleCoroutines.Where(coroutine => coroutine != null))
        {
            StopCoroutine(coroutine);
        }

        _musicScaleCoroutines.Clear();
        // Stored so that scalable music clips created later by PlayClip start at this pitch.
        _currentMusicScale = scale;

        foreach (var audioSource in _musicSources)
        {
            if (audioSource && audioSource.AudioSource && audioSource.Scalable)
                _musicScaleCoroutines.Add(StartCoroutine(ScaleSource(audioSource.AudioSource, scale, fade)));
        }
    }

    /// <summary>
    /// Ambient version of ScaleMusic, keeping its own coroutine list and cached scale.
    /// </summary>
    public void ScaleAmbient(float scale, float fade = -1)
    {
        foreach (var coroutine in _ambientScaleCoroutines.Where(coroutine => coroutine != null))
        {
            StopCoroutine(coroutine);
        }

        _ambientScaleCoroutines.Clear();
        _currentAmbientScale = scale;

        foreach (var audioSource in _ambientSources)
        {
            if (audioSource && audioSource.AudioSource && audioSource.Scalable)
                _ambientScaleCoroutines.Add(StartCoroutine(ScaleSource(audioSource.AudioSource, scale, fade)));
        }
    }

    /// <summary>
    /// Sfx version. PlayClip does not apply the cached sfx scale, though the spatial play methods
    /// do.
    /// </summary>
    public void ScaleSfx(float scale, float fade = -1)
    {
        foreach (var coroutine in _sfxScaleCoroutines.Where(coroutine => coroutine != null))
        {
            StopCoroutine(coroutine);
        }

        _sfxScaleCoroutines.Clear();
        _currentSfxScale = scale;

        foreach (var audioSource in _sfxSources)
        {
            if (audioSource && audioSource.AudioSource && audioSource.Scalable)
                _sfxScaleCoroutines.Add(StartCoroutine(ScaleSource(audioSource.AudioSource, scale, fade)));
        }
    }

    #endregion

    #region Control Clip

    /// <summary>
    /// Creates a throwaway source for one clip on the chosen channel, registers it for id-based
    /// control and starts it through FadeIn. Returns the controller's instance id, or -1 when the
    /// clip is refused.
    /// </summary>
    public int PlayClip(AudioType type, AudioClip clip, bool loop = false, bool stoppable = true,
        bool pausable = true,
        bool mutable = true, bool scalable = true, float volume = 1, float pitch = 1, float fadeIn = -1,
        float delay = -1, float fadePitch = -1, bool playInTransitions = true)
    {
        if (!playInTransitions)
        {
            // Clips marked as not playing in transitions are refused while a scene change or the
            // initial transition is running.
            if (_isInterTransitionScene || _isInitializeAudio) return -1;
        }

        // The object is created at the scene root and moved under a channel parent in the branches
        // below.
        var go = new GameObject(clip.name);
        var source = go.AddComponent<AudioSource>();
        {
            source.clip = clip;
            source.loop = loop;
        }

        var controller = go.AddComponent<AudioSourceController>();
        {
            controller.Stoppable = stoppable;
            controller.Pausable = pausable;
            controller.Mutable = mutable;
            controller.Scalable = scalable;
            controller.AudioSource = source;
            controller.Volume = volume;
        }

        // The key is the controller's instance id, the same value returned to the caller.
        _additionalSources[controller.GetInstanceID()] = controller;

        if (type == AudioType.Music)
        {
            go.transform.parent = _musicGameObject.transform;
            source.bypassReverbZones = musicBypassReverbZones;
            source.outputAudioMixerGroup = musicMixerGroup;

            // Scalable music clips inherit the current music pitch scale; the pitch argument is
            // used only by the Sfx branch.
            if (scalable) source.pitch = _currentMusicScale;

            _musicSources.Add(controller);
        }
        else if (type == AudioType.Ambient)
        {
            go.transform.parent = _ambientGameObject.transform;
            source.bypassReverbZones = ambientBypassReverbZones;
            source.outputAudioMixerGroup = ambientMixerGroup;

            if (scalable) source.pitch = _currentAmbientScale;

            _ambientSources.Add(controller);
        }
        else if (type == AudioType.Sfx)
        {
            // Recreates the sfx parent if it has been destroyed, logging a warning, so the clip
            // still gets a channel parent.
            if (!_sfxGameObject)
            {
                Debug.LogWarning("AD: SFX-Parent missing");
                _sfxGameObject = new GameObject("SfxAudioSources");
                _sfxGameObject.transform.parent = transform;
            }

            go.transform.parent = _sfxGameObject.transform;
            source.bypassReverbZones = sfxBypassReverbZones;
            source.outputAudioMixerGroup = sfxMixerGroup;

            // A pitch other than 1 is set at once, or ramped over fadePitch in scaled time when
            // that is positive.
            if (pitch != 1f && fadePitch <= 0f)
            {
                source.pitch = pitch;
            }
            else if (pitch != 1f && fadePitch > 0)
            {
                // Scale sound
                StartCoroutine(ScaleSource(source, pitch, fadePitch, false));
            }

            _sfxSources.Add(controller);
        }
        else if (type == AudioType.Gui)
        {
            go.transform.parent = _guiGameObject.transform;
            // GUI clips always ignore reverb zones, regardless of any setting.
            source.bypassReverbZones = true;
            source.outputAudioMixerGroup = guiMixerGroup;
            controller.Volume = volume;

            if (scalable) source.pitch = _currentGuiScale;

            _guiSources.Add(controller);
        }
        else if (type == AudioType.Dialog)
        {
            go.transform.parent = _dialogGameObject.transform;
            source.bypassReverbZones = dialogBypassReverbZones;
            source.outputAudioMixerGroup = dialogMixerGroup;
            controller.Volume = volume;

            if (scalable) source.pitch = _currentDialogScale;

            _dialogSources.Add(controller);
        }
        else if (type == AudioType.KingDialog)
        {
            go.transform.parent = _dialogGameObject.transform;
            source.bypassReverbZones = dialogBypassReverbZones;
            // KingDialog shares the dialog parent object and list, and differs only in its mixer
            // group.
            source.outputAudioMixerGroup = dialogKingMixerGroup;
            controller.Volume = volume;

            if (scalable) source.pitch = _currentDialogScale;

            _dialogSources.Add(controller);
        }

        // One-shots are destroyed after clip length plus delay plus 0.5 s. Example: a 2 s clip
        // with a 1 s delay is removed after 3.5 s; a negative delay counts as 0.
        if (!loop)
            StartCoroutine(DestroyAudioSource(type, controller,
                clip.length + Mathf.Max(0, delay) + 0.5f));
        // Volume starts at 0 when playback begins and then rises to volume, instantly when fadeIn
        // is not positive.
        StartCoroutine(FadeIn(source, volume, fadeIn, delay, 0, true, false, clip.name));
        return controller.GetInstanceID();
    }

    /// <summary>
    /// Plays a fully 3D clip attached to a given transform. Music, ambient and sfx are routed to
    /// their groups; any other type is played with no mixer group and only a warning.
    /// </summary>
    public int PlaySpatialClip(Transform parent, float minDistance, float maxDistance, AudioType type, AudioClip clip,
        bool loop = false, bool stoppable = true, bool pausable = true, bool mutable = true, bool scalable = true,
        float volume = 1, float pitch = 1, float fadeIn = -1, float delay = -1, bool playInTransitions = true)
    {
        if (!playInTransitions)
        {
            if (_isInterTransitionScene || _isInitializeAudio) return -1;
        }

        // Parented to the caller's transform at its origin, so the sound follows that object and
        // is destroyed with it.
        var go = new GameObject(clip.name)
        {
            transform =
            {
                parent = parent,
                localPosition = Vector3.zero
            }
        };

        var source = go.AddComponent<AudioSource>();
        {
            source.clip = clip;
            source.loop = loop;
            // Full 3D blend, no Doppler shift and linear rolloff, so loudness falls in a straight
            // line from minDistance to maxDistance.
            source.spatialBlend = 1;
            source.dopplerLevel = 0;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = minDistance;
            source.maxDistance = maxDistance;
        }

        var controller = go.AddComponent<AudioSourceController>();
        {
            controller.Stoppable = stoppable;
            controller.Pausable = pausable;
            controller.Mutable = mutable;
            controller.Scalable = scalable;
            controller.AudioSource = source;
            controller.Volume = volume;
        }

        // Registered like PlayClip, so the returned id works with the id-based clip methods even
        // for the unsupported types below.
        _additionalSources[controller.GetInstanceID()] = controller;

        if (type == AudioType.Music)
        {
            source.bypassReverbZones = musicBypassReverbZones;
            source.outputAudioMixerGroup = musicMixerGroup;

            if (scalable) source.pitch = _currentMusicScale;

            _musicSources.Add(controller);
        }
        else if (type == AudioType.Ambient)
        {
            source.bypassReverbZones = ambientBypassReverbZones;
            source.outputAudioMixerGroup = ambientMixerGroup;

            if (scalable) source.pitch = _currentAmbientScale;

            _ambientSources.Add(controller);
        }
        else if (type == AudioType.Sfx)
        {
            source.bypassReverbZones = sfxBypassReverbZones;
            source.outputAudioMixerGroup = sfxMixerGroup;

            if (scalable) source.pitch = _currentSfxScale;

            _sfxSources.Add(controller);
        }
        else
        {
            // Dialog, KingDialog and GUI reach this branch: the clip still plays but is in no
            // channel list, so channel-wide methods do not reach it.
            Debug.LogWarning("You try play no spacial type: " + type);
        }

        if (!loop)
            StartCoroutine(DestroyAudioSource(type, controller,
                clip.length + Mathf.Max(0, delay) + 0.5f));
        StartCoroutine(FadeIn(source, volume, fadeIn, delay, 0, true, false, clip.name));

        return controller.GetInstanceID();
    }

    /// <summary>
    /// Plays a 3D clip at a fixed world position, parented under the channel object when the type
    /// is music, ambient or sfx.
    /// </summary>
    public int PlaySpatialClip(Vector3 position, float minDistance, float maxDistance, AudioType type, AudioClip clip,
        bool loop = false, bool stoppable = true, bool pausable = true, bool mutable = true, bool scalable = true,
        float volume = 1, float pitch = 1, float fadeIn = -1, float delay = -1, bool playInTransitions = true)
    {
        if (!playInTransitions)
        {
            if (_isInterTransitionScene || _isInitializeAudio) return -1;
        }

        var go = new GameObject(clip.name);
        // Setting parent later keeps this world position, because Unity's transform.parent setter
        // preserves world coordinates.
        go.transform.position = position;

        var source = go.AddComponent<AudioSource>();
        {
            source.clip = clip;
            source.loop = loop;
            source.spatialBlend = 1;
            source.dopplerLevel = 0;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = minDistance;
            source.maxDistance = maxDistance;
            // This volume is replaced by 0 when FadeIn starts the clip, so the fade still begins
            // from silence.
            source.volume = volume;
        }

        var controller = go.AddComponent<AudioSourceController>();
        {
            controller.Stoppable = stoppable;
            controller.Pausable = pausable;
            controller.Mutable = mutable;
            controller.Scalable = scalable;
            controller.AudioSource = source;
            controller.Volume = volume;
        }

        _additionalSources[controller.GetInstanceID()] = controller;

        if (type == AudioType.Music)
        {
            // Channel parents belong to this manager, so a position-based clip is destroyed with
            // it.
            go.transform.parent = _musicGameObject.transform;
            source.bypassReverbZones = musicBypassReverbZones;
            source.outputAudioMixerGroup = musicMixerGroup;

            if (scalable) source.pitch = _currentMusicScale;

            _musicSources.Add(controller);
        }
        else if (type == AudioType.Ambient)
        {
            go.transform.parent = _ambientGameObject.transform;
            source.bypassReverbZones = ambientBypassReverbZones;
            source.outputAudioMixerGroup = ambientMixerGroup;

            if (scalable) source.pitch = _currentAmbientScale;

            _ambientSources.Add(controller);
        }
        else if (type == AudioType.Sfx)
        {
            go.transform.parent = _sfxGameObject.transform;
            source.bypassReverbZones = sfxBypassReverbZones;
            source.outputAudioMixerGroup = sfxMixerGroup;

            if (scalable) source.pitch = _currentSfxScale;

            _sfxSources.Add(controller);
        }
        else if (type == AudioType.Dialog)
        {
            // Only Dialog logs a warning. GUI and KingDialog are silently left at the scene root
            // with no mixer group.
            Debug.LogWarning("You try play no spacial type: " + type);
        }

        if (!loop)
            StartCoroutine(DestroyAudioSource(type, controller,
                clip.length + Mathf.Max(0, delay) + 0.5f));
        StartCoroutine(FadeIn(source, volume, fadeIn, delay, 0, true, false, clip.name));

        return controller.GetInstanceID();
    }

    /// <summary>
    /// Fades a registered clip out and pauses it. Unknown ids are ignored, and the controller's
    /// pause flag is not changed.
    /// </summary>
    public void PauseClip(int clipId, float fadeOut = -1)
    {
        if (!_additionalSources.TryGetValue(clipId, out var audioSource)) return;

        StartCoroutine(FadeOut(audioSource.AudioSource, fadeOut, false, true));
    }

    /// <summary>
    /// Resumes a paused clip from its position and fades it to the given volume, which may differ
    /// from the one used when it was started.
    /// </summary>
    public void ResumeClip(int clipId, float volume = 1.0f, float fadeIn = -1)
    {
        if (!_additionalSources.TryGetValue(clipId, out var audioSource)) return;

        StartCoroutine(FadeIn(audioSource.AudioSource, volume, fadeIn, -1, 0, true, true));
    }

    /// <summary>
    /// Fades the clip out and stops it. Removing the id first makes any later call with it a no-op.
    /// </summary>
    public void StopClip(int clipId, float fadeOut = -1)
    {
        if (!_additionalSources.TryGetValue(clipId, out var audioSource)) return;

        // The controller stays in its channel list; a non-looping clip is still removed by the
        // destroy scheduled when it started.
        _additionalSources.Remove(clipId);
        if (audioSource! && audioSource.AudioSource)
            StartCoroutine(FadeOut(audioSource.AudioSource, fadeOut));
    }


    /// <summary>
    /// Stops a clip and also destroys its object once the fade is over.
    /// </summary>
    public void StopClipAndDestroy(AudioType type, int clipId, float fadeOut = -1)
    {
        if (!_additionalSources.TryGetValue(clipId, out var audioSource)) return;

        _additionalSources.Remove(clipId);
        if (audioSource! && audioSource.AudioSource)
        {
            StartCoroutine(FadeOut(audioSource.AudioSource, fadeOut));
            // Destruction waits the fade plus 0.5 s. Example: fadeOut 1 destroys after 1.5 s,
            // while the default -1 gives a negative wait and removes it about a frame later.
            StartCoroutine(DestroyAudioSource(type, audioSource, fadeOut + 0.5f));
        }
    }

    /// <summary>
    /// Changes the rolloff range of a registered clip in place; unknown ids are ignored.
    /// </summary>
    public void MutateSpaceClip(AudioType type, int clipId, float _minDistance, float _maxDistance)
    {
        if (!_additionalSources.TryGetValue(clipId, out var audioSource)) return;
        audioSource.AudioSource.maxDistance = _maxDistance;
        audioSource.AudioSource.minDistance = _minDistance;
    }

    /// <summary>
    /// Ramps a registered clip's pitch over fadePitch seconds of scaled time, or sets it after the
    /// next fixed update when fadePitch is not positive.
    /// </summary>
    public void ChangePitchClip(int clipId, float pitch, float fadePitch)
    {
        if (_additionalSources.TryGetValue(clipId, out var audioSource) && audioSource &&
            audioSource.AudioSource)
            StartCoroutine(ScaleSource(audioSource.AudioSource, pitch, fadePitch, false));
    }

    /// <summary>
    /// True only while the id is registered and its controller has not been destroyed. Stopped
    /// clips report false because StopClip removes the id.
    /// </summary>
    public bool AnyInstanceMatch(int clipId)
    {
        if (_additionalSources.TryGetValue(clipId, out var audioSource) && audioSource)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gives callers direct access to a live clip's AudioSource, or null when the id is unknown or
    /// the source has been destroyed.
    /// </summary>
    public AudioSource GetClip(int clipId)
    {
        if (_additionalSources.TryGetValue(clipId, out var audioSource) && audioSource && audioSource.AudioSource)
        {
            return audioSource.AudioSource;
        }

        return null;
    }

    #endregion

    #region Scene Management

    /// <summary>
    /// Called when leaving a scene. The flag stops new fades and transition-sensitive clips, and
    /// stays set on this manager until it is replaced.
    /// </summary>
    public void InterTransitionScene()
    {
        _isInterTransitionScene = true;

        // Pauses pausable sfx over 90% of the ambient fade-out, 0.9 s by default.
        PauseSfx(ambientFadeOut * 0.9f);
    }

    /// <summary>
    /// Resets sfx and ambient pitch to normal without a ramp; the change is applied after the next
    /// fixed update.
    /// </summary>
    public void RespawnPlayer()
    {
        ScaleSfx(1, -1);
        ScaleAmbient(1, -1);
    }

    #endregion

    #region Dlc Control

    private void CreateBackupMenu()
    {
    }

    /// <summary>
    /// Captures the clip arrays of the footstep, stop-run and landing feedbacks so RestoreBackup
    /// can undo AudioOverride clip swaps.
    /// </summary>
    private void CreateBackup()
    {
        #region Saving Step Audios

        // Each lookup takes the first RandomAudioFeedback in the feedback player, the same one
        // ApplyOverride later replaces.
        var runLeft =
            KingVariables._characterHorizontalMovement.runFootStepFeedbackLeft.Feedbacks
                .FirstOrDefault(fb => fb is RandomAudioFeedback) as RandomAudioFeedback;

        if (runLeft!)
            _footStepLeftClipsBackup = runLeft.Clips;


        var runRight =
            KingVariables._characterHorizontalMovement.runFootStepFeedbackRight.Feedbacks
                .FirstOrDefault(fb => fb is RandomAudioFeedback) as RandomAudioFeedback;

        if (runRight!)
            _footStepRightClipsBackup = runRight.Clips;

        var stopRun = KingVariables._characterHorizontalMovement.stopRunFeedback.Feedbacks
            .FirstOrDefault(fb => fb is RandomAudioFeedback) as RandomAudioFeedback;

        if (stopRun!)
            _stopRunClipsBackup = stopRun.Clips;


        // Landing clips come from the jump component's JustGroundedFeedbacks rather than from
        // horizontal movement.
        var land = KingVariables._characterJump.JustGroundedFeedbacks.Feedbacks
            .FirstOrDefault(fb => fb is RandomAudioFeedback) as RandomAudioFeedback;

        if (land!)
            _landingClipsBackup = land.Clips;

        #endregion
    }

    /// <summary>
    /// Undoes an AudioOverride: puts back the movement clips from Start, the channel volumes and
    /// the mixer groups snapshotted when the first override began.
    /// </summary>
    private void RestoreBackup()
    {
        #region Restore Step Audios

        var runLeft =
            KingVariables._characterHorizontalMovement.runFootStepFeedbackLeft.Feedbacks
                .FirstOrDefault(fb => fb is RandomAudioFeedback) as RandomAudioFeedback;

        if (runLeft!)
            runLeft.Clips = _footStepLeftClipsBackup;


        var runRight =
            KingVariables._characterHorizontalMovement.runFootStepFeedbackRight.Feedbacks
                .FirstOrDefault(fb => fb is RandomAudioFeedback) as RandomAudioFeedback;

        if (runRight!)
            runRight.Clips = _footStepRightClipsBackup;

        var stopRun = KingVariables._characterHorizontalMovement.stopRunFeedback.Feedbacks
            .FirstOrDefault(fb => fb is RandomAudioFeedback) as RandomAudioFeedback;

        if (stopRun!)
            stopRun.Clips = _stopRunClipsBackup;


        var land = KingVariables._characterJump.JustGroundedFeedbacks.Feedbacks
            .FirstOrDefault(fb => fb is RandomAudioFeedback) as RandomAudioFeedback;

        if (land!)
            land.Clips = _landingClipsBackup;

        #endregion

        // Only the stored levels are set here; the mixer is updated by the SetMasterVolume call at
        // the end.
        musicVolume = _musicVolumeBackup;
        ambientVolume = _ambientVolumeBackup;
        sfxVolume = _sfxVolumeBackup;

        // Only sources currently on the override group are moved back. The field is restored
        // afterwards, because the current group is needed for that comparison.
        RestoreMixerGroup(_musicSources, musicMixerGroup, _musicMixerGroupBackup);
        musicMixerGroup = _musicMixerGroupBackup;
        RestoreMixerGroup(_ambientSources, ambientMixerGroup, _ambientMixerGroupBackup);
        ambientMixerGroup = _ambientMixerGroupBackup;
        RestoreMixerGroup(_sfxSources, sfxMixerGroup, _sfxMixerGroupBackup);
        sfxMixerGroup = _sfxMixerGroupBackup;
        RestoreMixerGroup(_dialogSources, dialogMixerGroup, _dialogMixerGroupBackup);
        dialogMixerGroup = _dialogMixerGroupBackup;
        // Reapplies master and all channels with a 0.2 s fade, using the restored levels through
        // onlyOverrideHz.
        SetMasterVolume(_masterVolumeBackup, true, 0.2f);
    }

    /// <summary>
    /// Snapshot of the levels and mixer groups an override may change. Update calls it only when no
    /// override is active, so nested overrides keep the first snapshot.
    /// </summary>
    private void BackupAudioSettings()
    {
        _masterVolumeBackup = masterVolume;
        _musicVolumeBackup = musicVolume;
        _ambientVolumeBackup = ambientVolume;
        _sfxVolumeBackup = sfxVolume;
        _musicMixerGroupBackup = musicMixerGroup;
        _ambientMixerGroupBackup = ambientMixerGroup;
        _sfxMixerGroupBackup = sfxMixerGroup;
        _dialogMixerGroupBackup = dialogMixerGroup;
    }

    /// <summary>
    /// Reroutes only the sources whose output is the from group, leaving any source routed
    /// elsewhere untouched.
    /// </summary>
    private void RestoreMixerGroup(List<AudioSourceController> sources, AudioMixerGroup from, AudioMixerGroup to)
    {
        foreach (var audioSource in sources)
        {
            if (audioSource.AudioSource.outputAudioMixerGroup == from)
                audioSource.AudioSource.outputAudioMixerGroup = to;
        }
    }

    /// <summary>
    /// Applies one AudioOverride: volumes with a 0.2 s fade, replacement mixer groups for whole
    /// channels, and replacement movement clips.
    /// </summary>
    private void ApplyOverride(AudioOverride audioOverride)
    {
        // Volume
        if (audioOverride.OverrideMasterVolume)
        {
            // A master override takes precedence, and the per-channel overrides are then ignored.
            SetMasterVolume(audioOverride.MasterVolume, true, 0.2f);
        }
        else
        {
            // Per-channel overrides go through the normal setters, so they are skipped while
            // IsDialog is true.
            if (audioOverride.OverrideMusicVolume)
            {
                SetMusicVolume(audioOverride.MusicVolume, true, 0.2f, 0, false);
            }

            if (audioOverride.OverrideAmbientVolume)
            {
                SetAmbientVolume(audioOverride.AmbientVolume, true, 0.2f, 0, false);
            }

            if (audioOverride.OverrideSfxVolume)
            {
                SetSfxVolume(audioOverride.SfxVolume, true, 0.2f, 0, false);
            }
        }

        // Mixer Groups
        if (audioOverride.MusicMixer)
        {
            // The group field changes as well, so clips started later use the override group and
            // RestoreMixerGroup can find the overridden sources.
            musicMixerGroup = audioOverride.MusicMixer;

            foreach (var audioSource in _musicSources)
            {
                audioSource.AudioSource.outputAudioMixerGroup = audioOverride.MusicMixer;
            }
        }

        if (audioOverride.AmbientMixer)
        {
            ambientMixerGroup = audioOverride.AmbientMixer;

            foreach (var audioSource in _ambientSources)
            {
                audioSource.AudioSource.outputAudioMixerGroup = audioOverride.AmbientMixer;
            }
        }

        if (audioOverride.SfxMixer)
        {
            sfxMixerGroup = audioOverride.SfxMixer;

            foreach (var audioSource in _sfxSources)
            {
                audioSource.AudioSource.outputAudioMixerGroup = audioOverride.SfxMixer;
            }
        }
        
        // Dialog and king dialog share _dialogSources, so both kinds of source move to the
        // override's dialog group.
        if (audioOverride.DialogMixer)
        {
            dialogMixerGroup = audioOverride.DialogMixer;

            foreach (var audioSource in _dialogSources)
            {
                audioSource.AudioSource.outputAudioMixerGroup = audioOverride.DialogMixer;
            }
        }

        // Step Audios
        if (audioOverride.FootStepClips.Length > 0)
        {
            {
                // Non-empty footstep clips replace both run feedbacks, left and right, with the
                // same array.
                var runLeft =
                    KingVariables._characterHorizontalMovement.runFootStepFeedbackLeft.Feedbacks
                        .FirstOrDefault(fb => fb is RandomAudioFeedback) as RandomAudioFeedback;

                if (runLeft!)
                    runLeft.Clips = audioOverride.FootStepClips;
            }

            {
                var runRight =
                    KingVariables._characterHorizontalMovement.runFootStepFeedbackRight.Feedbacks
                        .FirstOrDefault(fb => fb is RandomAudioFeedback) as RandomAudioFeedback;

                if (runRight!)
                    runRight.Clips = audioOverride.FootStepClips;
            }
        }

        // Stop-run and landing clips are replaced only when the override provides a non-empty
        // array for them.
        if (audioOverride.StopRunClips.Length > 0)
        {
            {
                var stopRun = KingVariables._characterHorizontalMovement.stopRunFeedback.Feedbacks
                    .FirstOrDefault(fb => fb is RandomAudioFeedback) as RandomAudioFeedback;

                if (stopRun!)
                    stopRun.Clips = audioOverride.StopRunClips;
            }
        }

        if (audioOverride.LandingClips.Length > 0)
        {
            {
                var land = KingVariables._characterJump.JustGroundedFeedbacks.Feedbacks
                    .FirstOrDefault(fb => fb is RandomAudioFeedback) as RandomAudioFeedback;

                if (land!)
                    land.Clips = audioOverride.LandingClips;
            }
        }
    }

    /// <summary>
    /// Exposes the dialog flag that freezes the music, ambient and sfx levels; setting it back to
    /// false does not reapply them.
    /// </summary>
    public bool IsDialog { get => _isDialog; set => _isDialog = value; }
    #endregion

    #region Volume Control

    /// <summary>
    /// Reapplies every stored level to the mixer. It is the inspector change callback, and
    /// LoadPersistentData calls it with 0 for instant writes.
    /// </summary>
    private void ChangeVolume(float fade = 0.2f)
    {
        // Passing onlyOverrideHz false with the stored levels gives the same result as reapplying
        // them, with the given fade.
        SetMusicVolume(musicVolume, true, fade, 0, false);
        SetAmbientVolume(ambientVolume, true, fade, 0, false);
        SetSfxVolume(sfxVolume, true, fade, 0, false);
        SetGuiVolume(guiVolume, true, fade, 0, false);
        ChangeDialogVolume();
    }

    /// <summary>
    /// Reapplies the three dialog levels: master instantly, regular dialog over 0.2 s and king
    /// dialog instantly.
    /// </summary>
    private void ChangeDialogVolume()
    {
        // Passes the current absolute dB, so the parameter is briefly set to it and then to the
        // mapped master level.
        SetMasterDialogVolume(dialogMasterVolume, absoluteDbDialogMaster);
        SetDialogVolume(dialogVolume, true, 0.2f, 0, false);
        SetDialogKingVolume(dialogKingVolume, true, -1f, 0, false);
    }

    #endregion

    /// <summary>
    /// Channel selector used by the Play methods, GetChaneVolume and DestroyAudioSource. The
    /// explicit numbers keep serialized or stored values stable if members are reordered.
    /// </summary>
    public enum AudioType
    {
        Music = 0,
        Ambient = 1,
        Sfx = 2,
        Gui = 3,
        Dialog = 4,
        KingDialog = 5
    }
}
