/*
 * Barcode types: standard is 0x01 and hour is 0x02.
 */
namespace SolnoVex.Coding.SkiBarcode
{
    public enum SD_BARCODE_TYPE
    {
        SD_BARCODE_STD = 0x01,
        SD_BARCODE_HOUR = 0x02,
    }
}
