// Stand-in for UnityEngine.Resources, ScriptableObject and TextAsset: assets read from Resources/ beside the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            SerializedFields.FillObject(so, null, 0);
            Lifecycle.Send(so, "Awake");
            Lifecycle.Send(so, "OnEnable");
            return so;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset(string text)
        {
            _bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(byte[] bytes)
        {
            _bytes = bytes;
        }

        public string text => Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF');

        public byte[] bytes => _bytes;
    }

    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".txt", ".bytes", ".json", ".csv", ".xml", ".html", ".htm", ".yaml", ".md" };
        private static readonly Dictionary<(string, Type), Object> _loaded = new Dictionary<(string, Type), Object>();

        private static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var full = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            var dir = Path.GetDirectoryName(full);
            if (dir == null || !Directory.Exists(dir)) return null;
            var stem = Path.GetFileName(full);
            foreach (var file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (Path.GetFileNameWithoutExtension(file) != stem) continue;
                var asset = LoadFile(file, systemTypeInstance);
                if (asset != null) return asset;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => LoadFile(f, typeof(T)) as T)
                .Where(a => a != null)
                .ToArray();
        }

        /// <summary>
        /// Only three kinds of file load here: text extensions as TextAsset, .json as a
        /// ScriptableObject filled by Json.NET, and .png/.jpg as textures. Unity can load any
        /// imported asset type. The result is cached by file path and requested type, so the same
        /// pair gives the same object.
        /// </summary>
        private static Object LoadFile(string file, Type type)
        {
            if (_loaded.TryGetValue((file, type), out var cached)) return cached;
            var ext = Path.GetExtension(file).ToLowerInvariant();
            Object asset = null;
            if (type.IsAssignableFrom(typeof(TextAsset)) && TextExtensions.Contains(ext))
            {
                asset = new TextAsset(File.ReadAllBytes(file));
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && ext == ".json")
            {
                var so = ScriptableObject.CreateInstance(type);
                JsonConvert.PopulateObject(File.ReadAllText(file), so, JsonSettings);
                asset = so;
            }
            else if ((type == typeof(Texture2D) || type == typeof(Texture)) && (ext == ".png" || ext == ".jpg"))
            {
                // The image is never read here, so every picture becomes a blank 4x4 texture.
                // Unity gives the decoded pixels and the real size.
                asset = new Texture2D(4, 4);
            }
            if (asset == null) return null;
            asset.name = Path.GetFileNameWithoutExtension(file);
            _loaded[(file, type)] = asset;
            return asset;
        }

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new SerializedFieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new PlaceholderAssetConverter() }
        };

        // Reads and writes the fields Unity would serialize, private [SerializeField] ones included.
        private sealed class SerializedFieldResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var list = new List<JsonProperty>();
                foreach (var field in SerializedFields.Of(type))
                {
                    var property = CreateProperty(field, memberSerialization);
                    property.Readable = true;
                    property.Writable = true;
                    list.Add(property);
                }
                return list;
            }
        }

        // Textures, sprites, materials and meshes in JSON become blank placeholders named by their value.
        private sealed class PlaceholderAssetConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(Texture2D) || objectType == typeof(Texture) || objectType == typeof(Sprite)
                    || objectType == typeof(Material) || objectType == typeof(Mesh);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = Newtonsoft.Json.Linq.JToken.Load(reader);
                if (token.Type == Newtonsoft.Json.Linq.JTokenType.Null) return null;
                string assetName = token.Type == Newtonsoft.Json.Linq.JTokenType.String ? (string)token : objectType.Name;
                Object asset;
                if (objectType == typeof(Sprite)) asset = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
                else if (objectType == typeof(Material)) asset = new Material((Shader)null);
                else if (objectType == typeof(Mesh)) asset = new Mesh();
                else asset = new Texture2D(4, 4);
                asset.name = assetName;
                return asset;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(((Object)value).name);
            }
        }
    }
}
