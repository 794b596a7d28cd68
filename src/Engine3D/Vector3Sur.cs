/*
 * Stores a Unity Vector3 as three protobuf float fields, with implicit conversions both ways.
 */
using ProtoBuf;
using UnityEngine;

namespace DalvaRen.Engine3D
{
    // Used to serialize Vector3 for Protobuf
    [ProtoContract]
    public struct Vector3Sur
    {
        [ProtoMember(1)]
        private float x;
        [ProtoMember(2)]
        private float y;
        [ProtoMember(3)]
        private float z;

        public static implicit operator Vector3Sur(Vector3 c)
        {
            // Each component is copied as is, so a round trip returns the exact same floats.
            return new Vector3Sur() { x = c.x, y = c.y, z = c.z};
        }

        public static implicit operator Vector3(Vector3Sur sur)
        {
            return new Vector3(sur.x, sur.y, sur.z);
        }
    }
}
