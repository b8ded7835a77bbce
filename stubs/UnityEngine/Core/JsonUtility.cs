// Stand-in for Unity's JsonUtility: Unity's field rules, handed on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityRules(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Culture = CultureInfo.InvariantCulture,
        });

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            if (!UnityRules.IsObject(obj.GetType())) return "{}";
            var sw = new StringWriter(CultureInfo.InvariantCulture);
            using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                serializer.Serialize(w, obj);
            return sw.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // Builds any type, including Object subclasses such as MonoBehaviour, which Unity's
            // FromJson refuses with an ArgumentException.
            var obj = Prefab.New(type);
            Fill(json, obj);
            return obj;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => Fill(json, objectToOverwrite);

        static void Fill(string json, object target)
        {
            var tok = JToken.Parse(json);
            if (tok is not JObject o || !UnityRules.IsObject(target.GetType())) throw new ArgumentException("JSON must represent an object type.");
            using var r = o.CreateReader();
            serializer.Populate(r, target);
        }

        sealed class UnityRules : DefaultContractResolver
        {
            internal static bool IsObject(Type t) => Nullable.GetUnderlyingType(t) == null && !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !typeof(System.Collections.IEnumerable).IsAssignableFrom(t);

            static bool Serializable(Type t, bool inList = false)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
                if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) return false;
                var elem = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
                if (elem != null) return !inList && Serializable(elem, true);
                if (typeof(System.Collections.IEnumerable).IsAssignableFrom(t)) return false;
                return t.Assembly == typeof(Object).Assembly && t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
            }

            protected override JsonContract CreateContract(Type t)
            {
                if (IsObject(t))
                {
                    var c = CreateObjectContract(t);
                    c.DefaultCreator = () => Prefab.New(t);
                    c.DefaultCreatorNonPublic = false;
                    c.Converter = null;
                    return c;
                }
                var contract = base.CreateContract(t);
                contract.Converter = null;
                return contract;
            }

            protected override List<MemberInfo> GetSerializableMembers(Type t)
            {
                var chain = new List<Type>();
                for (var b = t; b != null && b != typeof(object) && b != typeof(ValueType); b = b.BaseType) chain.Insert(0, b);
                return chain.SelectMany(b => b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType))
                    .Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                var p = base.CreateProperty(member, ms);
                var t = ((FieldInfo)member).FieldType;
                p.PropertyName = member.Name;
                p.Ignored = false;
                p.Readable = p.Writable = true;
                p.Converter = null;
                p.NullValueHandling = NullValueHandling.Include;
                p.DefaultValueHandling = DefaultValueHandling.Include;
                p.ValueProvider = new DefaultWhenNull(p.ValueProvider, t);
                return p;
            }
        }

        sealed class DefaultWhenNull : IValueProvider
        {
            readonly IValueProvider inner;
            readonly Type type;
            public DefaultWhenNull(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
            public void SetValue(object target, object value) => inner.SetValue(target, value);
            public object GetValue(object target) => inner.GetValue(target) ?? (type == typeof(string) ? "" : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Prefab.New(type));
        }
    }
}
