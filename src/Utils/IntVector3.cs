/*
 * An integer 3D vector that Unity can serialize and protobuf-net writes as fields 1 to 3. It
 * converts to and from Vector3, and its add, subtract and equality work one component at a time.
 */
using System;
using ProtoBuf;
using UnityEngine;

namespace DalvaRen.Utils
{
	[Serializable]
	[ProtoContract]
	public struct IntVector3
	{
		public static IntVector3 one = new IntVector3(1, 1, 1);
		public static IntVector3 zero = new IntVector3(0, 0, 0);
		[ProtoMember(1)]
		public int x;
		[ProtoMember(2)]
		public int y;
		[ProtoMember(3)]
		public int z;

		public IntVector3(int x = 0, int y = 0, int z = 0)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>
		/// Each cast truncates toward zero, so (1.9, -1.9, 0.5) becomes (1, -1, 0).
		/// </summary>
		public IntVector3(Vector3 v)
		{
			x = (int)v.x;
			y = (int)v.y;
			z = (int)v.z;
		}

		public static implicit operator Vector3(IntVector3 v) => new Vector3(v.x, v.y, v.z);
		public static IntVector3 operator +(IntVector3 v1, IntVector3 v2) => new IntVector3(v1.x + v2.x, v1.y + v2.y, v1.z + v2.z);
		public static IntVector3 operator -(IntVector3 v1, IntVector3 v2) => new IntVector3(v1.x - v2.x, v1.y - v2.y, v1.z - v2.z);
		public static bool operator ==(IntVector3 v1, IntVector3 v2) => v1.x == v2.x && v1.y == v2.y && v1.z == v2.z;
		public static bool operator !=(IntVector3 v1, IntVector3 v2) => !(v1 == v2);
		public override bool Equals(object obj) => obj is IntVector3 && this == (IntVector3)obj;
		/// <summary>
		/// Bits of y overlap x from bit 10 up, and bits of z overlap from bit 20 up. Equal vectors
		/// always hash alike, but unequal ones can collide: (1024, 0, 0) and (0, 1, 0) both give
		/// 1024.
		/// </summary>
		public override int GetHashCode() => x ^ (y << 10) ^ (z << 20);
	}
}
