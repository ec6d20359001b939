// Stand-in for Unity.Collections (Unity Collections package): NativeArray over a managed array, Allocator, [ReadOnly].
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        Temp = 2,
        TempJob = 3,
        Persistent = 4,
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory = 0,
        ClearMemory = 1,
    }

    /// <summary>Fixed-length array; the managed array it wraps is dropped on Dispose.</summary>
    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        private T[] m_Array;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            // The allocator and options are ignored here. The managed array is always zeroed, even
            // with UninitializedMemory, where Unity leaves whatever bytes were in memory.
            // Allocator.Invalid is also accepted, where Unity throws an ArgumentException.
            m_Array = new T[length];
        }

        internal static NativeArray<T> Wrap(T[] array)
        {
            return new NativeArray<T> { m_Array = array };
        }

        public int Length => Array().Length;

        public T this[int index]
        {
            get => Array()[index];
            set => Array()[index] = value;
        }

        private T[] Array()
        {
            if (m_Array == null) throw new ObjectDisposedException("The NativeArray has been deallocated or was never allocated.");
            return m_Array;
        }

        public void Dispose()
        {
            Array();
            m_Array = null;
        }

        public T[] ToArray() => (T[])Array().Clone();

        public Enumerator GetEnumerator() => new Enumerator(Array());
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public struct Enumerator : IEnumerator<T>
        {
            private readonly T[] m_Array;
            private int m_Index;

            internal Enumerator(T[] array)
            {
                m_Array = array;
                m_Index = -1;
            }

            public bool MoveNext() => ++m_Index < m_Array.Length;
            public void Reset() => m_Index = -1;
            public T Current => m_Array[m_Index];
            object IEnumerator.Current => Current;
            public void Dispose() { }
        }
    }

    /// <summary>Marks a field or parameter as read-only for the job safety system (no effect here).</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }
}
