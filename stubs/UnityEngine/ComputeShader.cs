// Stand-in for Unity's UnityEngine.ComputeShader and ComputeBuffer: the buffer holds the data set on it and the shader the
// values; no GPU runs here, so Dispatch leaves the buffers as they are.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ComputeShader : Object
    {
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<(int, string), ComputeBuffer> m_Buffers = new Dictionary<(int, string), ComputeBuffer>();

        public void SetFloat(string name, float val) => m_Floats[name] = val;
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => m_Buffers[(kernelIndex, name)] = buffer;
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }

    public sealed class ComputeBuffer : IDisposable
    {
        Array m_Data;

        public ComputeBuffer(int count, int stride) { }

        public void SetData(Array data) => m_Data = (Array)data.Clone();

        public void GetData(Array data)
        {
            if (m_Data != null) Array.Copy(m_Data, data, Math.Min(m_Data.Length, data.Length));
        }

        public void Dispose() => m_Data = null;
    }
}
