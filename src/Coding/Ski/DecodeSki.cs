/*
 * Decrypts a copy of a ski layer's fixed data, reads its expiry, mask number and layout code, and
 * decodes one of three layouts: ISO V1, ISO V3 or non-ISO. The constructor runs this once.
 * DecodeLayer checks lengths and the mask before DecodeIsoFix and DecodeIsoVar, or DecodeNoIso,
 * fill bm and the struct for the layer's mask. The other mask structs keep their defaults, except
 * bm53, which is always initialized. The date properties turn the stored month and day counts into
 * dates relative to today, so their results depend on the current date.
 */
using System;

namespace SolnoVex.Coding.Ski
{
    /// <summary>
    /// Reads a ski layer back as CodeSki wrote it, into fields named as CodeSki's. It decrypts a copy
    /// of the layer's data and never changes the layer.
    /// </summary>
    public class DecodeSki : DecodeBase
    {
        /// <summary>
        /// bm holds the fields shared by every mask; each bmNN struct holds the fields of one mask
        /// only.
        /// </summary>
        public bm_skidata bm;
        public bm_mask14 bm14;
        public bm_mask25 bm25;
        public bm_mask50 bm50;
        public bm_mask51 bm51;
        public bm_mask52 bm52;
        public bm_mask53 bm53;
        public bm_mask54 bm54;

        private DecodeStatus _status;
        private bool _checksumFixOK;
        private bool _checksumVarOK;

        public DecodeSki(RFLayer layer) : base(Coding.Standard, layer)
        {
            // This must come before decoding, because both mask 53 decoders fill bm53.Sections up
            // to its length.
            bm53.Initialize();
            _status = DecodeLayer(layer);
        }

        /// <summary>
        /// The fixed expiry, bits 0 to 12 of the fixed part.
        /// </summary>
        public int ExpirationDay { get; private set; }
        /// <summary>
        /// 8 bits at bit 0, a count of months that wraps every 256 months; 0 means no date, and
        /// ToDate then returns DateTime.MinValue.
        /// </summary>
        public int ExpirationMonthSince1996 { get; private set; }

        /// <summary>
        /// The deposit date of the variable part (masks 50, 51 and 54 on ISO chips), else 0.
        /// </summary>
        public int DepositDayVar { get; private set; }
        /// <summary>
        /// Read only for masks 50, 51 and 54 on ISO chips; it stays 0 otherwise, and
        /// IsExpiredLevelThatCanBeDeleted then falls back to the expiry.
        /// </summary>
        public int DepositMonthSince1996Var { get; private set; }

        /// <summary>
        /// True when the ISO fixed part has the 138-bit V3 layout.
        /// </summary>
        public bool OpenBitmapV3 { get; private set; }

        public override DecodeStatus Status => _status;

        /// <summary>
        /// A deposit date leaves the fixed expiry day 0 (see KD_TIME).
        /// </summary>
        public override bool IsDepot => ExpirationDay == 0 && (ExpirationMonthSince1996 != 0 || DepositMonthSince1996Var != 0);

        public override DateTime ExpirationDate => ToDate(ExpirationMonthSince1996, ExpirationDay);

        /// <summary>
        /// A BTMonth of 0 marks a layer that was never used; LastUseDate relies on this.
        /// </summary>
        public override bool IsAlreadyUsed => bm.BTMonth != 0;

        /// <summary>
        /// The latest date with the stored month, day, hour and minute that is not after today.
        /// </summary>
        public override DateTime LastUseDate
        {
            get
            {
                if (!IsAlreadyUsed)
                {
                    return DateTime.MinValue;
                }
                // The card stores no year. If today is in March and the stored month is December,
                // this year's date lies ahead, so last year's December is returned.
                DateTime date = LastUseIn(DateTime.Today.Year);
                return date.Date > DateTime.Today ? LastUseIn(DateTime.Today.Year - 1) : date;
            }
        }

