// Stand-in for Unity's UnityEngine.ScriptableObject: data assets made in code, with Awake and OnEnable called on creation.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Serializable]
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            FieldCopy.FillDefaults(so);
            so.name = "";
            so.Created();
            return so;
        }

        // Instantiate gives a fresh asset with the serialized fields copied, as Unity's deserialization does.
        internal override Object CloneAsset()
        {
            var clone = (ScriptableObject)Activator.CreateInstance(GetType(), true);
            FieldCopy.CopyFields(this, clone, new Dictionary<object, object>());
            clone.Created();
            return clone;
        }

        void Created()
        {
            Call("Awake");
            Call("OnEnable");
        }

        void Call(string message)
        {
            for (var t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(this, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                return;
            }
        }
    }
}
