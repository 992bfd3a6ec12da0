/*
 * Builds big-endian byte arrays from uint and ulong values and reads them back, using shifts
 * alone. The public members only fix the width, 4 or 8 bytes, and hand off to the two private
 * loops, which undo each other for the same count.
 */
namespace SolnoVex
{
    /// <summary>
    /// Converts integers to and from bytes in big-endian order, whatever the machine's order.
    /// </summary>
    internal static class BitConverterBigEndian
    {
        public static byte[] GetBytes(uint value) => GetBytes(value, 4);

        public static byte[] GetBytes(ulong value) => GetBytes(value, 8);

        public static uint ToUInt32(byte[] value, int startIndex) => (uint)ToUInt64(value, startIndex, 4);

        public static ulong ToUInt64(byte[] value, int startIndex) => ToUInt64(value, startIndex, 8);

        private static byte[] GetBytes(ulong value, int count)
        {
            byte[] bytes = new byte[count];
            // Fills from the last byte backwards, taking the low 8 bits each time: 0x0102 with
            // count 4 gives 00 00 01 02.
            for (int i = count - 1; i >= 0; i--)
            {
                bytes[i] = (byte)value;
                value >>= 8;
            }
            return bytes;
        }

        private static ulong ToUInt64(byte[] value, int startIndex, int count)
        {
            ulong result = 0;
            for (int i = 0; i < count; i++)
            {
                // Each new byte is shifted in below the earlier ones, so 00 00 01 02 reads back as
                // 0x0102; fewer than count bytes after startIndex throws IndexOutOfRangeException.
                result = (result << 8) | value[startIndex + i];
            }
            return result;
        }
    }
}