        public override bool WasUsedToday => IsAlreadyUsed && LastUseDate.Date == DateTime.Today;

        /// <summary>
        /// The non-ISO layout carries no checksum that CodeSki computes, so there it is true.
        /// </summary>
        public override bool IsChecksumFixOK => _checksumFixOK;
        public override bool IsChecksumVarOK => _checksumVarOK;

        public override bool IsExpiredLevelThatCanBeDeleted(DateTime daterefExpiration)
        {
            // A depot with a deposit date in its variable part is judged by that date instead of
            // by the fixed expiry.
            DateTime limit = IsDepot && DepositMonthSince1996Var != 0 ? ToDate(DepositMonthSince1996Var, DepositDayVar) : ExpirationDate;
            return Status != DecodeStatus.Success || limit < daterefExpiration;
        }

        private DateTime LastUseIn(int year)
        {
            // The date is built by adding offsets to 1 January, so a day past the month's length
            // carries into the next month instead of throwing.
            return new DateTime(year, 1, 1).AddMonths(bm.BTMonth - 1).AddDays(bm.BTDay - 1).AddHours(bm.BTHour).AddMinutes(bm.BTMinute);
        }

        /// <summary>
        /// The card keeps 8 bits of the month, so it is read as the month nearest to today's. Day 0,
        /// a deposit, reads as the last day of the month. No month gives DateTime.MinValue.
        /// </summary>
        private static DateTime ToDate(int monthSince1996, int day)
        {
            if (monthSince1996 == 0)
            {
                return DateTime.MinValue;
            }
            // Today's position on the same month scale as the stored values.
            int today = new KD_TIME(DateTime.Today).MonthSince1996;
            // Picks the month within 128 of today's that matches the stored value mod 256. With
            // today at 300 and 50 stored, the difference -250 maps to 6, giving month 306, which
            // is 50 mod 256.
            int month = today + ((monthSince1996 - today) % 256 + 256 + 128) % 256 - 128;
            // Month 1 is January 1996.
            DateTime first = new DateTime(1996, 1, 1).AddMonths(month - 1);
            // Day 0 gives the first day of the next month minus one day, which is the last day of
            // this month.
            return day == 0 ? first.AddMonths(1).AddDays(-1) : first.AddDays(day - 1);
        }

