/*
 * Packs up to five areas into one 32-bit integer and unpacks them again. Each area is a marker bit
 * followed by a day count. Decode reads back the layout that Encode writes, because both walk the
 * areas in the same order and the same direction.
 */
namespace SolnoVex.Coding.Ski
{
    public static class CodeMask54
    {
        public const int MAX_AREA = 5;

        public static bool Decode(sd_mask54_area[] areas, int RawData)
        {
            DecodeBitArray dba = new DecodeBitArray(BitConverterBigEndian.GetBytes((uint)RawData));

            int pos = dba.Length;
            // Each area takes the Len bits just below those of the area before it; for example,
            // Len 8 then 6 gives start offsets 24 and 18 in a 32-bit array.
            for (var i = 0; i < MAX_AREA; i++)
            {
                var len = areas[i].Len;

                // A zero Len ends the list early; otherwise areas needs at least five entries.
                if (len == 0)
                {
                    break;
                }

                if (pos - len < 0)
                {
                    return false; // Invalid raw data;
                }

                var marker = dba.GetInt32(pos - len, 1);
                areas[i].Marker = marker != 0;
                areas[i].Days = dba.GetInt32(pos - len + 1, len - 1);

                pos -= len;
            }

            return true;
        }

        public static int Encode(sd_mask54_area[] areas)
        {
            CodeBitArray cba = new CodeBitArray(32);
            int pos = cba.Length;
            for (var i = 0; i < MAX_AREA; i++)
            {
                var len = areas[i].Len;

                if (len == 0)
                {
                    break;
                }

                if (pos - len < 0)
                {
                    return 0; // Too much data;
                }

                cba.SetBits(pos - len, 1, areas[i].Marker ? 1 : 0);
                cba.SetBits(pos - len + 1, len - 1, areas[i].Days);

                pos -= len;
            }

            return (int)SolnoVex.BitConverterBigEndian.ToUInt32(cba.ToByteArray(), 0);
        }
    }
}
