// Stand-in for Unity's UnityEngine.JsonUtility: JSON of an object's serialized fields by Unity's rules (public or
// [SerializeField] fields of serializable types; Unity objects as their instance id), written and read back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var type = obj.GetType();
            if (!IsObjectType(type)) return "{}";
            using var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj, type);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (!IsObjectType(type) || typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{type.Name}.'");
            var target = New(type);
            // Malformed JSON makes JsonDocument.Parse throw a JsonException here, while Unity
            // reports a JSON parse error as an ArgumentException.
            using (var doc = JsonDocument.Parse(json)) ReadFields(doc.RootElement, ref target, type);
            return target;
        }

        static bool IsObjectType(Type t) =>
            !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !t.IsArray && !typeof(IEnumerable).IsAssignableFrom(t) && t != typeof(object);

        static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        // The fields a script's JSON holds: its own serialized fields, not the engine's (name, enabled ...).
        static IEnumerable<System.Reflection.FieldInfo> Fields(Type type) =>
            FieldCopy.SerializedFields(type).Where(f => !EngineTypes.Contains(f.DeclaringType));

        static readonly HashSet<Type> EngineTypes = new HashSet<Type>
            { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject) };

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

        #region Writing

        static void WriteObject(Utf8JsonWriter w, object obj, Type type)
        {
            w.WriteStartObject();
            foreach (var f in Fields(type))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, obj != null ? f.GetValue(obj) : null, f.FieldType);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object value, Type type)
        {
            if (type == typeof(string)) { w.WriteStringValue((string)value ?? ""); return; }
            if (type == typeof(bool)) { w.WriteBooleanValue((bool)value); return; }
            if (type.IsEnum) { w.WriteNumberValue(Convert.ToInt64(value)); return; }
            if (type == typeof(float)) { w.WriteRawValue(((float)value).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (type == typeof(double)) { w.WriteRawValue(((double)value).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (type == typeof(char)) { w.WriteNumberValue((char)value); return; }
            if (type == typeof(ulong)) { w.WriteNumberValue((ulong)value); return; }
            if (type.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(value)); return; }
            if (typeof(Object).IsAssignableFrom(type))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", Object.IsNull((Object)value) ? 0 : ((Object)value).GetInstanceID());
                w.WriteEndObject();
                return;
            }
            if (type.IsArray || IsList(type))
            {
                var element = ElementType(type);
                w.WriteStartArray();
                if (value != null) foreach (var item in (IEnumerable)value) WriteValue(w, item, element);
                w.WriteEndArray();
                return;
            }
            WriteObject(w, value ?? New(type), type);
        }

        #endregion

        #region Reading

        static void ReadFields(JsonElement e, ref object target, Type type)
        {
            if (e.ValueKind != JsonValueKind.Object) return;
            foreach (var f in Fields(type))
            {
                if (!e.TryGetProperty(f.Name, out var v)) continue;
                if (TryRead(v, f.FieldType, f.GetValue(target), out var value)) f.SetValue(target, value);
            }
        }

        static bool TryRead(JsonElement e, Type type, object current, out object value)
        {
            value = null;
            try
            {
                if (type == typeof(string)) { if (e.ValueKind != JsonValueKind.String) return false; value = e.GetString(); return true; }
                if (type == typeof(bool)) { if (e.ValueKind != JsonValueKind.True && e.ValueKind != JsonValueKind.False) return false; value = e.GetBoolean(); return true; }
                if (type.IsEnum) { value = Enum.ToObject(type, e.GetInt64()); return true; }
                if (type == typeof(float)) { value = (float)e.GetDouble(); return true; }
                if (type == typeof(double)) { value = e.GetDouble(); return true; }
                if (type == typeof(char)) { value = (char)e.GetInt32(); return true; }
                if (type == typeof(ulong)) { value = e.GetUInt64(); return true; }
                if (type.IsPrimitive) { value = Convert.ChangeType(e.GetDouble(), type, CultureInfo.InvariantCulture); return true; }
                // References to Unity objects can't be made from JSON: the current one stays.
                if (typeof(Object).IsAssignableFrom(type)) { value = current; return true; }
                if (type.IsArray || IsList(type))
                {
                    if (e.ValueKind != JsonValueKind.Array) return false;
                    var element = ElementType(type);
                    var items = new List<object>();
                    foreach (var item in e.EnumerateArray())
                        items.Add(TryRead(item, element, null, out var x) ? x : (element.IsValueType ? Activator.CreateInstance(element) : null));
                    if (type.IsArray)
                    {
                        var array = Array.CreateInstance(element, items.Count);
                        for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                        value = array;
                    }
                    else
                    {
                        var list = (IList)Activator.CreateInstance(type);
                        foreach (var item in items) list.Add(item);
                        value = list;
                    }
                    return true;
                }
                if (e.ValueKind != JsonValueKind.Object) return false;
                var obj = current ?? New(type);
                ReadFields(e, ref obj, type);
                value = obj;
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidOperationException || ex is OverflowException)
            {
                return false;
            }
        }

        #endregion
    }
}
