// Stand-in for Unity.Collections.NativeArray (Unity engine, not available here): a managed array behind Unity's struct API.
using System;

namespace Unity.Collections
{
    public partial struct NativeArray<T> where T : struct
    {
        T[] items;

        internal NativeArray(T[] items) { this.items = items; }

        public bool IsCreated => items != null;
        public int Length => items?.Length ?? 0;
        public T this[int index]
        {
            get => (items ?? throw new ObjectDisposedException("The NativeArray has been deallocated")) [index];
            set => (items ?? throw new ObjectDisposedException("The NativeArray has been deallocated")) [index] = value;
        }
    }
}
