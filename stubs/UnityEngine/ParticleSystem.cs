// Stand-in for Unity's UnityEngine.ParticleSystem: play, stop, pause and clear with Unity's states, particles born by the
// emission rate and bursts and dying after their lifetime, and the modules that are called holding their settings.
// Nothing is drawn; particles don't move.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] float m_Constant;
            [SerializeField] float m_Multiplier;

            public MinMaxCurve(float constant) { m_Constant = constant; m_Multiplier = 1f; }

            public float constant { get => m_Constant; set => m_Constant = value; }
            /// <summary>
            /// constantMax shares its field with constant, so setting either changes both. Unity
            /// keeps separate constantMin and constantMax values.
            /// </summary>
            public float constantMax { get => m_Constant; set => m_Constant = value; }
            public float curveMultiplier { get => m_Multiplier; set => m_Multiplier = value; }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] Color m_Color;

            public MinMaxGradient(Color color) { m_Color = color; }

            public Color color { get => m_Color; set => m_Color = value; }
        }

        [Serializable]
        public struct Burst
        {
            [SerializeField] float m_Time;
            [SerializeField] MinMaxCurve m_Count;

            public Burst(float time, short count) { m_Time = time; m_Count = new MinMaxCurve(count); }

            public float time => m_Time;
            public MinMaxCurve count { get => m_Count; set => m_Count = value; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public float remainingLifetime { get; set; }
            public Color32 startColor { get; set; }
        }

        // The modules' settings, kept in serialized fields so that Instantiate copies them.
        [Serializable]
        internal sealed class MainSettings
        {
            public float duration = 5f;
            public bool loop = true;
            public bool playOnAwake = true;
            public float simulationSpeed = 1f;
            public int maxParticles = 1000;
            public MinMaxCurve startLifetime = new MinMaxCurve(5f);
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
            public Vector3 position;
            public Vector3 scale = Vector3.one;
        }

        [Serializable]
        internal sealed class TrailSettings
        {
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
            public int maxParticles { get => S.maxParticles; set => S.maxParticles = Math.Max(0, value); }
            public MinMaxCurve startLifetime { get => S.startLifetime; set => S.startLifetime = value; }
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
            public int burstCount => S.bursts.Count;
            public Burst GetBurst(int index) => S.bursts[index];
            public void SetBurst(int index, Burst burst) => S.bursts[index] = burst;
            public void SetBursts(Burst[] bursts) { S.bursts.Clear(); S.bursts.AddRange(bursts); }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_System;
            internal ShapeModule(ParticleSystem system) { m_System = system; }

            public Vector3 position { get => m_System.m_Shape.position; set => m_System.m_Shape.position = value; }
            public Vector3 scale { get => m_System.m_Shape.scale; set => m_System.m_Shape.scale = value; }
        }

        public struct TrailModule
        {
            readonly ParticleSystem m_System;
            internal TrailModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve lifetime { get => m_System.m_Trails.lifetime; set => m_System.m_Trails.lifetime = value; }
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

        public void Pause()
        {
            foreach (var ps in Systems(true)) if (ps.m_Playing) ps.m_Paused = true;
        }

        public void Clear()
        {
            foreach (var ps in Systems(true))
            {
                ps.m_Particles.Clear();
                if (!ps.m_Emitting) ps.m_Playing = false;
            }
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

        void Emit(int count)
        {
            for (int i = 0; i < count && m_Particles.Count < m_Main.maxParticles; i++)
                m_Particles.Add(new Particle
                {
                    position = transform.TransformPoint(m_Shape.position), remainingLifetime = m_Main.startLifetime.constant,
                    startColor = m_Main.startColor.color
                });
        }

        void Advance(float dt)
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
                float local = m_Main.loop && m_Main.duration > 0f ? m_Time % m_Main.duration : m_Time;
                foreach (var b in m_Emission.bursts)
                    if (b.time >= local && b.time < local + dt) Emit(Mathf.RoundToInt(b.count.constant));
                m_RateDebt += m_Emission.rateOverTime.constant * dt;
                float moved = (transform.position - m_LastPosition).magnitude;
                m_LastPosition = transform.position;
                m_DistanceDebt += m_Emission.rateOverDistance.constant * moved;
                int fromTime = (int)(m_RateDebt + 1e-4f), fromDistance = (int)(m_DistanceDebt + 1e-4f);
                m_RateDebt -= fromTime;
                m_DistanceDebt -= fromDistance;
                Emit(fromTime + fromDistance);
            }
            if (!m_Main.loop && m_Time + dt >= m_Main.duration) m_Emitting = false;
            m_Time += dt;
            if (!m_Emitting && m_Particles.Count == 0) m_Playing = false;
        }

        static void AdvanceAll()
        {
            foreach (var ps in running.ToArray())
            {
                if (ps.m_Destroyed || !ps.m_Playing) { running.Remove(ps); continue; }
                ps.Advance(Time.deltaTime * ps.m_Main.simulationSpeed);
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
