// Internal to the stand-ins: the game's own GameManager (MoreMountains.CorgiEngine.GameManager lives in src/, which the
// stand-ins cannot name) reached by name, for what Corgi's managers ask of it: points of entry, the throne respawn.
using System;
using System.Reflection;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    internal static class GameManagerLink
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // The live GameManager, when the game made one.
        internal static MonoBehaviour Instance
        {
            get
            {
                foreach (var mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
                {
                    var t = mb.GetType();
                    if (t.Name == "GameManager" && t.Namespace == "MoreMountains.CorgiEngine") return mb;
                }
                return null;
            }
        }

        internal static object Call(string method, params object[] args)
        {
            var gm = Instance;
            if (gm == null) return null;
            foreach (var m in gm.GetType().GetMethods(Flags))
                if (m.Name == method && m.GetParameters().Length == args.Length)
                {
                    try { return m.Invoke(gm, args); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, gm); return null; }
                }
            return null;
        }

        internal static T Get<T>(string member, T fallback = default)
        {
            var gm = Instance;
            if (gm == null) return fallback;
            var t = gm.GetType();
            var f = t.GetField(member, Flags);
            if (f != null && f.GetValue(gm) is T fv) return fv;
            var p = t.GetProperty(member, Flags);
            if (p != null && p.GetValue(gm) is T pv) return pv;
            return fallback;
        }

        internal static bool Set(string member, object value)
        {
            var gm = Instance;
            if (gm == null) return false;
            var t = gm.GetType();
            var f = t.GetField(member, Flags);
            if (f != null) { f.SetValue(gm, value); return true; }
            var p = t.GetProperty(member, Flags);
            if (p != null && p.CanWrite) { p.SetValue(gm, value); return true; }
            return false;
        }
    }
}
