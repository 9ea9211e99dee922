// Stand-in for Unity's UnityEngine.Object: names, Instantiate (clone with remapped references), Destroy and the scene look-ups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        static int nextId;
        readonly int instanceId = ++nextId;
        string objectName = "";
        internal bool destroyed;

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value ?? "";
        public int GetInstanceID() => instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, null, null, false);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Clone(original, parent, null, null, instantiateInWorldSpace);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, position, rotation, true);

        static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldSpace)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so) return so.CloneAsset();
            // A Sprite or Texture comes back as the very same object here, whereas Unity's
            // Instantiate makes a new copy of it.
            if (original is Sprite || original is Texture) return original;
            GameObject source = original is GameObject g ? g : ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component sc) Cloner.CopyFields(sc, (Component)pair.Value, map);
            Transform t = copy.transform;
            if (parent != null) t.SetParent(parent, worldSpace);
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            copy.Activate();
            return original is GameObject ? copy : map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform, true);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.activeSelfField = source.activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.CopyLocal(source.transform);
            foreach (var c in source.components)
                if (!(c is Transform)) map[c] = copy.AttachComponent(c.GetType(), false);
            foreach (Transform child in source.transform)
            {
                GameObject cc = CopyTree(child.gameObject, map);
                cc.transform.SetParentRaw(copy.transform);
            }
            return copy;
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            EngineLoop.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored here, whereas Unity refuses to destroy an asset unless
        /// it is true and logs an error.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (obj == null) return;
            obj.DestroyNow();
        }
        internal virtual void DestroyNow() => destroyed = true;
        /// <summary>
        /// The body is empty here, whereas Unity moves the object into a separate scene so that it
        /// survives loading a new scene.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        static IEnumerable<T> Scene<T>(bool includeInactive) where T : Object
        {
            foreach (var go in GameObject.AllObjects.ToList())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T tg) { yield return tg; continue; }
                foreach (var c in go.components.ToList())
                    if (c is T tc) yield return tc;
            }
        }
        public static T FindObjectOfType<T>() where T : Object => Scene<T>(false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Scene<T>(false).ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => Scene<T>(false).FirstOrDefault();
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => Scene<T>(inactive == FindObjectsInactive.Include).FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => Scene<T>(false).FirstOrDefault();
        /// <summary>
        /// sortMode is ignored here, whereas Unity sorts the results by instance ID when it is
        /// InstanceID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Scene<T>(false).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object => Scene<T>(inactive == FindObjectsInactive.Include).ToArray();
    }

    // Copies a component's serialized state into its clone, as Unity's Instantiate does.
    static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly engine = typeof(Object).Assembly;

        static FieldInfo[] Fields(Type type)
        {
            if (cache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f, t.Assembly == engine)) list.Add(f);
            return cache[type] = list.ToArray();
        }

        static bool Serialized(FieldInfo f, bool engineType)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (engineType) return true;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return Serializable(f.FieldType);
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsInterface || t.IsAbstract || typeof(IDictionary).IsAssignableFrom(t)) return false;
            return t.IsSerializable || t.Assembly == engine && t.IsValueType;
        }

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(source.GetType()))
                f.SetValue(target, Copy(f.GetValue(source), map));
        }

        static object Copy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case UnityEngine.Events.UnityEventBase e: return e.Clone(v => v is Object o && map.TryGetValue(o, out var r) ? r : v);
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return value;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map), i);
                    return arr;
                case IList l when value.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var e in l) list.Add(Copy(e, map));
                    return list;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || t.Assembly == engine) return value;
            if (!t.IsSerializable) return value;
            object copy = t.IsValueType ? value : Activator.CreateInstance(t, true);
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsInitOnly || t.IsValueType) f.SetValue(copy, Copy(f.GetValue(value), map));
            return copy;
        }
    }
}
