/*
 * Ticket type: a time pass is zero and a consumable coupon is one.
 */
namespace SolnoVex.Coding.Ski
{
    public enum OccTicketType
    {
        TimePass = 0x00,
        Consumable = 0x01 // coupon
    }
}
