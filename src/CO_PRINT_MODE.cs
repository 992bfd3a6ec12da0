namespace SolnoVex
{
    /// <summary>
    /// Values look like bit flags: 1 and 4 can be combined.
    /// </summary>
    public enum CO_PRINT_MODE
    {
        CO_PRINT_DEFAULT = 00,  // print only
        CO_AUTO_RETRACT = 01,   // retract ticket automatically on the ticket station
        CO_AUTO_ERASE = 04,     // erase-automatic switch
    }
}
