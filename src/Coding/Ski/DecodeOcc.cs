/*
 * Reads an OCC layer into OccData and sets the status and the two checksum flags once, in the
 * constructor. The variable part is decrypted from a copy with SDCrypt and checked against three
 * CRCs. The fixed part's workstation bits then choose the public key, and the block recovered with
 * RSA is parsed and its CRC compared. Short data or a missing key ends decoding early with a
 * status other than Success. The properties read OccData, so they give its defaults for whatever
 * was not decoded.
 */
using System;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.OpenSsl;

namespace SolnoVex.Coding.Ski
{
    /// <summary>
    /// Reads an OCC layer back as CodeOcc wrote it, with the public key that the caller's key
    /// finder gives for the layer's region and workstation. It never changes the layer.
    /// </summary>
    public class DecodeOcc : DecodeBase
    {
        /// <summary>
        /// 416 bits are 52 bytes: 4 leading bytes, then the 48-byte RSA block that RsaDecrypt reads
        /// from offset 4. The variable part needs 160 bits, 20 bytes.
        /// </summary>
        private const int NB_BITS_FIX = 416;
        private const int NB_BITS_VAR = 160;
        /// <summary>
        /// DecodeFix reads 341 bits, which fit in the first 43 bytes that the fixed CRC covers.
        /// </summary>
        private const int OCC_BLOCK_BYTES = 47;

        public OCCData OccData = new OCCData();

        private DecodeStatus _status;
        private bool _checksumFixOK;
        private bool _checksumVarOK;

        public DecodeOcc(RFLayer layer, IKeyFinder keyFinder) : base(Coding.Occ, layer)
        {
            // The base constructor runs first, and everything this object reports is fixed here.
            _status = DecodeLayer(layer, keyFinder);
        }

        public override DecodeStatus Status => _status;

        /// <summary>
        /// A ticket that starts on first use and has not been used yet.
        /// </summary>
        public override bool IsDepot => OccData.StartMode == OccStartMode.ValidFromFirstUsage && !OccData.Initialized;

        public override DateTime ExpirationDate => OccData.ExpiryDate;

        public override bool IsAlreadyUsed => OccData.Initialized;

        public override DateTime LastUseDate => OccData.FirstEntry;

        public override bool WasUsedToday => IsAlreadyUsed && LastUseDate.Date == DateTime.Today;

        public override bool IsChecksumFixOK => _checksumFixOK;

        public override bool IsChecksumVarOK => _checksumVarOK;

        public override bool IsExpiredLevelThatCanBeDeleted(DateTime daterefExpiration)
        {
            // A layer that did not decode counts as deletable whatever its date.
            return Status != DecodeStatus.Success || ExpirationDate < daterefExpiration;
        }

        private DecodeStatus DecodeLayer(RFLayer layer, IKeyFinder keyFinder)
        {
            // Both the declared bit count and the real array length must reach 416 bits; if either
            // falls short, the data counts as insufficient.
            if (layer.Data == null || Math.Min(layer.DataBitCount, layer.Data.Length * 8) < NB_BITS_FIX)
            {
                return DecodeStatus.InsufficientFixData;
            }
            if (layer.VarData == null || Math.Min(layer.VarDataBitCount, layer.VarData.Length * 8) < NB_BITS_VAR)
            {
                return DecodeStatus.InsufficientVarData;
            }
            ulong serialNumber = layer.DataCarrier.Descriptor.SerialNumber;
            // DecodeVar runs before the key lookup, so the variable fields and IsChecksumVarOK are
            // set even when the key is missing.
            DecodeVar(layer, serialNumber);

            // CodeOcc writes IssuerRegion as the company number and the workstation at fixed bits 5 to 15.
            string key = keyFinder?.GetPublicKey(layer.CompanyNumber, new DecodeBitArray(layer.Data).GetInt32(5, 11));
            // Both a null key finder and an empty key end here.
            if (string.IsNullOrEmpty(key))
            {
                return DecodeStatus.MissingPublicKey;
            }
            byte[] plain;
            try
            {
                plain = RsaDecrypt(layer.Data, key);
            }
            catch (DataLengthException)
            {
                // The signature is no block of this key, so IsChecksumFixOK stays false.
                return DecodeStatus.Success;
            }
            // RsaEngine drops leading zero bytes: pad the block back to its length.
            byte[] block = new byte[OCC_BLOCK_BYTES];
            // A 46-byte result goes to bytes 1 to 46 with byte 0 left zero; from a longer result
            // only the last 47 bytes are kept.
            int n = Math.Min(plain.Length, OCC_BLOCK_BYTES);
            Array.Copy(plain, plain.Length - n, block, OCC_BLOCK_BYTES - n, n);
            DecodeFix(block, serialNumber);
            return DecodeStatus.Success;
        }

