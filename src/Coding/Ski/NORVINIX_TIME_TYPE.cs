/*
 * Time type codes from 0x02 to 0x06; month takes 0x06, after year.
 */
namespace SolnoVex.Coding.Ski
{
    public enum NORVINIX_TIME_TYPE
    {
        NORVINIX_TT_HOUR = 0x02,
        NORVINIX_TT_DAY = 0x03,
        NORVINIX_TT_SEASON = 0x04,
        NORVINIX_TT_YEAR = 0x05,
        NORVINIX_TT_MONTH = 0x06,
    }
}
