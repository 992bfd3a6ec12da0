/*
 * Holds checksum helpers and bit counts for coded data-carrier areas. The ISO fix checksum XORs
 * bytes, the ISO var checksum sums set-bit positions by weight, and the non-ISO mask 50 checksum
 * weights the bits of a month and day. GetNumBitIsoVar maps a mask code to a bit count, and
 * bm_mask53 holds seven section values.
 */
namespace SolnoVex.Coding.Ski
{
    public struct bm_mask53
    {
        /// <summary>
        /// Sections stays null in a default struct until Initialize gives it seven zeros.
        /// </summary>
        const int SD_MASK53_MAX_SECTION = 7;
        public int[] Sections;

        public void Initialize()
        {
            Sections = new int[SD_MASK53_MAX_SECTION];
        }
    }

    static class SkiHelper
    {
        public const int NB_BITS_ISO_FIX_V1 = 108;
        public const int NB_BITS_ISO_FIX_V3 = 138;
        public const int NB_BITS_NON_ISO = 157;
        public static byte CalcChecksumNonISOMask50(byte BTMonth, byte BTDay)
        {
            // Day fills bits 0-4 and month bits 5-8. Each set bit i adds i+1, and the low 3 bits
            // of the complement are returned. For month 3 and day 5 the value is 101; bits 0, 2, 5
            // and 6 give 1+3+6+7 = 17, and the result is 6.
            var value = ((BTDay & 0x1F)) + ((BTMonth & 0x0F) << 5);
            byte bWeight = 0;
            for (int i = 0; i < 9; i++)
            {
                if (((value) & (1 << i)) != 0)
                {
                    bWeight += (byte)(i + 1);
                }
            }
            return (byte)((~bWeight) & 0x07);
        }
        public static byte CalcChecksumIsoFix(byte[] buffer, int nbBits)
        {
            int tmpClc;
            // The last 8 bits are left out of the XOR, which starts from 0xA5.
            nbBits = nbBits - 8;
            int cnt_bytes = nbBits / 8;
            byte chk = 0xA5;

            /* complete bytes */
            for (int i = 0; i < cnt_bytes; i++)
            {
                chk = (byte)(chk ^ buffer[i]);
            }

            /* incomplete bytes */
            tmpClc = nbBits % 8;
            if (tmpClc > 0)
            {
                // Only the top tmpClc bits of the partial byte count. With NB_BITS_ISO_FIX_V1 =
                // 108, 100 bits remain, so 12 whole bytes are XORed and buffer[12] is masked with
                // 0xF0.
                byte mask_bit = (byte)~((1 << (8 - tmpClc)) - 1);
                byte last_byte = (byte)((buffer[cnt_bytes]) & mask_bit);
                chk ^= last_byte;
            }
            return chk;
        }
        public static byte CalcChecksumIsoVar(byte[] BufChecksumVar, int nCountBitComputeCheck)
        {
            int sum = 0;
            byte appliNbits = 0;
            int nLenChecksum = CodeHelper.CountBytes(nCountBitComputeCheck);
            // The top bit of byte 0 weighs nCountBitComputeCheck, and each later bit weighs one
            // less, down to weight 1 on the last counted bit.
            int nCurentWeight = nCountBitComputeCheck;
            for (int i = 0; i < nLenChecksum - 1; i++)
            {
                appliNbits = BufChecksumVar[i];
                for (int j = 0; j < 8; j++)
                {
                    /* if bit is 1 add weigth */
                    if ((appliNbits & 0x80) != 0)
                    {
                        sum += nCurentWeight;
                    }
                    /* prepare next bit */
                    appliNbits <<= 1;
                    nCurentWeight--;
                }
            }
            // The last byte is read from its top bit only until the weights run out, so its unused
            // low bits are ignored. The result is the low byte of the complemented sum.
            appliNbits = BufChecksumVar[nLenChecksum - 1];
            /* check last byte */
            for (; nCurentWeight > 0; nCurentWeight--)
            {
                /* if bit is 1 add weigth */
                if ((appliNbits & 0x80) != 0)
                {
                    sum += nCurentWeight;
                }
                /* prepare next bit */
                appliNbits <<= 1;
            }

            return (byte)(~sum);
        }
        public static int GetNumBitIsoVar(int mask)
        {
            int num_bits = 0;
            /*
             * depending on the mask code, the number of bits of
             * the static part of the variable area varies
             */
            switch (mask)
            {
                case 14:
                    num_bits = 64;
                    break;
                case 25:
                    num_bits = 124;
                    break;
                case 50:
                case 51:
                case 54:
                    num_bits = 92;
                    break;
                case 52:
                    num_bits = 93;
                    break;
                case 53:
                    num_bits = 64;
                    break;
            }
            return num_bits;
        }
    }
}
