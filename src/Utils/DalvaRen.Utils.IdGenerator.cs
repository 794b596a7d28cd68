using System;
using System.Text;
using System.Security.Cryptography;



namespace DalvaRen.Utils
{
	public static class IdGenerator
	{
		/// <summary>
		/// Creates a RNGCryptoServiceProvider at class scope, so we don’t keep re-creating a crypto provider.
		/// </summary>
		private static readonly RNGCryptoServiceProvider Random = new RNGCryptoServiceProvider();

		/// <summary>
		/// generate random id 
		/// </summary>
		public static string CreateID(int length)
		{
			// 6 bits per character (64 possible characters)
			var byteLength = (length * 6 + 7) / 8;

			// generate cryptographically-random bytes
			var bytes = new byte[byteLength];
			Random.GetBytes(bytes);

			// Characters come from the Base64 alphabet, including '+' and '/'.
			return Convert.ToBase64String(bytes).Substring(0, length);
		}
	}
}