        private void DecodeFix(byte[] block, ulong serialNumber)
        {
            var bits = new DecodeBitArray(block);
            // The 16-bit CRC sits first, in bytes 0 and 1, and is read before those bytes are
            // cleared for the check.
            int crc = bits.GetNextInt32(16);
            OccData.IssuerRegion = bits.GetNextInt32(13);
            OccData.UsageDomain = bits.GetNextInt32(9);
            OccData.SubDomain = bits.GetNextInt32(7);
            OccData.Workstation = bits.GetNextInt32(11);
            // Dates are 14-bit day counts from 1 January 2008; see ConvertDateFromOcc.
            OccData.StartDate = ConvertDateFromOcc(bits.GetNextInt32(14));
            OccData.ExpiryDate = ConvertDateFromOcc(bits.GetNextInt32(14));
            // An 11-bit count of minutes after midnight.
            OccData.StartTime = TimeSpan.FromMinutes(bits.GetNextInt32(11));
            OccData.StartMode = (OccStartMode)bits.GetNextInt32(4);
            OccData.Duration = bits.GetNextInt32(14);
            OccData.TicketType = (OccTicketType)bits.GetNextInt32(4);
            OccData.Unit = (OccUnit)bits.GetNextInt32(4);
            OccData.SerialNumberEx2 = bits.GetNextUInt32(32);
            OccData.Restrictions = bits.GetNextInt32(16);
            OccData.TicketId = bits.GetNextInt32(32);
            // The price is stored in hundredths: 12345 reads as 123.45.
            OccData.Price = bits.GetNextInt32(23) / 100m;
            OccData.UserIdRegion = bits.GetNextInt32(13);
            OccData.UserIdWorkstation = bits.GetNextInt32(11);
            OccData.UserId = bits.GetNextInt32(32);
            OccData.UserType = bits.GetNextInt32(8);
            OccData.TargetRegion = bits.GetNextInt32(13);
            // The issue date adds an 11-bit minute count to the 14-bit day.
            OccData.DateTimeIssued = ConvertDateFromOcc(bits.GetNextInt32(14)).AddMinutes(bits.GetNextInt32(11));
            OccData.CurrencyCode = ConvertCurrencyFromOcc(bits.GetNextInt32(15));

            // The CRC was taken over the first 43 bytes with its own slot zero.
            block[0] = block[1] = 0;
            // The CRC is computed over bytes 0 to 42 with the chip's serial number and compared
            // with the value read first.
            _checksumFixOK = OccHelper.CalculateOccCrc(serialNumber, block, 0, 43, 16) == crc;
        }

        private void DecodeVar(RFLayer layer, ulong serialNumber)
        {
            // SDCryptDatacarrier works on the array it is given, so it gets a copy and
            // layer.VarData stays as stored.
            byte[] varData = (byte[])layer.VarData.Clone();
            SDCrypt.SDCryptDatacarrier(false, layer.DataCarrier.Descriptor.ChipId, layer.ApplicationNumber, serialNumber, varData);
            var bits = new DecodeBitArray(varData);
            int crc = bits.GetNextInt32(16);
            OccData.Initialized = bits.GetNextInt32(1) != 0;
            OccData.TicketState = (OccTicketState)bits.GetNextInt32(2);
            // 16 + 1 + 2 + 14 + 11 = 44 bits are read up to here; bits 44 to 63 are passed over.
            OccData.FirstEntry = ConvertDateFromOcc(bits.GetNextInt32(14)).AddMinutes(bits.GetNextInt32(11));
            // Bit 64 is the start of byte 8, where the 6-bit second CRC sits at the top.
            bits.SetStartBitIndex(64);
            int crcbis = bits.GetNextInt32(6);
            OccData.CurrentDay = bits.GetNextInt32(12);
            OccData.RemainingDuration = bits.GetNextInt32(14);
            // With 6 + 12 + 14 bits before it, this 32-bit value takes bits 96 to 127.
            int serialCrc = bits.GetNextInt32(32);

            // Both CRCs were taken with their slots zero: bytes 0 and 1, and the top 6 bits of byte 8.
            varData[0] = varData[1] = 0;
            // Keeps only the low 2 bits of byte 8, which already belong to CurrentDay.
            varData[8] &= 0x03;
            // All three must match, and && stops at the first mismatch. The third CRC is over four
            // zero bytes, so it depends only on the serial number.
            _checksumVarOK = OccHelper.CalculateOccCrc(serialNumber, varData, 0, 8, 16) == crc &&
                             OccHelper.CalculateOccCrc(serialNumber, varData, 8, 4, 6) == crcbis &&
                             OccHelper.CalculateOccCrc(serialNumber, new byte[4], 0, 4, 32) == serialCrc;
        }

        private static DateTime ConvertDateFromOcc(int days)
        {
            // Day 0 is 1 January 2008; day 366 is 1 January 2009, because 2008 has 366 days.
            return new DateTime(2008, 1, 1).AddDays(days);
        }

        /// <summary>
        /// Three letters of 5 bits each, as offsets from 'A'; 0 stands for no code.
        /// </summary>
        private static string ConvertCurrencyFromOcc(int value)
        {
            if (value == 0)
                return null;
            // The top letter takes bits 10 to 14: 4 << 10 | 20 << 5 | 17 gives "EUR".
            return new string(new[] { (char)('A' + (value >> 10 & 0x1F)), (char)('A' + (value >> 5 & 0x1F)), (char)('A' + (value & 0x1F)) });
        }

        private static byte[] RsaDecrypt(byte[] data, string pemkey)
        {
            AsymmetricKeyParameter key;
            using (StringReader reader = new StringReader(pemkey))
            {
                PemReader pemReader = new PemReader(reader);
                // The cast throws InvalidCastException if the PEM text holds something other than
                // a single key.
                key = (AsymmetricKeyParameter)pemReader.ReadObject();
            }
            var rsa = new RsaEngine();
            // RsaEngine applies raw RSA with no padding removed; with false and a public key it
            // turns a value signed with the matching private key back into the plain block.
            rsa.Init(false, key);
            // The signature follows the 4 bytes of the fixed block.
            return rsa.ProcessBlock(data, 4, (NB_BITS_FIX - 32) / 8);
        }
    }
}
