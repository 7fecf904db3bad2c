// Plain stand-in for the Unity engine: AsyncGPUReadback, whose requests take the buffer's bytes at once and complete at the next frame.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        internal sealed class State
        {
            public byte[] data;
            public bool done;
            public bool hasError;
            public Action<AsyncGPUReadbackRequest> callback;
        }

        internal State m_State;

        // A default request (never made) reports done, with an error and no data.
        public bool done => m_State == null || m_State.done;
        public bool hasError => m_State == null || m_State.hasError;

        public NativeArray<T> GetData<T>(int layer = 0) where T : struct
        {
            if (m_State == null || !m_State.done || m_State.hasError || m_State.data == null)
            {
                throw new InvalidOperationException("Cannot access the data as it is not available");
            }
            T[] result = MemoryMarshal.Cast<byte, T>(m_State.data).ToArray();
            return NativeArray<T>.Wrap(result);
        }

        public void Update()
        {
        }
    }

    public static class AsyncGPUReadback
    {
        static readonly List<AsyncGPUReadbackRequest> s_Pending = new List<AsyncGPUReadbackRequest>();

        public static AsyncGPUReadbackRequest Request(ComputeBuffer src, Action<AsyncGPUReadbackRequest> callback = null)
        {
            int size = src != null && src.IsValid() ? src.count * src.stride : 0;
            return Request(src, size, 0, callback);
        }

        public static AsyncGPUReadbackRequest Request(ComputeBuffer src, int size, int offset, Action<AsyncGPUReadbackRequest> callback = null)
        {
            var state = new AsyncGPUReadbackRequest.State { callback = callback };
            byte[] bytes = src?.m_Data;
            if (bytes == null || size < 0 || offset < 0 || (long)offset + size > bytes.Length)
            {
                state.hasError = true;
            }
            else
            {
                state.data = new byte[size];
                Buffer.BlockCopy(bytes, offset, state.data, 0, size);
            }
            var request = new AsyncGPUReadbackRequest { m_State = state };
            s_Pending.Add(request);
            return request;
        }

        internal static void Complete(AsyncGPUReadbackRequest request)
        {
            if (request.m_State == null || request.m_State.done)
            {
                return;
            }
            var state = request.m_State;
            s_Pending.RemoveAll(r => r.m_State == state);
            request.m_State.done = true;
            request.m_State.callback?.Invoke(request);
        }

        // Completes what was requested before this call (a callback's own new request waits for the next frame).
        internal static void Pump()
        {
            if (s_Pending.Count == 0)
            {
                return;
            }
            var now = s_Pending.ToArray();
            foreach (var r in now)
            {
                Complete(r);
            }
        }

        // A request still held in a static reports done (with an error), as after a new start.
        internal static void Reset()
        {
            foreach (var r in s_Pending)
            {
                r.m_State.done = r.m_State.hasError = true;
            }
            s_Pending.Clear();
        }
    }
}
