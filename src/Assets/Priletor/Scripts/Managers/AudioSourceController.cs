/*
 * Per-source audio settings. The serialized flags say which stop, pause, mute and scale operations
 * may touch this source, and the public properties hold its volume and current state for other
 * code to read and set.
 */
using NaughtyAttributes;
using UnityEngine;

public class AudioSourceController : MonoBehaviour
{
    [SerializeField] private float volume;
    [SerializeField] private bool stoppable;
    [SerializeField] private bool pausable;
    [SerializeField] private bool mutable;
    [SerializeField] private bool scalable;
	
    /// <summary>
    /// These runtime state properties are not serialized. ShowNativeProperty only shows their
    /// values in the inspector.
    /// </summary>
    [ShowNativeProperty] public bool IsStopped { get; set; }
    [ShowNativeProperty] public bool IsPaused { get; set; }
    [ShowNativeProperty] public bool IsMuted { get; set; }
    [ShowNativeProperty] public bool IsScaled { get; set; }

    public float Volume { get => volume; set => volume = value; }
    public bool Stoppable { get => stoppable; set => stoppable = value; }
    public bool Pausable { get => pausable; set => pausable = value; }
    public bool Mutable { get => mutable; set => mutable = value; }
    public bool Scalable { get => scalable; set => scalable = value; }
    /// <summary>
    /// Not serialized, so code has to assign it at runtime before it can be used.
    /// </summary>
    public AudioSource AudioSource { get; set; }
}
