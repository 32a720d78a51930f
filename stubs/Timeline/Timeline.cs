// Stand-in for Unity's UnityEngine.Timeline: a timeline of tracks holding clips; its playable is a root over one mixer
// per track, each mixer over the playables of its clips, and a clip's playable runs while the time is within the clip.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps
    {
        None = 0,
        Looping = 1,
        Extrapolation = 2,
        ClipIn = 4,
        SpeedMultiplier = 8,
        Blending = 16,
        All = Looping | Extrapolation | ClipIn | SpeedMultiplier | Blending
    }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        /// <summary>
        /// The colour is ignored here; in Unity it tints the track in the Timeline editor.
        /// </summary>
        public TrackColorAttribute(float r, float g, float b) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public TrackClipTypeAttribute(Type clipClass) { }
    }

    [Serializable]
    public class TimelineClip
    {
        [SerializeField] Object m_Asset;
        [SerializeField] double m_Start;
        [SerializeField] double m_Duration = 5d;
        [SerializeField] string m_DisplayName = "";

        public Object asset { get => m_Asset; set => m_Asset = value; }
        public double start { get => m_Start; set => m_Start = Math.Max(0d, value); }
        public double duration { get => m_Duration; set => m_Duration = Math.Max(0d, value); }
        public double end => m_Start + m_Duration;
        public string displayName { get => m_DisplayName; set => m_DisplayName = value; }
    }

    public abstract class TrackAsset : PlayableAsset
    {
        [SerializeField] List<TimelineClip> m_Clips = new List<TimelineClip>();

        public IEnumerable<TimelineClip> GetClips() => m_Clips;

        public override double duration
        {
            get
            {
                double end = 0d;
                foreach (var clip in m_Clips) end = Math.Max(end, clip.end);
                return end;
            }
        }

        // A new clip of the asset type after the track's last one, five seconds long (or the asset's own length).
        public TimelineClip CreateClip<T>() where T : PlayableAsset
        {
            var asset = ScriptableObject.CreateInstance<T>();
            double length = asset.duration;
            var clip = new TimelineClip
            {
                asset = asset, start = duration, displayName = typeof(T).Name,
                duration = double.IsInfinity(length) || length <= 0d ? 5d : length
            };
            m_Clips.Add(clip);
            return clip;
        }

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => Playable.Create(graph, inputCount);

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Null;

        // The track's mixer first (it may prepare its clips' assets), then a playable per clip as the mixer's inputs.
        internal Playable Compile(PlayableGraph graph, GameObject owner)
        {
            var mixer = CreateTrackMixer(graph, owner, m_Clips.Count);
            if (mixer.m_Node == null) return mixer;
            for (int i = 0; i < m_Clips.Count; i++)
            {
                var clip = m_Clips[i];
                var playable = clip.asset is PlayableAsset asset ? asset.CreatePlayable(graph, owner) : Playable.Null;
                if (playable.m_Node == null) continue;
                // Only start and end reach the node, so a clip's time is the director's time minus
                // its start: clip-in, speed and extrapolation, which Unity's timeline applies to a
                // clip's time, play no part here.
                playable.m_Node.Start = clip.start;
                playable.m_Node.End = clip.end;
                while (mixer.m_Node.Inputs.Count <= i) mixer.m_Node.Inputs.Add(null);
                mixer.m_Node.Inputs[i] = playable.m_Node;
            }
            return mixer;
        }
    }

    public class TimelineAsset : PlayableAsset
    {
        [SerializeField] List<TrackAsset> m_Tracks = new List<TrackAsset>();

        public override double duration
        {
            get
            {
                double end = 0d;
                foreach (var track in m_Tracks) if (track != null) end = Math.Max(end, track.duration);
                return end;
            }
        }

        public T CreateTrack<T>(string trackName) where T : TrackAsset
        {
            var track = ScriptableObject.CreateInstance<T>();
            track.name = trackName ?? typeof(T).Name;
            m_Tracks.Add(track);
            return track;
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var root = Playable.Create(graph);
            foreach (var track in m_Tracks)
            {
                if (track == null) continue;
                var mixer = track.Compile(graph, owner);
                if (mixer.m_Node != null) root.m_Node.Inputs.Add(mixer.m_Node);
            }
            return root;
        }
    }
}
