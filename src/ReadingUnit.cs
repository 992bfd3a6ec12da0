/*
 * Reading unit flags stored in a ushort; there are internal and external 125 kHz and 13 MHz units.
 */
using System;

namespace SolnoVex
{
    [Flags]
    public enum ReadingUnit : ushort
    {
        None = 0x0000,

        Internal125KHz = 0x0004,
        External125KHz = 0x0008,

        Internal13MHz = 0x0010,
        External13Mhz = 0x0020,
        
        /// <summary>
        /// Combined masks: InternalAll is 0x14, ExternalAll is 0x28 and All is 0x3C.
        /// </summary>
        InternalAll = Internal125KHz | Internal13MHz,
        ExternalAll = External125KHz | External13Mhz,
        All = InternalAll | ExternalAll
    }
}
