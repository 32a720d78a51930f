// Stand-in for DOTween (DG.Tweening): the DOTween and DOVirtual entry points, the tween list that the stand-in engine's
// frame loop updates, and the easing curves.
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    public static class DOTween
    {
        /// <summary>
        /// Internal in this stub, so game scripts cannot change it; in DOTween, defaultEaseType is
        /// a public setting, also OutQuad by default.
        /// </summary>
        internal static Ease defaultEaseType = Ease.OutQuad;

        public static Sequence Sequence() => new Sequence();

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            Tweens.Vec2(null, getter, setter, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            Tweens.Vec3(null, getter, setter, endValue, duration);

        // A virtual tween from startValue to endValue, handed to the setter.
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            float value = startValue;
            return Tweens.Float(null, () => value, x => { value = x; setter(x); }, endValue, duration);
        }

        // Kills the tweens whose id or target is the given object; says how many.
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            int count = 0;
            foreach (var t in TweenManager.Playing())
            {
                if (!Equals(t.m_Id, targetOrId) && !ReferenceEquals(t.m_Target, targetOrId)) continue;
                count++;
                t.Kill(complete);
            }
            return count;
        }
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate) =>
            DOTween.To(x => onVirtualUpdate(x), from, to, duration);

        // Calls back after the delay (unscaled time unless told otherwise).
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true) =>
            DOTween.Sequence().AppendInterval(delay).AppendCallback(callback).SetUpdate(ignoreTimeScale);
    }

    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            EngineLoop.AfterUpdate.Add(Update);
            EngineLoop.ResetHooks.Add(Reset);
        }

        internal static void Add(Tween t) => tweens.Add(t);
        internal static void Remove(Tween t) => tweens.Remove(t);
        internal static Tween[] Playing() => tweens.ToArray();

        static void Update()
        {
            foreach (var t in tweens.ToArray())
                if (t.active && t.m_Parent == null) t.Update(t.m_Independent ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        static void Reset()
        {
            foreach (var t in tweens) t.active = false;
            tweens.Clear();
        }
    }

    // Eases of the standard families: each In curve, its mirror Out and the two joined as InOut.
    internal static class EaseCurves
    {
        internal static float Evaluate(Ease ease, float t)
        {
            if (ease == Ease.Unset) ease = DOTween.defaultEaseType;
            if (ease == Ease.Linear) return t;
            int family = ((int)ease - 2) / 3, kind = ((int)ease - 2) % 3;
            switch (kind)
            {
                case 0: return In(family, t);
                case 1: return 1f - In(family, 1f - t);
                default: return t < 0.5f ? In(family, 2f * t) / 2f : 1f - In(family, 2f - 2f * t) / 2f;
            }
        }

        static float In(int family, float t)
        {
            switch (family)
            {
                case 0: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case 1: return t * t;
                case 2: return t * t * t;
                case 3: return t * t * t * t;
                case 4: return t * t * t * t * t;
                case 5: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
                case 6: return 1f - Mathf.Sqrt(Math.Max(0f, 1f - t * t));
                case 7:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((10f * t - 10.75f) * (2f * Mathf.PI / 3f));
                case 8:
                    const float s = 1.70158f;
                    return (s + 1f) * t * t * t - s * t * t;
                default:
                    return 1f - OutBounce(1f - t);
            }
        }

        static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
