/*
 * Builds a data carrier for an ISO 14443 chip, fills a CodeSki with mask 51 values and an expiry,
 * and codes a layer onto that carrier. It then decodes the layer and prints the status, the
 * expiry, the remaining days and the carrier as XML. The coder's fields must be set before
 * MakeNewLayer, because decoding only reads what that call wrote.
 */
using System;
using SolnoVex;
using SolnoVex.Coding.Ski;

namespace Example
{
    /// <summary>
    /// Codes a ski layer on an ISO chip, decodes it and prints the carrier as XML.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var descriptor = new RFDataCarrierDescriptor { ChipId = KDHelper.ChipIdIso14443, SerialNumber = 0x04A1B2C3D4E5F6 };
            var carrier = new RFDataCarrier(descriptor, ReadingUnit.Internal13MHz);

            var code = new CodeSki();
            // Mask 51 is the mask whose struct is bm51, so DecodeSki reads RemainingDays back into
            // decoded.bm51 and not into another mask struct.
            code.bm.MaskNumber = 51;
            code.bm.NoProg = 4711;
            code.bm.CashComputer = 12;
            code.bm51.RemainingDays = 5;
            code.SetExpirationDate(new DateTime(2027, 4, 30), false);
            RFLayer layer = code.MakeNewLayer(carrier, (int)SD_APPLICATION_ID.SkiOpen, 5, true, true);

            // The cast throws InvalidCastException if Decode gives anything other than a
            // DecodeSki; no key finder is passed.
            var decoded = (DecodeSki)DecodeBase.Decode(layer, null);
            Console.WriteLine($"Status: {decoded.Status}");
            Console.WriteLine($"ExpirationDate: {decoded.ExpirationDate:yyyy-MM-dd}");
            Console.WriteLine($"RemainingDays: {decoded.bm51.RemainingDays}");
            Console.WriteLine(carrier.SaveAsXML());
        }
    }
}
