/*
 * Decode outcome: zero for success, and negative codes from -51 through -54 for failures.
 */
namespace SolnoVex.Coding.Ski
{
    public enum DecodeStatus
    {
        Success = 0,
        UnknownMask = -51,
        InsufficientFixData = -52,
        InsufficientVarData = -53,
        MissingPublicKey = -54,
    }
}
