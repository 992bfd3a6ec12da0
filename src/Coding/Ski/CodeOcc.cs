/*
 * Builds an on-card compatibility layer on a data carrier from an OCCData record. A 32-bit fix
 * header and a 47-byte ticket record are packed into bit buffers. The record gets a 16-bit
 * checksum that also takes the carrier serial number, and it is then run through RSA with the
 * private key from a PEM string; header and RSA output together form the layer's fix data. A
 * 20-byte variable part holding usage state is packed, given its own checksums and passed to
 * SDCrypt before it becomes the layer's var data. The private helpers turn dates, times and
 * currency codes into the small integers the bit fields hold.
 */
using GBasicCS;
using Org.BouncyCastle.Crypto;
using System;
using System.IO;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Crypto.Engines;

namespace SolnoVex.Coding.Ski
{
    public static class CodeOcc   
    {
        public static RFLayer Code(RFDataCarrier dc, OCCData data, string pkey)
        {
            var layer = dc.CreateNewlayer();
            layer.ApplicationNumber = (int)SD_APPLICATION_ID.OnCardCompatibility;
            layer.CompanyNumber = data.IssuerRegion;
            var expDate = new KD_TIME(data.ExpiryDate);
            // Fix block
            var fixBuffer = new CodeBitArray(32);
            // Bits 0-3 carry the constant 3 and bit 4 is not set here, so the fields fill exactly
            // 4+1+11+8+5+1+2 = 32 bits.
            fixBuffer.SetBits(0, 4, 3);
            fixBuffer.SetBits(5, 11, data.Workstation);
            fixBuffer.SetBits(16, 8, expDate.MonthSince1996);
            fixBuffer.SetBits(24, 5, expDate.Day);
            fixBuffer.SetBits(29, 1, 0);
            fixBuffer.SetBits(30, 2, 0);
            // Occ data
            var occBuffer = new CodeBitArray(47 * 8);
            // The fields below take 341 of the 376 bits. The first 16 bits stay zero until the
            // checksum over the finished record is written back at bit 0.
            occBuffer.SetNextBits(16, 0); // checksum to be calculated
            occBuffer.SetNextBits(13, data.IssuerRegion);
            occBuffer.SetNextBits(9, data.UsageDomain);
            occBuffer.SetNextBits(7, data.SubDomain);
            occBuffer.SetNextBits(11, data.Workstation);
            // Dates are whole days since 1 January 2008 and times are minutes since midnight, so
            // 14 bits reach 16383 days and 11 bits hold the largest time of day, 1439.
            occBuffer.SetNextBits(14, ConvertDateToOcc(data.StartDate));
            occBuffer.SetNextBits(14, ConvertDateToOcc(data.ExpiryDate));
            occBuffer.SetNextBits(11, ConvertTimeToOcc(data.StartTime));
            occBuffer.SetNextBits(4, (int)data.StartMode);
            occBuffer.SetNextBits(14, data.Duration);
            occBuffer.SetNextBits(4, (int)data.TicketType);
            occBuffer.SetNextBits(4, (int)data.Unit);
            occBuffer.SetNextBits(32, data.SerialNumberEx2);
            occBuffer.SetNextBits(16, data.Restrictions);
            occBuffer.SetNextBits(32, data.TicketId);
            // Price is stored in hundredths and truncated by the cast, so 12.345 becomes 1234; 23
            // bits hold up to 8388607.
            occBuffer.SetNextBits(23, (int)(data.Price * 100));
            occBuffer.SetNextBits(13, data.UserIdRegion);
            occBuffer.SetNextBits(11, data.UserIdWorkstation);
            occBuffer.SetNextBits(32, data.UserId);
            occBuffer.SetNextBits(8, data.UserType);
            occBuffer.SetNextBits(13, data.TargetRegion);
            occBuffer.SetNextBits(14, ConvertDateToOcc(data.DateTimeIssued));
            occBuffer.SetNextBits(11, ConvertTimeToOcc(data.DateTimeIssued.TimeOfDay));
            occBuffer.SetNextBits(15, ConvertCurrencyToOcc(data.CurrencyCode));
            // The checksum is taken while bits 0-15 are still zero, and it also receives the
            // carrier serial number along with the record bytes.
            var crc = OccHelper.CalculateOccCrc(dc.Descriptor.SerialNumber, occBuffer.ToByteArray(), 0, 43, 16);
            occBuffer.SetBits(0, 16, crc);
            byte[] layerData;
            byte[] signature;
            byte[] fixpart = fixBuffer.ToByteArray();
            try
            {
                // Any failure in reading the PEM key or in the RSA step is logged and rethrown
                // wrapped, with the original as the inner exception.
                signature = RsaCrypt(occBuffer.ToByteArray(), pkey);
            }
            catch(Exception ex)
            {
                Trace.Print("Occ", TraceLevel.Error, ex.ToString());
                throw new Exception("Invalid private key (RsaCrypt)", ex);
            }
            // Fix data is the 4 header bytes followed directly by the RSA output.
            layerData = new byte[fixpart.Length + signature.Length];
            Array.Copy(fixpart, 0, layerData, 0, fixpart.Length);
            Array.Copy(signature, 0, layerData, fixpart.Length, signature.Length);
            layer.SetFixDataWithExpiryDate(layerData);
            // 416 is the 32 header bits plus 384 bits of RSA output.
            layer.DataBitCount = 416;
            // now the var part
            var varBuffer = new CodeBitArray(20 * 8);
            varBuffer.SetNextBits(16, 0); // checksum to be calculated
            varBuffer.SetNextBits(1, data.Initialized ? 1 : 0);
            varBuffer.SetNextBits(2, (int)data.TicketState);
            varBuffer.SetNextBits(14, ConvertDateToOcc(data.FirstEntry));
            varBuffer.SetNextBits(11, ConvertTimeToOcc(data.FirstEntry.TimeOfDay));
            varBuffer.SetNextBits(20, 0);
            varBuffer.SetNextBits(6, 0);
            varBuffer.SetNextBits(12, data.CurrentDay);
            varBuffer.SetNextBits(14, data.RemainingDuration);
            // This is a checksum over four zero bytes together with the serial number, so this
            // field depends only on the carrier.
            varBuffer.SetNextBits(32, OccHelper.CalculateOccCrc(dc.Descriptor.SerialNumber, new byte[4], 0, 4, 32));
            varBuffer.SetNextBits(6, 0);
            varBuffer.SetNextBits(12, data.CurrentDay);
            varBuffer.SetNextBits(14, data.RemainingDuration);
            var varByteArray = varBuffer.ToByteArray();
            // Both checksums come from the same snapshot, in which their own fields are still
            // zero. The first covers bytes 0-7 and the second bytes 8-11, so writing one does not
            // touch the range of the other.
            var varcrc = OccHelper.CalculateOccCrc(dc.Descriptor.SerialNumber, varByteArray, 0, 8, 16);
            var varcrcbis = OccHelper.CalculateOccCrc(dc.Descriptor.SerialNumber, varByteArray, 8, 4, 6);
            varBuffer.SetBits(0, 16, varcrc);
            // The same 6-bit value goes in front of both copies, which hold the same day and
            // duration.
            varBuffer.SetBits(64, 6, varcrcbis);
            varBuffer.SetBits(128, 6, varcrcbis);
            var inVarData = varBuffer.ToByteArray(); 
            // The chip id, application number and serial number are passed with the var bytes, and
            // the same array is then stored as the layer's var data.
            SDCrypt.SDCryptDatacarrier(true, dc.Descriptor.ChipId, layer.ApplicationNumber, dc.Descriptor.SerialNumber, inVarData);
            layer.VarData = inVarData;
            layer.VarDataBitCount = 160;
            return layer;
        }

