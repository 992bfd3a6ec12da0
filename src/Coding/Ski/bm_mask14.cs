/*
 * Carries a single field, the hours account, as an int.
 */
namespace SolnoVex.Coding.Ski
{
    public struct bm_mask14
    {
        public int HoursAccount;
    }
}
