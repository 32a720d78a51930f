/*
 * Runs an ordered list of audio commands against the AudioManager singleton each time the feedback
 * plays. Each entry targets one audio type (music, ambient, sfx, gui or dialog) and one operation
 * such as setting volume, playing, pausing, stopping, muting or scaling, with an optional fade
 * time. Sfx entries read their operation from a separate, smaller enum, and the Inspector shows
 * only the fields that the chosen type and operation use. Stopping the feedback does nothing, so
 * changes made here stay in place until another command reverses them.
 */
using System;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

[FeedbackPath("AudioManager/AudioManager Settings")]
public class AudioManagerSettingsFeedback : MMFeedback 
{
    [Serializable]
    private class Action
    {
        [SerializeField] private AudioManager.AudioType audioType;
        /// <summary>
        /// Exactly one of these two fields is shown: `action` for every type except Sfx, and
        /// `sfxAction` for Sfx. The dispatch methods read the matching field, so the hidden one is
        /// ignored.
        /// </summary>
        [SerializeField, ShowIf(nameof(ShowAction)), Label("Action"), AllowNesting] private AudioAction action;
        [SerializeField, HideIf(nameof(ShowAction)), Label("Action"), AllowNesting] private SfxAction sfxAction;
        [SerializeField, ShowIf(nameof(ShowVolume)), AllowNesting] private float volume;
        [SerializeField, ShowIf(nameof(ShowVolume)), AllowNesting] private float maxHzVariant;
        [SerializeField, ShowIf(nameof(ShowVolume)), AllowNesting] private bool onlyOverrideHz;
        [SerializeField, ShowIf(nameof(ShowScale)), AllowNesting] private float scale;
        [SerializeField] private float fade;

        private enum AudioAction
        {
            Volume,
            Play,
            Pause,
            Stop,
            Mute,
            UnMute,
            Scale
        }

        private enum SfxAction
        {
            Volume,
            Stop,
            Mute,
            UnMute,
            Scale
        }
        
        private bool ShowAction => audioType != AudioManager.AudioType.Sfx;
        /// <summary>
        /// `&amp;&amp;` binds tighter than `||`, so this reads (non-Sfx and action is Volume) or
        /// (Sfx and sfxAction is Volume). For example, Music with action Volume shows the field,
        /// while Sfx with a leftover action of Volume does not.
        /// </summary>
        private bool ShowVolume => ShowAction && action == AudioAction.Volume || !ShowAction && sfxAction == SfxAction.Volume;
        private bool ShowScale => ShowAction && action == AudioAction.Scale || !ShowAction && sfxAction == SfxAction.Scale;
        
        /// <summary>
        /// Routes to the handler for `audioType`. Any type without a case here, such as KingDialog,
        /// throws, and so do operations that a handler does not list.
        /// </summary>
        public void DoActions()
        {
            switch (audioType)
            {
                case AudioManager.AudioType.Music: MusicActions(); break;
                case AudioManager.AudioType.Ambient: AmbientActions(); break;
                case AudioManager.AudioType.Sfx: SfxActions(); break;
                case AudioManager.AudioType.Gui: GUIActions(); break;
                case AudioManager.AudioType.Dialog: DialogActions(); break;
                default: throw new ArgumentOutOfRangeException();
            }
        }
        
        private void MusicActions()
        {
            switch (action)
            {
                case AudioAction.Volume: AudioManager.Instance.SetMusicVolume(volume, true, fade, maxHzVariant, onlyOverrideHz); break;
                case AudioAction.Play: AudioManager.Instance.PlayMusic(fade); break;
                case AudioAction.Pause: AudioManager.Instance.PauseMusic(fade); break;
                case AudioAction.Stop: AudioManager.Instance.StopMusic(fade); break;
                case AudioAction.Mute: AudioManager.Instance.MuteMusic(fade); break;
                case AudioAction.UnMute: AudioManager.Instance.UnMuteMusic(fade); break;
                case AudioAction.Scale: AudioManager.Instance.ScaleMusic(scale, fade); break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        private void AmbientActions()
        {
            switch (action)
            {
                case AudioAction.Volume: AudioManager.Instance.SetAmbientVolume(volume, true, fade, maxHzVariant, onlyOverrideHz); break;
                case AudioAction.Play: AudioManager.Instance.PlayAmbient(fade); break;
                case AudioAction.Pause: AudioManager.Instance.PauseAmbient(fade); break;
                case AudioAction.Stop: AudioManager.Instance.StopAmbient(fade); break;
                case AudioAction.Mute: AudioManager.Instance.MuteAmbient(fade); break;
                case AudioAction.UnMute: AudioManager.Instance.UnMuteAmbient(fade); break;
                case AudioAction.Scale: AudioManager.Instance.ScaleAmbient(scale, fade); break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        private void SfxActions()
        {
            switch (sfxAction)
            {
                case SfxAction.Volume: AudioManager.Instance.SetSfxVolume(volume, true, fade, maxHzVariant, onlyOverrideHz); break;
                case SfxAction.Stop: AudioManager.Instance.StopSfx(fade); break;
                case SfxAction.Mute: AudioManager.Instance.MuteSfx(fade); break;
                case SfxAction.UnMute: AudioManager.Instance.UnMuteSfx(fade); break;
                case SfxAction.Scale: AudioManager.Instance.ScaleSfx(scale, fade); break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The Gui channel only handles Volume, Stop, Mute and UnMute here. Play, Pause or Scale
        /// fall to the default branch and throw.
        /// </summary>
        private void GUIActions()
        {
            switch (action)
            {
                case AudioAction.Volume: AudioManager.Instance.SetGuiVolume(volume, true, fade, maxHzVariant, onlyOverrideHz); break;
                case AudioAction.Stop: AudioManager.Instance.StopGui(fade); break;
                case AudioAction.Mute: AudioManager.Instance.MuteGui(fade); break;
                case AudioAction.UnMute: AudioManager.Instance.UnMuteGui(fade); break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        private void DialogActions()
        {
            switch (action)
            {
                // Dialog volume ignores `fade`, `maxHzVariant` and `onlyOverrideHz` and passes -1
                // in their place. Scale is not handled for dialog, so choosing it throws.
                case AudioAction.Volume: AudioManager.Instance.SetMasterDialogVolume(volume, -1); break;
                case AudioAction.Play: AudioManager.Instance.PlayDialog(fade); break;
                case AudioAction.Pause: AudioManager.Instance.PauseDialog(fade); break;
                case AudioAction.Stop: AudioManager.Instance.StopDialog(fade); break;
                case AudioAction.Mute: AudioManager.Instance.MuteDialog(fade); break;
                case AudioAction.UnMute: AudioManager.Instance.UnMuteDialog(fade); break;
                default: throw new ArgumentOutOfRangeException();
            }
        }
    }
    
    /// <summary>
    /// Entries run top to bottom, so a later entry on the same channel overrides an earlier one.
    /// For example, Mute and then UnMute on music leaves the music unmuted.
    /// </summary>
    [SerializeField, ReorderableList] private List<Action> actions = new();
    
    protected override void CustomPlayFeedback(Vector3 position, float attenuation = 1)
    {
        if (!Active) return;
        // If an entry throws, the entries after it in the list do not run.
        foreach (Action action in actions) action.DoActions();
    }

    protected override void CustomStopFeedback(Vector3 position, float attenuation = 1) {}
}
