/*
 * Abstracts a byte port: Read fills a caller's buffer and reports the byte count, and Write sends
 * bytes; both take a timeout.
 */
using System;

namespace SolnoVex
{
    internal interface ICommunication
    {
        bool UseBlockRead { get; }
        string PortName { get; }

        void Read(ref Byte[] data, int maxBytesToRead, out int bytesRead, int timeout);
        void Purge();
        void Write(Byte[] data, int bytesToWrite, int timeout);
    }
}
