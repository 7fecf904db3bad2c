// Plain stand-in for the Unity engine: Unity.Collections NativeArray<T> (a copy held in a managed array).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        T[] m_Array;

        internal static NativeArray<T> Wrap(T[] array)
        {
            NativeArray<T> n = default;
            n.m_Array = array;
            return n;
        }

        public int Length => m_Array == null ? 0 : m_Array.Length;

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
        /// <summary>
        /// Clears only this copy of the struct, so other copies still read the array; Unity frees
        /// the shared memory and its safety checks reject every copy.
        /// </summary>
        public void Dispose() => m_Array = null;

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)ToArray()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
