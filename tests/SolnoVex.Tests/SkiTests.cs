/*
 * Codes ski layers with CodeSki and decodes them through DecodeBase for every mask, on a 125 kHz
 * chip and on an ISO chip with and without v3. It then codes the decoded values again and expects
 * the same bytes. Other tests cover bad checksums, short bit counts, an unknown mask, moving a
 * layer to a carrier with another serial number, updating the expiry date, deposit dates and the
 * last-use date. NewCode fills every mask part at once, so one coder serves any mask. Where a test
 * must edit the plain bytes, it calls SDCrypt directly with the same chip id, application and
 * serial.
 */
using System;
using System.Linq;
using SolnoVex.Coding.Ski;
using Xunit;

namespace SolnoVex.Tests
{
    public class SkiTests
    {
        /// <summary>
        /// Every layer here uses the SkiOpen application, which is also an input to the SDCrypt key
        /// stream below.
        /// </summary>
        private const int App = (int)SD_APPLICATION_ID.SkiOpen;
        private static readonly DateTime Expiry = new DateTime(2027, 6, 15);

        /// <summary>
        /// A coder with every field set to a value that each layout keeps.
        /// </summary>
        private static CodeSki NewCode(byte mask)
        {
            var code = new CodeSki();
            code.bm = new bm_skidata
            {
                MaskNumber = mask, CashComputer = 45, Transaction = 5, NoProg = 200000, PsLsBits = 2, Graduation = 9,
                TimeType = 3, TimeValue = 150, LeftNumber = 12, RightNumber = 34, Vip = 21, Checksum = 11, Position = 6,
                BTMonth = 3, BTDay = 17, BTHour = 13, BTMinute = 46, CompanyOffset = 70, UseCounter = 4
            };
            code.bm14.HoursAccount = 4000;
            code.bm25 = new bm_mask25 { FirstEntry = 1500, Account1 = 10000, Account2 = 50, Account3 = 300, LastDebitHour = 20, HourAccountToday = 7, DTHour = 8, DTMinute = 30 };
            code.bm50 = new bm_mask50 { DTHour = 9, DTMinute = 40 };
            code.bm51 = new bm_mask51 { RemainingDays = 40, FirstEntry = 200 };
            code.bm52.RemainingPoints = 60000;
            code.bm53.Sections = new[] { 1, 2, 3, 4, 5, 6, 7 };
            code.bm54.RawData = 40000;
            // The expiry is 15 June 2027, which KD_TIME stores as month (2027 - 1996) * 12 + 6 =
            // 378 and day 15.
            code.SetExpirationDate(new KD_TIME(Expiry));
            return code;
        }

        /// <summary>
        /// Ski layers decode without a key finder, so null is passed; the result must be a
        /// DecodeSki.
        /// </summary>
        private static DecodeSki Decode(RFLayer layer) => Assert.IsType<DecodeSki>(DecodeBase.Decode(layer, null));

        public static TheoryData<byte, byte, bool> Layouts()
        {
            var data = new TheoryData<byte, byte, bool>();
            // Seven masks times three layouts give 21 cases; v3 is tried only on the ISO chip.
            foreach (byte mask in new byte[] { 14, 25, 50, 51, 52, 53, 54 })
            {
                data.Add(mask, KDHelper.ChipId125KHz, false);
                data.Add(mask, KDHelper.ChipIdIso14443, false);
                data.Add(mask, KDHelper.ChipIdIso14443, true);
            }
            return data;
        }

        [Theory]
        [MemberData(nameof(Layouts))]
        public void EveryMaskCodesAndDecodesOnEveryLayout(byte mask, byte chipId, bool v3)
        {
            RFDataCarrier carrier = CodingTests.NewCarrier(chipId);
            RFLayer layer = NewCode(mask).MakeNewLayer(carrier, App, 5, true, v3);

            bool iso = KDHelper.IsChipIso(chipId);
            // A 125 kHz chip always takes 157 bits. An ISO chip takes 138 bits with v3 and a mask
            // of 50 or more, and 108 bits otherwise. For example, mask 52 with v3 gives 138, while
            // mask 25 with v3 gives 108.
            Assert.Equal(!iso ? 157 : v3 && mask >= 50 ? 138 : 108, layer.DataBitCount);
            // The size of the variable part comes from SkiHelper for each mask; a 125 kHz layer
            // has no variable part.
            Assert.Equal(iso ? SkiHelper.GetNumBitIsoVar(mask) : 0, layer.VarDataBitCount);
            DecodeSki decoded = Decode(layer);
            Assert.Equal(DecodeStatus.Success, decoded.Status);
            Assert.True(decoded.IsChecksumFixOK && decoded.IsChecksumVarOK);
            Assert.Equal(Expiry, decoded.ExpirationDate);
            Assert.Equal((mask, 200000, 150), (decoded.bm.MaskNumber, decoded.bm.NoProg, decoded.bm.TimeValue));

            // Coding what was decoded gives the same bits, so every field that was written came back.
            CodeSki again = NewCode(mask);
            // Starts from NewCode so that the expiry date set there is kept, then takes every mask
            // part from the decoded layer.
            again.bm = decoded.bm;
            (again.bm14, again.bm25, again.bm50, again.bm51, again.bm52, again.bm53, again.bm54) =
                (decoded.bm14, decoded.bm25, decoded.bm50, decoded.bm51, decoded.bm52, decoded.bm53, decoded.bm54);
            RFLayer recoded = again.MakeNewLayer(carrier, App, 5, true, v3);
            Assert.Equal(layer.Data, recoded.Data);
            Assert.Equal(layer.VarData, recoded.VarData);
        }

