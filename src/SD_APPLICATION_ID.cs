/*
 * Application identifiers in hexadecimal, from SkiProprietary at 0x0001 to EmergencyLayer at
 * 0x0034; the values are not contiguous.
 */
namespace SolnoVex
{
    public enum SD_APPLICATION_ID
    {
        SkiProprietary = 0x0001,
        SkiOpen = 0x0013,
        SkiVAR = 0x0015,
        Rental = 0x0017,
        Privilege = 0x001A,
        Loyalty = 0x001B,
        Handshake = 0x001E,
        OnCardCompatibility = 0x0020,  // Ski Open Compatibility
        EmergencyLayer = 0x0034,
    }
}
