/*
 * Holds a single field, the count of remaining points.
 */
namespace SolnoVex.Coding.Ski
{        
    public struct bm_mask52
    {
        public int RemainingPoints;
    }
}
