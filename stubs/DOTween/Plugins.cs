// Stand-in for DOTween's value plugins (DG.Tweening): how floats, vectors, colours, rotations and paths are
// interpolated, added (relative and incremental tweens) and measured (speed-based tweens).
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    internal static class Tweens
    {
        internal static TweenerCore<float, float, FloatOptions> Float(object target, DOGetter<float> getter, DOSetter<float> setter, float end, float duration) =>
            new TweenerCore<float, float, FloatOptions>(target, end, duration, () => getter(), (a, b, t) => a + (b - a) * t, setter)
            {
                m_Add = (a, b) => a + b, m_Sub = (a, b) => a - b, m_Distance = (a, b) => Math.Abs(b - a)
            };

        internal static TweenerCore<Vector2, Vector2, VectorOptions> Vec2(object target, DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 end, float duration, bool snapping = false) =>
            new TweenerCore<Vector2, Vector2, VectorOptions>(target, end, duration, () => getter(),
                (a, b, t) => Snap(Vector2.LerpUnclamped(a, b, t), snapping), setter)
            {
                m_Add = (a, b) => a + b, m_Sub = (a, b) => a - b, m_Distance = (a, b) => (b - a).magnitude
            };

        internal static TweenerCore<Vector3, Vector3, VectorOptions> Vec3(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 end, float duration, bool snapping = false) =>
            new TweenerCore<Vector3, Vector3, VectorOptions>(target, end, duration, () => getter(),
                (a, b, t) => Snap(Vector3.LerpUnclamped(a, b, t), snapping), setter)
            {
                m_Add = (a, b) => a + b, m_Sub = (a, b) => a - b, m_Distance = (a, b) => (b - a).magnitude
            };

        internal static TweenerCore<Color, Color, ColorOptions> Col(object target, DOGetter<Color> getter, DOSetter<Color> setter, Color end, float duration) =>
            new TweenerCore<Color, Color, ColorOptions>(target, end, duration, () => getter(),
                (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t), setter)
            {
                m_Add = (a, b) => a + b, m_Sub = (a, b) => a - b,
                m_Distance = (a, b) => Mathf.Sqrt((b.r - a.r) * (b.r - a.r) + (b.g - a.g) * (b.g - a.g) + (b.b - a.b) * (b.b - a.b) + (b.a - a.a) * (b.a - a.a))
            };

        // Only the alpha of the colour changes; the other channels stay as they are on the target.
        internal static TweenerCore<Color, Color, ColorOptions> Alpha(object target, DOGetter<Color> getter, DOSetter<Color> setter, float endAlpha, float duration)
        {
            var t = Col(target, getter, c => { var now = getter(); now.a = c.a; setter(now); }, new Color(0f, 0f, 0f, endAlpha), duration);
            t.m_FixEnd = (a, b) => new Color(a.r, a.g, a.b, b.a);
            return t;
        }

        // A Vector3 tween on one axis (0 x, 1 y, 2 z): the other axes keep what the target holds.
        internal static TweenerCore<Vector3, Vector3, VectorOptions> Axis(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, int axis, float end, float duration, bool snapping = false)
        {
            var endValue = Vector3.zero;
            endValue[axis] = end;
            var t = Vec3(target, getter, v => { var now = getter(); now[axis] = v[axis]; setter(now); }, endValue, duration, snapping);
            t.m_FixEnd = (a, b) => { var e = a; e[axis] = b[axis]; return e; };
            return t;
        }

        internal static TweenerCore<Vector2, Vector2, VectorOptions> Axis(object target, DOGetter<Vector2> getter, DOSetter<Vector2> setter, int axis, float end, float duration)
        {
            var endValue = Vector2.zero;
            endValue[axis] = end;
            var t = Vec2(target, getter, v => { var now = getter(); now[axis] = v[axis]; setter(now); }, endValue, duration);
            t.m_FixEnd = (a, b) => { var e = a; e[axis] = b[axis]; return e; };
            return t;
        }

        // Euler rotation: Fast takes the shortest way on each axis, FastBeyond360 turns through the whole given angle,
        // LocalAxisAdd turns by the given angles about the target's own axes.
        internal static TweenerCore<Quaternion, Vector3, QuaternionOptions> Rotate(object target, DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 end, float duration, RotateMode mode)
        {
            Quaternion origin = Quaternion.identity;
            TweenerCore<Quaternion, Vector3, QuaternionOptions> t = null;
            if (mode == RotateMode.LocalAxisAdd)
                t = new TweenerCore<Quaternion, Vector3, QuaternionOptions>(target, end, duration,
                    () => { origin = getter(); return Vector3.zero; },
                    (a, b, x) => origin * Quaternion.Euler(Vector3.LerpUnclamped(a, b, x)), setter);
            else
                t = new TweenerCore<Quaternion, Vector3, QuaternionOptions>(target, end, duration, () => getter().eulerAngles,
                    (a, b, x) => Quaternion.Euler(Vector3.LerpUnclamped(a, b, x)), setter);
            t.m_Add = (a, b) => a + b;
            t.m_Sub = (a, b) => a - b;
            t.m_Distance = (a, b) => (b - a).magnitude;
            if (mode == RotateMode.Fast)
                t.m_FixEnd = (a, b) =>
                {
                    if (t.m_Relative) return b;
                    var e = b;
                    for (int i = 0; i < 3; i++) e[i] = a[i] + Mathf.DeltaAngle(a[i], b[i]);
                    return e;
                };
            return t;
        }

        internal static TweenerCore<Quaternion, Quaternion, NoOptions> Quat(object target, DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Quaternion end, float duration) =>
            new TweenerCore<Quaternion, Quaternion, NoOptions>(target, end, duration, () => getter(), Quaternion.SlerpUnclamped, setter)
            {
                m_Add = (a, b) => a * b, m_Sub = (a, b) => Quaternion.Inverse(b) * a, m_Distance = Quaternion.Angle
            };

        // A path from where the target is through the given waypoints, run at an even speed along its length.
        internal static TweenerCore<Vector3, Path, PathOptions> OnPath(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3[] waypoints, float duration, PathType type)
        {
            var path = new Path(type, waypoints);
            return new TweenerCore<Vector3, Path, PathOptions>(target, path, duration, () => path.From(getter()), (a, b, t) => a.Point(t), setter)
            {
                m_Distance = (a, b) => a.Length
            };
        }

        static Vector2 Snap(Vector2 v, bool snapping) => snapping ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : v;
        static Vector3 Snap(Vector3 v, bool snapping) => snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
    }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    public sealed class Path
    {
        readonly PathType m_Type;
        readonly Vector3[] m_Waypoints;
        readonly List<Vector3> m_Samples = new List<Vector3>();
        readonly List<float> m_Lengths = new List<float>();

        internal Path(PathType type, Vector3[] waypoints)
        {
            m_Type = type;
            m_Waypoints = waypoints ?? new Vector3[0];
        }

        internal float Length => m_Lengths.Count == 0 ? 0f : m_Lengths[m_Lengths.Count - 1];

        // The same path, starting from the given point.
        internal Path From(Vector3 start)
        {
            var path = new Path(m_Type, m_Waypoints);
            var points = new List<Vector3> { start };
            points.AddRange(m_Waypoints);
            const int steps = 10;
            for (int i = 0; i < points.Count - 1; i++)
            {
                // Any PathType but Linear is sampled here as a Catmull-Rom curve, ten points per
                // segment, while DOTween draws each path type its own way.
                if (m_Type == PathType.Linear) { path.AddSample(points[i]); continue; }
                Vector3 p0 = i > 0 ? points[i - 1] : 2f * points[i] - points[i + 1];
                Vector3 p3 = i + 2 < points.Count ? points[i + 2] : 2f * points[i + 1] - points[i];
                for (int s = 0; s < steps; s++) path.AddSample(CatmullRom(p0, points[i], points[i + 1], p3, s / (float)steps));
            }
            path.AddSample(points[points.Count - 1]);
            return path;
        }

        void AddSample(Vector3 p)
        {
            m_Lengths.Add(m_Samples.Count == 0 ? 0f : m_Lengths[m_Lengths.Count - 1] + Vector3.Distance(m_Samples[m_Samples.Count - 1], p));
            m_Samples.Add(p);
        }

        internal Vector3 Point(float t)
        {
            if (m_Samples.Count == 0) return Vector3.zero;
            float d = Mathf.Clamp01(t) * Length;
            for (int i = 1; i < m_Samples.Count; i++)
            {
                if (m_Lengths[i] < d) continue;
                float seg = m_Lengths[i] - m_Lengths[i - 1];
                return Vector3.LerpUnclamped(m_Samples[i - 1], m_Samples[i], seg > 0f ? (d - m_Lengths[i - 1]) / seg : 1f);
            }
            return m_Samples[m_Samples.Count - 1];
        }

        static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t, t3 = t2 * t;
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }
    }
}
