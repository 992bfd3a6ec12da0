/*
 * Packs a ticket handshake record into a fixed bit layout and back, in two forms: a 76-bit array
 * for chip data and a 22-digit numeric barcode string. Both forms write the same fields in the
 * same order and widths. The three category bytes pass through a 6-bit character code. Each reader
 * must consume fields exactly as its writer emits them.
 */
using System;

namespace SolnoVex.Coding.Handshake
{
    public struct bm_HS2
    {
        public int TicketID;
        public short CompanyID;
        public byte IssuerID;
        public byte CashDeskID;
        public byte ProductCategory;
        public byte PersonCategory;
        public byte ValidityType;
        public byte ValidityTypeNumber;

        /// <summary>
        /// This is the sum of the widths written by ToBitArray: 6+5+13+7+20+6+6+6+7 = 76.
        /// </summary>
        internal const int NBITS_HANDSHAKE = 76;

        /// <summary>
        /// Maps '0'-'9' to 0-9 and 'A'-'Z' to 10-35 so that one character fits in 6 bits. Any other
        /// character, lowercase included, becomes 63, which UnpackAscii turns into a space. For
        /// example, 'C' (67) gives 12, and 12 unpacks back to 67.
        /// </summary>
        static private byte PackAscii(byte car)
        {
            if (car >= 48 && car <= 57) return (byte)(car - 48);
            else if (car >= 65 && car <= 90) return (byte)(car - 65 + 10);
            else return 63;
        }

        static private byte UnpackAscii(byte val)
        {
            if (val < 10) return (byte)(val + 48);
            else if (val < 36) return (byte)(val - 10 + 65);
            else return 32;
        }

        internal CodeBitArray ToBitArray()
        {
            CodeBitArray ba = new CodeBitArray(NBITS_HANDSHAKE);
            // Writes a leading 6-bit value of 1, which FromDecodeBitArray reads and discards.
            ba.SetNextBits(6, 1);
            ba.SetNextBits(5, IssuerID);
            ba.SetNextBits(13, CompanyID);
            ba.SetNextBits(7, CashDeskID);
            ba.SetNextBits(20, TicketID);
            ba.SetNextBits(6, PackAscii(ProductCategory));
            ba.SetNextBits(6, PackAscii(PersonCategory));
            ba.SetNextBits(6, PackAscii(ValidityType));
            ba.SetNextBits(7, ValidityTypeNumber);
            return ba;
        }

        internal static bm_HS2 FromDecodeBitArray(DecodeBitArray bitdata)
        {
            bm_HS2 im = new bm_HS2();
            // Skips the 6-bit leading value without checking it.
            bitdata.GetNextInt32(6);
            im.IssuerID = (byte)bitdata.GetNextInt32(5);
            im.CompanyID = (short)bitdata.GetNextInt32(13);
            im.CashDeskID = (byte)bitdata.GetNextInt32(7);
            im.TicketID = bitdata.GetNextInt32(20);
            im.ProductCategory = UnpackAscii((byte)bitdata.GetNextInt32(6));
            im.PersonCategory = UnpackAscii((byte)bitdata.GetNextInt32(6));
            im.ValidityType = UnpackAscii((byte)bitdata.GetNextInt32(6));
            im.ValidityTypeNumber = (byte)bitdata.GetNextInt32(7);
            return im;
        }

        public string ToBarcodeString()
        {
            // The fields take 1+5+13+7+20+6+6+6 = 64 bits. ValidityTypeNumber is left out here and
            // carried as decimal digits instead.
            CodeBitArray ba = new CodeBitArray(64);
            // A zero top bit keeps the big-endian value below 2^63, which has at most 19 decimal
            // digits, so PadLeft(19) always yields a fixed width.
            ba.SetNextBits(1, 0);
            ba.SetNextBits(5, IssuerID);
            ba.SetNextBits(13, CompanyID);
            ba.SetNextBits(7, CashDeskID);
            ba.SetNextBits(20, TicketID);
            ba.SetNextBits(6, PackAscii(ProductCategory));
            ba.SetNextBits(6, PackAscii(PersonCategory));
            ba.SetNextBits(6, PackAscii(ValidityType));

            ulong ui = BitConverterBigEndian.ToUInt64(ba.ToByteArray(), 0);
            return ui.ToString().PadLeft(19, '0') + this.ValidityTypeNumber.ToString().PadLeft(3, '0');
        }

        public static bm_HS2 FromBarcodeString(string data)
        {
            // The barcode is 19 digits for the packed 64-bit value plus 3 for ValidityTypeNumber.
            if (data == null || data.Length != 22)
            {
                throw new DecodeException(DecodeError.InvalidData, $"Invalid barcode <{data}>. Length must be 22 chars");
            }

            bm_HS2 im = new bm_HS2();

            DecodeBitArray bitdata = new DecodeBitArray(BitConverterBigEndian.GetBytes(UInt64.Parse(data.Substring(0, 19))));
            // Skips the zero top bit written by ToBarcodeString.
            bitdata.SetStartBitIndex(1);
            im.IssuerID = (byte)bitdata.GetNextInt32(5);
            im.CompanyID = (short)bitdata.GetNextInt32(13);
            im.CashDeskID = (byte)bitdata.GetNextInt32(7);
            im.TicketID = bitdata.GetNextInt32(20);
            im.ProductCategory = UnpackAscii((byte)bitdata.GetNextInt32(6));
            im.PersonCategory = UnpackAscii((byte)bitdata.GetNextInt32(6));
            im.ValidityType = UnpackAscii((byte)bitdata.GetNextInt32(6));
            im.ValidityTypeNumber = byte.Parse(data.Substring(19));
            return im;
        }
    }
}
