// Stand-in for the Addressables operation handle the Localization calls return: an operation that is already done, with its result.
using System;
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        public AsyncOperationHandle(TObject result) { Result = result; }

        public TObject Result { get; }
        public AsyncOperationStatus Status => AsyncOperationStatus.Succeeded;
        public bool IsDone => true;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { value?.Invoke(this); }
            remove { }
        }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}
