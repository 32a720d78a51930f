/*
 * Plays the clips of an array one per play, in array order, and advances `clipIndex` after each
 * play. It keeps the ids returned by the AudioManager so that stopping can fade them out. A clip
 * whose name contains "rey" is played on the KingDialog channel and any other clip on Dialog. The
 * sequence stops at the end of the array until `OverrideIndexListAudioFungus` moves the index
 * back.
 */
using System;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using UnityEngine;

[FeedbackPath("AudioManager/List Audio Fungus")]
public class ListAudioFungusFeedBack : MMFeedback
{
    [Header("Clip Settings")]
    [SerializeField] private AudioClip[] clips;
    [SerializeField] private bool loop;
    [SerializeField] private bool stopPreFeedback = true;
    [SerializeField] private bool stoppable = true;
    [SerializeField] private bool mutable = true;
    [SerializeField] private bool Scalable = true;
    [SerializeField, Range(0, 1)] private float volume = 0.8f;
    [SerializeField] private float fadeIn;
    [SerializeField] private float fadeOut = 0.8f;
    
    [SerializeField] private int clipIndex;

    public AudioClip[] Clips { get => clips; set => clips = value; }
    
    private readonly List<int> _audioIds = new();

    protected override void CustomPlayFeedback(Vector3 position, float attenuation = 1)
    {
        // Once `clipIndex` reaches `clips.Length`, every later play returns here without sound.
        if (!Active || clips == null || clips.Length == 0 || clips.Length <= clipIndex) return;

        // Before each clip after the first, the clips started earlier are stopped. For example,
        // the second play (index 1) fades out the first clip, while index 0 stops nothing.
        if (stopPreFeedback && clipIndex > 0) CustomStopFeedback(Vector3.zero, 0);

        var clip = clips[clipIndex];
        int id;
        var typeAudio = clip.name.ToLower().Contains("rey") ? AudioManager.AudioType.KingDialog : AudioManager.AudioType.Dialog;
        id = AudioManager.Instance.PlayClip(typeAudio, clip, loop,stoppable, true, mutable, Scalable,volume, 1, fadeIn, -1, -1, true);
        if (stoppable) _audioIds.Add(id);

        clipIndex++;
    }

    protected override void CustomStopFeedback(Vector3 position, float attenuation = 1)
    {
        if (!stoppable) return;
        
        foreach (var id in _audioIds)
            AudioManager.Instance.StopClipAndDestroy(AudioManager.AudioType.Dialog, id, fadeOut);

        _audioIds.Clear();
    }
    
        /// <summary>
        /// Override Index how to Play
        /// </summary>
        public void OverrideIndexListAudioFungus(int index)
        {
            // An index at or past the end wraps to 0. For example, with 3 clips, passing 5 gives
            // 0.
            clipIndex = index >= clips.Length ? 0 : index;
        }
    
    private void OnDestroy() => Array.Clear(clips, 0, clips.Length);
}
