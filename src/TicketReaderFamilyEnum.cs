/*
 * Three reader families numbered zero to two; SD805 is two.
 */
namespace SolnoVex
{
    public enum TicketReaderFamilyEnum
    {
        KeyDetectorGate = 0,
        MobileReaderGate = 1,
        SD805 = 2
    }
}