        [Fact]
        public void BadLayersGiveTheirStatus()
        {
            RFDataCarrier carrier = CodingTests.NewCarrier(KDHelper.ChipIdIso15693);
            CodeSki code = NewCode(51);
            code.bm.MaskNumber = 30;
            // Mask 30 has no layout, so coding must throw.
            Assert.Throws<Exception>(() => code.MakeNewLayer(carrier, App, 5, false, false));

            RFLayer layer = NewCode(52).MakeNewLayer(carrier, App, 5, false, false);
            // Flips bit 4 of one variable byte. The fixed checksum stays good and the variable one
            // fails, yet the expiry date is still read.
            layer.VarData[2] ^= 0x10;
            DecodeSki flipped = Decode(layer);
            Assert.True(flipped.IsChecksumFixOK);
            Assert.False(flipped.IsChecksumVarOK);
            // The layer is deletable from the day after Expiry, but not on Expiry itself.
            Assert.True(flipped.IsExpiredLevelThatCanBeDeleted(Expiry.AddDays(1)));
            Assert.False(flipped.IsExpiredLevelThatCanBeDeleted(Expiry));

            // 92 variable bits are too few for mask 52 on this chip.
            layer.VarDataBitCount = 92;
            Assert.Equal(DecodeStatus.InsufficientVarData, Decode(layer).Status);
            // 100 fixed bits are fewer than the 108 this layout was coded with. With both counts
            // short, the fixed one is reported, and an unreadable layer counts as deletable at any
            // date.
            layer.DataBitCount = 100;
            Assert.Equal(DecodeStatus.InsufficientFixData, Decode(layer).Status);
            Assert.True(Decode(layer).IsExpiredLevelThatCanBeDeleted(DateTime.MinValue));

            // Mask 30 in place of mask 52: the mask is bits 16 to 21 of the plain fixed part.
            layer.DataBitCount = 108;
            // SDCrypt shifts each byte by its own key byte, drawn from the chip id, application
            // and serial. Decrypting, editing byte 2 and encrypting again therefore changes only
            // that byte of the stored data.
            SDCrypt.SDCryptDatacarrier(false, KDHelper.ChipIdIso15693, App, carrier.Descriptor.SerialNumber, layer.Data);
            // Keeps the byte's low two bits and puts 30 << 2 = 120 in the rest.
            layer.Data[2] = (byte)(layer.Data[2] & 0x03 | 30 << 2);
            SDCrypt.SDCryptDatacarrier(true, KDHelper.ChipIdIso15693, App, carrier.Descriptor.SerialNumber, layer.Data);
            Assert.Equal(DecodeStatus.UnknownMask, Decode(layer).Status);
        }

        [Fact]
        public void RecodeLayerMovesTheLayerToAnotherCarrier()
        {
            RFDataCarrier first = CodingTests.NewCarrier(KDHelper.ChipIdIso14443, 1);
            RFDataCarrier second = CodingTests.NewCarrier(KDHelper.ChipIdIso14443, 2);
            RFLayer layer = NewCode(53).MakeNewLayer(first, App, 5, false, true);

            // Moves the layer to the second carrier, which had no layers before.
            RFLayer moved = CodeSki.RecodeLayer(second, layer);

            Assert.Equal(new[] { moved }, second.Layers);
            // The key stream depends on the serial number, so the encrypted bytes differ between
            // serials 1 and 2.
            Assert.NotEqual(layer.Data, moved.Data);
            byte[] plainFirst = (byte[])layer.Data.Clone();
            SDCrypt.SDCryptDatacarrier(false, KDHelper.ChipIdIso14443, App, 1, plainFirst);
            SDCrypt.SDCryptDatacarrier(false, KDHelper.ChipIdIso14443, App, 2, moved.Data);
            // Each decrypted with its own serial, both layers hold the same plain bytes.
            // moved.Data is decrypted in place here.
            Assert.Equal(plainFirst, moved.Data);
        }

