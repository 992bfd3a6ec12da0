/*
 * Ticket states: valid is zero, canceled is one and refunded is two.
 */
namespace SolnoVex.Coding.Ski
{
    public enum OccTicketState
    {
        Valid = 0x00,
        Canceled = 0x01,
        Refunded = 0x02
    }
}
