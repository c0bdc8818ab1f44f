// Stand-in for Unity's collections package (Unity.Collections): NativeArray, a struct over shared
// storage, so every copy of it sees the same elements, as with native memory.
using System;

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp = 2,
        TempJob = 3,
        Persistent = 4
    }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private sealed class Storage
        {
            public T[] Items;
        }

        private Storage _storage;

        /// <summary>Starts with every element at its default value.</summary>
        public NativeArray(int length, Allocator allocator)
        {
            _storage = new Storage { Items = new T[length] };
        }

        public T this[int index]
        {
            get => Items[index];
            set => Items[index] = value;
        }

        public int Length => _storage?.Items?.Length ?? 0;
        public bool IsCreated => _storage != null;

        /// <summary>Frees the storage: this copy is no longer created, and other copies throw on use.</summary>
        public void Dispose()
        {
            if (_storage == null)
            {
                throw new ObjectDisposedException("The NativeArray can not be Disposed because it was not allocated with a valid allocator.");
            }
            _storage.Items = null;
            _storage = null;
        }

        private T[] Items => _storage?.Items ?? throw new ObjectDisposedException("The NativeArray has been deallocated, it is not allowed to access it");
    }
}