        private DecodeStatus DecodeLayer(RFLayer layer)
        {
            RFDataCarrierDescriptor descriptor = layer.DataCarrier.Descriptor;
            // A null Data becomes an empty array, so the length check below reports
            // InsufficientFixData instead of throwing.
            byte[] data = (byte[])layer.Data?.Clone() ?? new byte[0];
            SDCrypt.SDCryptDatacarrier(false, descriptor.ChipId, layer.ApplicationNumber, descriptor.SerialNumber, data);
            DecodeBitArray fixBit = new DecodeBitArray(data);
            // Only bits that both the declared count and the array hold are used.
            int fixBitCount = Math.Min(layer.DataBitCount, fixBit.Length);
            // The mask (6 bits) and the ISO layout code (3 bits) follow the expiry at byte 2, bit 7.
            if (fixBitCount < 25)
            {
                return DecodeStatus.InsufficientFixData;
            }
            bm.MaskNumber = (byte)fixBit.GetInt32(16, 6);
            // GetNumBitIsoVar knows exactly the masks that CodeSki codes.
            if (SkiHelper.GetNumBitIsoVar(bm.MaskNumber) == 0)
            {
                // An unknown mask stops decoding before its layout is known.
                return DecodeStatus.UnknownMask;
            }
            bool iso = KDHelper.IsChipIso(descriptor.ChipId);
            // Layout code 3 selects V3, and only on ISO chips; any other code reads as V1.
            OpenBitmapV3 = iso && fixBit.GetInt32(22, 3) == 3;
            // The layout sets how many fixed bits must be present, and for ISO where the checksum
            // byte sits.
            int numBitFix = !iso ? SkiHelper.NB_BITS_NON_ISO : OpenBitmapV3 ? SkiHelper.NB_BITS_ISO_FIX_V3 : SkiHelper.NB_BITS_ISO_FIX_V1;
            if (fixBitCount < numBitFix)
            {
                return DecodeStatus.InsufficientFixData;
            }
            // ISO layers also need the variable bits that the mask calls for; a non-ISO layer has
            // no variable part to check.
            if (iso && (layer.VarData == null || Math.Min(layer.VarDataBitCount, layer.VarData.Length * 8) < SkiHelper.GetNumBitIsoVar(bm.MaskNumber)))
            {
                return DecodeStatus.InsufficientVarData;
            }
            // The expiry month and day are at the same bits in every layout.
            ExpirationMonthSince1996 = fixBit.GetInt32(0, 8);
            ExpirationDay = fixBit.GetInt32(8, 5);
            if (iso)
            {
                // The checksum is the last 8 bits of the fixed part, and is compared with the
                // value computed over the bits before it.
                _checksumFixOK = SkiHelper.CalcChecksumIsoFix(data, numBitFix) == fixBit.GetInt32(numBitFix - 8, 8);
                DecodeIsoFix(fixBit);
                // The variable part is read from layer.VarData as stored; only the fixed part went
                // through SDCrypt above.
                DecodeIsoVar(new DecodeBitArray(layer.VarData));
            }
            else
            {
                // The non-ISO layout has no checksum to check, so both flags are set to true.
                _checksumFixOK = _checksumVarOK = true;
                DecodeNoIso(fixBit);
            }
            return DecodeStatus.Success;
        }

        private void DecodeIsoFix(DecodeBitArray fixBit)
        {
            // V3 has 16-bit ticket numbers and a 32-bit NoProg ahead of the times; V1 has 8-bit
            // numbers and an 18-bit NoProg at the end.
            fixBit.SetStartBitIndex(25);
            int numberBits = OpenBitmapV3 ? 16 : 8;
            bm.Vip = (byte)fixBit.GetNextInt32(5);
            bm.PsLsBits = (byte)fixBit.GetNextInt32(2);
            bm.LeftNumber = (byte)fixBit.GetNextInt32(numberBits);
            bm.RightNumber = (byte)fixBit.GetNextInt32(numberBits);
            if (OpenBitmapV3)
            {
                bm.NoProg = fixBit.GetNextInt32(32);
                bm.CashComputer = (byte)fixBit.GetNextInt32(8);
            }
            bm.TimeValue = (byte)fixBit.GetNextInt32(8);
            bm.TimeType = (byte)fixBit.GetNextInt32(4);
            bm.Graduation = (byte)fixBit.GetNextInt32(4);
            byte hour = (byte)fixBit.GetNextInt32(5);
            // Minutes are stored in 2-minute steps: 17 reads as 34.
            byte minute = (byte)(fixBit.GetNextInt32(5) * 2);
            if (!OpenBitmapV3)
            {
                bm.CashComputer = (byte)fixBit.GetNextInt32(8);
                bm.NoProg = fixBit.GetNextInt32(18);
            }
            // Only masks 25 and 50 keep the time from the fixed part; for other masks it is read
            // and dropped.
            switch (bm.MaskNumber)
            {
                case 25:
                    bm25.DTHour = hour;
                    bm25.DTMinute = minute;
                    break;
                case 50:
                    bm50.DTHour = hour;
                    bm50.DTMinute = minute;
                    break;
            }
        }

