/*
 * Wraps a string in double quotes without escaping any quotes inside it, so abc becomes "abc" and
 * null gives just the two quotes.
 */
using UnityEngine;

namespace DalvaRen.Utils
{
	public static class StringExt
	{
		public static string Quotify(this string s) => $"\"{s}\"";
	}
}
