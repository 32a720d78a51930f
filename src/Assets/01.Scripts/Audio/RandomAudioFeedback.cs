/*
 * Plays one clip, chosen at random from an array, on each play. It can optionally avoid repeating
 * the index used last time. The clip is sent to the AudioManager either as a spatial sound or as a
 * plain one on the configured channel. Ids of stoppable clips are kept so the stop call can fade
 * them all out on the same channel.
 */
using System;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

[FeedbackPath("AudioManager/Random Audio")]
public class RandomAudioFeedback : MMFeedback
{
    [Header("Spatial Settings")]
    [SerializeField] private bool spatial;
    [SerializeField, ShowIf(nameof(spatial))] private Transform sourceTarget;
    [SerializeField, ShowIf(nameof(spatial))] private bool followSource;
    [SerializeField, Min(0.0f), ShowIf(nameof(spatial))] private float minDistance;
    [SerializeField, Min(0.0f), ShowIf(nameof(spatial))] private float maxDistance;
    
    [Header("Clip Settings")]
    [SerializeField] private AudioManager.AudioType type;
    [SerializeField] private AudioClip[] clips;
    /// <summary>
    /// Values saved under the old field name "repeatable" load into this field.
    /// </summary>
    [FormerlySerializedAs("repeatable")] [SerializeField] private bool noRepeatable;
    [SerializeField] private bool loop;
    [SerializeField] private bool stoppable = true;
    [SerializeField] private bool mutable = true;
    [SerializeField] private bool Scalable = true;
    [SerializeField] private bool playInTransitions = true;
    [SerializeField, Range(0.0f, 1.0f)] private float volume;
    [SerializeField] private float fadeIn;
    [SerializeField] private float fadeOut;
    
    /// <summary>
    /// Holds the last index played. Because it starts at 0, the first play with `noRepeatable` set
    /// never picks index 0.
    /// </summary>
    private int clipIndex = 0;

    public AudioClip[] Clips { get => clips; set => clips = value; }
    public float Volume { get => volume; set => volume = value; }

    private readonly List<int> _audioIds = new();
    
    protected override void CustomPlayFeedback(Vector3 position, float attenuation = 1)
    {
        if (!Active || clips == null || clips.Length == 0) return;

        var randomClip = UnityEngine.Random.Range(0, clips.Length);
        // The draw is repeated until it differs from the previous index. The `Length > 1` guard
        // keeps a single-clip array from looping forever. For example, with 3 clips and last index
        // 2, a draw of 2 is redrawn until it gives 0 or 1.
        if (noRepeatable && clips.Length > 1) while (randomClip == clipIndex) randomClip = UnityEngine.Random.Range(0, clips.Length);
        
        clipIndex = randomClip;
        var clip = clips[clipIndex];
        
        int id;
        if (spatial)
        {
            // Passing a Transform lets the sound track that object, while the other branch passes
            // a fixed position. A missing `sourceTarget` falls back to this object's transform or
            // to the play position.
            if (followSource) id = AudioManager.Instance.PlaySpatialClip(sourceTarget == null ? transform : sourceTarget, minDistance, maxDistance, type, clip, loop,stoppable, true, mutable, Scalable, volume, 1, fadeIn, -1, playInTransitions);
            else id = AudioManager.Instance.PlaySpatialClip(sourceTarget == null ? position : sourceTarget.position, minDistance, maxDistance, type, clip, loop,stoppable, true, mutable, Scalable, volume, 1, fadeIn, -1, playInTransitions);
        }
        else id = AudioManager.Instance.PlayClip(type, clip, loop,stoppable, true, mutable, Scalable,volume, 1, fadeIn, -1, -1, playInTransitions);
        // Ids of non-stoppable clips are not stored, so the stop call cannot reach them.
        if (stoppable) _audioIds.Add(id);
    }

    protected override void CustomStopFeedback(Vector3 position, float attenuation = 1)
    {
        if (!stoppable) return;
        
        foreach (var id in _audioIds)
            AudioManager.Instance.StopClipAndDestroy(type, id, fadeOut);

        _audioIds.Clear();
    }
    
    private void OnDestroy() => Array.Clear(clips, 0, clips.Length);
}
