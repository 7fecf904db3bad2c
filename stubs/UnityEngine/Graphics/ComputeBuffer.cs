// Plain stand-in for the Unity engine: ComputeBuffer (count * stride bytes in memory) and ComputeBufferType.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    [Flags]
    public enum ComputeBufferType
    {
        Default = 0,
        IndirectArguments = 256
    }

    public sealed class ComputeBuffer : IDisposable
    {
        [NonSerialized] internal byte[] m_Data;
        readonly int m_Count;
        readonly int m_Stride;

        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default)
        {
        }

        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            if (count <= 0)
            {
                throw new ArgumentException("Attempting to create a zero length compute buffer", nameof(count));
            }
            if (stride <= 0 || stride % 4 != 0 || stride > 2048)
            {
                throw new ArgumentException("Invalid stride " + stride + " for Compute Buffer - must be greater than 0, less or equal to 2048 and a multiple of 4.", nameof(stride));
            }
            m_Count = count;
            m_Stride = stride;
            m_Data = new byte[(long)count * stride];
        }

        public int count => m_Count;
        public int stride => m_Stride;

        public bool IsValid() => m_Data != null;
        public void Release() => m_Data = null;
        public void Dispose() => m_Data = null;

        public void SetData(Array data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            SetData(data, 0, 0, data.Length);
        }

        public void SetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            ElementCopy.For(data.GetType().GetElementType()).ToBytes(data, managedBufferStartIndex, count, Bytes("SetData"), computeBufferStartIndex);
        }

        public void SetData<T>(List<T> data) where T : struct
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            SetData(data, 0, 0, data.Count);
        }

        public void SetData<T>(List<T> data, int managedBufferStartIndex, int computeBufferStartIndex, int count) where T : struct
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            ElementCopy<T>.Write(CollectionsMarshal.AsSpan(data), managedBufferStartIndex, count, Bytes("SetData"), computeBufferStartIndex);
        }

        public void GetData(Array data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            GetData(data, 0, 0, data.Length);
        }

        public void GetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            ElementCopy.For(data.GetType().GetElementType()).FromBytes(Bytes("GetData"), computeBufferStartIndex, data, managedBufferStartIndex, count);
        }

        byte[] Bytes(string what)
        {
            if (m_Data == null)
            {
                throw new ObjectDisposedException("ComputeBuffer", what + "(): the compute buffer has been released.");
            }
            return m_Data;
        }
    }

    // Copies arrays of unmanaged structs to and from bytes by their memory layout.
    internal abstract class ElementCopy
    {
        static readonly Dictionary<Type, ElementCopy> s_ByType = new Dictionary<Type, ElementCopy>();

        public static ElementCopy For(Type elementType)
        {
            lock (s_ByType)
            {
                if (!s_ByType.TryGetValue(elementType, out ElementCopy c))
                {
                    if (!elementType.IsValueType)
                    {
                        throw new ArgumentException("Array passed to ComputeBuffer must be blittable: " + elementType.Name + " is not a value type.");
                    }
                    c = (ElementCopy)Activator.CreateInstance(typeof(ElementCopy<>).MakeGenericType(elementType));
                    s_ByType[elementType] = c;
                }
                return c;
            }
        }

        public abstract void ToBytes(Array src, int srcStart, int count, byte[] dst, int dstElement);
        public abstract void FromBytes(byte[] src, int srcElement, Array dst, int dstStart, int count);

        protected static void CheckRange(int start, int count, int length, int bufferElement, int elemSize, int bufferBytes, string what)
        {
            if (start < 0 || bufferElement < 0 || count < 0 || start + count > length)
            {
                throw new ArgumentOutOfRangeException(what, "Bad indices/count arguments (managedBufferStartIndex:" + start + " computeBufferStartIndex:" + bufferElement + " count:" + count + ")");
            }
            long end = ((long)bufferElement + count) * elemSize;
            if (end > bufferBytes)
            {
                throw new ArgumentException(what + "(): Accessing " + ((long)count * elemSize) + " bytes at offset " + ((long)bufferElement * elemSize) + " for Compute Buffer of size " + bufferBytes + " bytes is not possible.");
            }
        }
    }

    internal sealed class ElementCopy<T> : ElementCopy where T : struct
    {
        public static void Write(ReadOnlySpan<T> src, int srcStart, int count, byte[] dst, int dstElement)
        {
            if (RuntimeHelpers.IsReferenceOrContainsReferences<T>())
            {
                throw new ArgumentException("Data passed to ComputeBuffer.SetData must be blittable: " + typeof(T).Name + " contains references.");
            }
            int size = Unsafe.SizeOf<T>();
            CheckRange(srcStart, count, src.Length, dstElement, size, dst.Length, "SetData");
            MemoryMarshal.AsBytes(src.Slice(srcStart, count)).CopyTo(dst.AsSpan(dstElement * size));
        }

        public static void Read(byte[] src, int srcElement, Span<T> dst, int dstStart, int count)
        {
            if (RuntimeHelpers.IsReferenceOrContainsReferences<T>())
            {
                throw new ArgumentException("Data passed to ComputeBuffer.GetData must be blittable: " + typeof(T).Name + " contains references.");
            }
            int size = Unsafe.SizeOf<T>();
            CheckRange(dstStart, count, dst.Length, srcElement, size, src.Length, "GetData");
            src.AsSpan(srcElement * size, count * size).CopyTo(MemoryMarshal.AsBytes(dst.Slice(dstStart, count)));
        }

        public override void ToBytes(Array src, int srcStart, int count, byte[] dst, int dstElement) => Write((T[])src, srcStart, count, dst, dstElement);
        public override void FromBytes(byte[] src, int srcElement, Array dst, int dstStart, int count) => Read(src, srcElement, (T[])dst, dstStart, count);
    }
}