        /// <summary>
        /// Reads the fields in the order CodeSki.PrepareDataIso writes them, so that the checksum
        /// bits are gathered in the same order.
        /// </summary>
        private void DecodeIsoVar(DecodeBitArray varBit)
        {
            // The wrapper tracks the read position and appends each field read with true to the
            // checksum bits, in read order.
            var v = new DecodeBitArrayWithChecksum(varBit);
            int checksum = 0;
            // The first 4 bits of the variable part are passed over for every mask; mask 54 then
            // moves with SetStart.
            v.SkipBits(4);
            switch (bm.MaskNumber)
            {
                case 14:
                    bm.BTMonth = (byte)v.GetInt32(4, true);
                    bm.BTDay = (byte)v.GetInt32(5, true);
                    bm.Transaction = (byte)v.GetInt32(4, true);
                    bm.UseCounter = (byte)v.GetInt32(3, true);
                    // The checksum is read with false, so its own bits stay out of the checksum
                    // input.
                    checksum = v.GetInt32(8, false);
                    v.SkipBits(3);
                    bm.Position = (byte)v.GetInt32(4, true);
                    bm.BTHour = (byte)v.GetInt32(5, true);
                    bm.BTMinute = (byte)(v.GetInt32(5, true) * 2);
                    bm.CompanyOffset = (byte)v.GetInt32(7, true);
                    // The account is stored halved: 100 read back gives 200.
                    bm14.HoursAccount = v.GetInt32(12, true) << 1;
                    break;
                case 25:
                    bm.BTMonth = (byte)v.GetInt32(4, true);
                    bm.BTDay = (byte)v.GetInt32(5, true);
                    bm25.FirstEntry = v.GetInt32(11, true);
                    bm25.Account1 = v.GetInt32(14, true);
                    bm25.Account3 = v.GetInt32(9, true);
                    bm25.LastDebitHour = (byte)v.GetInt32(5, true);
                    bm25.HourAccountToday = (byte)v.GetInt32(4, true);
                    checksum = v.GetInt32(8, false);
                    bm25.Account2 = v.GetInt32(6, true);
                    // Fields after Account2 are read with false, so they lie outside the mask 25
                    // checksum.
                    bm.Position = (byte)v.GetInt32(4, false);
                    bm.BTHour = (byte)v.GetInt32(5, false);
                    bm.BTMinute = (byte)(v.GetInt32(5, false) * 2);
                    bm.CompanyOffset = (byte)v.GetInt32(7, false);
                    v.SkipBits(26);
                    bm.UseCounter = (byte)v.GetInt32(3, false);
                    bm.Transaction = (byte)v.GetInt32(4, false);
                    break;
                case 50:
                    // Masks 50 and 51 start with the deposit date.
                    DepositMonthSince1996Var = v.GetInt32(8, true);
                    DepositDayVar = v.GetInt32(5, true);
                    v.SkipBits(8);
                    bm.BTMonth = (byte)v.GetInt32(4, true);
                    bm.BTDay = (byte)v.GetInt32(5, true);
                    checksum = v.GetInt32(8, false);
                    break;
                case 51:
                    DepositMonthSince1996Var = v.GetInt32(8, true);
                    DepositDayVar = v.GetInt32(5, true);
                    bm51.RemainingDays = v.GetInt32(6, true);
                    bm.BTMonth = (byte)v.GetInt32(4, true);
                    bm.BTDay = (byte)v.GetInt32(5, true);
                    bm51.FirstEntry = v.GetInt32(8, true);
                    checksum = v.GetInt32(8, false);
                    break;
                case 52:
                    bm.BTMonth = (byte)v.GetInt32(4, true);
                    bm.BTDay = (byte)v.GetInt32(5, true);
                    bm.BTHour = (byte)v.GetInt32(5, true);
                    bm.BTMinute = (byte)(v.GetInt32(5, true) * 2);
                    bm.Position = (byte)v.GetInt32(4, true);
                    bm52.RemainingPoints = v.GetInt32(16, true);
                    v.SkipBits(6);
                    bm.CompanyOffset = (byte)v.GetInt32(7, true);
                    checksum = v.GetInt32(8, false);
                    // RemainingPoints stands a second time after the checksum slot.
                    bm52.RemainingPoints = v.GetInt32(16, true);
                    v.SkipBits(6);
                    bm.Transaction = (byte)v.GetInt32(4, true);
                    bm.UseCounter = (byte)v.GetInt32(3, true);
                    break;
                case 53:
                    // For mask 53 the checksum comes right after the 4 skipped bits, and covers
                    // only the sections and Transaction.
                    checksum = v.GetInt32(8, false);
                    v.SkipBits(20);
                    for (var i = 0; i < bm53.Sections.Length; ++i)
                    {
                        bm53.Sections[i] = v.GetInt32(4, true);
                    }
                    bm.Transaction = (byte)v.GetInt32(4, true);
                    break;
                case 54:
                    // SetStart jumps to a byte and bit position, so mask 54 reads its deposit date
                    // first and then goes back to byte 0. The checksum therefore takes those bits
                    // in this order, not in their order in the data.
                    v.SetStart(6, 5);
                    DepositMonthSince1996Var = v.GetInt32(8, true);
                    DepositDayVar = v.GetInt32(5, true);
                    v.SetStart(0, 3);
                    bm.BTMonth = (byte)v.GetInt32(4, true);
                    bm.BTDay = (byte)v.GetInt32(5, true);
                    bm54.RawData = v.GetInt32(29, true);
                    checksum = v.GetInt32(8, false);
                    break;
            }
            switch (bm.MaskNumber)
            {
                case 50:
                case 51:
                case 54:
                    // For masks 50, 51 and 54 the position, time, company, counter and transaction
                    // fields start at byte 8, bit 7, and are all outside the checksum.
                    v.SetStart(8, 7);
                    bm.Position = (byte)v.GetInt32(4, false);
                    bm.BTHour = (byte)v.GetInt32(5, false);
                    bm.BTMinute = (byte)(v.GetInt32(5, false) * 2);
                    bm.CompanyOffset = (byte)v.GetInt32(7, false);
                    bm.UseCounter = (byte)v.GetInt32(3, false);
                    bm.Transaction = (byte)v.GetInt32(4, false);
                    break;
            }
            // The checksum covers exactly CountBitChecksum bits, the ones read with true, so the
            // padding zeros after them have no effect.
            _checksumVarOK = SkiHelper.CalcChecksumIsoVar(v.ChecksumByteArray, v.CountBitChecksum) == checksum;
        }

