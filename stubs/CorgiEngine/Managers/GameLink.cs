// Stand-in for the Corgi Engine's ties to the game's GameManager, which this game rewrote into src/ (with
// KingVariables and CharacterHealing, also the game's own): internal, reached by name since the stand-ins cannot name them.
using System;
using System.Reflection;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    internal static class GameLink
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // The live GameManager, when the game made one.
        internal static MonoBehaviour GameManager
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

        internal static object Call(string method, params object[] args) => CallOn(GameManager, method, args);

        internal static object CallOn(object target, string method, params object[] args)
        {
            if (target == null) return null;
            foreach (var m in target.GetType().GetMethods(Flags))
                if (m.Name == method && m.GetParameters().Length == args.Length)
                {
                    try { return m.Invoke(target, args); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as UnityEngine.Object); return null; }
                }
            return null;
        }

        internal static T Get<T>(string member, T fallback = default) => GetOn(GameManager, member, fallback);

        internal static T GetOn<T>(object target, string member, T fallback = default)
        {
            if (target == null) return fallback;
            var t = target.GetType();
            var f = t.GetField(member, Flags);
            if (f != null && f.GetValue(target) is T fv) return fv;
            var p = t.GetProperty(member, Flags);
            if (p != null && p.GetValue(target) is T pv) return pv;
            return fallback;
        }

        internal static bool Set(string member, object value)
        {
            var gm = GameManager;
            if (gm == null) return false;
            var t = gm.GetType();
            var f = t.GetField(member, Flags);
            if (f != null) { f.SetValue(gm, value); return true; }
            var p = t.GetProperty(member, Flags);
            if (p != null && p.CanWrite) { p.SetValue(gm, value); return true; }
            return false;
        }

        // A static field of one of the game's classes (global namespace), e.g. KingVariables._critRate.
        internal static T Static<T>(string typeName, string field, T fallback = default)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = assembly.GetType(typeName, false);
                var f = type?.GetField(field, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null && f.GetValue(null) is T value) return value;
            }
            return fallback;
        }

        internal static void SetStatic(string typeName, string field, object value)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var f = assembly.GetType(typeName, false)?.GetField(field, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) { f.SetValue(null, value); return; }
            }
        }

        // A component of the object whose class has this name (the game's own abilities).
        internal static Component ComponentNamed(GameObject go, string typeName)
        {
            foreach (var c in go.GetComponents<Component>())
                if (c != null && c.GetType().Name == typeName) return c;
            return null;
        }
    }
}
