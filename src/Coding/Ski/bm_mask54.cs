/*
 * Wraps the raw 32-bit int that CodeMask54 decodes into areas.
 */
namespace SolnoVex.Coding.Ski
{
    public struct bm_mask54
    {
        public int RawData;
    }
}
