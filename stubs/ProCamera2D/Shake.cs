// Stand-in for ProCamera2D's shake extension (Com.LuisPedroFonseca.ProCamera2D): shakes and constant shakes offset the
// camera on top of its movement, and the camera comes back to its place when they end.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class ShakePreset : ScriptableObject
    {
        public Vector2 Strength = new Vector2(10f, 10f);
        public float Duration = 0.5f;
        public int Vibrato = 10;
        public float Randomness = 0.1f;
        public float InitialAngle = -1f;
        public float Smoothness = 0.1f;
        public bool IgnoreTimeScale;
    }

    public class ConstantShakePreset : ScriptableObject
    {
        public float Intensity = 0.3f;
        public List<ConstantShakeLayer> Layers = new List<ConstantShakeLayer>();
    }

    public class ProCamera2DShake : BasePlugin, IPostMover
    {
        // A shake: legs from point to point in turn, each pointing back across the centre and smaller than the last.
        class ShakeRun
        {
            public Vector2[] Points;
            public float Duration, Elapsed;
            public bool IgnoreTimeScale;
        }

        // A constant shake's layer: a new random point within its amplitude at its frequency.
        class LayerRun
        {
            public ConstantShakeLayer Layer;
            public Vector2 From, To;
            public float Elapsed, Period;
        }

        static ProCamera2DShake instance;

        static ProCamera2DShake()
        {
            EngineLoop.ResetHooks.Add(() => instance = null);
        }

        // The scene's shake extension (found on first use), or null when there is none.
        public static ProCamera2DShake Instance
        {
            get
            {
                if (instance == null) instance = FindObjectOfType<ProCamera2DShake>();
                return instance;
            }
        }

        public List<ShakePreset> ShakePresets = new List<ShakePreset>();
        public List<ConstantShakePreset> ConstantShakePresets = new List<ConstantShakePreset>();

        public int PMOrder { get; set; } = 1000;

        [NonSerialized] readonly List<ShakeRun> m_Shakes = new List<ShakeRun>();
        [NonSerialized] readonly List<LayerRun> m_Layers = new List<LayerRun>();
        [NonSerialized] float m_ConstantIntensity, m_Fade = 1f, m_FadeDuration, m_FadeElapsed;
        [NonSerialized] bool m_Fading;
        [NonSerialized] float m_Smoothness = 0.1f;
        [NonSerialized] Vector2 m_Offset;

        protected override void Awake()
        {
            base.Awake();
            if (instance == null) instance = this;
        }

        protected virtual void OnEnable() { if (ProCamera2D != null) ProCamera2D.AddPostMover(this); }

        protected virtual void OnDisable()
        {
            if (ProCamera2D == null) return;
            ProCamera2D.RemovePostMover(this);
            ProCamera2D.ShakeOffset = Vector3.zero;
        }

        protected virtual void OnDestroy()
        {
            if (ReferenceEquals(instance, this)) instance = null;
        }

        // The rotation is not applied: shakes only move the camera.
        public void Shake(float duration, Vector2 strength, int vibrato = 10, float randomness = 0.1f, float initialAngle = -1f,
            Vector3 rotation = default, float smoothness = 0.1f, bool ignoreTimeScale = false)
        {
            int legs = Math.Max(1, vibrato);
            var points = new Vector2[legs];
            float angle = initialAngle >= 0f ? initialAngle : UnityEngine.Random.Range(0f, 360f);
            for (int i = 0; i < legs; i++)
            {
                float decay = 1f - (float)i / legs;
                float rad = angle * Mathf.Deg2Rad;
                points[i] = new Vector2(Mathf.Cos(rad) * strength.x, Mathf.Sin(rad) * strength.y) * decay;
                angle += 180f + UnityEngine.Random.Range(-1f, 1f) * randomness * 180f;
            }
            m_Smoothness = smoothness;
            m_Shakes.Add(new ShakeRun { Points = points, Duration = Mathf.Max(0.0001f, duration), IgnoreTimeScale = ignoreTimeScale });
        }

        public void Shake(ShakePreset preset)
        {
            if (preset == null) return;
            Shake(preset.Duration, preset.Strength, preset.Vibrato, preset.Randomness, preset.InitialAngle, default, preset.Smoothness, preset.IgnoreTimeScale);
        }

        public void Shake(string presetName)
        {
            var preset = ShakePresets.Find(p => p != null && p.name == presetName);
            if (preset == null) { Debug.LogWarning("Could not find a shake preset with the name: " + presetName); return; }
            Shake(preset);
        }

        public void ConstantShake(string presetName)
        {
            var preset = ConstantShakePresets.Find(p => p != null && p.name == presetName);
            if (preset == null) { Debug.LogWarning("Could not find a constant shake preset with the name: " + presetName); return; }
            m_Layers.Clear();
            foreach (var layer in preset.Layers) m_Layers.Add(new LayerRun { Layer = layer });
            m_ConstantIntensity = preset.Intensity;
            m_Fade = 1f;
            m_Fading = false;
        }

        // Fades the constant shake out over the duration.
        public void StopConstantShaking(float duration = 0.3f)
        {
            if (m_Layers.Count == 0) return;
            if (duration <= 0f) { m_Layers.Clear(); return; }
            m_Fading = true;
            m_FadeDuration = duration;
            m_FadeElapsed = 0f;
        }

        public void StopShaking()
        {
            m_Shakes.Clear();
            m_Layers.Clear();
            m_Offset = Vector2.zero;
        }

        public void PostMove(float deltaTime)
        {
            Vector2 raw = Vector2.zero;
            foreach (var s in m_Shakes.ToArray())
            {
                s.Elapsed += s.IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                if (s.Elapsed >= s.Duration) { m_Shakes.Remove(s); continue; }
                float leg = s.Elapsed / s.Duration * s.Points.Length;
                int i = Math.Min((int)leg, s.Points.Length - 1);
                Vector2 from = i == 0 ? Vector2.zero : s.Points[i - 1];
                raw += Vector2.Lerp(from, s.Points[i], leg - i);
            }
            raw += ConstantOffset(Time.deltaTime);

            if (m_Shakes.Count == 0 && m_Layers.Count == 0) m_Offset = Vector2.zero;
            else m_Offset = m_Smoothness > 0f ? Vector2.Lerp(m_Offset, raw, 1f - Mathf.Exp(-Time.unscaledDeltaTime / m_Smoothness)) : raw;
            if (ProCamera2D != null) ProCamera2D.ShakeOffset = m_Offset;
        }

        // The layers' amplitudes (0 to 100) are taken as hundredths of a world unit, scaled by the preset's intensity.
        Vector2 ConstantOffset(float deltaTime)
        {
            if (m_Layers.Count == 0) return Vector2.zero;
            if (m_Fading)
            {
                m_FadeElapsed += deltaTime;
                m_Fade = 1f - Mathf.Clamp01(m_FadeElapsed / m_FadeDuration);
                if (m_Fade <= 0f) { m_Layers.Clear(); m_Fading = false; return Vector2.zero; }
            }
            Vector2 sum = Vector2.zero;
            foreach (var l in m_Layers)
            {
                l.Elapsed += deltaTime;
                if (l.Elapsed >= l.Period)
                {
                    l.From = l.To;
                    l.To = new Vector2(UnityEngine.Random.Range(-1f, 1f) * l.Layer.AmplitudeHorizontal, UnityEngine.Random.Range(-1f, 1f) * l.Layer.AmplitudeVertical) * 0.01f;
                    float frequency = Mathf.Max(0.001f, UnityEngine.Random.Range(l.Layer.Frequency.x, l.Layer.Frequency.y));
                    l.Period = 1f / frequency;
                    l.Elapsed = 0f;
                }
                sum += Vector2.Lerp(l.From, l.To, l.Period > 0f ? l.Elapsed / l.Period : 1f);
            }
            return sum * m_ConstantIntensity * m_Fade;
        }
    }
}
