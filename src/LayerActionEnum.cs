/*
 * Create, read, update and delete actions, numbered zero to three.
 */
namespace SolnoVex
{
    public enum LayerActionEnum
    {
        Create = 0,
        Read = 1,
        Update = 2,
        Delete = 3,
    }
}
