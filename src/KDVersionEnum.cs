/*
 * Two items: version is zero and date is one.
 */
namespace SolnoVex
{
    public enum KDVersionEnum
    {
        Version = 0,
        Date = 1,
    }
}
