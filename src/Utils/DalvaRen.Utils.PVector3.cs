/*
 * Wraps a Vector3 in a class for protobuf-net: x, y and z, tagged 1 to 3, are views onto the
 * public content field, which the implicit conversions return to Unity code. IL2CPP null and
 * array-bounds checks are off for this class.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using ProtoBuf;
using Unity.IL2CPP.CompilerServices;

namespace DalvaRen.Utils
{
	[Serializable]
	[ProtoContract]
	[Il2CppSetOption (Option.NullChecks, false)]
	[Il2CppSetOption (Option.ArrayBoundsChecks, false)]
	public class PVector3
	{	
		[ProtoMember(1)]
		public float x
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return content.x;
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)] set {
				content.x = value;
			}
		}
		[ProtoMember(2)]
		public float y
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return content.y;
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)] set {
				content.y = value;
			}
		}
		[ProtoMember(3)]
		public float z
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return content.z;
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)] set {
				content.z = value;
			}
		}
		/// <summary>
		/// Indices 0, 1 and 2 map to x, y and z through Vector3's indexer; any other index throws.
		/// </summary>
		public float this[int index]
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return content[index];
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				content[index] = value;
			}
		}
		/// <summary>
		/// The only storage; protobuf sees it only through x, y and z, so those tags must stay
		/// stable for data already written.
		/// </summary>
		public Vector3 content;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public PVector3(float x, float y, float z)
		{
			content = new Vector3(x, y, z);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public PVector3()
		{
			content = Vector3.zero;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public PVector3(Vector3 _target)
		{
			content = _target;
		}
		
		// implicit operator
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Vector3(PVector3 v) { return v.content; }
		/// <summary>
		/// Converting to Vector4 sets w to 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Vector4(PVector3 v) { return v.content; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(object obj)
		{
			// Equal only to another object of exactly this runtime type whose content is equal.
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}
			return content == ((PVector3)obj).content;	
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode()
		{			
			return content.GetHashCode();
		}
	}
}
