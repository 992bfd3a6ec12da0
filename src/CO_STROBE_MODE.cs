/*
 * Four strobe modes, print and erase, each in a normal and a fast variant.
 */
namespace SolnoVex
{
    public enum CO_STROBE_MODE
    {
        CO_STROBE_PRINT = 00,
        CO_STROBE_ERASE = 01,
        CO_STROBE_FAST_PRINT = 02,
        CO_STROBE_FAST_ERASE = 03,
    }
}