        /// <summary>
        /// Reads the fields where CodeSki.PrepareDataNoIso writes them, joining again the ones that
        /// it splits.
        /// </summary>
        private void DecodeNoIso(DecodeBitArray fixBit)
        {
            if (bm.MaskNumber == 14)
            {
                // These overloads take a byte, a bit within it and a bit count, so fields are
                // found by position and not in sequence.
                bm.CashComputer = (byte)fixBit.GetInt32(16, 6, 6);
                bm.Transaction = (byte)fixBit.GetInt32(7, 6, 4);
                bm.NoProg = fixBit.GetInt32(9, 0, 18);
                bm.PsLsBits = (byte)fixBit.GetInt32(13, 6, 2);
                bm.Graduation = (byte)fixBit.GetInt32(13, 4, 4);
                bm.TimeType = (byte)fixBit.GetInt32(2, 1, 4);
                bm.TimeValue = (byte)fixBit.GetInt32(12, 6, 8);
                bm.LeftNumber = (byte)fixBit.GetInt32(13, 0, 8);
                bm.RightNumber = (byte)fixBit.GetInt32(14, 0, 8);
                bm.Position = (byte)fixBit.GetInt32(3, 2, 3);
                bm.BTMonth = (byte)fixBit.GetInt32(8, 7, 2);
                bm.BTDay = (byte)fixBit.GetInt32(8, 5, 5);
                bm.BTHour = (byte)fixBit.GetInt32(4, 7, 5);
                bm.BTMinute = (byte)(fixBit.GetInt32(4, 2, 5) * 2);
                // The company offset is split in two: the low 5 bits are at byte 5 and the top 2
                // bits at byte 8. 3 and 1 give 3 | 32 = 35.
                bm.CompanyOffset = (byte)(fixBit.GetInt32(5, 5, 5) | fixBit.GetInt32(8, 0, 2) << 5);
                bm.UseCounter = (byte)fixBit.GetInt32(7, 2, 3);
                // Vip is split the same way: the low 3 bits are at byte 3 and the top 2 bits at
                // byte 15.
                bm.Vip = (byte)(fixBit.GetInt32(3, 5, 3) | fixBit.GetInt32(15, 0, 2) << 3);
                bm.Checksum = (byte)fixBit.GetInt32(9, 4, 4);
            }
            else
            {
                bm.CashComputer = (byte)fixBit.GetInt32(2, 1, 7);
                bm.Transaction = (byte)fixBit.GetInt32(7, 2, 3);
                bm.NoProg = fixBit.GetInt32(10, 5, 18);
                bm.PsLsBits = (byte)fixBit.GetInt32(12, 3, 2);
                bm.Graduation = (byte)fixBit.GetInt32(12, 1, 4);
                bm.TimeType = (byte)fixBit.GetInt32(13, 5, 4);
                bm.TimeValue = (byte)fixBit.GetInt32(13, 1, 8);
                bm.LeftNumber = (byte)fixBit.GetInt32(14, 1, 8);
                bm.RightNumber = (byte)fixBit.GetInt32(15, 1, 8);
                // Mask 53 keeps no use fields here; its sections take those bits from byte 3, bit
                // 2.
                if (bm.MaskNumber != 53)
                {
                    bm.Position = (byte)fixBit.GetInt32(3, 2, 3);
                    bm.BTMonth = (byte)fixBit.GetInt32(4, 7, 4);
                    bm.BTDay = (byte)fixBit.GetInt32(4, 3, 5);
                    bm.BTHour = (byte)fixBit.GetInt32(5, 6, 5);
                    bm.BTMinute = (byte)(fixBit.GetInt32(5, 1, 5) * 2);
                    bm.CompanyOffset = (byte)fixBit.GetInt32(6, 4, 7);
                    bm.UseCounter = (byte)fixBit.GetInt32(7, 5, 3);
                }
            }
            switch (bm.MaskNumber)
            {
                case 14:
                    // Bits 1 to 10 are at byte 5 and bits 11 and 12 at byte 9, with bit 0 always
                    // 0. 5 and 1 give 10 | 2048 = 2058.
                    bm14.HoursAccount = fixBit.GetInt32(5, 0, 10) << 1 | fixBit.GetInt32(9, 6, 2) << 11;
                    break;
                case 50:
                    bm50.DTHour = (byte)fixBit.GetInt32(9, 7, 5);
                    bm50.DTMinute = (byte)(fixBit.GetInt32(9, 2, 5) * 2);
                    break;
                case 51:
                    bm51.RemainingDays = fixBit.GetInt32(8, 6, 6);
                    bm51.FirstEntry = fixBit.GetInt32(8, 0, 8);
                    break;
                case 52:
                    bm52.RemainingPoints = fixBit.GetInt32(8, 6, 16);
                    break;
                case 53:
                    {
                        // Each section is 4 bits long, placed one after another from byte 3, bit
                        // 2.
                        var bitIndex = DecodeBitArray.MakeLogicalBitIndex(3, 2);
                        for (var j = 0; j < bm53.Sections.Length; ++j)
                        {
                            bm53.Sections[j] = fixBit.GetInt32(bitIndex, 4);
                            bitIndex += 4;
                        }
                        break;
                    }
                case 54:
                    // The 16 bits that hold RemainingPoints for mask 52 hold RawData for mask 54.
                    bm54.RawData = fixBit.GetInt32(8, 6, 16);
                    break;
            }
        }
    }
}
