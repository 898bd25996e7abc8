// Stand-in for Unity's Resources and JsonUtility. Resources.Load reads the Resources/ folder beside
// the running program and caches each asset. Prefabs (.prefab) and ScriptableObject assets (.asset)
// are JSON in this stand-in's own plain format:
//   prefab: {"name": "Root", "active": true, "components": {"Full.Type.Name": {"field": value}}, "children": [ ...objects ]}
//   asset:  {"Full.Type.Name": {"field": value}}
// A field holding a GameObject or Component names a path inside the prefab: "a/b" below the object
// whose component holds the field ("" is that object), "/a/b" below the prefab's root. A field holding
// any other asset names a Resources path; other fields are JSON values. .inputactions files are read
// as the Input System reads them.
// A loaded prefab stays out of the scene: only Instantiate puts a copy in it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter() }
        };

        public static Object Load(string path) { return Load<Object>(path); }

        /// <summary>
        /// Unlike Unity, which looks for an asset of type T at the path, this stub takes the first
        /// file whose name matches, whatever its type, and casts it. A match of another type gives
        /// null here, and since the cache is keyed by path alone, it keeps giving null on later
        /// calls.
        /// </summary>
        public static T Load<T>(string path) where T : Object { return LoadAny(path) as T; }

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            string key = "builtin:" + path;
            if (!cache.TryGetValue(key, out Object asset))
            {
                // Unity hands back its own built-in asset. This stub makes an empty T through its
                // constructor, names it after the file without extension, and returns that same
                // instance on every later call.
                cache[key] = asset = (Object)Activator.CreateInstance(typeof(T), true);
                asset.name = Path.GetFileNameWithoutExtension(path);
            }
            return asset as T;
        }

        static Object LoadAny(string path)
        {
            if (!cache.TryGetValue(path, out Object asset))
            {
                string folder = Path.GetDirectoryName(Path.Combine(AppContext.BaseDirectory, "Resources", path));
                string file = Directory.Exists(folder)
                    ? Directory.GetFiles(folder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path))
                    : null;
                if (file == null) return null;
                asset = Read(file);
                asset.name = Path.GetFileName(path);
                cache[path] = asset;
            }
            return asset;
        }

        static Object Read(string file)
        {
            string text = File.ReadAllText(file);
            switch (Path.GetExtension(file))
            {
                case ".prefab":
                    List<(Component, JsonElement)> pending = new List<(Component, JsonElement)>();
                    GameObject root = Build(JsonDocument.Parse(text).RootElement, pending);
                    foreach ((Component component, JsonElement fields) in pending) SetFields(component, fields, component.gameObject, root);
                    return root;
                case ".asset":
                    JsonProperty entry = JsonDocument.Parse(text).RootElement.EnumerateObject().First();
                    Object asset = (Object)Activator.CreateInstance(FindType(entry.Name), true);
                    SetFields(asset, entry.Value, null, null);
                    return asset;
                case ".inputactions":
                    return InputSystem.InputActionAsset.FromJson(text);
                default:
                    // Unity also loads textures, audio and text assets from Resources, where this
                    // stub throws.
                    throw new NotSupportedException("Resources stand-in cannot read " + file);
            }
        }

        static Type FindType(string fullName)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
            return type ?? throw new TypeLoadException("No type " + fullName);
        }

        static GameObject Build(JsonElement json, List<(Component, JsonElement)> pending)
        {
            json.TryGetProperty("components", out JsonElement components);
            bool rect = components.ValueKind == JsonValueKind.Object && components.TryGetProperty(typeof(RectTransform).FullName, out _);
            GameObject go = new GameObject(json.GetProperty("name").GetString(), rect);
            go.active = !json.TryGetProperty("active", out JsonElement active) || active.GetBoolean();
            if (components.ValueKind == JsonValueKind.Object)
                foreach (JsonProperty entry in components.EnumerateObject())
                {
                    Type type = FindType(entry.Name);
                    Component component = go.GetComponent(type);
                    if (component == null || component.GetType() != type)
                    {
                        component = (Component)Activator.CreateInstance(type, true);
                        Engine.Attach(go, component);
                    }
                    pending.Add((component, entry.Value));
                }
            if (json.TryGetProperty("children", out JsonElement children))
                foreach (JsonElement child in children.EnumerateArray())
                {
                    Transform t = Build(child, pending).transform;
                    t.parentTransform = go.transform;
                    go.transform.children.Add(t);
                }
            return go;
        }

        static void SetFields(Object target, JsonElement fields, GameObject owner, GameObject root)
        {
            FieldInfo[] known = Engine.SerializedFields(target.GetType());
            foreach (JsonProperty entry in fields.EnumerateObject())
            {
                FieldInfo field = known.FirstOrDefault(f => f.Name == entry.Name)
                    ?? throw new MissingFieldException(target.GetType().FullName, entry.Name);
                field.SetValue(target, Value(entry.Value, field.FieldType, owner, root));
            }
        }

        static object Value(JsonElement json, Type type, GameObject owner, GameObject root)
        {
            if (type.IsArray && typeof(Object).IsAssignableFrom(type.GetElementType()))
            {
                JsonElement[] items = json.EnumerateArray().ToArray();
                Array array = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) array.SetValue(Value(items[i], type.GetElementType(), owner, root), i);
                return array;
            }
            if (!typeof(Object).IsAssignableFrom(type)) return JsonSerializer.Deserialize(json.GetRawText(), type, Json);
            if (json.ValueKind == JsonValueKind.Null) return null;
            string path = json.GetString();
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                Transform start = path.StartsWith("/") ? root.transform : owner.transform;
                path = path.TrimStart('/');
                Transform found = path == "" ? start : start.Find(path);
                if (found == null) throw new ArgumentException("No object at " + path + " in prefab " + root.name);
                return type == typeof(GameObject) ? found.gameObject : (object)found.GetComponent(type);
            }
            Object asset = LoadAny(path);
            return type.IsInstanceOfType(asset) ? asset : null;
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Unlike Unity's JsonUtility, System.Text.Json with these options also fills public
        /// properties but skips private [SerializeField] fields, and it accepts enum names as
        /// strings.
        /// </summary>
        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, Resources.Json); }
    }
}
