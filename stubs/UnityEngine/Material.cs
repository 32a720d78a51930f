// Stand-in for Unity's UnityEngine.Material, Shader and MaterialPropertyBlock: property values kept by id so they can be read back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // The values a material or property block holds, keyed by Shader.PropertyToID.
    [Serializable]
    internal sealed class ShaderValues
    {
        internal readonly Dictionary<int, float> Floats = new Dictionary<int, float>();
        internal readonly Dictionary<int, int> Ints = new Dictionary<int, int>();
        internal readonly Dictionary<int, Vector4> Vectors = new Dictionary<int, Vector4>();
        internal readonly Dictionary<int, Texture> Textures = new Dictionary<int, Texture>();

        internal bool IsEmpty => Floats.Count == 0 && Ints.Count == 0 && Vectors.Count == 0 && Textures.Count == 0;

        internal void Clear()
        {
            Floats.Clear(); Ints.Clear(); Vectors.Clear(); Textures.Clear();
        }

        internal void CopyFrom(ShaderValues other)
        {
            Clear();
            foreach (var kv in other.Floats) Floats[kv.Key] = kv.Value;
            foreach (var kv in other.Ints) Ints[kv.Key] = kv.Value;
            foreach (var kv in other.Vectors) Vectors[kv.Key] = kv.Value;
            foreach (var kv in other.Textures) Textures[kv.Key] = kv.Value;
        }

        internal float GetFloat(int id) => Floats.TryGetValue(id, out var f) ? f : Ints.TryGetValue(id, out var i) ? i : 0f;
        internal int GetInt(int id) => Ints.TryGetValue(id, out var i) ? i : Floats.TryGetValue(id, out var f) ? (int)f : 0;
        internal Vector4 GetVector(int id) => Vectors.TryGetValue(id, out var v) ? v : default;
        internal Texture GetTexture(int id) => Textures.TryGetValue(id, out var t) ? t : null;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        internal static readonly ShaderValues Globals = new ShaderValues();

        static Shader()
        {
            EngineLoop.ResetHooks.Add(() => Globals.Clear());
        }

        public static int PropertyToID(string name)
        {
            if (name == null) return 0;
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        // Shaders are assets: Find gives the one shader of that name, made on first use.
        public static Shader Find(string name)
        {
            // Any non-empty name gives a shader here, made on first call and reused after. Unity's
            // Shader.Find returns null when no shader of that name exists.
            if (string.IsNullOrEmpty(name)) return null;
            if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static void SetGlobalFloat(int nameID, float value) => Globals.Floats[nameID] = value;
        public static void SetGlobalInt(int nameID, int value) => Globals.Ints[nameID] = value;
        public static void SetGlobalVector(int nameID, Vector4 value) => Globals.Vectors[nameID] = value;
        public static void SetGlobalColor(int nameID, Color value) => Globals.Vectors[nameID] = value;

        // Read back what the game set.
        public static float GetGlobalFloat(int nameID) => Globals.GetFloat(nameID);
        public static int GetGlobalInt(int nameID) => Globals.GetInt(nameID);
        public static Vector4 GetGlobalVector(int nameID) => Globals.GetVector(nameID);
        public static Color GetGlobalColor(int nameID) => Globals.GetVector(nameID);
    }

    public class Material : Object
    {
        static readonly int ColorId = Shader.PropertyToID("_Color");
        static readonly int MainTexId = Shader.PropertyToID("_MainTex");

        [SerializeField] Shader m_Shader;
        [SerializeField] int m_RenderQueue = -1;
        [NonSerialized] ShaderValues m_Values = new ShaderValues();
        [NonSerialized] HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader) { m_Shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            m_RenderQueue = source.m_RenderQueue;
            name = source.name;
            m_Values.CopyFrom(source.m_Values);
            m_Keywords.UnionWith(source.m_Keywords);
        }

        internal override Object CloneAsset()
        {
            var clone = (Material)base.CloneAsset();
            clone.m_Values = new ShaderValues();
            clone.m_Values.CopyFrom(m_Values);
            clone.m_Keywords = new HashSet<string>(m_Keywords);
            return clone;
        }

        public Shader shader { get => m_Shader; set => m_Shader = value; }
        /// <summary>
        /// The getter gives back whatever was stored, -1 unless set. Unity's Material.renderQueue
        /// reports the shader's own queue when none has been set on the material.
        /// </summary>
        public int renderQueue { get => m_RenderQueue; set => m_RenderQueue = value; }
        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }
        public Texture mainTexture { get => GetTexture(MainTexId); set => SetTexture(MainTexId, value); }

        public void SetFloat(int nameID, float value) => m_Values.Floats[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public float GetFloat(int nameID) => m_Values.GetFloat(nameID);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public void SetInt(int nameID, int value) => m_Values.Floats[nameID] = value;
        public void SetInt(string name, int value) => SetInt(Shader.PropertyToID(name), value);
        public int GetInt(int nameID) => m_Values.GetInt(nameID);
        public int GetInt(string name) => GetInt(Shader.PropertyToID(name));
        public void SetVector(int nameID, Vector4 value) => m_Values.Vectors[nameID] = value;
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public Vector4 GetVector(int nameID) => m_Values.GetVector(nameID);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public void SetColor(int nameID, Color value) => m_Values.Vectors[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public Color GetColor(int nameID) => m_Values.Vectors.TryGetValue(nameID, out var v) ? (Color)v : default;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void SetTexture(int nameID, Texture value) => m_Values.Textures[nameID] = value;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public Texture GetTexture(int nameID) => m_Values.GetTexture(nameID);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
    }

    // Values that a renderer draws with in place of its material's; Renderer.SetPropertyBlock/GetPropertyBlock copy them.
    public sealed class MaterialPropertyBlock
    {
        internal readonly ShaderValues m_Values = new ShaderValues();

        public bool isEmpty => m_Values.IsEmpty;
        public void Clear() => m_Values.Clear();

        public void SetFloat(int nameID, float value) => m_Values.Floats[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public float GetFloat(int nameID) => m_Values.GetFloat(nameID);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public void SetInt(int nameID, int value) => m_Values.Floats[nameID] = value;
        public void SetInt(string name, int value) => SetInt(Shader.PropertyToID(name), value);
        public int GetInt(int nameID) => m_Values.GetInt(nameID);
        public int GetInt(string name) => GetInt(Shader.PropertyToID(name));
        public void SetVector(int nameID, Vector4 value) => m_Values.Vectors[nameID] = value;
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public Vector4 GetVector(int nameID) => m_Values.GetVector(nameID);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public void SetColor(int nameID, Color value) => m_Values.Vectors[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public Color GetColor(int nameID) => m_Values.Vectors.TryGetValue(nameID, out var v) ? (Color)v : default;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void SetTexture(int nameID, Texture value) => m_Values.Textures[nameID] = value;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public Texture GetTexture(int nameID) => m_Values.GetTexture(nameID);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
    }
}
