// Stand-in for DOTween's tween settings and controls (DG.Tweening): the chained Set*/On* calls, sequence building,
// play/pause/kill and the waits that coroutines yield.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) { t.m_Ease = ease; t.m_Curve = null; } return t; }
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { if (t != null) t.m_Curve = animCurve; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null) t.m_Delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { if (t != null) t.m_Loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null) return t;
            t.m_Loops = loops == 0 ? 1 : loops;
            t.m_LoopType = loopType;
            return t;
        }
        // True: the tween runs on unscaled time.
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null) t.m_Independent = isIndependentUpdate; return t; }
        /// <summary>
        /// The update type is ignored in this stub and the tween is returned unchanged; DOTween
        /// would run a Fixed tween in the fixed-step loop.
        /// </summary>
        public static T SetUpdate<T>(this T t, UpdateType updateType) where T : Tween => t;
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { if (t != null) t.m_Relative = isRelative; return t; }
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween { if (t != null) t.m_SpeedBased = isSpeedBased; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { if (t != null) t.m_AutoKill = autoKillOnCompletion; return t; }
        public static T SetId<T>(this T t, object objectId) where T : Tween { if (t != null) t.m_Id = objectId; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.m_Target = target; return t; }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.m_OnStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.m_OnPlay = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.m_OnUpdate = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.m_OnStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.m_OnKill = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) { s?.Add(s.m_Duration, t, null); return s; }
        public static Sequence Join(this Sequence s, Tween t) { s?.Add(s.LastStart, t, null); return s; }
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) { s?.Add(atPosition, t, null); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s?.AddInterval(interval); return s; }
        public static Sequence PrependInterval(this Sequence s, float interval) { s?.Prepend(interval); return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s?.Add(s.m_Duration, null, callback); return s; }
        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) { s?.Add(atPosition, null, callback); return s; }
    }

    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsPlaying(this Tween t) => t != null && t.active && t.m_Playing && !t.m_Complete;
        public static bool IsComplete(this Tween t) => t != null && t.active && t.m_Complete;

        public static float ElapsedPercentage(this Tween t, bool includeLoops = true)
        {
            if (t == null || t.m_Duration <= 0f) return t != null && t.m_Complete ? 1f : 0f;
            if (includeLoops && t.m_Loops > 0) return Mathf.Clamp01(t.m_Full / t.Total);
            return t.m_Complete ? 1f : (t.m_Full - t.m_CompletedLoops * t.m_Duration) / t.m_Duration;
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active || t.m_Parent != null) return;
            if (complete) t.CompleteNow();
            t.DoKill();
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.active) t.m_Playing = false;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t == null || !t.active || t.m_Playing) return t;
            t.m_Playing = true;
            if (t.m_Started && !t.m_Complete) Tween.Invoke(t.m_OnPlay);
            return t;
        }

        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (t == null || !t.active || t.m_Parent != null) return;
            t.DoRewind(includeDelay);
            t.m_Playing = true;
        }

        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (t == null || !t.active || t.m_Parent != null) return;
            t.DoRewind(includeDelay);
            t.m_Playing = false;
        }

        public static void Complete(this Tween t)
        {
            if (t != null && t.m_Parent == null) t.CompleteNow();
        }

        // Yield values for coroutines: they wait while the tween runs (a killed tween stops the wait).
        public static YieldInstruction WaitForCompletion(this Tween t) => t == null ? null : new TweenWait(t, false);
        public static YieldInstruction WaitForKill(this Tween t) => t == null ? null : new TweenWait(t, true);
    }

    internal sealed class TweenWait : YieldInstruction, IYieldable
    {
        readonly Tween m_Tween;
        readonly bool m_UntilKill;

        internal TweenWait(Tween tween, bool untilKill)
        {
            m_Tween = tween;
            m_UntilKill = untilKill;
        }

        public bool KeepWaiting => m_Tween.active && (m_UntilKill || !m_Tween.m_Complete);
    }
}
