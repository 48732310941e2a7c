/*
 * Converts between integers and big-endian byte order, with the most significant byte first, as
 * used in network frames.
 */
namespace DallaRia.Common
{
	/// <summary>
	/// .Net framework bit converter uses platform endiness I.e. wrong for our
	/// network data frames.
	/// </summary>
	public static class NetworkBitConveter
	{
		public static uint ToUInt32(byte[] value, uint startIndex)
		{
			// Bytes 0x12 0x34 0x56 0x78 starting at startIndex give 0x12345678. Four bytes must
			// exist from startIndex.
			return ((uint) value[startIndex + 0] << 24) | ((uint) value[startIndex + 1] << 16) |
			       ((uint) value[startIndex + 2] << 8) | (uint) value[startIndex + 3];
		}
		
		
		public static byte[] GetBytes(int value)
		{
			byte[] buffer = new byte[4];

            // The right shifts keep the sign bits, but the byte casts drop them, so -1 gives four
            // 0xFF bytes.
            buffer[0] = (byte)(value >> 24);
            buffer[1] = (byte)(value >> 16);
            buffer[2] = (byte)(value >> 8);
            buffer[3] = (byte)value;

            return buffer;
		}
		
		
		public static byte[] GetBytes(ushort value)
		{
			byte[] buffer = new byte[2];

            buffer[0] = (byte)(value >> 8);
            buffer[1] = (byte)(value >> 0);

            return buffer;
		}
	}
}
