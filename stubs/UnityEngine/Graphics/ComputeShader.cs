// Plain stand-in for the Unity engine: ComputeShader, which keeps what is set on it and counts dispatches (it runs no kernel).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ComputeShader : Object
    {
        [NonSerialized] readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        [NonSerialized] readonly Dictionary<(int, string), ComputeBuffer> m_Buffers = new Dictionary<(int, string), ComputeBuffer>();
        [NonSerialized] readonly Dictionary<(int, string), Texture> m_Textures = new Dictionary<(int, string), Texture>();
        [NonSerialized] readonly Dictionary<int, int> m_KernelDispatches = new Dictionary<int, int>();

        public ComputeShader()
        {
        }

        public ComputeShader(string name)
        {
            this.name = name;
        }

        public int GetDispatchCount(int kernelIndex) => m_KernelDispatches.TryGetValue(kernelIndex, out int n) ? n : 0;

        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
            if (threadGroupsX < 0 || threadGroupsY < 0 || threadGroupsZ < 0 || threadGroupsX > 65535 || threadGroupsY > 65535 || threadGroupsZ > 65535)
            {
                throw new ArgumentException("Thread group count is above the maximum allowed limit. Maximum allowed thread group count is 65535.");
            }
            m_KernelDispatches[kernelIndex] = GetDispatchCount(kernelIndex) + 1;
        }

        public void SetInt(string name, int val) => m_Values[name] = val;
        public void SetFloat(string name, float val) => m_Values[name] = val;
        public void SetBool(string name, bool val) => m_Values[name] = val ? 1 : 0;
        public void SetVector(string name, Vector4 val) => m_Values[name] = val;
        public void SetMatrix(string name, Matrix4x4 val) => m_Values[name] = val;
        public void SetVectorArray(string name, Vector4[] values) => m_Values[name] = (Vector4[])values.Clone();
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => m_Buffers[(kernelIndex, name)] = buffer;
        public void SetTexture(int kernelIndex, string name, Texture texture) => m_Textures[(kernelIndex, name)] = texture;
        /// <summary>
        /// mipLevel is ignored in this stub; Unity binds that mip level of the texture to the
        /// kernel.
        /// </summary>
        public void SetTexture(int kernelIndex, string name, Texture texture, int mipLevel) => m_Textures[(kernelIndex, name)] = texture;

        // Read-back of what was set, for the host and tests (Unity offers no getters here).
        public int GetInt(string name) => m_Values.TryGetValue(name, out object v) && v is int i ? i : 0;
        public bool GetBool(string name) => GetInt(name) != 0;
        public Vector4 GetVector(string name) => m_Values.TryGetValue(name, out object v) && v is Vector4 x ? x : default;
    }
}
