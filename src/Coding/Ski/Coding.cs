/*
 * Selects the ticket coding: standard is zero and Occ is one.
 */
namespace SolnoVex.Coding.Ski
{
    public enum Coding
    {
        Standard = 0x00,
        Occ = 0x01
    }
}
