/*
 * Writes a 32-bit unsigned value to a stream one byte at a time, lowest byte first, so the bytes
 * on disk are the same whatever the machine's own byte order.
 */
namespace OgreInterop
{
	/// <summary>
	/// Writes values to a stream in little-endian byte order.
	/// </summary>
	internal static class LittleEndianWriter
    {
		/// <summary>
		/// Writes a 32-bit unsigned value in little-endian byte order.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="value">The value.</param>
		public static void WriteUInt32LE(System.IO.Stream stream, uint value)
        {
            // For example, 0x20534444 goes out as 0x44, 0x44, 0x53, 0x20.
            stream.WriteByte((byte)(value & 0xFF));
            stream.WriteByte((byte)((value >> 8) & 0xFF));
            stream.WriteByte((byte)((value >> 16) & 0xFF));
            stream.WriteByte((byte)((value >> 24) & 0xFF));
        }
    }
}
