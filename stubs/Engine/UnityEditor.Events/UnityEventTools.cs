// Stand-in for the editor's UnityEventTools: how a scene gets its persistent listeners (a button's handler, with the
// argument the inspector gives). The host builds the scene with it, as the editor does.
using UnityEngine.Events;

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) => Add(unityEvent, call, null);
        public static void AddStringPersistentListener(UnityEventBase unityEvent, UnityAction<string> call, string argument) => Add(unityEvent, call, argument);
        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument) => Add(unityEvent, call, argument);
        public static void AddObjectPersistentListener<T>(UnityEventBase unityEvent, UnityAction<T> call, T argument) where T : UnityEngine.Object =>
            Add(unityEvent, call, argument);

        static void Add(UnityEventBase unityEvent, System.Delegate call, object argument) =>
            unityEvent.persistent.Add(new UnityEventBase.PersistentCall
            {
                Target = (UnityEngine.Object)call.Target, Method = call.Method, Arguments = argument == null ? null : new[] { argument },
            });
    }
}
