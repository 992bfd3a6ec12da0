/*
 * Holds only a time of day as hour and minute bytes.
 */
namespace SolnoVex.Coding.Ski
{
    public struct bm_mask50
    {
        public byte DTHour;
        public byte DTMinute;
    }
}
