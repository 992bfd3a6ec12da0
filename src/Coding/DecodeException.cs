using System;

namespace SolnoVex.Coding
{
    /// <summary>
    /// Thrown when card data can't be decoded; Error tells why.
    /// </summary>
    public class DecodeException : Exception
    {
        public DecodeException(DecodeError error, string message) : base(message)
        {
            Error = error;
        }

        public DecodeError Error { get; }
    }
}
