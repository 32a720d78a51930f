// Stand-in for Unity.Mathematics.math: the functions that the game calls, with the library's meaning
// (remap and lerp unclamped, normalize of a zero vector gives NaN, normalizesafe gives zero).
using System;

namespace Unity.Mathematics
{
    public static class math
    {
        const float FLT_MIN_NORMAL = 1.175494351e-38f;

        public static float sin(float x) => MathF.Sin(x);
        public static float radians(float degrees) => degrees * (MathF.PI / 180f);
        public static bool isnan(float x) => float.IsNaN(x);

        public static int min(int x, int y) => x < y ? x : y;
        public static int max(int x, int y) => x > y ? x : y;

        public static float lerp(float start, float end, float t) => start + t * (end - start);
        public static float3 lerp(float3 start, float3 end, float3 t) => start + t * (end - start);
        public static float unlerp(float start, float end, float x) => (x - start) / (end - start);
        public static float3 unlerp(float3 start, float3 end, float3 x) => (x - start) / (end - start);
        public static float remap(float srcStart, float srcEnd, float dstStart, float dstEnd, float x) =>
            lerp(dstStart, dstEnd, unlerp(srcStart, srcEnd, x));
        public static float3 remap(float3 srcStart, float3 srcEnd, float3 dstStart, float3 dstEnd, float3 x) =>
            lerp(dstStart, dstEnd, unlerp(srcStart, srcEnd, x));

        public static float dot(float2 a, float2 b) => a.x * b.x + a.y * b.y;
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float length(float2 x) => MathF.Sqrt(dot(x, x));
        public static float length(float3 x) => MathF.Sqrt(dot(x, x));
        public static float2 normalize(float2 x) => x * (1f / MathF.Sqrt(dot(x, x)));
        public static float3 normalizesafe(float3 x, float3 defaultvalue = default)
        {
            float len = dot(x, x);
            return len > FLT_MIN_NORMAL ? x * (1f / MathF.Sqrt(len)) : defaultvalue;
        }
    }
}
