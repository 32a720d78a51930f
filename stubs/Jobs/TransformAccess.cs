// Stand-in for UnityEngine.Jobs: a transform job runs at once over the array's transforms, and what it sets on a
// TransformAccess is written to the transform itself.
using System;
using System.Collections.Generic;
using Unity.Jobs;

namespace UnityEngine.Jobs
{
    public struct TransformAccess
    {
        readonly Transform m_Transform;

        internal TransformAccess(Transform transform) { m_Transform = transform; }

        public Vector3 position { get => m_Transform.position; set => m_Transform.position = value; }
        public Vector3 localPosition { get => m_Transform.localPosition; set => m_Transform.localPosition = value; }
        public Quaternion localRotation { get => m_Transform.localRotation; set => m_Transform.localRotation = value; }
    }

    public struct TransformAccessArray : IDisposable
    {
        List<Transform> m_Transforms;

        public TransformAccessArray(Transform[] transforms) { m_Transforms = new List<Transform>(transforms); }
        public TransformAccessArray(int capacity) { m_Transforms = new List<Transform>(capacity); }

        public bool isCreated => m_Transforms != null;

        public void Add(Transform transform) => Transforms.Add(transform);

        public void Dispose() { m_Transforms = null; }

        internal List<Transform> Transforms =>
            m_Transforms ?? throw new ObjectDisposedException("The TransformAccessArray has been deallocated");
    }

    public interface IJobParallelForTransform
    {
        void Execute(int index, TransformAccess transform);
    }

    public static class IJobParallelForTransformExtensions
    {
        // A transform destroyed since it was added is skipped; the others keep their index.
        public static JobHandle Schedule<T>(this T jobData, TransformAccessArray transforms, JobHandle dependsOn = default)
            where T : struct, IJobParallelForTransform
        {
            List<Transform> list = transforms.Transforms;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] != null) jobData.Execute(i, new TransformAccess(list[i]));
            }
            return default;
        }
    }
}
