using System;

namespace DallaRia.Common
{
	public static class StringHelper
	{
		/// <summary>
		/// Trims white space and NUL characters, as left by fixed-size device buffers, from both
		/// ends. A null string gives null.
		/// </summary>
		public static string TrimNull(this string value)
		{
			return value == null ? null : value.Trim().Trim('\0').Trim();
		}


		/// <summary>
		/// The reverse of PrimitiveHelper.ToHexString: "0AFF" and "0A FF" give 0A FF. Null gives
		/// null, and empty text an empty array.
		/// </summary>
		public static byte[] FromHexString(string hex)
		{
			if (hex == null)
				return null;

			return Convert.FromHexString(hex.Replace(" ", ""));
		}
	}//StringHelper
}//DallaRia.Common
