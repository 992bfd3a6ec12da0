namespace SolnoVex.Coding.Ski
{
    /// <summary>
    /// The readers' own card cipher is not public: this is a small keyed cipher of the project's
    /// own that stands in for it. Each byte is shifted by a key stream (SplitMix64) drawn from the
    /// chip id, the application and the serial number.
    /// </summary>
    internal static class SDCrypt
    {
        /// <summary>
        /// Encrypt (encrypt true) or decrypt the data in place.
        /// </summary>
        public static void SDCryptDatacarrier(bool encrypt, byte chipId, int applicationNumber, ulong serialNumber, byte[] data)
        {
            ulong state = serialNumber ^ ((ulong)chipId << 56) ^ ((ulong)(uint)applicationNumber << 40);
            for (int i = 0; i < data.Length; i++)
            {
                state += 0x9E3779B97F4A7C15;
                ulong z = state;
                z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9;
                z = (z ^ (z >> 27)) * 0x94D049BB133111EB;
                byte key = (byte)(z ^ (z >> 31));
                data[i] = encrypt ? (byte)(data[i] + key) : (byte)(data[i] - key);
            }
        }
    }
}
