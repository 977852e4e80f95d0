// Stand-in for Unity.Collections.NativeArray (Unity engine, not available here): a managed array behind Unity's struct API.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }
    public enum NativeArrayOptions { UninitializedMemory = 0, ClearMemory = 1 }

    public partial struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        T[] items;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory) { items = new T[length]; }
        public NativeArray(T[] array, Allocator allocator) { items = (T[])array.Clone(); }
        public NativeArray(NativeArray<T> array, Allocator allocator) { items = array.ToArray(); }

        public bool IsCreated => items != null;
        public int Length => items?.Length ?? 0;
        public T this[int index]
        {
            get => (items ?? throw new ObjectDisposedException("The NativeArray has been deallocated")) [index];
            set => (items ?? throw new ObjectDisposedException("The NativeArray has been deallocated")) [index] = value;
        }
        public void Dispose() { items = null; }
        public T[] ToArray() => items != null ? (T[])items.Clone() : new T[0];
        public void CopyTo(T[] array) => Array.Copy(items ?? new T[0], array, Length);
        public void CopyFrom(T[] array) => Array.Copy(array, items, Length);
        public static void Copy(NativeArray<T> src, NativeArray<T> dst) => Array.Copy(src.items, dst.items, src.Length);

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(items ?? new T[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public bool Equals(NativeArray<T> other) => ReferenceEquals(items, other.items);
        public override bool Equals(object obj) => obj is NativeArray<T> other && Equals(other);
        public override int GetHashCode() => items?.GetHashCode() ?? 0;
    }
}
