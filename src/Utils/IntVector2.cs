/*
 * Integer 2D vector value type, serialized by protobuf through x and y (tags 1 and 2), with
 * arithmetic, conversions to Unity vectors and a row-major ordering that compares y before x.
 * Comparer follows the same order as the operators, so sorting with it matches them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ProtoBuf;
using Unity.IL2CPP.CompilerServices;
using UnityEngine;

namespace DalvaRen.Utils
{
	[Serializable]
	[ProtoContract]
	public struct IntVector2
	{
		public static IntVector2 one = new IntVector2(1, 1);
		public static IntVector2 zero = new IntVector2(0, 0);
		[ProtoMember(1)]
		public int x;
		[ProtoMember(2)]
		public int y;
		
		// functions
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Vector2(IntVector2 v) => new Vector2(v.x, v.y);
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Vector3(IntVector2 v) => new Vector3(v.x, v.y, 0);
		
		/// <summary>
		/// don't use it for real work !
		/// IntVector2 can't have fraction
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public IntVector2(Vector2 v)
		{
			// The casts truncate toward zero, so (1.7, -1.7) becomes (1, -1).
			x = (int)v.x;
			y = (int)v.y;
		}

		
		// constructor
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public IntVector2(int x = 0, int y = 0)
		{
			this.x = x;
			this.y = y;
		}

		// operations 

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static IntVector2 operator + (IntVector2 v1, IntVector2 v2)  => new IntVector2(v1.x + v2.x, v1.y + v2.y);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static IntVector2 operator - (IntVector2 v1, IntVector2 v2)  => new IntVector2(v1.x - v2.x, v1.y - v2.y);
		
		// comparer
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(object obj) => obj is IntVector2 && this == (IntVector2) obj;
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator == (IntVector2 v1, IntVector2 v2) => v1.x == v2.x && v1.y == v2.y;
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator != (IntVector2 v1, IntVector2 v2) => !(v1 == v2);
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator >(IntVector2 v1, IntVector2 v2)
		{
			// A larger y wins and x breaks ties, so (0,2) > (5,1) and (3,1) > (2,1).
			return v1.y > v2.y || (v1.y == v2.y && v1.x > v2.x);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator <(IntVector2 v1, IntVector2 v2)
		{
			return v2 > v1;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator >=(IntVector2 v1, IntVector2 v2)
		{
			return v1.y > v2.y || (v1.y == v2.y && v1.x >= v2.x);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator <=(IntVector2 v1, IntVector2 v2)
		{
			return v1.y < v2.y || (v1.y == v2.y && v1.x <= v2.x);
		}

		/// <summary>
		/// Integer division truncates toward zero, so (5,-5)/2 is (2,-2), and t = 0 throws
		/// DivideByZeroException; the float overload below returns a fractional Vector2 instead.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static IntVector2 operator / (IntVector2 v1, int t) => new IntVector2(v1.x/t, v1.y/t);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Vector2 operator / (IntVector2 v1, float t) => new Vector2(v1.x/t, v1.y/t);

		/// <summary>
		/// Returns -1, 0 or 1 under the same y-then-x order, which fits
		/// Comparison&lt;IntVector2&gt; for List.Sort.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Comparer(IntVector2 v1, IntVector2 v2)
		{
			if (v1.x == v2.x && v1.y == v2.y)
			{
				return 0;
			}
			if (v1.y < v2.y || (v1.y == v2.y && v1.x < v2.x))
			{
				return -1;
			}
			return 1;
		}

		/// <summary>
		/// XOR of the components, so equal vectors hash alike; for example, (3,5) gives 6.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode() => x^y;
	}
	

}
