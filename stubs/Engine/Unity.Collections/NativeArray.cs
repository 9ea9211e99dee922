// Stand-in for Unity.Collections' NativeArray: a fixed-length array shared by its copies (as a job's copy writes to the caller's data).
using System;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        T[] items;

        public NativeArray(int length, Allocator allocator) { items = new T[length]; }

        public T this[int index] { get => items[index]; set => items[index] = value; }
        public void Dispose() { items = null; }
    }
}
