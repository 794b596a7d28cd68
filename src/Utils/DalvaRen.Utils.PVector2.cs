/*
 * Wraps a Vector2 in a class for protobuf-net: x and y, tagged 1 and 2, read and write the public
 * content field, and the implicit conversions hand content back to Unity code. IL2CPP null and
 * array-bounds checks are off for this class.
 */
using System;
using System.Runtime.CompilerServices;
using ProtoBuf;
using Unity.IL2CPP.CompilerServices;
using UnityEngine;

namespace DalvaRen.Utils
{
	[Serializable]
	[ProtoContract]
	[Il2CppSetOption (Option.NullChecks, false)]
	[Il2CppSetOption (Option.ArrayBoundsChecks, false)]
	public class PVector2
	{		 
		/// <summary>
		/// Forwards to Vector2's indexer, so 0 is x, 1 is y, and any other index throws.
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
		/// The only storage; protobuf reaches it only through x and y.
		/// </summary>
		public Vector2 content;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public PVector2(float x, float y)
		{
			content = new Vector2(x, y);
		}

		/// <summary>
		/// The Vector3 converts implicitly to Vector2 here, so z is dropped.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public PVector2 (Vector3 _target)
		{
			content = _target;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public PVector2()
		{
			content = Vector2.zero;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public PVector2(Vector2 _target)
		{
			content = _target;
		}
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
		
		
		// implicit operator
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Vector2(PVector2 v) { return v.content; }
		/// <summary>
		/// Converting to Vector3 yields z = 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Vector3(PVector2 v) { return v.content; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(object obj)
		{
			// Requires the exact runtime type, so a subclass instance never equals a PVector2,
			// even with the same content.
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}
			return content == ((PVector2)obj).content;	
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode()
		{			
			return content.GetHashCode();
		}
	}
}
