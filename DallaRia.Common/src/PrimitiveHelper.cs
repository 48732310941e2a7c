/*
 * Extension helpers for byte arrays and time spans: slicing, comparison, and text forms in hex,
 * bits and short durations.
 */
using System;
using System.Linq;
using System.Text;

namespace DallaRia.Common
{
	public static class PrimitiveHelper
	{
		/// <summary>
		/// Copies means of data and returns it as a byte array
		/// </summary>
		public static byte[] Subbyte(this byte[] data, int startIndex, int length)
		{
			byte[] ret = new byte[length];

			int remainingBytes = data.Length - startIndex;

			// The result always has the requested length, and any part past the end of data stays
			// zero. For example, 5 bytes read from index 3 with length 4 copy 2 bytes and leave 2
			// zeros.
			int copyBytes = remainingBytes < length ? remainingBytes : length;

			Array.Copy(data, startIndex, ret, 0, copyBytes);

			return ret;
		}


		public static bool ContainsBytes(this byte[] data, byte[] needle, int index)
		{
			return data.Subbyte(index, needle.Length).SequenceEqual(needle);
		}


		public static string ToHexString(this byte[] data, bool includeSpaces = false)
		{
			if (data == null || data.Length == 0)
				return null;

			string ret = BitConverter.ToString(data);

			// BitConverter gives "0A-FF", which this turns into "0AFF" or "0A FF".
			ret = ret.Replace("-", includeSpaces ? " " : "");

			ret = ret.ToUpper();

			return ret;
		}


		public static string ToBitString(this byte data)
		{
			byte[] bytes = new byte[1];
			
			bytes[0] = data;
			
			return bytes.ToBitString();
		}


		public static string ToBitString(this byte[] data)
		{
			if (data == null || data.Length == 0)
				return null;

			// Each byte is padded to eight digits, so 5 becomes "00000101".
			return string.Concat(data.Select(e => Convert.ToString(e, 2).PadLeft(8, '0')));
		}


		public static string ToDurationString(this TimeSpan ts)
		{
			StringBuilder result = new StringBuilder();
			
			// Only the Hours component is read, so whole days are not shown.
			bool hasHours = ts.Hours > 0;
			
			if (hasHours)
			{
				result.Append(ts.ToString(@"%h"));
			}
			
			bool hasMinutes = hasHours || ts.Minutes > 0;
			
			if (hasMinutes)
			{
				if (hasHours)
				{
					result.Append(ts.ToString(@"\:mm"));
				}
				else
				{
					result.Append(ts.ToString(@"%m"));
				}
			}
			
			// Examples: 1h 5m 7s gives "1:05:07", 65 seconds gives "1:05", and 7 seconds gives
			// "7".
			if (hasMinutes)
			{
				result.Append(ts.ToString(@"\:ss"));
			}
			else
			{
				result.Append(ts.ToString(@"%s"));
			}

			return result.ToString();
		}
	}//PrimitiveHelper
}//DallaRia.Common
