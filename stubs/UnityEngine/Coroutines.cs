// Stand-in for Unity's coroutine scheduler and yield instructions, and for Invoke/InvokeRepeating.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal string m_MethodName;
        internal object m_Waiting;
        internal float m_WaitUntil;
        internal bool m_Done;
        internal int m_YieldFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_MethodName = methodName;
            m_Stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    /// <summary>
    /// Reset is the empty base one here, so it does not clear the stored end time and a reset in
    /// mid-wait keeps the old deadline; Unity's WaitForSecondsRealtime overrides Reset to clear
    /// that time, so the next check there starts a fresh wait.
    /// </summary>
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntil;
                if (!wait) m_WaitUntil = -1f;
                return wait;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Reset() => running.Clear();

        internal static void Start(Coroutine co)
        {
            running.Add(co);
            Advance(co);
        }

        internal static void Stop(Coroutine co)
        {
            co.m_Done = true;
            co.m_Stack.Clear();
            running.Remove(co);
            co.m_Owner.m_Coroutines.Remove(co);
        }

        // Runs the coroutine until it yields something to wait for, or ends.
        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0) { Finish(co); return; }
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    Finish(co);
                    return;
                }
                if (co.m_Done) return;
                if (!moved) { co.m_Stack.Pop(); continue; }
                object current = top.Current;
                co.m_YieldFrame = Time.frameCount;
                switch (current)
                {
                    case null:
                        co.m_Waiting = null;
                        return;
                    case WaitForSeconds w:
                        co.m_Waiting = w;
                        co.m_WaitUntil = Time.time + w.m_Seconds;
                        return;
                    case CustomYieldInstruction custom:
                        if (!custom.keepWaiting) { co.m_Waiting = null; return; }
                        co.m_Waiting = custom;
                        return;
                    case IEnumerator nested:
                        co.m_Stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.m_Done) { co.m_Waiting = null; return; }
                        co.m_Waiting = other;
                        return;
                    default:
                        co.m_Waiting = current;
                        return;
                }
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            running.Remove(co);
            co.m_Owner.m_Coroutines.Remove(co);
        }

        static bool Ready(Coroutine co, int phase)
        {
            switch (co.m_Waiting)
            {
                case WaitForEndOfFrame _: return phase == 2;
                case WaitForFixedUpdate _: return phase == 1;
                case WaitForSeconds _: return phase == 0 && Time.time >= co.m_WaitUntil;
                case CustomYieldInstruction c: return phase == 0 && !c.keepWaiting;
                case Coroutine other: return phase == 0 && other.m_Done;
                case AsyncOperation op: return phase == 0 && op.isDone;
                case IYieldable y: return phase == 0 && !y.KeepWaiting;
                default: return phase == 0;
            }
        }

        // phase 0: after Update; 1: after a fixed step; 2: at the end of the frame.
        internal static void Resume(int phase)
        {
            foreach (var co in running.ToArray())
            {
                if (co.m_Done || !running.Contains(co)) continue;
                if (Object.IsNull(co.m_Owner) || !co.m_Owner.gameObject.activeInHierarchy) continue;
                if (phase == 0 && co.m_YieldFrame >= Time.frameCount) continue;
                if (Ready(co, phase)) Advance(co);
            }
        }
    }

    // Yield values of the other stand-ins (tweens ...) that a coroutine waits on.
    internal interface IYieldable
    {
        bool KeepWaiting { get; }
    }

    internal static class Invokes
    {
        class Entry { public MonoBehaviour owner; public string method; public float time; public float repeat; }
        static readonly List<Entry> entries = new List<Entry>();

        internal static void Reset() => entries.Clear();

        internal static void Add(MonoBehaviour owner, string method, float delay, float repeat) =>
            entries.Add(new Entry { owner = owner, method = method, time = Time.time + delay, repeat = repeat });

        internal static void Cancel(MonoBehaviour owner, string method) =>
            entries.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            entries.Any(e => e.owner == (object)owner && (method == null || e.method == method));

        internal static void Run()
        {
            foreach (var e in entries.OrderBy(x => x.time).ToArray())
            {
                if (!entries.Contains(e) || e.time > Time.time) continue;
                if (Object.IsNull(e.owner)) { entries.Remove(e); continue; }
                if (e.repeat > 0f) e.time += e.repeat; else entries.Remove(e);
                if (e.owner.gameObject.activeInHierarchy) Messages.Call(e.owner, e.method);
            }
        }
    }
}
