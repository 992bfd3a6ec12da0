/*
 * Whether validity starts at issue (one) or at first usage (two).
 */
namespace SolnoVex.Coding.Ski
{
    public enum OccStartMode
    {
        ValidFromIssue = 0x01,
        ValidFromFirstUsage = 0x02
    }
}
