// Stand-in for Unity's UnityEngine.Animator and its assets: parameters by name and hash, the state played per layer with a
// normalized time that runs on scaled time, and the clips of the controller. No state machine runs: nothing is animated.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    public class AnimationClip : Object
    {
        [SerializeField] float m_Length = 1f;
        [SerializeField] string m_SpeedParameter = "";

        // Seconds the clip lasts (set in place of the editor's keyframes).
        public float length { get => m_Length; set => m_Length = value; }

        // The float parameter that multiplies the speed of the state playing the clip (the state's multiplier in the
        // editor), or none.
        public string speedParameter { get => m_SpeedParameter; set => m_SpeedParameter = value ?? ""; }
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] AnimationClip[] m_AnimationClips = new AnimationClip[0];

        // A controller with its clips, as the editor would have built it.
        public RuntimeAnimatorController(params AnimationClip[] clips) { m_AnimationClips = clips ?? new AnimationClip[0]; }

        public AnimationClip[] animationClips => m_AnimationClips;
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip;

        public AnimationClip clip => m_Clip;
    }

    public struct AnimatorStateInfo
    {
        internal int m_Name;
        internal int m_Path;
        internal float m_NormalizedTime;
        internal float m_Length;

        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_Name || h == m_Path; }
        public int shortNameHash => m_Name;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
    }

    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static readonly List<Animator> playing = new List<Animator>();

        static Animator()
        {
            EngineLoop.AfterUpdate.Add(AdvanceAll);
            EngineLoop.ResetHooks.Add(() => playing.Clear());
        }

        // The state a layer is in: its name, the clip it plays and the seconds spent in it.
        sealed class LayerState
        {
            internal int Hash;
            internal string Name;
            internal AnimationClip Clip;
            internal float Time;
            internal float Weight;
        }

        [SerializeField] RuntimeAnimatorController m_Controller;
        [SerializeField] float m_Speed = 1f;
        [SerializeField] AnimatorCullingMode m_CullingMode;
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly HashSet<int> m_Triggers = new HashSet<int>();
        readonly Dictionary<int, LayerState> m_Layers = new Dictionary<int, LayerState>();
        bool m_Playback;

        public static int StringToHash(string name)
        {
            if (name == null) return 0;
            unchecked
            {
                uint h = 2166136261;
                foreach (byte b in Encoding.UTF8.GetBytes(name)) { h ^= b; h *= 16777619; }
                int hash = (int)h;
                lock (names) names[hash] = name;
                return hash;
            }
        }

        static string NameOf(int hash) { lock (names) return names.TryGetValue(hash, out var n) ? n : null; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set { m_Controller = value; m_Layers.Clear(); }
        }

        public float speed { get => m_Speed; set => m_Speed = value; }
        public AnimatorCullingMode cullingMode { get => m_CullingMode; set => m_CullingMode = value; }

        #region Parameters

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => m_Ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => m_Ints.TryGetValue(id, out var v) ? v : 0;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => m_Bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_Bools.TryGetValue(id, out var v) ? v : m_Triggers.Contains(id);

        // A trigger stays set until it is reset: no transition consumes it here.
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => m_Triggers.Add(id);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => m_Triggers.Remove(id);

        #endregion

        #region States

        LayerState Layer(int layer)
        {
            if (layer < 0) layer = 0;
            if (!m_Layers.TryGetValue(layer, out var s))
            {
                m_Layers[layer] = s = new LayerState { Weight = layer == 0 ? 1f : 0f };
                // The default state plays the controller's first clip.
                var clips = m_Controller != null ? m_Controller.animationClips : null;
                if (layer == 0 && clips != null && clips.Length > 0 && clips[0] != null)
                {
                    s.Clip = clips[0];
                    s.Name = clips[0].name;
                    s.Hash = StringToHash(s.Name);
                }
            }
            return s;
        }

        AnimationClip ClipNamed(string name)
        {
            if (m_Controller == null || name == null) return null;
            foreach (var c in m_Controller.animationClips)
                if (c != null && c.name == name) return c;
            return null;
        }

        static float Length(AnimationClip clip) => clip != null && clip.length > 0f ? clip.length : 1f;

        void Enter(int hash, int layer, float normalizedTime)
        {
            var s = Layer(layer);
            s.Hash = hash;
            s.Name = NameOf(hash);
            s.Clip = ClipNamed(s.Name);
            s.Time = normalizedTime * Length(s.Clip);
        }

        public void Play(string stateName) => Play(StringToHash(stateName), -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, float.NegativeInfinity);

        // Playing the state that already plays keeps its time unless a time is given, as Unity does.
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            var s = Layer(layer);
            if (s.Hash == stateNameHash && float.IsNegativeInfinity(normalizedTime)) return;
            Enter(stateNameHash, layer, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
        }

        // No blending: the state is entered at once.
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f) =>
            Play(StringToHash(stateName), layer, normalizedTimeOffset);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f) =>
            Play(stateHashName, layer, normalizedTimeOffset);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var s = Layer(layerIndex);
            float length = Length(s.Clip);
            string path = (layerIndex <= 0 ? "Base Layer" : "Layer " + layerIndex) + "." + s.Name;
            return new AnimatorStateInfo
            {
                m_Name = s.Hash, m_Path = s.Name != null ? StringToHash(path) : s.Hash, m_NormalizedTime = s.Time / length, m_Length = length
            };
        }

        // No transitions run, so there is never a next state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var s = Layer(layerIndex);
            return s.Clip != null ? new[] { new AnimatorClipInfo { m_Clip = s.Clip } } : new AnimatorClipInfo[0];
        }

        public float GetLayerWeight(int layerIndex) => Layer(layerIndex).Weight;
        public void SetLayerWeight(int layerIndex, float weight) => Layer(layerIndex).Weight = weight;

        #endregion

        #region Time

        // Advances the states by seconds scaled by the animator's speed.
        void Advance(float deltaTime)
        {
            if (m_Playback) return;
            foreach (var s in m_Layers.Values)
                s.Time += deltaTime * m_Speed * (s.Clip != null && s.Clip.speedParameter != "" ? GetFloat(s.Clip.speedParameter) : 1f);
        }

        public void StartPlayback() => m_Playback = true;
        public void StopPlayback() => m_Playback = false;

        // Back to the default state and the default parameter values.
        public void Rebind()
        {
            m_Floats.Clear(); m_Ints.Clear(); m_Bools.Clear(); m_Triggers.Clear();
            m_Layers.Clear();
        }

        static void AdvanceAll()
        {
            foreach (var a in playing.ToArray())
                if (!a.m_Destroyed) a.Advance(Time.deltaTime);
        }

        // The default state plays from the moment the animator is enabled, as in Unity.
        internal override void EngineEnabled()
        {
            if (!playing.Contains(this)) playing.Add(this);
            Layer(0);
        }

        // Unity resets an animator's states and parameters when it is disabled.
        internal override void EngineDisabled()
        {
            playing.Remove(this);
            Rebind();
        }

        internal override void EngineDestroyed() => playing.Remove(this);

        #endregion
    }
}
