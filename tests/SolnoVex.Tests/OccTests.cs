/*
 * Codes an OCC layer on an ISO 14443 carrier using an RSA private key in PEM form. It then decodes
 * the layer through DecodeBase with a KeyFinder that returns the matching public key. The
 * round-trip test compares every public field of OCCData. The error test covers a missing key, a
 * wrong key, a flipped variable bit, short bit counts and an unreadable private key. A single key
 * pair is shared by the whole class.
 */
using System;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using SolnoVex.Coding.Ski;
using Xunit;

namespace SolnoVex.Tests
{
    public class OccTests
    {
        /// <summary>
        /// Returns PublicKey, which may be null, and records the region and workstation it was
        /// asked for, so a test can check which key the decoder looked up.
        /// </summary>
        private class KeyFinder : IKeyFinder
        {
            public string PublicKey;
            public int Region, Workstation;

            public string GetPrivateKey(int regionId, int workstationId) => null;

            public string GetPublicKey(int regionId, int workstationId)
            {
                (Region, Workstation) = (regionId, workstationId);
                return PublicKey;
            }
        }

        private static string Pem(object key)
        {
            var writer = new StringWriter();
            // BouncyCastle's PemWriter turns a key into the PEM text that CodeOcc and the key
            // finder take.
            new PemWriter(writer).WriteObject(key);
            return writer.ToString();
        }

        private static AsymmetricCipherKeyPair NewKeyPair()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 384));
            return generator.GenerateKeyPair();
        }

        /// <summary>
        /// Static, so the key pair is generated once and shared by both tests.
        /// </summary>
        private static readonly AsymmetricCipherKeyPair Keys = NewKeyPair();

        private static OCCData NewOcc() => new OCCData
        {
            IssuerRegion = 1234, UsageDomain = 300, SubDomain = 100, Workstation = 2000,
            StartDate = new DateTime(2027, 1, 2), ExpiryDate = new DateTime(2027, 12, 31), StartTime = new TimeSpan(8, 30, 0),
            StartMode = OccStartMode.ValidFromFirstUsage, Duration = 7, TicketType = OccTicketType.Consumable, Unit = OccUnit.Hour,
            SerialNumberEx2 = 0xF0000001, Restrictions = 0xABCD, TicketId = 123456789, Price = 1234.56m,
            UserIdRegion = 4000, UserIdWorkstation = 1500, UserId = 987654321, UserType = 200, TargetRegion = 8000,
            DateTimeIssued = new DateTime(2026, 12, 1, 14, 35, 0), CurrencyCode = "EUR",
            Initialized = true, TicketState = OccTicketState.Canceled, FirstEntry = new DateTime(2027, 1, 2, 9, 15, 0),
            CurrentDay = 3, RemainingDuration = 4000
        };

        private static RFLayer Code(OCCData occ, string privateKey)
        {
            return CodeOcc.Code(CodingTests.NewCarrier(KDHelper.ChipIdIso14443), occ, privateKey);
        }

        [Fact]
        public void OccLayerCodesAndDecodes()
        {
            OCCData occ = NewOcc();
            RFLayer layer = Code(occ, Pem(Keys.Private));
            var finder = new KeyFinder { PublicKey = Pem(Keys.Public) };

            var decoded = Assert.IsType<DecodeOcc>(DecodeBase.Decode(layer, finder));

            // The decoder asked for the key of the OCC's IssuerRegion 1234 and Workstation 2000.
            Assert.Equal((1234, 2000), (finder.Region, finder.Workstation));
            Assert.Equal(DecodeStatus.Success, decoded.Status);
            Assert.True(decoded.IsChecksumFixOK && decoded.IsChecksumVarOK);
            foreach (var field in typeof(OCCData).GetFields())
            {
                // Uses reflection over the public fields, so a field added to OCCData is compared
                // without any change to this test.
                Assert.Equal(field.GetValue(occ), field.GetValue(decoded.OccData));
            }
            Assert.Equal(occ.ExpiryDate, decoded.ExpirationDate);
            Assert.Equal(occ.FirstEntry, decoded.LastUseDate);
            Assert.False(decoded.IsDepot);
        }

        [Fact]
        public void OccErrorsAreReported()
        {
            RFLayer layer = Code(NewOcc(), Pem(Keys.Private));

            // A finder with no public key gives MissingPublicKey, and such a layer counts as
            // deletable at any date.
            DecodeBase noKey = DecodeBase.Decode(layer, new KeyFinder());
            Assert.Equal(DecodeStatus.MissingPublicKey, noKey.Status);
            Assert.True(noKey.IsExpiredLevelThatCanBeDeleted(DateTime.MinValue));

            DecodeBase otherKey = DecodeBase.Decode(layer, new KeyFinder { PublicKey = Pem(NewKeyPair().Public) });
            // With a public key from another pair, the fixed check fails while the variable check
            // still passes.
            Assert.False(otherKey.IsChecksumFixOK);
            Assert.True(otherKey.IsChecksumVarOK);

            // Flipping the lowest bit of one variable byte fails the variable check.
            layer.VarData[9] ^= 1;
            Assert.False(DecodeBase.Decode(layer, new KeyFinder { PublicKey = Pem(Keys.Public) }).IsChecksumVarOK);
            layer.VarDataBitCount = 150;
            // The size checks come before the key lookup: with an empty finder, the status names
            // the bit count, not the missing key. With both counts wrong, the fixed one is
            // reported.
            Assert.Equal(DecodeStatus.InsufficientVarData, DecodeBase.Decode(layer, new KeyFinder()).Status);
            layer.DataBitCount = 400;
            Assert.Equal(DecodeStatus.InsufficientFixData, DecodeBase.Decode(layer, new KeyFinder()).Status);

            // A string that is not a PEM key raises a plain Exception with this message.
            var ex = Assert.Throws<Exception>(() => Code(NewOcc(), "not a key"));
            Assert.Equal("Invalid private key (RsaCrypt)", ex.Message);
        }
    }
}
