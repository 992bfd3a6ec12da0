namespace SolnoVex.Coding.Ski
{
    /// <summary>
    /// Checks for OCC layers.
    /// </summary>
    internal static class OccHelper
    {
        /// <summary>
        /// A CRC-32 (polynomial 0xEDB88320) over the serial number's 8 bytes, big-endian, then
        /// data[offset .. offset + count), cut to its low nbBits bits.
        /// </summary>
        public static int CalculateOccCrc(ulong serialNumber, byte[] data, int offset, int count, int nbBits)
        {
            uint crc = 0xFFFFFFFF;
            byte[] serial = BitConverterBigEndian.GetBytes(serialNumber);
            for (int i = 0; i < serial.Length + count; i++)
            {
                crc ^= i < serial.Length ? serial[i] : data[offset + i - serial.Length];
                for (int j = 0; j < 8; j++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            crc = ~crc;
            return (int)(nbBits >= 32 ? crc : crc & ((1u << nbBits) - 1));
        }
    }
}
