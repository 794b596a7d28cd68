/*
 * Stores a Unity Color as one int through implicit conversions marked as protobuf converters. The
 * value passes through Color32, so each channel is quantized to a byte before Color2Int packs it.
 */
using ProtoBuf;
using UnityEngine;
using DalvaRen.Utils;

namespace DalvaRen.Engine3D
{
    ///<summary>
    /// Used to serialize color (omitting A) for Protobuf
    ///</summary>
    [ProtoContract]
    public struct ColorSur
    {
        [ProtoMember(1)]
        private int value;

        [ProtoConverter]
        public static implicit operator ColorSur(Color c)
        {
            return new ColorSur { value = ((Color32)c).Color2Int() };
        }

        [ProtoConverter]
        public static implicit operator Color(ColorSur sur)
        {
            return sur.value.Int2Color();
        }
    }
}
