/*
 * Holds a tile key and a compact vertex layout for meshes. RawTile2D packs two 64-bit halves and
 * two flip flags into one key for protobuf. On write the halves pass through Utils.Crypto.Encode,
 * and on read through Decode. Equality, hashing and the < and > operators all use the same three
 * parts: high, low and flip. MeshData stores position, normal and UV at half precision.
 */
using System;
using Unity.Mathematics;
using static Unity.Mathematics.math;

namespace DalvaRen.Engine3D
{
    [Unity.IL2CPP.CompilerServices.Il2CppSetOption(Unity.IL2CPP.CompilerServices.Option.NullChecks, false)]
    [Unity.IL2CPP.CompilerServices.Il2CppSetOption(Unity.IL2CPP.CompilerServices.Option.ArrayBoundsChecks, false)]
    [ProtoBuf.ProtoContract]
    public class RawTile2D
    {
        public long low;
        public long high;
        public bool flipX;
        public bool flipY;

        /// <summary>
        /// Protobuf reads and writes only these encoded properties, not the public fields, so the
        /// fields always hold decoded values.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        private long serLow
        {
            get { return Utils.Crypto.Encode(low); }
            set { low = Utils.Crypto.Decode(value); }
        }

        [ProtoBuf.ProtoMember(2)]
        private long serHigh
        {
            get { return Utils.Crypto.Encode(high); }
            set { high = Utils.Crypto.Decode(value); }
        }

        [ProtoBuf.ProtoMember(3)]
        public int flip { get { return Convert.ToInt32(flipX) | Convert.ToInt32(flipY) << 1; } private set { flipX = (value & 1) == 1; flipY = (value & 2) == 2; } }
        public RawTile2D()
        { }
        public RawTile2D(RawTile2D raw)
        {
            low = raw.low;
            high = raw.high;
            flipX = raw.flipX;
            flipY = raw.flipY;
        }
        public void InitData(ref TileData item)
        {
            low = item.low;
            high = item.high;
            flipX = item.flipX;
            flipY = item.flipY;
        }
        public override int GetHashCode()
        {
            int hashCode = 0;
            int hash = 33;
            // Each step multiplies by 33 and XORs the next 32-bit piece; with the seed of 0, the
            // first step leaves just the upper bits of low.
            return (((((hashCode * hash ^ (int)(low >> 32)) * hash ^ (int)(low)) * hash ^ (int)(high >> 32)) * hash ^ (int)high) * hash ^ flip);
        }
        public override bool Equals(object obj)
        {
            var raw = obj as RawTile2D;
            if (raw == null) return false;
            return low == raw.low && high == raw.high && flip == raw.flip;
        }
        /// <summary>
        /// Compares high, then low, then flip; equal keys give false here and in the &lt; operator.
        /// </summary>
        public static bool operator >(RawTile2D x, RawTile2D y)
        {
            if (x.high > y.high) return true;
            else if (x.high == y.high)
            {
                if (x.low > y.low) return true;
                else if (x.low == y.low)
                {
                    if (x.flip > y.flip) return true;
                }
            }
            return false;
        }
        public static bool operator <(RawTile2D x, RawTile2D y)
        {
            if (x.high < y.high) return true;
            else if (x.high == y.high)
            {
                if (x.low < y.low) return true;
                else if (x.low == y.low)
                {
                    if (x.flip < y.flip) return true;
                }
            }
            return false;
        }
    }
    public struct MeshData
    {
        public half4 vertice;
        public half4 normal;
        public half2 uv;

        public MeshData(half3 _vertice, half2 _uv, half3 _normal)
        {
            // The fourth component of position and normal is set to 1.
            vertice = new half4(_vertice, (half)1f);
            uv = _uv;
            normal = new half4(_normal, (half)1f);
        }
        public MeshData(float3 _vertice, float2 _uv, float3 _normal)
        {
            vertice = new half4((half3)_vertice, (half)1f);
            uv = (half2)_uv;
            // Widens the normal to float4 first, then converts it, ending with the same layout as
            // the half3 constructor.
            normal = (half4)new float4(_normal, 1);
        }
    }
}
