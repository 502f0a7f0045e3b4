/* Stand-in for UnityEngine.Resources: Load<T>(path) reads from EngineHost.ResourcesRoot. A Sprite or
   Texture2D comes from `path.png`/`.jpg`/`.jpeg`/`.gif` decoded by ImageCodec (a sprite covers the
   whole texture); a Shader from `path.shader` (named after the file); a ScriptableObject subclass
   from `path.asset` or `path.json`, whose public and [SerializeField] fields are filled by name from
   the JSON object the file holds, before its Awake/OnEnable; a TextAsset from `path.txt`/`.json`/
   `.bytes`. The same object is returned for the
   same path and type until it is destroyed; null when there is no such file. */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, System.Type), Object> s_cache = new Dictionary<(string, System.Type), Object>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, System.Type type)
        {
            lock (s_cache)
            {
                if (s_cache.TryGetValue((path, type), out var cached) && cached != null) return cached;
                var loaded = LoadFile(path, type);
                if (loaded != null) s_cache[(path, type)] = loaded;
                return loaded;
            }
        }

        internal static void Clear() { lock (s_cache) s_cache.Clear(); }

        static string Existing(string path, params string[] extensions)
        {
            string basePath = System.IO.Path.Combine(EngineHost.ResourcesRoot, path.Replace('/', System.IO.Path.DirectorySeparatorChar));
            foreach (var ext in extensions)
                if (System.IO.File.Exists(basePath + ext)) return basePath + ext;
            return null;
        }

        static Object LoadFile(string path, System.Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string name = System.IO.Path.GetFileName(path);
            if (type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture))
            {
                // Only these four image extensions are tried, while Unity also imports other image
                // formats, such as .tga, .psd and .bmp, as textures.
                string file = Existing(path, ".png", ".jpg", ".jpeg", ".gif");
                var tex = file != null ? ImageCodec.Decode(System.IO.File.ReadAllBytes(file)) : null;
                if (tex == null) return null;
                tex.name = name;
                if (type != typeof(Sprite)) return tex;
                // A sprite is made from any image file, covering the whole texture with its pivot
                // at the centre; Unity returns a sprite only when the texture was imported as one,
                // and gives null otherwise.
                var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                return sprite;
            }
            if (type == typeof(TextAsset))
            {
                // Only these three extensions are looked for, while Unity also imports files such
                // as .xml, .csv and .html as text assets.
                string file = Existing(path, ".txt", ".json", ".bytes");
                return file != null ? new TextAsset(System.IO.File.ReadAllBytes(file)) { name = name } : null;
            }
            if (type == typeof(Shader))
                return Existing(path, ".shader") != null ? new Shader(name) : null;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                string file = Existing(path, ".asset", ".json");
                if (file == null) return null;
                var so = ScriptableObject.Create(type);
                if (so == null) return null;
                string text = System.IO.File.ReadAllText(file).Trim();
                if (text.StartsWith("{"))
                {
                    try
                    {
                        using (var doc = JsonDocument.Parse(text)) Fill(so, doc.RootElement, true);
                    }
                    catch (System.Exception e) { Debug.LogError("Resources.Load: bad JSON in " + file + ": " + e.Message); }
                }
                so.name = name;
                so.SendCreated();
                return so;
            }
            // Any other requested type, Object itself included, gives null here, whereas Unity's
            // Load with type Object returns whatever asset is at the path.
            return null;
        }

        /// <summary>Sets the fields (and, for plain values, writable properties) named in the JSON object.</summary>
        static void Fill(object target, JsonElement json, bool serializedFieldsOnly)
        {
            for (var t = target.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (serializedFieldsOnly && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (json.TryGetProperty(f.Name, out var v)) f.SetValue(target, Convert(v, f.FieldType));
                }
                if (serializedFieldsOnly) continue;
                foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (p.CanWrite && p.GetIndexParameters().Length == 0 && json.TryGetProperty(p.Name, out var v))
                        p.SetValue(target, Convert(v, p.PropertyType));
            }
        }

        static object Convert(JsonElement v, System.Type t)
        {
            if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? System.Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (t == typeof(bool)) return v.GetBoolean();
            if (t.IsEnum)
                return v.ValueKind == JsonValueKind.String ? System.Enum.Parse(t, v.GetString(), true) : System.Enum.ToObject(t, v.GetInt64());
            if (t.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), t, System.Globalization.CultureInfo.InvariantCulture);
            // An Object-typed field is filled by loading the path that the JSON string names,
            // through the same cache; Unity stores such a field as a reference to an asset, not as
            // a path.
            if (typeof(Object).IsAssignableFrom(t)) return v.ValueKind == JsonValueKind.String ? Load(v.GetString(), t) : null;
            if (t.IsArray)
            {
                var items = new List<object>();
                foreach (var e in v.EnumerateArray()) items.Add(Convert(e, t.GetElementType()));
                var array = System.Array.CreateInstance(t.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                return array;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)System.Activator.CreateInstance(t);
                foreach (var e in v.EnumerateArray()) list.Add(Convert(e, t.GetGenericArguments()[0]));
                return list;
            }
            var value = System.Activator.CreateInstance(t, true);
            Fill(value, v, false);
            return value;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        public TextAsset(string text) { m_bytes = System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty); }

        internal TextAsset(byte[] bytes) { m_bytes = bytes; }

        public string text => new System.IO.StreamReader(new System.IO.MemoryStream(m_bytes), System.Text.Encoding.UTF8, true).ReadToEnd();

        public byte[] bytes => (byte[])m_bytes.Clone();

        public override string ToString() => text;
    }
}
