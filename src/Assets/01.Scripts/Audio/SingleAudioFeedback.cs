/*
 * Plays one configured clip through the AudioManager and records the returned ids so that stop,
 * spatial changes and playback checks can reach every instance started. A clip plays in one of
 * three ways: spatial (following a Transform or at a fixed point), with a custom pitch and pitch
 * fade, or plain. Other components can also detach the object, stop its sounds and destroy it
 * after a delay, and they can read or set the clip, volume, loop flag and distance range.
 */
using System;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

[FeedbackPath("AudioManager/Single Audio")]
public class SingleAudioFeedback : MMFeedback
{
    [Header("Spatial Settings")]
    [SerializeField] private bool spatial;
    [SerializeField, ShowIf(nameof(spatial))] private Transform sourceTarget;
    [SerializeField, ShowIf(nameof(spatial))] private bool followSource;
    [SerializeField, Min(0.0f), ShowIf(nameof(spatial))] private float minDistance;
    [SerializeField, Min(0.0f), ShowIf(nameof(spatial))] private float maxDistance;

    [Header("Clip Settings")]
    [SerializeField] private AudioManager.AudioType type;
    [SerializeField] private AudioClip clip;
    [SerializeField] private bool loop;
    [SerializeField] private bool stoppable = true;
    [SerializeField] private bool mutable = true;
    [SerializeField] private bool Scalable = true;
    [SerializeField] private bool playInTransitions = true;
    [SerializeField, Range(0.0f,1.0f)] private float volume;
    [SerializeField] private float fadeIn;
    [SerializeField] private float fadeOut;
    
    [Header("Pitch Settings")]
    [SerializeField] private bool pitchSetting;
    [SerializeField, Range(-3.0f,3.0f), ShowIf(nameof(pitchSetting))] private float pitchValue = 1;
    /// <summary>
    /// The default of -1 matches the value the plain path passes in the same argument position.
    /// </summary>
    [SerializeField, Range(-1.0f, 100.0f), ShowIf(nameof(pitchSetting))] private float fadePitch = -1;

    [Header("Beat Settings")]
    [SerializeField] private bool preventAudioBeat;
    [SerializeField, ShowIf(nameof(preventAudioBeat))] private bool isLoopingAndMoving;
    [SerializeField, ShowIf(nameof(isLoopingAndMoving))] private BouncingMissileController bouncingMissileController;
    [SerializeField, ShowIf(nameof(preventAudioBeat))] private string fieldAudioBeat = "preventAudio";
    [SerializeField, ShowIf(nameof(preventAudioBeat))] private float checkTimeLife = 1.0f;
    
    [Header("PS5 Settings")]
    [SerializeField] private bool playOnGamePad;
 
    private bool isInPreventAudioBeat;

    private readonly List<int> _audioIds = new();

    protected override void CustomPlayFeedback(Vector3 position, float attenuation = 1)
    {
        if (!Active) return;
        
        int id;
        if (spatial)
        {
            if (followSource) id = AudioManager.Instance.PlaySpatialClip(sourceTarget == null ? transform : sourceTarget, minDistance, maxDistance, type, clip, loop,stoppable, true, mutable, Scalable, volume, 1, fadeIn, -1, playInTransitions);
            else id = AudioManager.Instance.PlaySpatialClip(sourceTarget == null ? position : sourceTarget.position, minDistance, maxDistance, type, clip, loop,stoppable, true, mutable, Scalable, volume, 1, fadeIn, -1, playInTransitions);
        }
        else if (pitchSetting) id = AudioManager.Instance.PlayClip(type, clip, loop,stoppable, true, mutable, Scalable,volume, pitchValue, fadeIn, -1, fadePitch, playInTransitions);
        else id = AudioManager.Instance.PlayClip(type, clip, loop,stoppable, true, mutable, Scalable,volume, 1, fadeIn, -1, -1, playInTransitions);
        // Each play adds another id, so repeated plays build up several instances, and all of them
        // are affected by stop, mutate and match.
        if (stoppable) _audioIds.Add(id);
    }

    protected override void CustomStopFeedback(Vector3 position, float attenuation = 1)
    {
        if (!stoppable) return;

        if (_audioIds.Count > 0)
        {
            foreach (var id in _audioIds) AudioManager.Instance.StopClipAndDestroy(type, id, fadeOut);
        }

        _audioIds.Clear();
    }

    /// <summary>
    /// Sends the vector's x and y to the AudioManager for every stored id. Once
    /// `CustomStopFeedback` has cleared the list, this call does nothing.
    /// </summary>
    public  void MutateSpacialClip(Vector2 mutateVector)
    {
        foreach (var id in _audioIds)
            AudioManager.Instance.MutateSpaceClip(type, id, mutateVector.x, mutateVector.y);
    }
    
    /// <summary>
    /// Returns true as soon as the AudioManager reports a match for any stored id, and false when
    /// no ids are stored.
    /// </summary>
    public bool AnyInstanceMatch()
    {
        if (_audioIds.Count == 0) return false;
        foreach (var id in _audioIds)
        {
            if (AudioManager.Instance.AnyInstanceMatch(id))
                return true;
        }
        return false;
    }

    public void UnParentStopAndDestroy(float delay)
    {
        // Clearing the parent makes this object a scene root, so destroying its former parent
        // during the delay does not destroy it before the fade-out ends.
        gameObject.transform.SetParent(null);
        CustomStopFeedback(Vector3.zero, 1);
        Destroy(gameObject, delay);
    }

    public AudioClip Clip { get => clip; set => clip = value; }
    public float Volume { get => volume; set => volume = value; }
    public bool Loop { get => loop; set => loop = value; }
    /// <summary>
    /// x maps to `minDistance` and y to `maxDistance`, the same order used to pass the distances to
    /// `PlaySpatialClip`.
    /// </summary>
    public Vector2 SpacialVector { get => new Vector2(minDistance,maxDistance); set => (minDistance,maxDistance) = (value.x,value.y); }

    private void OnDestroy() => clip = null;
}
