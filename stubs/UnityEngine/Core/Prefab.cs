// Stand-in for Unity's serialized scenes and prefabs: builds objects from the prefab JSON and deep-copies hierarchies.
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    static class Prefab
    {
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly JsonSerializer plain = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new StringEnumConverter() } });

        internal static Type FindType(string name)
        {
            lock (types)
            {
                if (types.TryGetValue(name, out var t)) return t;
                try { Assembly.Load("Assembly-CSharp"); } catch { }
                var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); } });
                var hits = all.Where(x => x.FullName == name).ToArray();
                if (hits.Length == 0) hits = all.Where(x => x.Name == name && typeof(Object).IsAssignableFrom(x)).ToArray();
                if (hits.Length > 1) throw new InvalidOperationException("Ambiguous type name in prefab: " + name);
                return types[name] = hits.FirstOrDefault() ?? throw new InvalidOperationException("Unknown type in prefab: " + name);
            }
        }

        internal static Object Load(JObject spec, string defaultName)
        {
            var type = (string)spec["type"] ?? "GameObject";
            if (type == "GameObject") return Build(spec, defaultName);
            var asset = MakeAsset(FindType(type), spec, null, null);
            if (asset.name == null) asset.name = defaultName;
            return asset;
        }

        internal static GameObject Build(JObject spec, string defaultName)
        {
            var pending = new List<(Component, JObject)>();
            var root = Tree(spec, (string)spec["name"] ?? defaultName, null, pending);
            foreach (var (c, values) in pending) Bind(c, values, root, c.gameObject);
            return root;
        }

        static GameObject Tree(JObject spec, string name, Transform parent, List<(Component, JObject)> pending)
        {
            if (spec["prefab"] is JToken nested) return Nested((string)nested, spec, parent);
            var comps = spec["components"] as JObject;
            var go = new GameObject(name, false, comps?["RectTransform"] != null || parent is RectTransform);
            go.selfActive = (bool?)spec["active"] ?? true;
            go.tag = (string)spec["tag"] ?? go.tag;
            if (parent != null) { go.transform.parentT = parent; parent.children.Add(go.transform); }
            foreach (var p in comps?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                var t = FindType(p.Name);
                var c = typeof(Transform).IsAssignableFrom(t) ? go.transform : go.GetComponent(t) ?? go.AddComponent(t);
                pending.Add((c, (JObject)p.Value));
            }
            foreach (JObject child in spec["children"] ?? new JArray())
                Tree(child, (string)child["name"] ?? "GameObject", go.transform, pending);
            return go;
        }

        // A nested prefab: {"prefab":"uiprefab/x", "name":.., "active":..}; its paths stay relative to its own root.
        static GameObject Nested(string path, JObject spec, Transform parent)
        {
            var go = Build(JObject.Parse(File.ReadAllText(Path.Combine(Engine.Settings.ResourcesPath, path + ".json"))), Path.GetFileName(path));
            go.name = (string)spec["name"] ?? go.name;
            go.selfActive = (bool?)spec["active"] ?? go.selfActive;
            if (parent != null) { go.transform.parentT = parent; parent.children.Add(go.transform); }
            return go;
        }

        static void Bind(object target, JObject values, GameObject root, GameObject owner)
        {
            foreach (var p in values.Properties())
            {
                if (p.Name == "type") continue;
                var f = Field(target.GetType(), p.Name);
                var prop = f == null ? target.GetType().GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public) : null;
                var mt = f?.FieldType ?? prop?.PropertyType;
                if (mt == null || prop != null && !prop.CanWrite)
                    throw new InvalidOperationException($"{target.GetType().Name} has no settable member '{p.Name}'");
                var v = Convert(mt, p.Value, root, owner, p.Name);
                if (f != null) f.SetValue(target, v); else prop.SetValue(target, v);
            }
        }

        static FieldInfo Field(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, Inst);
                if (f != null && !f.IsStatic && (f.IsPublic || f.IsDefined(typeof(SerializeField)))) return f;
            }
            return null;
        }

        static object Convert(Type t, JToken tok, GameObject root, GameObject owner, string name)
        {
            if (tok.Type == JTokenType.Null) return null;
            if (typeof(GameObject).IsAssignableFrom(t) || typeof(Component).IsAssignableFrom(t))
            {
                GameObject go;
                if (tok is JObject spec)
                {
                    var pending = new List<(Component, JObject)>();
                    go = Tree(spec, name, owner.transform, pending);
                    foreach (var (c, values) in pending) Bind(c, values, root, c.gameObject);
                    if (t != typeof(GameObject) && go.GetComponent(t) == null) go.AddComponent(t);
                }
                else
                {
                    var path = (string)tok;
                    go = path == "." ? root : root.transform.Find(path)?.gameObject
                        ?? throw new InvalidOperationException($"Prefab {root.name}: no object at '{path}' for {name}");
                }
                return t == typeof(GameObject) ? go : go.GetComponent(t)
                    ?? throw new InvalidOperationException($"Prefab {root.name}: no {t.Name} on '{go.name}' for {name}");
            }
            if (typeof(Object).IsAssignableFrom(t) && tok is JObject a) return MakeAsset(t, a, root, owner);
            var elem = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
            if (elem != null && tok is JArray arr)
            {
                var items = arr.Select((x, i) => Convert(elem, x, root, owner, name + i)).ToArray();
                var list = (IList)(t.IsArray ? Array.CreateInstance(elem, items.Length) : Activator.CreateInstance(t));
                for (int i = 0; i < items.Length; i++) { if (t.IsArray) list[i] = items[i]; else list.Add(items[i]); }
                return list;
            }
            if (tok is JObject o && t.IsClass && t != typeof(string) && !typeof(IDictionary).IsAssignableFrom(t))
            {
                var obj = New(t);
                Bind(obj, o, root, owner);
                return obj;
            }
            return tok.ToObject(t, plain);
        }

        static Object MakeAsset(Type declared, JObject spec, GameObject root, GameObject owner)
        {
            var t = spec["type"] != null ? FindType((string)spec["type"]) : declared;
            var asset = (Object)New(t);
            Bind(asset, spec, root, owner);
            return asset;
        }

        internal static object New(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
    }

    static class Cloner
    {
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Type[] bases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform) };

        internal static GameObject Clone(GameObject src, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var copy = Tree(src, null, map, pairs);
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            return copy;
        }

        static GameObject Tree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, false, src.transform is RectTransform) { selfActive = src.selfActive, tag = src.tag };
            go.transform.CopyLocal(src.transform);
            if (parent != null) { go.transform.parentT = parent; parent.children.Add(go.transform); }
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Prefab.New(c.GetType());
                if (n is Behaviour b) b.enabledSelf = ((Behaviour)c).enabledSelf;
                go.AddInternal(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var child in src.transform.children) Tree(child.gameObject, go.transform, map, pairs);
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            bool engine = from.GetType().Assembly == typeof(Object).Assembly;
            for (var t = from.GetType(); t != null && Array.IndexOf(bases, t) < 0; t = t.BaseType)
                foreach (var f in t.GetFields(Inst))
                {
                    if (f.IsNotSerialized || f.IsInitOnly && !engine || !engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    if (Copy(f.GetValue(from), engine, map, out var v)) f.SetValue(to, v);
                }
        }

        static bool Copy(object v, bool engine, Dictionary<object, object> map, out object result)
        {
            result = v;
            // A null field of a [Serializable] class type stays null in the clone, whereas Unity's
            // Instantiate gives that field a new instance.
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return true;
            if (v is Delegate || v is IDictionary) return false;
            if (v is Object o) { result = map.TryGetValue(o, out var m) ? m : o; return true; }
            // A plain object reached twice through the copied fields is copied once and stays
            // shared in the clone, whereas Unity's serializer makes separate copies.
            if (map.TryGetValue(v, out var done)) { result = done; return true; }
            var t = v.GetType();
            if (t.IsValueType) return true;
            if (v is Array arr)
            {
                var a = Array.CreateInstance(t.GetElementType(), arr.Length);
                map[v] = a;
                for (int i = 0; i < arr.Length; i++) if (Copy(arr.GetValue(i), engine, map, out var x)) a.SetValue(x, i);
                result = a;
                return true;
            }
            if (v is IList list && t.IsGenericType)
            {
                var l = (IList)Activator.CreateInstance(t);
                map[v] = l;
                foreach (var item in list) if (Copy(item, engine, map, out var x)) l.Add(x);
                result = l;
                return true;
            }
            if (!engine && !t.IsDefined(typeof(SerializableAttribute))) return false;
            var copy = Prefab.New(t);
            map[v] = copy;
            CopyFields(v, copy, map);
            result = copy;
            return true;
        }
    }
}
