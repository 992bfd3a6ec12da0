namespace SolnoVex
{
    /// <summary>
    /// Identifies a data carrier: its kind of chip and its serial number.
    /// </summary>
    public class RFDataCarrierDescriptor
    {
        public byte ChipId { get; set; }
        public ulong SerialNumber { get; set; }
    }
}
