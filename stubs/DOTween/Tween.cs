// Stand-in for DOTween (DG.Tweening): tweens that run on the stand-in engine's frame loop, with delays, loops, eases,
// time scale, callbacks and kill.
using System;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public float timeScale = 1f;
        public TweenCallback onComplete;
        internal TweenCallback m_OnStart, m_OnPlay, m_OnUpdate, m_OnStepComplete, m_OnKill;

        internal object m_Id, m_Target;
        internal float m_Duration, m_Delay, m_DelayElapsed, m_Full;
        internal int m_Loops = 1, m_CompletedLoops;
        internal LoopType m_LoopType;
        internal Ease m_Ease;
        internal AnimationCurve m_Curve;
        internal bool m_Independent, m_Relative, m_SpeedBased, m_AutoKill = true;
        internal bool m_Playing = true, m_Started, m_Complete;
        internal Sequence m_Parent;

        internal Tween(Ease ease)
        {
            m_Ease = ease;
            active = true;
            TweenManager.Add(this);
        }

        public bool active { get; internal set; }

        internal float Total => m_Loops < 0 ? float.PositiveInfinity : m_Duration * m_Loops;

        // Reads the start values (tweeners) when the tween first starts, after its delay.
        internal abstract void Startup();

        // Applies the state at a position inside one loop.
        internal abstract void Apply(float position, int loopIndex);

        // Prepares the next loop (incremental shift, sequences rewinding their tweens).
        internal abstract void LoopRestart();

        // Puts the target back at the start values, once started.
        internal abstract void RewindValues();

        internal float Eased(float t)
        {
            if (m_Curve != null)
            {
                var keys = m_Curve.keys;
                if (keys.Length == 0) return t;
                float from = keys[0].time, to = keys[keys.Length - 1].time;
                return m_Curve.Evaluate(from + (to - from) * t);
            }
            return EaseCurves.Evaluate(m_Ease, t);
        }

        internal static void Invoke(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal void DoStartup()
        {
            Startup();
            m_Started = true;
            Invoke(m_OnStart);
            Invoke(m_OnPlay);
        }

        // Called once per frame for the tweens that are not inside a sequence.
        internal void Update(float dt)
        {
            if (m_Target is UnityEngine.Object o && o == null) { DoKill(); return; }
            if (!m_Playing || m_Complete) return;
            dt *= timeScale;
            if (m_DelayElapsed < m_Delay)
            {
                m_DelayElapsed += dt;
                if (m_DelayElapsed < m_Delay) return;
                dt = m_DelayElapsed - m_Delay;
                m_DelayElapsed = m_Delay;
            }
            try
            {
                if (!m_Started) DoStartup();
                if (active) Goto(m_Full + dt);
            }
            catch (Exception e)
            {
                // As DOTween's safe mode: a tween whose target fails is killed with a warning.
                Debug.LogWarning("DOTween: a tween was killed because its target failed: " + e.Message);
                DoKill();
            }
        }

        // Moves the tween to a position counted over all its loops, with the callbacks passed on the way.
        internal void Goto(float full)
        {
            if (full < 0f) full = 0f;
            float dur = m_Duration;
            bool infinite = m_Loops < 0 && dur > 0f;
            int loops = infinite ? int.MaxValue : dur > 0f ? Math.Max(1, m_Loops) : 1;
            bool complete = false;
            int target;
            float pos;
            if (dur <= 0f) { target = 1; pos = 0f; complete = true; }
            else if (!infinite && full >= dur * loops - 1e-6f) { full = dur * loops; target = loops; pos = dur; complete = true; }
            else
            {
                target = (int)(full / dur);
                pos = full - target * dur;
            }
            if (complete && m_Complete) return;
            if (target < m_CompletedLoops) { m_CompletedLoops = target; m_Complete = false; }
            while (m_CompletedLoops < target)
            {
                Apply(dur, m_CompletedLoops);
                m_CompletedLoops++;
                if (complete && m_CompletedLoops == target) break;
                Invoke(m_OnStepComplete);
                if (!active) return;
                LoopRestart();
            }
            m_Full = full;
            if (!complete) Apply(pos, m_CompletedLoops);
            Invoke(m_OnUpdate);
            if (!active || !complete || m_Complete) return;
            m_Complete = true;
            Invoke(m_OnStepComplete);
            Invoke(onComplete);
            if (m_AutoKill && m_Parent == null && active) DoKill();
        }

        // Driven by the sequence that holds it: local is the time since its slot in the sequence began.
        internal void GotoFromParent(float local)
        {
            if (!m_Started)
            {
                if (local < 0f) return;
                DoStartup();
            }
            float total = Total;
            if (local > total) local = total;
            if (local < 0f) local = 0f;
            if (m_Complete && local >= total) return;
            Goto(local);
        }

        internal void DoRewind(bool includeDelay)
        {
            if (m_Started) RewindValues();
            m_Full = 0f;
            m_CompletedLoops = 0;
            m_Complete = false;
            if (includeDelay) m_DelayElapsed = 0f;
        }

        internal void CompleteNow()
        {
            if (!active || m_Complete || m_Loops < 0) return;
            m_DelayElapsed = m_Delay;
            if (!m_Started) DoStartup();
            if (active) Goto(Total);
        }

        internal virtual void DoKill()
        {
            if (!active) return;
            active = false;
            m_Playing = false;
            TweenManager.Remove(this);
            Invoke(m_OnKill);
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() : base(DOTween.defaultEaseType) { }

        internal abstract void ApplyEased(float easedT);

        // Sets new start and end values and rewinds the tween (without pausing it).
        public abstract Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration = -1f);

        internal override void Apply(float position, int loopIndex)
        {
            float t = m_Duration > 0f ? position / m_Duration : 1f;
            if (m_LoopType == LoopType.Yoyo && (loopIndex & 1) == 1) t = 1f - t;
            ApplyEased(Eased(t));
        }
    }
}

