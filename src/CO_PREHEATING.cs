namespace SolnoVex
{
    public enum CO_PREHEATING
    {
        PREHEATING_OFF = 00,            // switch preheating off, restore normal temperature
        PREHEATING_ON = 01,             // switch preheating on
        /// <summary>
        /// Not a mode but a limit in milliseconds; do not send it as a switch value.
        /// </summary>
        PREHEATING_TIME_OUT_MAX = 10000 // maximum preheating timeout in ms, after that preheating is switched off
    }
}
