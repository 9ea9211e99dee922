// Stand-in for Unity's UnityEvent and UnityAction: the persistent listeners the scene sets (a method of an object, with
// its argument; Instantiate copies them, remapped to the clone) and the runtime listeners, invoked in that order.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public enum UnityEventCallState { Off = 0, RuntimeOnly = 2 }

    [Serializable]
    public abstract class UnityEventBase
    {
        internal sealed class PersistentCall
        {
            public Object Target;
            public MethodInfo Method;
            public object[] Arguments;
            public UnityEventCallState State = UnityEventCallState.RuntimeOnly;
        }

        internal List<PersistentCall> persistent = new List<PersistentCall>();

        public int GetPersistentEventCount() => persistent.Count;
        public void SetPersistentListenerState(int index, UnityEventCallState state) => persistent[index].State = state;

        // A persistent call with no argument of its own takes the event's.
        protected void InvokePersistent(object[] eventArguments)
        {
            foreach (var call in persistent.ToArray())
                if (call.State != UnityEventCallState.Off && call.Target != null)
                    call.Method.Invoke(call.Target, call.Arguments ?? (call.Method.GetParameters().Length == 0 ? null : eventArguments));
        }

        // The event of a clone: the persistent calls, their target and object argument remapped as Instantiate remaps references.
        internal UnityEventBase Clone(Func<object, object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (var call in persistent)
                copy.persistent.Add(new PersistentCall
                {
                    Target = (Object)remap(call.Target), Method = call.Method, State = call.State,
                    Arguments = call.Arguments == null ? null : Array.ConvertAll(call.Arguments, a => remap(a)),
                });
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.RemoveAll(c => c == call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke()
        {
            InvokePersistent(null);
            foreach (var c in calls.ToArray()) c();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var c in calls.ToArray()) c(arg0);
        }
    }
}
