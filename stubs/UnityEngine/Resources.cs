// Stand-in for Unity's UnityEngine.Resources and TextAsset. No Resources folder ships: Load gives a blank placeholder asset
// of the asked kind (the same one for the same path), or null for kinds that can't be made blank (prefabs, components).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        [SerializeField] string m_Text = "";

        public TextAsset(string text) { m_Text = text ?? ""; }

        public string text => m_Text;
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        static Resources()
        {
            EngineLoop.ResetHooks.Add(() => loaded.Clear());
        }

        static Object Placeholder(string path, Type type)
        {
            Object asset;
            if (type == typeof(Material)) asset = new Material(Shader.Find("Hidden/Placeholder"));
            else if (type == typeof(Sprite)) asset = new Sprite();
            else if (type == typeof(Texture2D) || type == typeof(Texture)) asset = new Texture2D(1, 1);
            else if (type == typeof(AudioClip)) asset = new AudioClip();
            else if (type == typeof(TextAsset)) asset = new TextAsset("");
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) asset = ScriptableObject.CreateInstance(type);
            else return null;
            int slash = path.LastIndexOf('/');
            asset.name = slash >= 0 ? path.Substring(slash + 1) : path;
            return asset;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            var key = (path, systemTypeInstance);
            if (loaded.TryGetValue(key, out var asset) && asset != null) return asset;
            asset = Placeholder(path, systemTypeInstance);
            if (asset != null) loaded[key] = asset;
            return asset;
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        // A folder of assets: the one placeholder of that name.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var asset = Load<T>(path);
            return asset != null ? new[] { asset } : new T[0];
        }

        // Every loaded object of the type, inactive ones and prefabs included.
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            if (type == typeof(GameObject)) return Engine.GameObjects.Where(g => !g.m_Destroyed).Cast<Object>().ToArray();
            var objects = Engine.Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).Cast<Object>();
            return objects.Concat(loaded.Values.Where(o => o != null && type.IsInstanceOfType(o))).ToArray();
        }

        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
