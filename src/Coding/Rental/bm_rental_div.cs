/*
 * Holds one rental division record whose state marks it as empty, holding a ticket, or holding an
 * article.
 */
namespace SolnoVex.Coding.Rental
{
    public enum DIVISION_STATE
    {
        DIV_EMPTY = 0,
        DIV_TICKET = 1,
        DIV_ARTICLE = 2
    }
    
    public struct bm_rental_div
    {
        public DIVISION_STATE nDivisionState;
        public int nArticleCode;
        public short bStick;
        public string TicketCode;
    }
}
