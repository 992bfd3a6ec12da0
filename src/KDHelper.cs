namespace SolnoVex
{
    /// <summary>
    /// Tells applications and chips apart. The chip ids are the project's own numbering of the
    /// chips that the coders know.
    /// </summary>
    public static class KDHelper
    {
        /// <summary>
        /// A 125 kHz chip, coded as one 157-bit block.
        /// </summary>
        public const byte ChipId125KHz = 0x01;

        /// <summary>
        /// An ISO 15693 chip at 13.56 MHz, coded with a fixed and a variable block.
        /// </summary>
        public const byte ChipIdIso15693 = 0x02;

        /// <summary>
        /// An ISO 14443 chip at 13.56 MHz, coded with a fixed and a variable block.
        /// </summary>
        public const byte ChipIdIso14443 = 0x03;

        /// <summary>
        /// True for the ski applications: proprietary, open and VAR.
        /// </summary>
        public static bool IsApplicationSki(int applicationNumber)
        {
            return applicationNumber == (int)SD_APPLICATION_ID.SkiProprietary ||
                   applicationNumber == (int)SD_APPLICATION_ID.SkiOpen ||
                   applicationNumber == (int)SD_APPLICATION_ID.SkiVAR;
        }

        /// <summary>
        /// True for an ISO 13.56 MHz chip, false for a 125 kHz one.
        /// </summary>
        public static bool IsChipIso(byte chipId)
        {
            return chipId == ChipIdIso15693 || chipId == ChipIdIso14443;
        }
    }
}
