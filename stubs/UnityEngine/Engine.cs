// Stand-in for Unity's native engine core: the registry of live objects, the lifecycle calls and Unity's rules for them,
// destruction at the end of the frame, Instantiate, and the message lookup. Internal to the stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        internal static readonly List<Component> Components = new List<Component>();
        static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();
        internal static bool InFrame;

        internal static void Reset()
        {
            GameObjects.Clear();
            Components.Clear();
            pendingDestroy.Clear();
            InFrame = false;
        }

        internal static void Register(GameObject go) => GameObjects.Add(go);

        internal static IEnumerable<GameObject> SceneObjects() =>
            GameObjects.Where(g => !g.m_Destroyed && !g.transform.root.gameObject.m_IsPrefab).ToList();

        internal static void RootChanged(GameObject go, bool isRoot) { }

        internal static int RootIndex(GameObject go) =>
            GameObjects.Where(g => g.transform.m_Parent == null && g.m_SceneHandle == go.m_SceneHandle).ToList().IndexOf(go);

        internal static void KeepAcrossLoads(GameObject root) => root.m_SceneHandle = SceneManager.DontDestroyHandle;

        internal static bool IsAwake(Behaviour b) => !(b is MonoBehaviour m) || m.m_Awoken;

        #region Lifecycle

        internal static void ComponentAdded(Component c)
        {
            Components.Add(c);
            if (c.m_GameObject.activeInHierarchy) Activate(c);
        }

        // Awake (once), then OnEnable when enabled: what Unity does when a component becomes active in the hierarchy.
        static void Activate(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (!mb.m_Awoken)
                {
                    mb.m_Awoken = true;
                    Messages.Call(mb, "Awake");
                    if (c.m_Destroyed || !c.m_GameObject.activeInHierarchy) return;
                }
                if (mb.m_Enabled && !mb.m_OnEnableCalled)
                {
                    mb.m_OnEnableCalled = true;
                    Messages.Call(mb, "OnEnable");
                }
            }
            else if (!(c is Behaviour b) || b.m_Enabled) c.EngineEnabled();
        }

        static void Deactivate(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_OnEnableCalled)
                {
                    mb.m_OnEnableCalled = false;
                    Messages.Call(mb, "OnDisable");
                }
            }
            else if (!(c is Behaviour b) || b.m_Enabled) c.EngineDisabled();
        }

        internal static void BehaviourEnabledChanged(Behaviour b, bool enabled)
        {
            if (b is MonoBehaviour mb)
            {
                if (enabled) Activate(mb);
                else if (mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; Messages.Call(mb, "OnDisable"); }
            }
            else if (enabled) b.EngineEnabled();
            else b.EngineDisabled();
        }

        internal static void HierarchyActivationChanged(GameObject go, bool active)
        {
            var objects = new List<GameObject>();
            void Walk(GameObject g)
            {
                if (g != go && !g.m_ActiveSelf) return;
                objects.Add(g);
                foreach (var child in g.m_Transform.m_Children.ToArray()) Walk(child.m_GameObject);
            }
            Walk(go);
            foreach (var g in objects)
            {
                foreach (var c in g.m_Components.ToArray())
                {
                    if (active)
                    {
                        if (g.activeInHierarchy) Activate(c);
                    }
                    else
                    {
                        Deactivate(c);
                        if (c is MonoBehaviour mb) foreach (var co in mb.m_Coroutines.ToArray()) Coroutines.Stop(co);
                    }
                }
            }
        }

        #endregion

        #region Destroy

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroy.Add((obj, Time.time + delay));
        }

        internal static void ProcessPendingDestroys()
        {
            var due = pendingDestroy.Where(p => p.time <= Time.time).ToList();
            pendingDestroy.RemoveAll(p => p.time <= Time.time);
            foreach (var (obj, _) in due)
                if (!Object.IsNull(obj)) DestroyNow(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                // Destroying a Transform here destroys its whole game object; Unity instead
                // refuses to destroy a Transform and logs an error.
                case Transform t: DestroyGameObject(t.m_GameObject); break;
                case Component c: DestroyComponent(c, true); break;
                default: obj.m_Destroyed = true; break;
            }
        }

        // The object's own components go first, then its children, as in Unity: a parent's OnDestroy still finds them.
        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            bool active = go.activeInHierarchy;
            foreach (var c in go.m_Components.ToArray().Reverse())
            {
                if (active) Deactivate(c);
                DestroyComponent(c, false);
            }
            foreach (var child in go.m_Transform.m_Children.ToArray()) DestroyGameObject(child.m_GameObject);
            if (go.m_Transform.m_Parent != null) go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
            go.m_Transform.m_Parent = null;
            go.m_Destroyed = true;
            GameObjects.Remove(go);
        }

        static void DestroyComponent(Component c, bool single)
        {
            if (c.m_Destroyed) return;
            if (single && c.m_GameObject.activeInHierarchy) Deactivate(c);
            if (c is MonoBehaviour mb)
            {
                foreach (var co in mb.m_Coroutines.ToArray()) Coroutines.Stop(co);
                Invokes.Cancel(mb, null);
                if (mb.m_Awoken) Messages.Call(mb, "OnDestroy");
            }
            c.EngineDestroyed();
            c.m_Destroyed = true;
            if (!(c is Transform)) c.m_GameObject.m_Components.Remove(c);
            Components.Remove(c);
        }

        #endregion

        #region Find

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
                return SceneObjects().Where(g => includeInactive || g.activeInHierarchy).Cast<Object>().ToList();
            return Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c) && !c.m_GameObject.transform.root.gameObject.m_IsPrefab
                                         && (includeInactive || c.m_GameObject.activeInHierarchy)).Cast<Object>().ToList();
        }

        #endregion

        #region Instantiate

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.m_GameObject;
            if (source == null)
            {
                var asset = original.CloneAsset();
                asset.name = original.name + "(Clone)";
                return asset;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            GameObject Build(GameObject src, Transform dstParent)
            {
                var dst = new GameObject(src.name, src.m_Transform.GetType(), true);
                dst.tag = src.tag;
                dst.layer = src.layer;
                dst.m_ActiveSelf = src.m_ActiveSelf || src == source && src.m_IsPrefab;
                if (dstParent != null) { dst.m_Transform.m_Parent = dstParent; dstParent.m_Children.Add(dst.m_Transform); }
                map[src] = dst;
                map[src.m_Transform] = dst.m_Transform;
                pairs.Add((src.m_Transform, dst.m_Transform));
                foreach (var c in src.m_Components)
                {
                    if (c is Transform || c.m_Destroyed) continue;
                    var copy = Component.Create(c.GetType());
                    copy.m_GameObject = dst;
                    dst.m_Components.Add(copy);
                    Components.Add(copy);
                    map[c] = copy;
                    pairs.Add((c, copy));
                }
                foreach (var child in src.m_Transform.m_Children.ToArray()) Build(child.m_GameObject, dst.m_Transform);
                return dst;
            }

            // Build inactive so that no lifecycle call runs before the fields are copied.
            bool rootActive = source.m_ActiveSelf || source.m_IsPrefab;
            var root = Build(source, null);
            root.m_ActiveSelf = false;
            root.name = source.name + "(Clone)";
            foreach (var (src, dst) in pairs) FieldCopy.CopyFields(src, dst, map);

            var rt = root.m_Transform;
            if (parent != null)
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
                root.m_SceneHandle = parent.root.gameObject.m_SceneHandle;
                if (position.HasValue) { rt.position = position.Value; rt.rotation = rotation.Value; }
                else if (worldPositionStays)
                {
                    rt.m_Parent = null;
                    Vector3 wp = source.m_Transform.position; Quaternion wr = source.m_Transform.rotation;
                    rt.m_Parent = parent;
                    rt.position = wp; rt.rotation = wr;
                }
            }
            else
            {
                if (position.HasValue) { rt.position = position.Value; rt.rotation = rotation.Value; }
                else { rt.m_LocalPosition = source.m_Transform.position; rt.m_LocalRotation = source.m_Transform.rotation; rt.m_LocalScale = source.m_Transform.lossyScale; }
            }

            if (rootActive)
            {
                root.m_ActiveSelf = true;
                if (root.activeInHierarchy) HierarchyActivationChanged(root, true);
            }
            return original is Component ? (Object)map[original] : root;
        }

        #endregion
    }

    // Field copying for Instantiate: Unity's serialization rules (public or [SerializeField] fields of serializable types);
    // references to objects inside the copied hierarchy point at the copy's own objects.
    internal static class FieldCopy
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    bool marked = f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true);
                    if (!f.IsPublic && !marked) continue;
                    if (!IsSerializable(f.FieldType, f.IsDefined(typeof(SerializeReference), true))) continue;
                    list.Add(f);
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        static bool IsSerializable(Type t, bool byReference)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), byReference);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0], byReference);
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (byReference) return !t.IsValueType;
            if (t.IsAbstract || t.IsInterface || t == typeof(object)) return false;
            if (t.IsGenericType && t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
        }

        // What Unity's serializer gives a new script: serialized strings, arrays, lists and serializable classes are never null.
        internal static void FillDefaults(object target, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in SerializedFields(target.GetType()))
            {
                if (f.IsDefined(typeof(SerializeReference), true)) continue;
                var t = f.FieldType;
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (t == typeof(string)) f.SetValue(target, "");
                    else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
                    else if (!t.IsValueType && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract)
                    {
                        object instance;
                        try { instance = Activator.CreateInstance(t, true); }
                        catch (MissingMethodException) { instance = RuntimeHelpers.GetUninitializedObject(t); }
                        FillDefaults(instance, depth + 1);
                        f.SetValue(target, instance);
                    }
                }
                else if (t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace != "UnityEngine")
                {
                    FillDefaults(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (depth > 10) return null;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (type.IsValueType && !type.IsDefined(typeof(SerializableAttribute), false)) return value;
            object instance;
            try { instance = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { instance = RuntimeHelpers.GetUninitializedObject(type); }
            // The copy keeps the value's runtime type and gives each reference to the same plain
            // object its own copy; Unity's serializer instead rebuilds a field without
            // SerializeReference as its declared type, and keeps shared SerializeReference objects
            // shared.
            foreach (var f in SerializedFields(type)) f.SetValue(instance, CopyValue(f.GetValue(value), map, depth + 1));
            return instance;
        }
    }

    // Finds Unity's message methods (Awake, Update, OnTriggerEnter2D ...) by name on a script and calls them.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

        static MethodInfo[] Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var found)) return found;
            var list = new List<MethodInfo>();
            for (var t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                var ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                          .Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1).ToArray();
                if (ms.Length > 0) { list.AddRange(ms); break; }
            }
            return cache[(type, name)] = list.ToArray();
        }

        internal static bool Has(Component c, string name) => Find(c.GetType(), name).Length > 0;

        internal static void Call(MonoBehaviour mb, string name) => InvokeForResult(mb, name, null, false);

        internal static void Call(MonoBehaviour mb, string name, object arg) => InvokeForResult(mb, name, arg, true);

        internal static object InvokeForResult(MonoBehaviour mb, string name, object arg, bool hasArg = true)
        {
            var methods = Find(mb.GetType(), name);
            if (methods.Length == 0) return null;
            var m = methods.FirstOrDefault(x => x.GetParameters().Length == (hasArg && arg != null ? 1 : 0))
                    ?? methods.FirstOrDefault(x => x.GetParameters().Length == 1 && (arg == null || x.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
                    ?? methods[0];
            var ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
            try
            {
                var result = m.Invoke(mb, args);
                if (result is IEnumerator routine && name != "StartCoroutine" && m.ReturnType == typeof(IEnumerator) && IsLifecycleCoroutine(name))
                {
                    mb.StartCoroutine(routine);
                    return null;
                }
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, mb);
                return null;
            }
        }

        // Start and the physics messages may be written as coroutines: Unity starts them as such.
        static bool IsLifecycleCoroutine(string name) =>
            name == "Start" || name.StartsWith("OnTrigger") || name.StartsWith("OnCollision") || name == "OnBecameVisible" || name == "OnBecameInvisible";

        internal static bool Send(GameObject go, string name, object arg)
        {
            bool received = false;
            foreach (var c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed && Has(mb, name))
                {
                    received = true;
                    var result = InvokeForResult(mb, name, arg);
                    if (result is IEnumerator routine && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
                }
            }
            return received;
        }
    }
}
