/*
 * A flat value type of ski ticket fields: a mask number, program and time settings, a checksum,
 * and a BT month, day, hour and minute. Every field is a byte except NoProg, which is an int.
 */
namespace SolnoVex.Coding.Ski
{
    public struct bm_skidata
    {
        public byte MaskNumber;
        public byte CashComputer;
        public byte Transaction;
        public int NoProg;
        public byte PsLsBits;
        public byte Graduation;
        public byte TimeType;
        public byte TimeValue;
        public byte LeftNumber;
        public byte RightNumber;
        public byte Vip;
        public byte Checksum;
        public byte Position;
        public byte BTMonth;
        public byte BTDay;
        public byte BTHour;
        public byte BTMinute;
        public byte CompanyOffset;
        public byte UseCounter;
    }
}
