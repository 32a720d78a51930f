// Stand-in for Unity's UnityEngine.Video: a video player that plays its clip on unscaled time after each frame's Update,
// raises loopPointReached at the clip's end, then loops or stops there. Nothing is shown.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        [SerializeField] double m_Length = 1d;

        // A placeholder clip of the given seconds, as an imported clip would be.
        public VideoClip() { }
        public VideoClip(string name, double length) { this.name = name; m_Length = length; }

        public double length => m_Length;
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        static readonly List<VideoPlayer> players = new List<VideoPlayer>();

        static VideoPlayer()
        {
            EngineLoop.AfterUpdate.Add(AdvanceAll);
            EngineLoop.ResetHooks.Add(() => players.Clear());
        }

        [SerializeField] VideoClip m_Clip;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] bool m_Looping;
        [NonSerialized] bool m_Playing;
        [NonSerialized] double m_Time;

        public event EventHandler loopPointReached;

        public VideoClip clip { get => m_Clip; set => m_Clip = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public bool isLooping { get => m_Looping; set => m_Looping = value; }
        public bool isPlaying => m_Playing;
        public double time { get => m_Time; set => m_Time = Math.Max(0d, value); }

        public void Play()
        {
            if (m_Clip == null || !isActiveAndEnabled) return;
            if (m_Time >= m_Clip.length) m_Time = 0d;
            m_Playing = true;
            if (!players.Contains(this)) players.Add(this);
        }

        public void Stop()
        {
            m_Playing = false;
            m_Time = 0d;
            players.Remove(this);
        }

        // A clip that doesn't loop stays at its end, not playing.
        static void AdvanceAll()
        {
            foreach (var p in players.ToArray())
            {
                if (p.m_Destroyed || p.m_Clip == null) { players.Remove(p); continue; }
                if (!p.m_Playing) continue;
                p.m_Time += Time.unscaledDeltaTime;
                double length = p.m_Clip.length;
                if (p.m_Time < length) continue;
                if (p.m_Looping && length > 0d) p.m_Time %= length;
                else { p.m_Time = length; p.m_Playing = false; players.Remove(p); }
                p.loopPointReached?.Invoke(p);
            }
        }

        internal override void EngineEnabled()
        {
            if (m_PlayOnAwake) Play();
        }

        internal override void EngineDisabled()
        {
            m_Playing = false;
            players.Remove(this);
        }

        internal override void EngineDestroyed() => players.Remove(this);
    }
}
