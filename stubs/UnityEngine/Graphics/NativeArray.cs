// Plain stand-in for the Unity engine: Unity.Collections NativeArray<T> (a copy held in a managed array) and Allocator.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory = 0,
        ClearMemory = 1
    }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        T[] m_Array;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            }
            m_Array = new T[length];
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }
            m_Array = (T[])array.Clone();
        }

        public NativeArray(NativeArray<T> array, Allocator allocator)
        {
            m_Array = array.ToArray();
        }

        internal static NativeArray<T> Wrap(T[] array)
        {
            NativeArray<T> n = default;
            n.m_Array = array;
            return n;
        }

        public int Length => m_Array == null ? 0 : m_Array.Length;
        public bool IsCreated => m_Array != null;

        public T this[int index]
        {
            get => Checked()[index];
            set => Checked()[index] = value;
        }

        T[] Checked()
        {
            if (m_Array == null)
            {
                throw new ObjectDisposedException("The NativeArray has not been created or has been deallocated.");
            }
            return m_Array;
        }

        public T[] ToArray() => m_Array == null ? new T[0] : (T[])m_Array.Clone();
        public void CopyTo(T[] array) => Array.Copy(Checked(), array, Length);
        public void CopyTo(NativeArray<T> array) => Array.Copy(Checked(), array.Checked(), Length);
        public void CopyFrom(T[] array) => Array.Copy(array, Checked(), Length);
        public void CopyFrom(NativeArray<T> array) => Array.Copy(array.Checked(), Checked(), Length);
        public void Dispose() => m_Array = null;

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)ToArray()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
