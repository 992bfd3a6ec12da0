/*
 * Lists four rotation values; bottom-to-top takes zero although it is declared last.
 */
namespace SolnoVex
{
    public enum CO_ROTATE
    {
        RT_LEFT_RIGHT = 01,
        RT_TOP_BOTTOM = 02,
        RT_RIGHT_LEFT = 03,
        RT_BOTTOM_TOP = 00,
    }
}
