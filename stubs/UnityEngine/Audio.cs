// Stand-in for Unity's audio: AudioSource (clip, volume, pitch, loop, playing state that ends after the clip's length),
// AudioClip, and UnityEngine.Audio's AudioMixer (exposed values held) and AudioMixerGroup. Nothing is heard.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        [SerializeField] float m_Length = 1f;

        internal AudioClip() { }

        // A placeholder clip of the given seconds, as an imported clip would be.
        public AudioClip(string name, float length) { this.name = name; m_Length = length; }

        public float length => m_Length;
    }

    public sealed class AudioSource : Behaviour
    {
        static readonly List<AudioSource> sources = new List<AudioSource>();

        static AudioSource()
        {
            EngineLoop.AfterUpdate.Add(AdvanceAll);
            EngineLoop.ResetHooks.Add(() => sources.Clear());
        }

        [SerializeField] AudioClip m_Clip;
        [SerializeField] AudioMixerGroup m_Output;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] bool m_Loop;
        [SerializeField] bool m_Mute;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] bool m_BypassReverbZones;
        [SerializeField] float m_SpatialBlend;
        [SerializeField] AudioRolloffMode m_RolloffMode;
        [SerializeField] float m_MinDistance = 1f;
        [SerializeField] float m_MaxDistance = 500f;
        [SerializeField] float m_DopplerLevel = 1f;
        bool m_Playing;
        bool m_Paused;
        float m_Time;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public AudioMixerGroup outputAudioMixerGroup { get => m_Output; set => m_Output = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set => m_Pitch = Mathf.Clamp(value, -3f, 3f); }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool mute { get => m_Mute; set => m_Mute = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public bool bypassReverbZones { get => m_BypassReverbZones; set => m_BypassReverbZones = value; }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = Mathf.Clamp01(value); }
        public AudioRolloffMode rolloffMode { get => m_RolloffMode; set => m_RolloffMode = value; }
        public float minDistance { get => m_MinDistance; set => m_MinDistance = value; }
        public float maxDistance { get => m_MaxDistance; set => m_MaxDistance = value; }
        public float dopplerLevel { get => m_DopplerLevel; set => m_DopplerLevel = value; }

        public bool isPlaying => m_Playing && !m_Paused;

        // Seconds into the clip.
        public float time
        {
            get => m_Time;
            set => m_Time = m_Clip != null ? Mathf.Clamp(value, 0f, m_Clip.length) : 0f;
        }

        bool Active => m_GameObject != null && m_GameObject.activeInHierarchy && m_Enabled && !m_Destroyed;

        public void Play()
        {
            // Returns silently for an inactive source in this stub, unlike Unity, which logs a
            // warning that a disabled source can't play.
            if (!Active || m_Clip == null) return;
            m_Playing = true;
            m_Paused = false;
            m_Time = 0f;
            if (!sources.Contains(this)) sources.Add(this);
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Time = 0f;
            sources.Remove(this);
        }

        public void Pause() { if (m_Playing) m_Paused = true; }
        public void UnPause() => m_Paused = false;

        // The clip plays on unscaled time at the source's pitch; a clip that doesn't loop stops at its end.
        static void AdvanceAll()
        {
            foreach (var s in sources.ToArray())
            {
                if (s.m_Destroyed) { sources.Remove(s); continue; }
                if (!s.m_Playing || s.m_Paused || s.m_Clip == null) continue;
                // A negative pitch still moves time forward in this stub, unlike Unity, which
                // plays the clip backwards.
                s.m_Time += Time.unscaledDeltaTime * Math.Abs(s.m_Pitch);
                float length = s.m_Clip.length;
                if (s.m_Time < length) continue;
                if (s.m_Loop && length > 0f) s.m_Time %= length;
                else s.Stop();
            }
        }

        internal override void EngineEnabled()
        {
            if (m_PlayOnAwake && m_Clip != null) Play();
        }

        internal override void EngineDisabled() => Stop();
        internal override void EngineDestroyed() => sources.Remove(this);
    }
}

namespace UnityEngine.Audio
{
    // A mixer asset: its exposed parameters hold the values set on them.
    public class AudioMixer : Object
    {
        Dictionary<string, float> m_Values = new Dictionary<string, float>();

        public AudioMixer() { }

        // Exposes the named parameters with their start values (what the mixer asset would hold).
        public AudioMixer(IDictionary<string, float> exposedParameters)
        {
            foreach (var kv in exposedParameters) m_Values[kv.Key] = kv.Value;
        }

        public bool SetFloat(string name, float value)
        {
            // Any name is stored and true is returned in this stub, unlike Unity, which returns
            // false for a parameter that the mixer doesn't expose.
            m_Values[name] = value;
            return true;
        }

        // False for a parameter the mixer doesn't expose.
        public bool GetFloat(string name, out float value) => m_Values.TryGetValue(name, out value);

        internal override Object CloneAsset()
        {
            var clone = (AudioMixer)base.CloneAsset();
            clone.m_Values = new Dictionary<string, float>(m_Values);
            return clone;
        }
    }

    public class AudioMixerGroup : Object
    {
        [SerializeField] AudioMixer m_Mixer;

        public AudioMixerGroup(AudioMixer mixer, string name) { m_Mixer = mixer; this.name = name; }

        public AudioMixer audioMixer => m_Mixer;
    }
}