        private static int ConvertDateToOcc(DateTime date)
        {
            // Dates on or before 1 January 2008 give 0. The time of day is dropped first, so 11
            // January 2008 at 18:00 gives 10.
            var reference = new DateTime(2008, 1, 1);
            date = date.Date;
            if (date.CompareTo(reference) <= 0)
                return 0;
            return (int)date.Subtract(reference).TotalDays;
        }

        private static int ConvertTimeToOcc(TimeSpan time)
        {
            // Fractions are truncated, so 08:30:59 gives 510.
            return (int)time.TotalMinutes;
        }

        private static int ConvertCurrencyToOcc(string currency)
        {
            // Null, empty or shorter than three characters gives 0; only the first three
            // characters are used.
            if (string.IsNullOrEmpty(currency) || currency.Length < 3)
                return 0;
            int retVal = 0;
            // Each letter takes 5 bits as its offset from 'A', with the first letter highest. For
            // example, "EUR" gives 4<<10 + 20<<5 + 17 = 4753, which fits the 15-bit field.
            for (int i = 0; i < 3; i++)
            {
                retVal = retVal << 5;
                retVal = retVal + (currency[i] - 'A');
            }
            return retVal;
        }

        private static byte[] RsaCrypt(byte[] data, string pemkey)
        {
            AsymmetricCipherKeyPair keypair;
            using (StringReader reader = new StringReader(pemkey))
            {
                PemReader pemReader = new PemReader(reader);
                // The PEM text must read as a key pair, such as a traditional RSA private key
                // block; anything else makes the cast throw.
                keypair = (AsymmetricCipherKeyPair)pemReader.ReadObject();
            }
            // RsaEngine is raw RSA without padding, so the block goes through the private key
            // directly, and ProcessBlock rejects input too long for the modulus.
            var rsa = new RsaEngine();
            rsa.Init(true, keypair.Private);
            return rsa.ProcessBlock(data, 0, data.Length);
        }
    }
}
