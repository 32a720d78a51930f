/*
 * Holds inspector data for audio: per-channel volume overrides, mixer groups and footstep-related
 * clip arrays. Other code reads all of it through read-only properties and cannot change it from
 * here.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Audio;

public class AudioOverride : MonoBehaviour
{
    [Header("Audio Manager")]
    [SerializeField] private bool overrideMasterVolume;
    [SerializeField, Range(0f, 1f), ShowIf("overrideMasterVolume")]
    private float masterVolume;
    [SerializeField] private bool overrideMusicVolume;
    [SerializeField, Range(0f, 1f), ShowIf("overrideMusicVolume")]
    private float musicVolume;
    [SerializeField] private bool overrideAmbientVolume;
    [SerializeField, Range(0f, 1f), ShowIf("overrideAmbientVolume")]
    private float ambientVolume;
    [SerializeField] private bool overrideSfxVolume;
    [SerializeField, Range(0f, 1f), ShowIf("overrideSfxVolume")]
    private float sfxVolume;
    /// <summary>
    /// These four groups are exposed as they are, with no fallback when a group is left unassigned.
    /// </summary>
    [SerializeField] private AudioMixerGroup musicMixer;
    [SerializeField] private AudioMixerGroup ambientMixer;
    [SerializeField] private AudioMixerGroup sfxMixer;
    [SerializeField] private AudioMixerGroup dialogMixer;


    [Header("Audios")]
    [SerializeField] private AudioClip[] footStepClips;
    [SerializeField] private AudioClip[] stopRunClips;
    [SerializeField] private AudioClip[] landingClips;
    
    
    /// <summary>
    /// Expression-bodied getters with no setters make every value read-only outside the inspector.
    /// </summary>
    public bool OverrideMasterVolume => overrideMasterVolume;
    public float MasterVolume => masterVolume;
    public bool OverrideMusicVolume => overrideMusicVolume;
    public float MusicVolume => musicVolume;
    public bool OverrideAmbientVolume => overrideAmbientVolume;
    public float AmbientVolume => ambientVolume;
    public bool OverrideSfxVolume => overrideSfxVolume;
    public float SfxVolume => sfxVolume;
    public AudioMixerGroup MusicMixer => musicMixer;
    public AudioMixerGroup AmbientMixer => ambientMixer;
    public AudioMixerGroup SfxMixer => sfxMixer;
    public AudioMixerGroup DialogMixer => dialogMixer;
    public AudioClip[] FootStepClips => footStepClips;
    public AudioClip[] StopRunClips => stopRunClips;
    public AudioClip[] LandingClips => landingClips;
    
    
}
