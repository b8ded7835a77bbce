// Stand-in for Unity's Resources, AssetBundle and SceneManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type)
        {
            if (!loaded.TryGetValue(path, out var obj) || !obj)
            {
                // Reads a JSON file under Settings.ResourcesPath through Prefab.Load, unlike
                // Unity, which reads its built Resources data.
                var file = Path.Combine(Engine.Settings.ResourcesPath ?? "", path + ".json");
                if (!File.Exists(file)) return null;
                loaded[path] = obj = Prefab.Load(JObject.Parse(File.ReadAllText(file)), Path.GetFileName(path));
            }
            if (typeof(Component).IsAssignableFrom(type)) return (obj as GameObject)?.GetComponent(type);
            return type.IsInstanceOfType(obj) ? obj : null;
        }
    }

    public class AssetBundle : Object
    {
        readonly List<Object> assets = new List<Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            foreach (JObject spec in JObject.Parse(File.ReadAllText(path))["assets"] ?? new JArray())
                bundle.assets.Add(Prefab.Load(spec, (string)spec["name"] ?? "asset"));
            return bundle;
        }

        public Object[] LoadAllAssets() => assets.ToArray();
        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name, Type type) =>
            assets.FirstOrDefault(a => type.IsInstanceOfType(a) && a.name == name)
            ?? assets.FirstOrDefault(a => type.IsInstanceOfType(a) && string.Equals(Path.GetFileNameWithoutExtension(a.name), Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase));
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var a in assets) DestroyImmediate(a);
            assets.Clear();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// Loading happens all at once at the end of the next Engine.Frame, with progress jumping
        /// to 1, unlike Unity, which loads over several frames.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            var op = new AsyncOperation();
            Engine.QueueScene(sceneBuildIndex, op);
            return op;
        }
    }
}
