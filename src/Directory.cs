namespace SolnoVex
{
    /// <summary>
    /// A data carrier's directory as a reader reports it.
    /// </summary>
    public class Directory
    {
        public ReadingUnit ActualReadingUnit { get; set; }
        public RFDataCarrierDescriptor Descriptor { get; set; }
    }
}