namespace DG.Tweening.Core
{
    // A tweener over values of type T2 that are applied to the target as T1.
    public sealed class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal readonly T2 m_GivenEnd;
        internal T2 m_Start, m_End, m_OrigStart, m_OrigEnd;
        internal bool m_Explicit;
        internal Func<T2> m_Read;
        internal Func<T2, T2, T2> m_FixEnd;
        internal Func<T2, T2, float, T1> m_Evaluate;
        internal DOSetter<T1> m_Setter;
        internal Func<T2, T2, T2> m_Add, m_Sub;
        internal Func<T2, T2, float> m_Distance;

        internal TweenerCore(object target, T2 endValue, float duration, Func<T2> read, Func<T2, T2, float, T1> evaluate, DOSetter<T1> setter)
        {
            m_Target = target;
            m_GivenEnd = endValue;
            m_Duration = duration;
            m_Read = read;
            m_Evaluate = evaluate;
            m_Setter = setter;
        }

        internal override void Startup()
        {
            if (!m_Explicit)
            {
                m_Start = m_Read();
                m_End = m_Relative && m_Add != null ? m_Add(m_Start, m_GivenEnd) : m_GivenEnd;
            }
            if (m_FixEnd != null) m_End = m_FixEnd(m_Start, m_End);
            m_OrigStart = m_Start;
            m_OrigEnd = m_End;
            if (m_SpeedBased && m_Distance != null)
                m_Duration = m_Duration > 0f ? m_Distance(m_Start, m_End) / m_Duration : 0f;
        }

        internal override void ApplyEased(float easedT) => m_Setter(m_Evaluate(m_Start, m_End, easedT));

        internal override void LoopRestart()
        {
            if (m_LoopType != LoopType.Incremental || m_Add == null) return;
            T2 change = m_Sub(m_End, m_Start);
            m_Start = m_End;
            m_End = m_Add(m_End, change);
        }

        internal override void RewindValues()
        {
            m_Start = m_OrigStart;
            m_End = m_OrigEnd;
            Apply(0f, 0);
        }

        /// <summary>
        /// There is no check for a tween inside a sequence here; DOTween refuses to change the
        /// values of a sequenced tween and logs an error.
        /// </summary>
        public override Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration = -1f)
        {
            m_Explicit = true;
            m_Start = (T2)newStartValue;
            m_End = (T2)newEndValue;
            if (m_FixEnd != null) m_End = m_FixEnd(m_Start, m_End);
            m_OrigStart = m_Start;
            m_OrigEnd = m_End;
            if (newDuration > 0f) m_Duration = newDuration;
            m_Full = 0f;
            m_CompletedLoops = 0;
            m_Complete = false;
            return this;
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>
    /// These option structs are empty in this stub; in DOTween, VectorOptions carries settings such
    /// as the axis constraint and snapping.
    /// </summary>
    public struct VectorOptions { }
    public struct FloatOptions { }
    public struct ColorOptions { }
    public struct QuaternionOptions { }
    public struct NoOptions { }
    public struct PathOptions { }
}
