namespace SolnoVex
{
    /// <summary>
    /// Stored as a byte, so every code must stay within 0 to 255.
    /// </summary>
    public enum BLLError : byte
    {
        // response codes that would be sent by the reader - HOST (RD8001 manual p. 55)
        NoError = 0,
        OnCardCompatibilityNotSupported = 127,
        WriteErrorNotInRange = 129,
        DataCarrierFull = 133,
        InvalidWriteData = 134,
        NoDataCarrier = 141,
        InsufficientAuthorization = 145,
        WriteErrorDefectiveDataCarrier = 157,
        LevelAlreadyExist = 168,
        InvalidTicketFormat = 177,
        ErrWriteTransactionCounter = 196,


        /// <summary>
        /// Unlike the codes above, this one is sent to the reader rather than received from it.
        /// </summary>
        AuthorizationIdCard = 0xF3,  // response codes that would be send
        // to the reader - MAG/SCH
    }
}
