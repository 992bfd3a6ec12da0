namespace SolnoVex
{
    /// <summary>
    /// OPT_ENABLE_ALL is 3, so it also includes the stacker bit 1.
    /// </summary>
    public enum CO_OPTIMIZEPRINTMODE
    {
        OPT_DISABLE = 00,           // no pre- and postfeeding
        OPT_ENABLE_STACKER = 01,    // pre- and postfeeding only for interior tickets
        OPT_ENABLE_ALL = 03,        // pre- and postfeeding
    }
}
