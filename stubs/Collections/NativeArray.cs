// Stand-in for Unity.Collections: NativeArray<T> over a managed buffer that every copy of the struct shares (as a job's
// copy shares the native memory), with Unity's disposal rules, and the ReadOnly attribute.
using System;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    public enum NativeArrayOptions { UninitializedMemory, ClearMemory }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        sealed class Buffer
        {
            public T[] Items;
            public bool Disposed;
        }

        Buffer m_Buffer;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            if (allocator <= Allocator.None) throw new ArgumentException("Allocator must be Temp, TempJob or Persistent", nameof(allocator));
            m_Buffer = new Buffer { Items = new T[length] };
        }

        public bool IsCreated => m_Buffer != null;

        public int Length => Items.Length;

        public T this[int index]
        {
            get => Items[index];
            set => Items[index] = value;
        }

        T[] Items
        {
            get
            {
                if (m_Buffer == null || m_Buffer.Disposed) throw new ObjectDisposedException("The NativeArray has been deallocated, it is not allowed to access it");
                return m_Buffer.Items;
            }
        }

        // Disposing an array that was never created does nothing; disposing memory that another copy freed throws.
        public void Dispose()
        {
            if (m_Buffer == null) return;
            if (m_Buffer.Disposed) throw new ObjectDisposedException("The NativeArray has already been deallocated");
            m_Buffer.Disposed = true;
            m_Buffer.Items = null;
            m_Buffer = null;
        }
    }
}
