/*
 * Per-keystroke validators in the shape of Unity's InputField.OnValidateInput: each inserts the
 * typed character where it would land and returns it only if the whole resulting text still
 * parses, otherwise '\0'.
 */
using UnityEngine;

namespace DalvaRen.Utils
{
	public static class Validator
	{
		/// <summary>
		/// try parse 
		/// </summary>
		public static char RealNumber(string input, int charIndex, char addedChar)
		{
			input = input.Insert(charIndex, addedChar.ToString());
			// A lone "." or "-" does not parse, so neither can be typed into empty text.
			if (float.TryParse(input, out var k))
			{
				return addedChar;
			}

			return '\0';
		}

		public static char PositiveInterger(string input, int charIndex, char addedChar)
		{

			input = input.Insert(charIndex, addedChar.ToString());
			if (int.TryParse(input, out var k))
			{
				// Zero is accepted, while a minus before digits, such as "-5", parses but is
				// rejected here.
				if (k < 0)
					return '\0';
				return addedChar;
			}

			return '\0';
		}
	}

}
