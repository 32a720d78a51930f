// Stand-in for Unity.Mathematics.quaternion: rotations built from axis and angle or Euler angles (radians), and the
// conversions to and from UnityEngine.Quaternion.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    [Serializable]
    public struct quaternion : IEquatable<quaternion>
    {
        public float4 value;

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        public quaternion(float4 value) { this.value = value; }

        // The axis is taken as normalized; the angle is in radians.
        public static quaternion AxisAngle(float3 axis, float angle)
        {
            float s = MathF.Sin(0.5f * angle), c = MathF.Cos(0.5f * angle);
            return new quaternion(new float4(axis * s, c));
        }

        // Angles in radians, applied in the order z, then x, then y.
        public static quaternion Euler(float3 xyz)
        {
            float sx = MathF.Sin(0.5f * xyz.x), cx = MathF.Cos(0.5f * xyz.x);
            float sy = MathF.Sin(0.5f * xyz.y), cy = MathF.Cos(0.5f * xyz.y);
            float sz = MathF.Sin(0.5f * xyz.z), cz = MathF.Cos(0.5f * xyz.z);
            var qx = new Quaternion(sx, 0f, 0f, cx);
            var qy = new Quaternion(0f, sy, 0f, cy);
            var qz = new Quaternion(0f, 0f, sz, cz);
            return qy * qx * qz;
        }

        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
        public static implicit operator quaternion(Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);

        public bool Equals(quaternion other) => value.Equals(other.value);
        public override bool Equals(object o) => o is quaternion q && Equals(q);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => $"quaternion({value.x}f, {value.y}f, {value.z}f, {value.w}f)";
    }
}
