// Stand-in for Unity's UnityEvent and UnityAction: runtime listeners added, removed and invoked in order (no persistent listeners).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public enum UnityEventCallState { Off = 0 }

    [Serializable]
    public abstract class UnityEventBase
    {
        // No persistent (Inspector) listeners exist here, so the count is 0 and every index is out of range.
        public int GetPersistentEventCount() => 0;
        public void SetPersistentListenerState(int index, UnityEventCallState state) =>
            throw new ArgumentOutOfRangeException(nameof(index), "The event has no persistent listeners.");
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.RemoveAll(c => c == call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke(T0 arg0) { foreach (var c in calls.ToArray()) c(arg0); }
    }
}
