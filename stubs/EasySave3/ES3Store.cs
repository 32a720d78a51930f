// Stand-in for Easy Save 3's internals (ES3Internal, ES3Types): the JSON store behind ES3 and ES3File, and the rules for
// which members of a value are saved (as Unity serializes: public fields and [SerializeField] ones, plus public
// auto-properties; references to engine objects are not saved).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace ES3Internal
{
    /// <summary>
    /// Keeps each key's value in memory as a JSON token. The constructor loads the file's top-level
    /// properties, and Load turns a stored token back into a value. Save serializes a value with
    /// the shared serializer, whose ES3MemberRules choose which members are written. Nothing
    /// reaches disk until Write saves the whole dictionary as one indented JSON object. Relative
    /// paths resolve under Application.persistentDataPath.
    /// </summary>
    internal sealed class ES3Store
    {
        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new ES3Types.ES3MemberRules(),
            TypeNameHandling = TypeNameHandling.Auto,
            Culture = System.Globalization.CultureInfo.InvariantCulture
        });

        readonly string m_Path;
        readonly Dictionary<string, JToken> m_Values = new Dictionary<string, JToken>();
        readonly object m_WriteLock = new object();

        internal static string FullPath(string path) => Path.IsPathRooted(path) ? path : Path.Combine(Application.persistentDataPath, path);

        internal ES3Store(string path, bool load)
        {
            m_Path = FullPath(path);
            if (!load || !File.Exists(m_Path)) return;
            string text = File.ReadAllText(m_Path);
            if (string.IsNullOrWhiteSpace(text)) return;
            JObject root;
            try { root = JObject.Parse(text); }
            catch (JsonException e) { throw new FormatException($"Easy Save file {m_Path} is not valid: {e.Message}", e); }
            foreach (var property in root.Properties()) m_Values[property.Name] = property.Value;
        }

        internal void Save<T>(string key, T value)
        {
            var writer = new JTokenWriter();
            serializer.Serialize(writer, value, typeof(T));
            lock (m_Values) m_Values[key] = writer.Token;
        }

        internal T Load<T>(string key)
        {
            JToken token;
            lock (m_Values)
                if (!m_Values.TryGetValue(key, out token))
                    throw new KeyNotFoundException($"Key \"{key}\" was not found in file \"{m_Path}\".");
            return token.ToObject<T>(serializer);
        }

        internal bool KeyExists(string key) { lock (m_Values) return m_Values.ContainsKey(key); }
        internal void DeleteKey(string key) { lock (m_Values) m_Values.Remove(key); }
        internal void Clear() { lock (m_Values) m_Values.Clear(); }
        internal string[] GetKeys() { lock (m_Values) return m_Values.Keys.ToArray(); }

        // Writes the whole file through a temporary one, so that a failed write leaves the old file whole (Sync may run on a
        // worker thread).
        internal void Write()
        {
            string json;
            lock (m_Values) json = new JObject(m_Values.Select(kv => new JProperty(kv.Key, kv.Value))).ToString(Formatting.Indented);
            lock (m_WriteLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(m_Path));
                string temp = m_Path + ".tmp";
                File.WriteAllText(temp, json);
                File.Move(temp, m_Path, true);
            }
        }
    }
}

namespace ES3Types
{
    internal sealed class ES3MemberRules : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var members = new List<MemberInfo>();
            bool engineType = objectType.Namespace != null && objectType.Namespace.StartsWith("UnityEngine");
            for (var type = objectType; type != null && type != typeof(object); type = type.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (var field in type.GetFields(flags))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute)) || typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType)) continue;
                    if (field.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute))) continue;
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField))) members.Add(field);
                }
                if (engineType) continue;
                foreach (var property in type.GetProperties(flags))
                {
                    if (property.GetIndexParameters().Length > 0 || property.GetMethod?.IsPublic != true || property.SetMethod?.IsPublic != true) continue;
                    if (typeof(UnityEngine.Object).IsAssignableFrom(property.PropertyType)) continue;
                    if (type.GetField($"<{property.Name}>k__BackingField", flags) != null) members.Add(property);
                }
            }
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            property.Readable = true;
            property.Writable = true;
            return property;
        }
    }
}
