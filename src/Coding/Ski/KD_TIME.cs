using System;

namespace SolnoVex.Coding.Ski
{
    /// <summary>
    /// A date as the cards hold it: months since 1996 (January 1996 is 1, so 0 is no month) and the
    /// day of the month. KD_TIME(0, 0) is no date.
    /// </summary>
    public struct KD_TIME
    {
        public KD_TIME(int monthSince1996, int day)
        {
            MonthSince1996 = monthSince1996;
            Day = day;
        }

        public KD_TIME(DateTime date) : this(date, false)
        {
        }

        /// <summary>
        /// A deposit date keeps its month and leaves Day 0: the ticket waits in deposit until the
        /// end of that month.
        /// </summary>
        public KD_TIME(DateTime date, bool isDeposit) : this((date.Year - 1996) * 12 + date.Month, isDeposit ? 0 : date.Day)
        {
        }

        public int MonthSince1996 { get; }
        public int Day { get; }
    }
}
