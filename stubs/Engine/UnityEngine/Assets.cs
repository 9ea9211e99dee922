// Stand-in for Unity's assets: ScriptableObject, Sprite, Texture2D (no pixels kept), Resources (blank placeholders for missing art) and JsonUtility.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> loaded = new List<ScriptableObject>();
        public ScriptableObject() { loaded.Add(this); }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Find(type, "Awake")?.Invoke(so, null);
            Messages.Find(type, "OnEnable")?.Invoke(so, null);
            return so;
        }
        internal Object CloneAsset() { var c = (ScriptableObject)MemberwiseClone(); loaded.Add(c); return c; }
    }

    public class Texture : Object { }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    // Nothing reads a texture's pixels back, so they are not kept.
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        public void SetPixel(int x, int y, Color color) { }
        public void SetPixels(Color[] colors) { }
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public sealed class Sprite : Object
    {
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        /// <summary>
        /// The bounds are always centred on the origin because Create ignores its pivot, while in
        /// Unity a pivot away from the centre shifts them.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { rect = rect, pixelsPerUnit = pixelsPerUnit, name = texture?.name ?? "" };
        internal static Sprite Blank(string name) => new Sprite { name = name };
    }

    public static class Resources
    {
        // No art ships: a picture is a blank placeholder, any other missing asset is null, as Unity returns for a missing one.
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            string n = path.Substring(path.LastIndexOf('/') + 1);
            if (type == typeof(Sprite)) return Sprite.Blank(n);
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(0, 0) { name = n };
            return null;
        }
        /// <summary>
        /// Unity returns every asset of the type under that folder; here the array is always empty,
        /// even for pictures that Load stands in for.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object => new T[0];
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            ScriptableObject.loaded.OfType<T>().Concat(GameObject.AllObjects.SelectMany(g => g.components.OfType<T>())).Concat(GameObject.AllObjects.OfType<T>()).ToArray();
    }

    public static class JsonUtility
    {
        // Unity's rules: public fields and [SerializeField] fields, no properties.
        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                objectType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && !f.IsNotSerialized).Cast<MemberInfo>().ToList();
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly(), ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        /// <summary>
        /// Unity throws for a top-level primitive or array type and does not serialize
        /// dictionaries, while Newtonsoft reads and writes both here.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
    }
}
