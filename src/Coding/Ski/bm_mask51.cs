/*
 * Holds remaining days and a first entry value, both as ints.
 */
namespace SolnoVex.Coding.Ski
{
    public struct bm_mask51
    {
        public int RemainingDays;
        public int FirstEntry;
    }
}
