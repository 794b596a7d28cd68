// Stand-in for Unity.Mathematics: the float2/3/4 and half/half2/3/4 value types with the conversions the mesh data uses.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct half : IEquatable<half>
    {
        public ushort value;
        public half(float f) { value = BitConverter.HalfToUInt16Bits((Half)f); }
        public static explicit operator half(float f) => new half(f);
        public static explicit operator half(double d) => new half((float)d);
        public static implicit operator float(half h) => (float)BitConverter.UInt16BitsToHalf(h.value);
        public static bool operator ==(half a, half b) => a.value == b.value;
        public static bool operator !=(half a, half b) => a.value != b.value;
        public bool Equals(half o) => value == o.value;
        public override bool Equals(object o) => o is half h && Equals(h);
        public override int GetHashCode() => value;
        public override string ToString() => ((float)this).ToString();
    }
    [Serializable]
    public struct half2 { public half x, y; public half2(half x, half y) { this.x = x; this.y = y; } public static explicit operator half2(float2 v) => new half2((half)v.x, (half)v.y); }
    [Serializable]
    public struct half3 { public half x, y, z; public half3(half x, half y, half z) { this.x = x; this.y = y; this.z = z; } public static explicit operator half3(float3 v) => new half3((half)v.x, (half)v.y, (half)v.z); }
    [Serializable]
    public struct half4
    {
        public half x, y, z, w;
        public half4(half x, half y, half z, half w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public half4(half3 xyz, half w) : this(xyz.x, xyz.y, xyz.z, w) { }
        public static explicit operator half4(float4 v) => new half4((half)v.x, (half)v.y, (half)v.z, (half)v.w);
    }
    [Serializable]
    public struct float2
    {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator float2(UnityEngine.Vector2 v) => new float2(v.x, v.y);
        public static implicit operator UnityEngine.Vector2(float2 v) => new UnityEngine.Vector2(v.x, v.y);
        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
    }
    [Serializable]
    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
    }
    [Serializable]
    public struct float4
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public float4(float3 xyz, float w) : this(xyz.x, xyz.y, xyz.z, w) { }
        public static implicit operator float4(UnityEngine.Vector4 v) => new float4(v.x, v.y, v.z, v.w);
        public static implicit operator UnityEngine.Vector4(float4 v) => new UnityEngine.Vector4(v.x, v.y, v.z, v.w);
    }
    public static class math
    {
        public static float2 float2(float x, float y) => new float2(x, y);
        public static float3 float3(float x, float y, float z) => new float3(x, y, z);
        public static float4 float4(float x, float y, float z, float w) => new float4(x, y, z, w);
        public static half half(float f) => new half(f);
        public static float min(float a, float b) => Math.Min(a, b);
        public static float max(float a, float b) => Math.Max(a, b);
        public static float abs(float a) => Math.Abs(a);
        public static float sqrt(float a) => (float)Math.Sqrt(a);
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float length(float3 a) => sqrt(dot(a, a));
        public static float3 normalize(float3 a) => a * (1f / length(a));
    }
}
