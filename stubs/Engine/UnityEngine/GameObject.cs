// Stand-in for Unity's GameObject: components, activation (with the Awake/OnEnable/OnDisable messages), tags and look-ups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        static readonly List<GameObject> all = new List<GameObject>();
        internal static IEnumerable<GameObject> AllObjects => all.Where(g => !g.destroyed && !g.transform.root.gameObject.isAsset);
        internal static void ClearAll() { foreach (var g in all.ToList()) g.destroyed = true; all.Clear(); }

        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool isAsset;
        string tagField = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, false) { }
        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)), false)
        {
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, bool rect, bool cloning)
        {
            this.name = name;
            AttachComponent(rect ? typeof(RectTransform) : typeof(Transform), false);
            all.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => !destroyed && !isAsset && activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws for a tag not defined in the
        /// project.
        /// </summary>
        public string tag { get => tagField; set => tagField = value ?? "Untagged"; }
        /// <summary>
        /// Any int is stored here, while Unity logs an error for a layer outside 0 to 31 and keeps
        /// the old one.
        /// </summary>
        public int layer { get; set; }
        public bool CompareTag(string tag) => tagField == tag;

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            var before = Subtree().Where(g => g.activeInHierarchy).ToList();
            activeSelfField = value;
            if (value) Activate();
            else foreach (var g in before) g.Deactivated();
        }

        internal IEnumerable<GameObject> Subtree()
        {
            yield return this;
            foreach (Transform child in transform.Children.ToList())
                foreach (var g in child.gameObject.Subtree()) yield return g;
        }

        // Sends Awake and OnEnable to the behaviours of the subtree that are now active.
        internal void Activate()
        {
            if (!activeInHierarchy) return;
            foreach (var g in Subtree().ToList())
                if (g.activeInHierarchy)
                    foreach (var c in g.components.ToList())
                        if (c is MonoBehaviour mb) mb.Activated();
        }

        void Deactivated()
        {
            foreach (var c in components.ToList())
                if (c is MonoBehaviour mb) mb.Deactivated();
        }

        internal void UseRectTransform()
        {
            if (transform is RectTransform) return;
            var old = transform;
            var rect = new RectTransform();
            rect.Attach(this);
            rect.CopyLocal(old);
            components[0] = rect;
            rect.TakeHierarchy(old);
            old.destroyed = true;
        }

        internal Component AttachComponent(Type type, bool activate)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            if (c is Transform && components.Count > 0) { components[0] = c; return c; }
            components.Add(c);
            c.OnAdded();
            if (activate && c is MonoBehaviour mb && activeInHierarchy) mb.Activated();
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform)) { UseRectTransform(); return transform; }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            // No check for DisallowMultipleComponent is made, so a second copy is attached, where
            // Unity refuses it.
            return AttachComponent(componentType, true);
        }

        internal IEnumerable<Component> Live => components.Where(c => !c.destroyed);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => Live.FirstOrDefault(type.IsInstanceOfType);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => Live.OfType<T>().ToArray();

        IEnumerable<GameObject> Below(bool includeInactive) => Subtree().Where(g => includeInactive || g.activeInHierarchy);
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => Below(includeInactive).SelectMany(g => g.Live.OfType<T>()).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Below(includeInactive).SelectMany(g => g.Live.OfType<T>()).ToArray();

        IEnumerable<GameObject> Above()
        {
            for (Transform t = transform; t != null; t = t.parent) yield return t.gameObject;
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => Above().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.Live.OfType<T>()).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => Above().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.Live.OfType<T>()).ToArray();

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var root in AllObjects.Where(g => g.activeInHierarchy && g.name == parts[0] && (!name.StartsWith("/") || g.transform.parent == null)).ToList())
                {
                    var t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return AllObjects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
        public static GameObject[] FindGameObjectsWithTag(string tag) => AllObjects.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) foreach (var g in Subtree().ToList()) if (g.activeInHierarchy) g.Deactivated();
            foreach (Transform child in transform.Children.ToList()) child.gameObject.DestroyNow();
            foreach (var c in components.ToList())
                if (c is MonoBehaviour mb) mb.DestroyedNow();
            foreach (var c in components) c.destroyed = true;
            transform.SetParentRaw(null);
            destroyed = true;
            all.Remove(this);
        }
    }
}
