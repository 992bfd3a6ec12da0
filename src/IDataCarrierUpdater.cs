/*
 * Reads a data carrier through chosen reading units and flags, and writes updates back; it is
 * disposable.
 */
using System;

namespace SolnoVex
{
    public interface IDataCarrierUpdater : IDisposable
    {
        void UpdateDataCarrier(RFDataCarrier rfdatacarrier);
        RFDataCarrier ReadDataCarrier(ReadingUnit readingUnits, ReadFlags flags);
    }
}
