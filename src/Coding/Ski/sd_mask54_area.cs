/*
 * One CodeMask54 area; Len includes the marker bit, which leaves Len minus one bits for Days.
 */
namespace SolnoVex.Coding.Ski
{
    public struct sd_mask54_area
    {
        public int Len;
        public bool Marker;
        public int Days;
    }
}
