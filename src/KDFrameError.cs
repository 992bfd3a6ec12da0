/*
 * Reasons a frame failed: no answer, an incomplete frame, a missing ACK, or a bad telegram id or
 * checksum.
 */
namespace SolnoVex
{
    public enum KDFrameError
    {
        NoAnswer = 0,
        IncompleteFrame = 1,
        MissingACK = 2,
        BadTelegramId = 3,
        BadChecksum = 4,
    }
}
