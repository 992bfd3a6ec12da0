/*
 * Groups a first entry, today's hour account, the last debit hour, three accounts, and a time
 * given as hour and minute.
 */
namespace SolnoVex.Coding.Ski
{
    public struct bm_mask25
    {
        public int FirstEntry;
        public byte HourAccountToday;
        public byte LastDebitHour;
        public int Account1;
        public int Account2;
        public int Account3;
        public byte DTHour;
        public byte DTMinute;
    }
}
