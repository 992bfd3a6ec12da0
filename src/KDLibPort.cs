/*
 * Names serial and parallel ports; each has a Description attribute that holds its display text.
 */
using System.ComponentModel;

namespace SolnoVex
{
    public enum KDLibPort
    {
        /// <summary>
        /// None is -1, so COM1 through COM8 take the implicit values 0 to 7.
        /// </summary>
        [Description("none")]
        None = -1,

        [Description("COM1")]
        COM1,

        [Description("COM2")]
        COM2,

        [Description("COM3")]
        COM3,

        [Description("COM4")]
        COM4,

        [Description("COM5")]
        COM5,

        [Description("COM6")]
        COM6,

        [Description("COM7")]
        COM7,

        [Description("COM8")]
        COM8,

        /// <summary>
        /// The LPT ports restart at 301, so LPT2 is 302 and so on up to LPT8 at 308.
        /// </summary>
        [Description("LPT1")]
        LPT1 = 301,

        [Description("LPT2")]
        LPT2,

        [Description("LPT3")]
        LPT3,

        [Description("LPT4")]
        LPT4,

        [Description("LPT5")]
        LPT5,

        [Description("LPT6")]
        LPT6,

        [Description("LPT7")]
        LPT7,

        [Description("LPT8")]
        LPT8,
    }
}
