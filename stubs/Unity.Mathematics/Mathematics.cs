// Stand-in for Unity.Mathematics' float2 and float3: plain float vectors that convert implicitly to and from Vector2/Vector3.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float2
    {
        public float x, y;

        public float2(float x, float y) { this.x = x; this.y = y; }

        public static implicit operator float2(Vector2 v) => new float2(v.x, v.y);
        public static implicit operator Vector2(float2 v) => new Vector2(v.x, v.y);

        public override string ToString() => "float2(" + x + "f, " + y + "f)";
    }

    [Serializable]
    public struct float3
    {
        public float x, y, z;

        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        /// <summary>
        /// This is the only operator here; Unity.Mathematics also defines subtraction,
        /// multiplication, division and more, for float2 too.
        /// </summary>
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);

        public override string ToString() => "float3(" + x + "f, " + y + "f, " + z + "f)";
    }
}
