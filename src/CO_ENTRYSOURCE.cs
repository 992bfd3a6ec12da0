/*
 * Names two entry sources: back is minus one and front is zero.
 */
namespace SolnoVex
{
    public enum CO_ENTRYSOURCE
    {
        ES_BACK = -1,
        ES_FRONT = 00,
    }
}
