// Stand-in for Unity's UnityEngine.Playables: playable graphs of nodes with their behaviours, and the PlayableDirector that
// plays a playable asset on the frame loop (time, duration, wrap mode, play/pause/stop and their events).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // What ExposedReference fields resolve against: the director holds the scene objects by name.
    public interface IExposedPropertyTable
    {
        Object GetReferenceValue(string id, out bool idValid);
    }

    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public string exposedName;
        public Object defaultValue;

        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null && !string.IsNullOrEmpty(exposedName))
            {
                var value = resolver.GetReferenceValue(exposedName, out bool valid);
                if (valid) return value as T;
            }
            return defaultValue as T;
        }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }
    public enum DirectorWrapMode { Hold, Loop, None }

    /// <summary>
    /// Only deltaTime is carried here; Unity's FrameData also reports the weight, effective speed,
    /// evaluation type and play state, among others.
    /// </summary>
    public struct FrameData
    {
        public float deltaTime { get; internal set; }
    }

    /// <summary>
    /// Only OnGraphStart and ProcessFrame exist and are called in this stub; Unity's
    /// PlayableBehaviour also gets OnBehaviourPlay, OnBehaviourPause, PrepareFrame and OnGraphStop,
    /// among others.
    /// </summary>
    public abstract class PlayableBehaviour
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
    }

    // A node of a graph: its behaviour, its inputs, its local time, and for a timeline clip the span when it is active.
    internal sealed class PlayableNode
    {
        internal PlayableGraph.Data Graph;
        internal PlayableBehaviour Behaviour;
        internal readonly List<PlayableNode> Inputs = new List<PlayableNode>();
        internal double Time;
        internal double Start = double.NegativeInfinity, End = double.PositiveInfinity;

        internal void Evaluate(double time, FrameData info)
        {
            Time = time - (double.IsNegativeInfinity(Start) ? 0d : Start);
            // An input is evaluated only while the time lies within its clip's span, and inputs
            // carry no weights here, whereas Unity's timeline sets each clip's weight on its mixer
            // input for the mixer to read.
            foreach (var input in Inputs)
                if (input != null && time >= input.Start && time < input.End) input.Evaluate(time, info);
            // playerData is always null in this stub; in Unity a timeline passes the object bound
            // to the track.
            Behaviour?.ProcessFrame(new Playable(this), info, null);
        }
    }

    public struct PlayableGraph
    {
        internal sealed class Data
        {
            internal IExposedPropertyTable Resolver;
            internal readonly List<PlayableNode> Nodes = new List<PlayableNode>();
            internal PlayableNode Root;
        }

        internal Data m_Data;

        internal static PlayableGraph Create(IExposedPropertyTable resolver) => new PlayableGraph { m_Data = new Data { Resolver = resolver } };

        public IExposedPropertyTable GetResolver() => m_Data?.Resolver;
        public Playable GetRootPlayable(int index) => index == 0 && m_Data?.Root != null ? new Playable(m_Data.Root) : Playable.Null;

        internal PlayableNode AddNode(PlayableBehaviour behaviour, int inputCount)
        {
            var node = new PlayableNode { Graph = m_Data, Behaviour = behaviour };
            for (int i = 0; i < inputCount; i++) node.Inputs.Add(null);
            m_Data?.Nodes.Add(node);
            return node;
        }
    }

    public struct Playable
    {
        internal PlayableNode m_Node;

        internal Playable(PlayableNode node) { m_Node = node; }

        public static Playable Null => default;

        public static Playable Create(PlayableGraph graph, int inputCount = 0) => new Playable(graph.AddNode(null, inputCount));

        public int GetInputCount() => m_Node?.Inputs.Count ?? 0;
        public Playable GetInput(int inputPort) => m_Node != null && inputPort >= 0 && inputPort < m_Node.Inputs.Count ? new Playable(m_Node.Inputs[inputPort]) : Null;
        public PlayableGraph GetGraph() => new PlayableGraph { m_Data = m_Node?.Graph };
        public double GetTime() => m_Node?.Time ?? 0d;
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        internal PlayableNode m_Node;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) =>
            new ScriptPlayable<T> { m_Node = graph.AddNode(new T(), inputCount) };

        // The behaviour is a copy of the template's serialized fields, as Unity clones it.
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            var behaviour = new T();
            if (template != null) FieldCopy.CopyFields(template, behaviour, new Dictionary<object, object>());
            return new ScriptPlayable<T> { m_Node = graph.AddNode(behaviour, inputCount) };
        }

        public T GetBehaviour() => m_Node?.Behaviour as T;

        public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable(playable.m_Node);

        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            if (playable.m_Node != null && !(playable.m_Node.Behaviour is T))
                throw new InvalidCastException($"The playable's behaviour is not a {typeof(T).Name}.");
            return new ScriptPlayable<T> { m_Node = playable.m_Node };
        }
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        public virtual double duration => double.PositiveInfinity;
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    // Plays its asset on game time after each frame's Update; at the end it holds, loops or stops as its wrap mode says.
    // Play after Pause goes on from where it was.
    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        static readonly List<PlayableDirector> playing = new List<PlayableDirector>();

        static PlayableDirector()
        {
            EngineLoop.AfterUpdate.Add(AdvanceAll);
            EngineLoop.ResetHooks.Add(() => playing.Clear());
        }

        [SerializeField] PlayableAsset m_PlayableAsset;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] DirectorWrapMode m_WrapMode = DirectorWrapMode.Hold;
        [NonSerialized] readonly Dictionary<string, Object> m_References = new Dictionary<string, Object>();
        [NonSerialized] PlayableGraph m_Graph;
        [NonSerialized] double m_Time;
        [NonSerialized] PlayState m_State;
        [NonSerialized] bool m_Awoken;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset { get => m_PlayableAsset; set => m_PlayableAsset = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public DirectorWrapMode extrapolationMode { get => m_WrapMode; set => m_WrapMode = value; }
        public PlayState state => m_State;
        public double duration => m_PlayableAsset != null ? m_PlayableAsset.duration : 0d;

        public double time
        {
            get => m_Time;
            set => m_Time = value;
        }

        public void SetReferenceValue(string id, Object value) => m_References[id] = value;

        public Object GetReferenceValue(string id, out bool idValid)
        {
            idValid = m_References.TryGetValue(id, out var value);
            return value;
        }

        public void Play()
        {
            if (m_PlayableAsset == null) return;
            if (m_Graph.m_Data == null)
            {
                m_Time = 0d;
                Build();
            }
            m_State = PlayState.Playing;
            if (!playing.Contains(this)) playing.Add(this);
            played?.Invoke(this);
        }

        public void Play(PlayableAsset asset)
        {
            m_Graph = default;
            m_PlayableAsset = asset;
            Play();
        }

        /// <summary>
        /// Pause raises no event in this stub; Unity's director raises its paused event here.
        /// </summary>
        public void Pause()
        {
            if (m_State != PlayState.Playing) return;
            m_State = PlayState.Paused;
        }

        public void Stop()
        {
            bool had = m_Graph.m_Data != null;
            m_Graph = default;
            m_State = PlayState.Paused;
            m_Time = 0d;
            playing.Remove(this);
            if (had) stopped?.Invoke(this);
        }

        // The asset's playable is the graph's root; every behaviour in it hears OnGraphStart.
        void Build()
        {
            m_Graph = PlayableGraph.Create(this);
            var root = m_PlayableAsset.CreatePlayable(m_Graph, gameObject);
            m_Graph.m_Data.Root = root.m_Node;
            foreach (var node in m_Graph.m_Data.Nodes.ToArray())
                node.Behaviour?.OnGraphStart(new Playable(node));
        }

        static void AdvanceAll()
        {
            foreach (var d in playing.ToArray())
            {
                if (d.m_Destroyed) { playing.Remove(d); continue; }
                if (d.m_State != PlayState.Playing || !d.isActiveAndEnabled || d.m_Graph.m_Data == null) continue;
                d.Advance(Time.deltaTime);
            }
        }

        void Advance(float deltaTime)
        {
            m_Time += deltaTime;
            double length = duration;
            bool ended = m_Time >= length;
            if (ended)
            {
                if (m_WrapMode == DirectorWrapMode.Loop && length > 0d) { m_Time %= length; ended = false; }
                else m_Time = length;
            }
            m_Graph.m_Data.Root?.Evaluate(m_Time, new FrameData { deltaTime = deltaTime });
            if (ended && m_WrapMode == DirectorWrapMode.None) Stop();
        }

        internal override void EngineEnabled()
        {
            if (m_Awoken) return;
            m_Awoken = true;
            if (m_PlayOnAwake) Play();
        }

        internal override void EngineDisabled() => Stop();
        internal override void EngineDestroyed() => playing.Remove(this);
    }
}
