namespace SolnoVex.Coding
{
    /// <summary>
    /// Helpers shared by the coders.
    /// </summary>
    internal static class CodeHelper
    {
        /// <summary>
        /// Return the number of bytes that hold nbBits bits.
        /// </summary>
        public static int CountBytes(int nbBits) => (nbBits + 7) / 8;
    }
}