        [Theory]
        [InlineData(KDHelper.ChipIdIso14443)]
        [InlineData(KDHelper.ChipId125KHz)]
        public void UpdateLayerSetsTheNewDate(byte chipId)
        {
            RFDataCarrier carrier = CodingTests.NewCarrier(chipId);
            RFLayer layer = NewCode(51).MakeNewLayer(carrier, App, 5, false, false);
            byte[] before = (byte[])layer.Data.Clone();
            DecodeSki decoded = Decode(layer);

            var update = new CodeSki();
            // The new coder takes the decoded fields and the mask 51 part, then a new expiry of 20
            // February 2028 with no deposit.
            update.CopyFromExistingLayer(decoded.bm, true);
            update.bm.MaskNumber = decoded.bm.MaskNumber;
            update.bm51 = decoded.bm51;
            update.SetExpirationDate(new DateTime(2028, 2, 20), false);
            RFLayer updated = update.UpdateLayer(layer);

            DecodeSki after = Decode(updated);
            Assert.Equal(new DateTime(2028, 2, 20), after.ExpirationDate);
            Assert.Equal(decoded.bm, after.bm);
            Assert.Equal(decoded.bm51, after.bm51);
            Assert.True(after.IsChecksumFixOK && after.IsChecksumVarOK);
            // UpdateLayer builds a new layer, so the source keeps its bytes and its old expiry.
            Assert.Equal(before, layer.Data);
            Assert.Equal(Expiry, Decode(layer).ExpirationDate);
        }

        [Fact]
        public void DepositDatesFollowKdTime()
        {
            RFDataCarrier carrier = CodingTests.NewCarrier(KDHelper.ChipIdIso14443);
            CodeSki code = NewCode(50);
            // A deposit date: once decoded, the layer is in deposit and expires at the end of that
            // month, 28 February 2027.
            code.SetExpirationDate(new DateTime(2027, 2, 10), true);
            RFLayer layer = code.MakeNewLayer(carrier, App, 5, false, false);
            DecodeSki deposit = Decode(layer);
            Assert.True(deposit.IsDepot);
            Assert.Equal(new DateTime(2027, 2, 28), deposit.ExpirationDate);

            var update = new CodeSki { bm = deposit.bm, bm50 = deposit.bm50 };
            // No expiry date and a deposit in April 2027. KD_TIME gives month (2027 - 1996) * 12 +
            // 4 = 376 and day 0, and the variable deposit month keeps only the low 8 bits: 376 &
            // 0xFF = 120.
            update.SetExpirationDateAndDeposit(new KD_TIME(0, 0), new KD_TIME(new DateTime(2027, 4, 1), true));
            layer = update.UpdateLayer(layer);
            DecodeSki both = Decode(layer);
            Assert.Equal((0, 0, new KD_TIME(new DateTime(2027, 4, 1)).MonthSince1996 & 0xFF, 0),
                (both.ExpirationMonthSince1996, both.ExpirationDay, both.DepositMonthSince1996Var, both.DepositDayVar));
            Assert.True(both.IsDepot);
            // An April deposit lasts until the end of April, so the layer becomes deletable from 1
            // May.
            Assert.False(both.IsExpiredLevelThatCanBeDeleted(new DateTime(2027, 4, 30)));
            Assert.True(both.IsExpiredLevelThatCanBeDeleted(new DateTime(2027, 5, 1)));

            // With no expiry day and a deposit month, a new date goes to the deposit date.
            update = new CodeSki { bm = both.bm, bm50 = both.bm50 };
            update.SetExpirationDate(new DateTime(2027, 9, 3), false);
            DecodeSki moved = Decode(update.UpdateLayer(layer));
            Assert.Equal((0, 3), (moved.ExpirationDay, moved.DepositDayVar));
        }

        [Fact]
        public void LastUseIsTheLatestPastDate()
        {
            DateTime now = DateTime.Now;
            CodeSki code = NewCode(52);
            (code.bm.BTMonth, code.bm.BTDay, code.bm.BTHour, code.bm.BTMinute) = ((byte)now.Month, (byte)now.Day, 0, 0);
            DecodeSki today = Decode(code.MakeNewLayer(CodingTests.NewCarrier(KDHelper.ChipIdIso14443), App, 5, false, false));
            Assert.True(today.IsAlreadyUsed && today.WasUsedToday);
            // Midnight today is not in the future, so LastUseDate is today.
            Assert.Equal(DateTime.Today, today.LastUseDate);

            DateTime tomorrow = DateTime.Today.AddDays(1);
            (code.bm.BTMonth, code.bm.BTDay) = ((byte)tomorrow.Month, (byte)tomorrow.Day);
            DecodeSki lastYear = Decode(code.MakeNewLayer(CodingTests.NewCarrier(KDHelper.ChipIdIso14443), App, 5, false, false));
            Assert.False(lastYear.WasUsedToday);
            Assert.Equal(tomorrow.AddYears(-1), lastYear.LastUseDate);

            // Month 0 means the layer has no last use.
            code.bm.BTMonth = 0;
            Assert.False(Decode(code.MakeNewLayer(CodingTests.NewCarrier(KDHelper.ChipIdIso14443), App, 5, false, false)).IsAlreadyUsed);
        }
    }
}
