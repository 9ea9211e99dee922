// Stand-in for Unity's Component, Behaviour and MonoBehaviour: the life-cycle messages, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject owner;
        internal void Attach(GameObject go) => owner = go;
        internal virtual void OnAdded() { }

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public string tag { get => owner.tag; set => owner.tag = value; }
        internal override string GetName() => owner?.name ?? "";
        internal override void SetName(string value) => owner.name = value;
        public bool CompareTag(string tag) => owner.CompareTag(tag);

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is MonoBehaviour mb) { if (mb.isActiveAndEnabled) mb.Deactivated(); mb.DestroyedNow(); }
            destroyed = true;
            owner.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool enabledField = true;
        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                bool was = isActiveAndEnabled;
                enabledField = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy)
                {
                    if (!was && value) mb.Activated();
                    else if (was && !value) mb.Disabled();
                }
            }
        }
        public bool isActiveAndEnabled => enabledField && !destroyed && gameObject != null && gameObject.activeInHierarchy;
    }

    // Finds and calls the messages (Awake, Update, OnTriggerEnter2D, ...) a script declares, at any visibility.
    static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod);
            return cache[(type, name)] = m;
        }

        internal static bool Send(MonoBehaviour target, string name, object arg = null)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator routine) target.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return true;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal readonly List<Coroutine> routines = new List<Coroutine>();

        public MonoBehaviour() { EngineLoop.Register(this); }

        internal void Activated()
        {
            if (destroyed) return;
            if (!awoken) { awoken = true; Messages.Send(this, "Awake"); }
            if (enabled && gameObject.activeInHierarchy && !destroyed) Messages.Send(this, "OnEnable");
        }
        internal void Disabled() => Messages.Send(this, "OnDisable");
        internal void Deactivated()
        {
            if (enabled) Messages.Send(this, "OnDisable");
            StopAllCoroutines();
        }
        internal void DestroyedNow()
        {
            if (awoken) Messages.Send(this, "OnDestroy");
            StopAllCoroutines();
            CancelInvoke();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            routines.Add(c);
            c.Step();
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in routines.Where(c => c.Routine == routine).ToList()) c.Stop(); }
        public void StopAllCoroutines() { foreach (var c in routines.ToList()) c.Stop(); }

        /// <summary>
        /// When a due call names no method on the script, Messages.Send returns false and the
        /// EngineLoop drops it without a word, whereas Unity logs an error that the method couldn't
        /// be called.
        /// </summary>
        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => EngineLoop.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => EngineLoop.CancelInvoke(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }
}
