namespace SolnoVex.Coding.Rental
{
    /// <summary>
    /// Rental record: NB_DIVISIONS divisions of 37 bits, each a 2-bit state, a 1-bit stick and a
    /// 34-bit code (the article code, or for DIV_TICKET the ticket code's digits).
    /// </summary>
    public struct bm_rental
    {
        public const int NB_DIVISIONS = 6;
        internal const int NBITS_RENTAL = 222;

        /// <summary>
        /// Holds NB_DIVISIONS divisions.
        /// </summary>
        public bm_rental_div[] Divisions;

        internal CodeBitArray ToBitArray()
        {
            CodeBitArray ba = new CodeBitArray(NBITS_RENTAL);
            for (int i = 0; i < NB_DIVISIONS; i++)
            {
                bm_rental_div div = Divisions[i];
                ba.SetNextBits(2, (int)div.nDivisionState);
                ba.SetNextBits(1, div.bStick);
                ba.SetNextBits(34, div.nDivisionState == DIVISION_STATE.DIV_TICKET ? long.Parse(div.TicketCode) : div.nArticleCode);
            }
            return ba;
        }

        internal static bm_rental FromDecodeBitArray(DecodeBitArray bitdata)
        {
            bm_rental bm = new bm_rental();
            bm.Divisions = new bm_rental_div[NB_DIVISIONS];
            for (int i = 0; i < NB_DIVISIONS; i++)
            {
                bm.Divisions[i].nDivisionState = (DIVISION_STATE)bitdata.GetNextInt32(2);
                bm.Divisions[i].bStick = (short)bitdata.GetNextInt32(1);
                // 34 bits do not fit one read: the top 2 bits first, then the low 32.
                long code = ((long)bitdata.GetNextUInt32(2) << 32) | bitdata.GetNextUInt32(32);
                if (bm.Divisions[i].nDivisionState == DIVISION_STATE.DIV_TICKET)
                {
                    bm.Divisions[i].TicketCode = code.ToString();
                }
                else
                {
                    bm.Divisions[i].nArticleCode = (int)code;
                }
            }
            return bm;
        }
    }
}
