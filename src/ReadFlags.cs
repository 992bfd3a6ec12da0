using System;

namespace SolnoVex
{
    /// <summary>
    /// Flags may be combined; SerialNumberOnly limits the read to the card number.
    /// </summary>
    [Flags]
    public enum ReadFlags
    {
        None = 0x0000,
        SerialNumberOnly = 0x0001,
        OnCardCompatibility = 0x0002,  // Ski Open
        HandshakeMifareCompatibility = 0x0004,  // Mifare Handshake
        Iso14443AUidReversed = 0x0008,  // Reading UID (SIN) in Reverse (Motorola) for ISO-14443 A cards e.g. MIFARE cards (via CommonSDK, not by the reader)
    }
}
