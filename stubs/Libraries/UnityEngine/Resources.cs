// Stands in for Unity's engine: Resources, read from JSON files under Engine.ResourcesPath.
// A ScriptableObject asset is one JSON object of its serialized fields by name; an optional "m_Script"
// names its class (else the type asked for is used). A field holding another asset holds that asset's
// Resources path (or the asset inline). A GameObject or component asked for becomes a blank placeholder
// prefab carrying the "m_Script" class. Any other file is a TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new AssetConverter() },
            DateParseHandling = DateParseHandling.None,
        });

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            var o = LoadAsset(path, type);
            if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) o = go.GetComponent(type);
            return type.IsInstanceOfType(o) ? o : null;
        }

        public static Object[] LoadAll(string path, Type type)
        {
            var dir = Path.Combine(Engine.ResourcesPath, path);
            var found = !Directory.Exists(dir) ? new List<Object>() : Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .Select(f => Path.Combine(path, Path.GetRelativePath(dir, f)).Replace('\\', '/'))
                .Select(f => f.Substring(0, f.Length - Path.GetExtension(f).Length).TrimStart('/'))
                .Distinct().OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load(f, type)).Where(o => o != null).ToList();
            var arr = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
            for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
            return (Object[])arr;
        }

        static Object LoadAsset(string path, Type type)
        {
            var file = Path.Combine(Engine.ResourcesPath, path + ".json");
            if (!File.Exists(file))
            {
                var dir = Path.GetDirectoryName(file);
                file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault() : null;
                if (file == null) return null;
            }
            JObject json = null;
            if (file.EndsWith(".json"))
                try { json = JToken.Parse(File.ReadAllText(file)) as JObject; } catch (JsonException) { }
            var script = (string)json?["m_Script"];
            var assetType = script != null ? FindType(script)
                : json != null && (typeof(ScriptableObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) ? type : null;
            if (assetType == null || assetType.IsAbstract || !(typeof(ScriptableObject).IsAssignableFrom(assetType) || typeof(Component).IsAssignableFrom(assetType) || assetType == typeof(GameObject)))
                assetType = typeof(TextAsset);
            var key = path + "|" + assetType.FullName;
            Object o;
            if (cache.TryGetValue(key, out o)) return o;
            var name = Path.GetFileNameWithoutExtension(file);
            // Any file found here becomes a TextAsset of its raw bytes, whatever its extension, so
            // an image file loads as bytes; Unity gives TextAssets only for text-type files such
            // as .txt, .json or .bytes.
            if (assetType == typeof(TextAsset)) o = new TextAsset { data = File.ReadAllBytes(file), name = name };
            else if (assetType == typeof(GameObject)) o = new GameObject(name, false);
            else if (typeof(Component).IsAssignableFrom(assetType)) o = Engine.Placeholder(assetType, name, true);
            else
            {
                var so = ScriptableObject.CreateInstance(assetType);
                so.name = name;
                cache[key] = o = so;
                try { serializer.Populate(json.CreateReader(), so); }
                catch (Exception e) { Debug.LogError("Resources: cannot read " + path + " as " + assetType.Name + ": " + e.Message); }
                Engine.FillDefaults(so, 0);
            }
            return cache[key] = o;
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        static Type FindType(string name)
        {
            Type t;
            if (!types.TryGetValue(name, out t))
                types[name] = t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                    .FirstOrDefault(x => (x.FullName == name || x.Name == name) && typeof(Object).IsAssignableFrom(x));
            return t;
        }

        class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t)
            {
                if (t.Assembly == typeof(Engine).Assembly && t.IsValueType) return base.GetSerializableMembers(t);
                return Engine.SerializedFields(t).Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                if (member is FieldInfo) p.Readable = p.Writable = true;
                return p;
            }
        }

        class AssetConverter : JsonConverter
        {
            public override bool CanWrite { get { return false; } }
            public override bool CanConvert(Type t) { return typeof(Object).IsAssignableFrom(t); }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer s) { throw new NotSupportedException(); }

            public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer s)
            {
                var token = JToken.Load(reader);
                if (token.Type == JTokenType.String) return Load((string)token, t);
                if (token is JObject jo && typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract)
                {
                    var so = ScriptableObject.CreateInstance(t);
                    s.Populate(jo.CreateReader(), so);
                    Engine.FillDefaults(so, 0);
                    return so;
                }
                return null;
            }
        }
    }
}
