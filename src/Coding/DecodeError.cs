/*
 * A two-value decode result: zero means no error and one means invalid data.
 */
namespace SolnoVex.Coding
{
    public enum DecodeError
    {
        NoError = 0,
        InvalidData = 1
    }
}
