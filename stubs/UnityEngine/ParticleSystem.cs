// Stand-in for Unity's UnityEngine.ParticleSystem: play, stop, pause and clear with Unity's states, particles born by the
// emission rate and bursts and dying after their lifetime, and the modules that are called holding their settings.
// Nothing is drawn; particles don't move.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] ParticleSystemCurveMode m_Mode;
            [SerializeField] float m_Min;
            [SerializeField] float m_Max;
            [SerializeField] float m_Multiplier;

            public MinMaxCurve(float constant) { m_Mode = ParticleSystemCurveMode.Constant; m_Min = m_Max = constant; m_Multiplier = 1f; }
            public MinMaxCurve(float min, float max) { m_Mode = ParticleSystemCurveMode.TwoConstants; m_Min = min; m_Max = max; m_Multiplier = 1f; }

            public ParticleSystemCurveMode mode { get => m_Mode; set => m_Mode = value; }
            public float constant { get => m_Max; set { m_Min = m_Max = value; } }
            public float constantMin { get => m_Min; set => m_Min = value; }
            public float constantMax { get => m_Max; set => m_Max = value; }
            public float curveMultiplier { get => m_Multiplier; set => m_Multiplier = value; }

            // The value this curve gives: a constant, or a value between the two constants.
            internal float Evaluate() => m_Mode == ParticleSystemCurveMode.TwoConstants ? Random.Range(m_Min, m_Max) : m_Max;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] ParticleSystemGradientMode m_Mode;
            [SerializeField] Color m_Min;
            [SerializeField] Color m_Max;

            public MinMaxGradient(Color color) { m_Mode = ParticleSystemGradientMode.Color; m_Min = m_Max = color; }
            public MinMaxGradient(Color min, Color max) { m_Mode = ParticleSystemGradientMode.TwoColors; m_Min = min; m_Max = max; }

            public ParticleSystemGradientMode mode { get => m_Mode; set => m_Mode = value; }
            public Color color { get => m_Max; set { m_Min = m_Max = value; } }
            public Color colorMin { get => m_Min; set => m_Min = value; }
            public Color colorMax { get => m_Max; set => m_Max = value; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        [Serializable]
        public struct Burst
        {
            [SerializeField] float m_Time;
            [SerializeField] MinMaxCurve m_Count;
            [SerializeField] int m_Cycles;
            [SerializeField] float m_Interval;

            public Burst(float time, short count) { m_Time = time; m_Count = new MinMaxCurve(count); m_Cycles = 1; m_Interval = 0.01f; }
            public Burst(float time, MinMaxCurve count) { m_Time = time; m_Count = count; m_Cycles = 1; m_Interval = 0.01f; }

            public float time { get => m_Time; set => m_Time = value; }
            public MinMaxCurve count { get => m_Count; set => m_Count = value; }
            public int cycleCount { get => m_Cycles; set => m_Cycles = value; }
            public float repeatInterval { get => m_Interval; set => m_Interval = value; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }
        }

        // The modules' settings, kept in serialized fields so that Instantiate copies them.
        [Serializable]
        internal sealed class MainSettings
        {
            public float duration = 5f;
            public bool loop = true;
            public bool playOnAwake = true;
            public float simulationSpeed = 1f;
            public bool useUnscaledTime;
            public int maxParticles = 1000;
            public MinMaxCurve startLifetime = new MinMaxCurve(5f);
            public MinMaxCurve startSpeed = new MinMaxCurve(5f);
            public MinMaxCurve startSize = new MinMaxCurve(1f);
            public MinMaxGradient startColor = new MinMaxGradient(Color.white);
        }

        [Serializable]
        internal sealed class EmissionSettings
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime = new MinMaxCurve(10f);
            public MinMaxCurve rateOverDistance = new MinMaxCurve(0f);
            public List<Burst> bursts = new List<Burst>();
        }

        [Serializable]
        internal sealed class ShapeSettings
        {
            public bool enabled = true;
            public Vector3 position;
            public Vector3 rotation;
            public Vector3 scale = Vector3.one;
            public float radius = 1f;
        }

        [Serializable]
        internal sealed class TrailSettings
        {
            public bool enabled;
            public MinMaxCurve lifetime = new MinMaxCurve(1f);
        }

        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            MainSettings S => m_System.m_Main;

            public float duration { get => S.duration; set => S.duration = value; }
            public bool loop { get => S.loop; set => S.loop = value; }
            public bool playOnAwake { get => S.playOnAwake; set => S.playOnAwake = value; }
            public float simulationSpeed { get => S.simulationSpeed; set => S.simulationSpeed = value; }
            public bool useUnscaledTime { get => S.useUnscaledTime; set => S.useUnscaledTime = value; }
            public int maxParticles { get => S.maxParticles; set => S.maxParticles = Math.Max(0, value); }
            public MinMaxCurve startLifetime { get => S.startLifetime; set => S.startLifetime = value; }
            public MinMaxCurve startSpeed { get => S.startSpeed; set => S.startSpeed = value; }
            public MinMaxCurve startSize { get => S.startSize; set => S.startSize = value; }
            public MinMaxGradient startColor { get => S.startColor; set => S.startColor = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }
            EmissionSettings S => m_System.m_Emission;

            public bool enabled { get => S.enabled; set => S.enabled = value; }
            public MinMaxCurve rateOverTime { get => S.rateOverTime; set => S.rateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => S.rateOverDistance; set => S.rateOverDistance = value; }
            public int burstCount { get => S.bursts.Count; set { while (S.bursts.Count > value) S.bursts.RemoveAt(S.bursts.Count - 1); while (S.bursts.Count < value) S.bursts.Add(new Burst(0f, 30)); } }
            public Burst GetBurst(int index) => S.bursts[index];
            public void SetBurst(int index, Burst burst) => S.bursts[index] = burst;
            public void SetBursts(Burst[] bursts) { S.bursts.Clear(); S.bursts.AddRange(bursts); }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_System;
            internal ShapeModule(ParticleSystem system) { m_System = system; }
            ShapeSettings S => m_System.m_Shape;

            public bool enabled { get => S.enabled; set => S.enabled = value; }
            public Vector3 position { get => S.position; set => S.position = value; }
            public Vector3 rotation { get => S.rotation; set => S.rotation = value; }
            public Vector3 scale { get => S.scale; set => S.scale = value; }
            public float radius { get => S.radius; set => S.radius = value; }
        }

        public struct TrailModule
        {
            readonly ParticleSystem m_System;
            internal TrailModule(ParticleSystem system) { m_System = system; }
            TrailSettings S => m_System.m_Trails;

            public bool enabled { get => S.enabled; set => S.enabled = value; }
            public MinMaxCurve lifetime { get => S.lifetime; set => S.lifetime = value; }
        }

        static readonly List<ParticleSystem> running = new List<ParticleSystem>();

        static ParticleSystem()
        {
            EngineLoop.AfterUpdate.Add(AdvanceAll);
            EngineLoop.ResetHooks.Add(() => running.Clear());
        }

        [SerializeField] internal MainSettings m_Main = new MainSettings();
        [SerializeField] internal EmissionSettings m_Emission = new EmissionSettings();
        [SerializeField] internal ShapeSettings m_Shape = new ShapeSettings();
        [SerializeField] internal TrailSettings m_Trails = new TrailSettings();
        readonly List<Particle> m_Particles = new List<Particle>();
        bool m_Playing;
        bool m_Emitting;
        bool m_Paused;
        float m_Time;
        float m_RateDebt;
        Vector3 m_LastPosition;
        float m_DistanceDebt;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public TrailModule trails => new TrailModule(this);

        public bool isPlaying => m_Playing && !m_Paused;
        public bool isEmitting => m_Emitting && !m_Paused;
        public bool isPaused => m_Paused;
        public bool isStopped => !m_Playing && !m_Paused;
        public int particleCount => m_Particles.Count;
        public float time { get => m_Time; set => m_Time = value; }

        IEnumerable<ParticleSystem> Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (var ps in Systems(withChildren)) ps.PlaySelf();
        }

        void PlaySelf()
        {
            if (!m_GameObject.activeInHierarchy) return;
            if (m_Paused) { m_Paused = false; return; }
            if (!m_Emitting) { m_Time = 0f; m_RateDebt = 0f; m_DistanceDebt = 0f; m_LastPosition = transform.position; }
            m_Playing = true;
            m_Emitting = true;
            if (!running.Contains(this)) running.Add(this);
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        // Emission ends; the system stays playing until its particles have died, unless cleared.
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.m_Emitting = false;
                ps.m_Paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_Particles.Clear();
                if (ps.m_Particles.Count == 0) ps.m_Playing = false;
            }
        }

        public void Pause() => Pause(true);
        public void Pause(bool withChildren)
        {
            foreach (var ps in Systems(withChildren)) if (ps.m_Playing) ps.m_Paused = true;
        }

        public void Clear() => Clear(true);
        public void Clear(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.m_Particles.Clear();
                if (!ps.m_Emitting) ps.m_Playing = false;
            }
        }

        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren) => Systems(withChildren).Any(ps => ps.m_Emitting || ps.m_Particles.Count > 0);

        public void Emit(int count)
        {
            for (int i = 0; i < count; i++) Spawn();
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles.Clear();
            for (int i = 0; i < Math.Min(size, particles.Length); i++)
                if (particles[i].remainingLifetime > 0f) m_Particles.Add(particles[i]);
        }

        void Spawn()
        {
            if (m_Particles.Count >= m_Main.maxParticles) return;
            float life = m_Main.startLifetime.Evaluate();
            m_Particles.Add(new Particle
            {
                position = transform.TransformPoint(m_Shape.position), remainingLifetime = life, startLifetime = life,
                startColor = m_Main.startColor.color, startSize = m_Main.startSize.Evaluate()
            });
        }

        internal void Advance(float dt)
        {
            if (!m_Playing || m_Paused || dt <= 0f) return;
            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                var p = m_Particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) m_Particles.RemoveAt(i);
                else m_Particles[i] = p;
            }
            if (m_Emitting && m_Emission.enabled)
            {
                float before = m_Time, after = m_Time + dt;
                foreach (var b in m_Emission.bursts)
                    for (int c = 0; c < Math.Max(1, b.cycleCount); c++)
                    {
                        float at = b.time + c * b.repeatInterval;
                        float local = m_Main.loop && m_Main.duration > 0f ? before % m_Main.duration : before;
                        if (at >= local && at < local + dt) Emit(Mathf.RoundToInt(b.count.Evaluate()));
                    }
                m_RateDebt += m_Emission.rateOverTime.Evaluate() * dt;
                float moved = (transform.position - m_LastPosition).magnitude;
                m_LastPosition = transform.position;
                m_DistanceDebt += m_Emission.rateOverDistance.Evaluate() * moved;
                int fromTime = (int)(m_RateDebt + 1e-4f), fromDistance = (int)(m_DistanceDebt + 1e-4f);
                m_RateDebt -= fromTime;
                m_DistanceDebt -= fromDistance;
                Emit(fromTime + fromDistance);
                m_Time = after;
                if (!m_Main.loop && m_Time >= m_Main.duration) m_Emitting = false;
            }
            else m_Time += dt;
            if (!m_Emitting && m_Particles.Count == 0) m_Playing = false;
        }

        static void AdvanceAll()
        {
            foreach (var ps in running.ToArray())
            {
                if (ps.m_Destroyed || !ps.m_Playing) { running.Remove(ps); continue; }
                ps.Advance((ps.m_Main.useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * ps.m_Main.simulationSpeed);
            }
        }

        internal override void EngineEnabled()
        {
            if (m_Main.playOnAwake) PlaySelf();
        }

        // A system turned off with its object stops and loses its particles.
        internal override void EngineDisabled()
        {
            m_Particles.Clear();
            m_Playing = m_Emitting = m_Paused = false;
            running.Remove(this);
        }

        internal override void EngineDestroyed() => running.Remove(this);
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        [SerializeField] Material m_TrailMaterial;

        public Material trailMaterial { get => m_TrailMaterial; set => m_TrailMaterial = value; }
    }
}
