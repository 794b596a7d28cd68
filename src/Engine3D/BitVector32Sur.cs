/*
 * Wraps a BitVector32 in a protobuf contract as its raw int. Implicit conversions both ways let
 * the packed bits round-trip unchanged.
 */
using System.Collections.Specialized;
using ProtoBuf;
using UnityEngine;

namespace DalvaRen.Engine3D
{
    // Used to serialize BitVector32 for Protobuf
    [ProtoContract]
    public struct BitVector32Sur
    {
        [ProtoMember(1)]
        private int Data;


        public static implicit operator BitVector32Sur(BitVector32 c)
        {
            return new BitVector32Sur() { Data = c.Data };
        }

        public static implicit operator BitVector32(BitVector32Sur c)
        {
            return new BitVector32(c.Data);
        }
    }
}
