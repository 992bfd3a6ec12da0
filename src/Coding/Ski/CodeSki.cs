/*
 * Builds and rewrites the encrypted data of a ski application layer on an RF data carrier, working
 * from the bitmap structures held in the public fields. MakeNewLayer and UpdateLayer first load
 * the expiration and deposit dates into the nSet* fields. They then fill _fixBit, plus _varBit on
 * ISO chips, through PrepareDataIso or PrepareDataNoIso, and finish with PutDataInLayer, which
 * stores the bits and encrypts them with SDCrypt. The Set* date methods only record intent in
 * private fields, so they must be called before MakeNewLayer or UpdateLayer. RecodeLayer
 * re-encrypts a layer that moves to another carrier.
 */
using System;
using SolnoVex.Coding;
using SolnoVex.Coding.Ski;

namespace SolnoVex.Coding.Ski
{
    public class CodeSki
    {
        /// <summary>
        /// Fields shared by every mask: identity, tariff and last-use data, written in a different
        /// layout for each chip type and mask.
        /// </summary>
        public bm_skidata bm;
        /// <summary>
        /// Mask-specific data; each is read only when bm.MaskNumber selects that mask.
        /// </summary>
        public bm_mask14 bm14;
        public bm_mask25 bm25;
        public bm_mask50 bm50;
        public bm_mask51 bm51;
        public bm_mask52 bm52;
        public bm_mask53 bm53;
        public bm_mask54 bm54;
        /// <summary>
        /// Area list for mask 54; it reaches the chip only after UpdateMask54RawData has packed it
        /// into bm54.RawData.
        /// </summary>
        public sd_mask54_area[] mm54;

        public CodeSki()
        {
            bm53.Initialize();
            mm54 = new sd_mask54_area[CodeMask54.MAX_AREA];
        }


        /// <summary>
        /// These flags are set by the Set* methods and never cleared, so they keep affecting every
        /// later UpdateLayer call on this instance.
        /// </summary>
        private bool _SetNewExpirationDate;
        private bool _SetNewExpirationDateAndDeposit;
        /// <summary>
        /// Working bit buffers, rebuilt by each MakeNewLayer or UpdateLayer call; _varBit stays
        /// null for non-ISO chips.
        /// </summary>
        private CodeBitArray _fixBit;
        private CodeBitArray _varBit;
        private KD_TIME _NewExpirationDate;
        private KD_TIME _NewDepositDate;
        /// <summary>
        /// Date values staged by MakeNewLayer or UpdateLayer and read by the PrepareData methods;
        /// they are not meaningful before one of those calls.
        /// </summary>
        int nSetExpirationMonthSince1996;
        int nSetExpirationDay;
        int nSetDepositMonthSince1996Var;
        int nSetDepositDayVar;

		/// <summary>
		/// Clears the deposit date to (0, 0), so a layer created afterwards carries no deposit
		/// date.
		/// </summary>
		public void SetExpirationDate(KD_TIME tm)
		{
			_SetNewExpirationDate = true;
			_NewExpirationDate = tm;
            _NewDepositDate = new KD_TIME(0, 0);
        }

		public void SetExpirationDate(DateTime date, bool isDeposit)
		{
			SetExpirationDate(new KD_TIME(date, isDeposit));
		}

		public void SetExpirationDateAndDeposit(KD_TIME expirationDate, KD_TIME depositDate)
		{
			_SetNewExpirationDateAndDeposit = true;
			_NewExpirationDate = expirationDate;
			_NewDepositDate = depositDate;
		}

		/// <summary>
		/// Must run before MakeNewLayer or UpdateLayer whenever mm54 has changed, because both
		/// PrepareData methods read bm54.RawData, not mm54.
		/// </summary>
		public void UpdateMask54RawData()
		{
			bm54.RawData = CodeMask54.Encode(mm54);
		}

		/// <summary>
		/// Usage and history fields are always copied. Identity and tariff fields are copied only
		/// when copyAlsoFixData is true. MaskNumber and Checksum are never copied.
		/// </summary>
		public void CopyFromExistingLayer(bm_skidata data, bool copyAlsoFixData)
		{
			if (copyAlsoFixData)
			{
				bm.RightNumber = data.RightNumber;
				bm.LeftNumber = data.LeftNumber;
				bm.NoProg = data.NoProg;
				bm.CashComputer = data.CashComputer;
				bm.Vip = data.Vip;
				bm.TimeType = data.TimeType;
				bm.TimeValue = data.TimeValue;
				bm.Graduation = data.Graduation;
				bm.PsLsBits = data.PsLsBits;
			}

			bm.BTDay = data.BTDay;
			bm.BTMonth = data.BTMonth;
			bm.BTHour = data.BTHour;
			bm.BTMinute = data.BTMinute;
			bm.Position = data.Position;
			bm.Transaction = data.Transaction;
			bm.UseCounter = data.UseCounter;
			bm.CompanyOffset = data.CompanyOffset;
		}

		/// <summary>
		/// Accepts masks 14, 25 and 50 through 54; any other number makes MakeNewLayer and
		/// UpdateLayer throw.
		/// </summary>
		private bool IsMaskValid()
		{
			return (bm.MaskNumber >= 50 && bm.MaskNumber <= 54) ||
			       bm.MaskNumber == 14 ||
			       bm.MaskNumber == 25;
		}

		/// <summary>
		/// Layers of other applications are returned as a plain copy. Ski layers are decrypted in
		/// place with the old carrier's chip id and serial number, then encrypted with the new
		/// carrier's.
		/// </summary>
		public static RFLayer RecodeLayer(RFDataCarrier datacarrier, RFLayer oldLayer)
		{
			var newLayer = new RFLayer(oldLayer, datacarrier);
			if (KDHelper.IsApplicationSki(oldLayer.ApplicationNumber))
			{
				SDCrypt.SDCryptDatacarrier(false,
										   oldLayer.DataCarrier.Descriptor.ChipId,
										   oldLayer.ApplicationNumber,
										   oldLayer.DataCarrier.Descriptor.SerialNumber,
										   newLayer.Data);

				SDCrypt.SDCryptDatacarrier(true,
										   newLayer.DataCarrier.Descriptor.ChipId,
										   newLayer.ApplicationNumber,
										   newLayer.DataCarrier.Descriptor.SerialNumber,
										   newLayer.Data);
			}
			return newLayer;
		}

		public RFLayer MakeNewLayer(RFDataCarrier datacarrier, int applicationId, int companyId, bool deleteExisting, bool enableOpenBitmapsV3)
		{
			if (!IsMaskValid())
			{
				throw new Exception("CodeSki.MakeNewLayer error: invalid mask " + bm.MaskNumber);
			}
			if (deleteExisting)
			{
				datacarrier.MarkLayerForDeletionIfExist(applicationId, companyId);
			}
			// The dates come from the Set* calls; the flags are not checked here.
			byte chipId = datacarrier.Descriptor.ChipId;
			nSetExpirationDay = _NewExpirationDate.Day;
			nSetExpirationMonthSince1996 = _NewExpirationDate.MonthSince1996;
			nSetDepositDayVar = _NewDepositDate.Day;
			nSetDepositMonthSince1996Var = _NewDepositDate.MonthSince1996;
			if (KDHelper.IsChipIso(chipId))
			{
				// Bitmap version 3 applies only to masks 50–54; masks 14 and 25 always use the V1
				// fixed size even when V3 is enabled.
				bool openBitmapsV3 = enableOpenBitmapsV3 && (bm.MaskNumber >= 50 && bm.MaskNumber <= 54);
				_fixBit = new CodeBitArray(openBitmapsV3 ? SkiHelper.NB_BITS_ISO_FIX_V3 : SkiHelper.NB_BITS_ISO_FIX_V1);
				_varBit = new CodeBitArray(SkiHelper.GetNumBitIsoVar(bm.MaskNumber));
				PrepareDataIso(openBitmapsV3);
			}
			else
			{
				_fixBit = new CodeBitArray(SkiHelper.NB_BITS_NON_ISO);
				_varBit = null;
				PrepareDataNoIso(applicationId, companyId);
			}
			// The layer is filled and encrypted only after the bit buffers are complete, and it is
			// always created as layer number 0.
			RFLayer layer = datacarrier.CreateNewlayer();
			layer.ApplicationNumber = applicationId;
			layer.CompanyNumber = companyId;
			layer.LayerNumber = 0;
			PutDataInLayer(layer);
			return layer;
		}

		/// <summary>
		/// Encryption has to come last, after both fix and var data are in layer.Data; var data is
		/// skipped when _varBit is null.
		/// </summary>
		private void PutDataInLayer(RFLayer layer)
		{
			layer.SetFixDataWithExpiryDate(_fixBit.ToByteArray());
			layer.DataBitCount = _fixBit.Length;
			if (_varBit != null)
			{
				layer.VarData = _varBit.ToByteArray();
				layer.VarDataBitCount = _varBit.Length;
			}
			SDCrypt.SDCryptDatacarrier(true,
									   layer.DataCarrier.Descriptor.ChipId,
									   layer.ApplicationNumber,
									   layer.DataCarrier.Descriptor.SerialNumber,
									   layer.Data);
		}

		public RFLayer UpdateLayer(RFLayer layerToBeUpdated)
		{
			if (!IsMaskValid())
			{
				throw new Exception("CodeSki.UpdateLayer error: invalid mask " + bm.MaskNumber);
			}
			RFDataCarrierDescriptor descriptor = layerToBeUpdated.DataCarrier.Descriptor;
			// Works on a copy, so the original layer stays encrypted for DecodeSki, which reads it
			// below.
			RFLayer layer = new RFLayer(layerToBeUpdated, true);
			SDCrypt.SDCryptDatacarrier(false, descriptor.ChipId, layer.ApplicationNumber, descriptor.SerialNumber, layer.Data);
			// Starts from the existing decrypted bits, so any bit that PrepareData does not
			// rewrite keeps its current value.
			_fixBit = new CodeBitArray(layer.Data, layer.DataBitCount);
			nSetDepositDayVar = _NewDepositDate.Day;
			nSetDepositMonthSince1996Var = _NewDepositDate.MonthSince1996;
			DecodeSki decodeSki = new DecodeSki(layerToBeUpdated);
			// The dates already on the card are the defaults; the flags below decide which of them
			// are replaced.
			nSetExpirationDay = decodeSki.ExpirationDay;
			nSetExpirationMonthSince1996 = decodeSki.ExpirationMonthSince1996;
			nSetDepositDayVar = decodeSki.DepositDayVar;
			nSetDepositMonthSince1996Var = decodeSki.DepositMonthSince1996Var;
			if (KDHelper.IsChipIso(descriptor.ChipId))
			{
				if (_SetNewExpirationDateAndDeposit)
				{
					nSetExpirationDay = _NewExpirationDate.Day;
					nSetExpirationMonthSince1996 = _NewExpirationDate.MonthSince1996;
					nSetDepositDayVar = _NewDepositDate.Day;
					nSetDepositMonthSince1996Var = _NewDepositDate.MonthSince1996;
				}
				else if (_SetNewExpirationDate)
				{
					// A new single date replaces the expiration date unless the card has an
					// expiration day of 0 and a nonzero deposit month. Example: decoded
					// ExpirationDay 0 and DepositMonthSince1996Var 350 send the new date to the
					// deposit fields instead.
					if (decodeSki.ExpirationDay != 0 || decodeSki.DepositMonthSince1996Var == 0)
					{
						nSetExpirationDay = _NewExpirationDate.Day;
						nSetExpirationMonthSince1996 = _NewExpirationDate.MonthSince1996;
					}
					else
					{
						nSetDepositDayVar = _NewExpirationDate.Day;
						nSetDepositMonthSince1996Var = _NewExpirationDate.MonthSince1996;
					}
				}
				_varBit = new CodeBitArray(layer.VarData, layer.VarDataBitCount);
				PrepareDataIso(decodeSki.OpenBitmapV3);
			}
			else
			{
				// Non-ISO layers have no var data, so either flag changes only the expiration date
				// and any deposit date is dropped.
				if (_SetNewExpirationDate || _SetNewExpirationDateAndDeposit)
				{
					nSetExpirationDay = _NewExpirationDate.Day;
					nSetExpirationMonthSince1996 = _NewExpirationDate.MonthSince1996;
				}
				_varBit = null;
				PrepareDataNoIso(layer.ApplicationNumber, layer.CompanyNumber);
			}
			PutDataInLayer(layer);
			return layer;
		}

		/// <summary>
		/// Writes the whole non-ISO layout into _fixBit, using fixed byte/bit positions for each
		/// field.
		/// </summary>
		private void PrepareDataNoIso(int applicationId, int companyId)
		{
			// A negative expiration month leaves the existing expiration bits untouched.
			if (nSetExpirationMonthSince1996 >= 0)
			{
				_fixBit.SetBits(0, 8, nSetExpirationMonthSince1996);
				_fixBit.SetBits(1, 7, 5, nSetExpirationDay);
			}
			_fixBit.SetBits(18, 3, 9, applicationId);
			_fixBit.SetBits(16, 0, 13, companyId);
			_fixBit.SetBits(2, 7, 6, bm.MaskNumber);
			// Mask 14 uses its own positions. CompanyOffset and Vip are split across two places:
			// for CompanyOffset 100, the value shifted right by 5 gives 3 for the second field;
			// for Vip 12, the value shifted right by 3 gives 1.
			if (bm.MaskNumber == 14)
			{
				_fixBit.SetBits(16, 6, 6, bm.CashComputer);
				_fixBit.SetBits(7, 6, 4, bm.Transaction);
				_fixBit.SetBits(9, 0, 18, bm.NoProg);
				_fixBit.SetBits(13, 6, 2, bm.PsLsBits);
				_fixBit.SetBits(13, 4, 4, bm.Graduation);
				_fixBit.SetBits(2, 1, 4, bm.TimeType);
				_fixBit.SetBits(12, 6, 8, bm.TimeValue);
				_fixBit.SetBits(13, 0, 8, bm.LeftNumber);
				_fixBit.SetBits(14, 0, 8, bm.RightNumber);
				_fixBit.SetBits(3, 2, 3, bm.Position);
				_fixBit.SetBits(8, 7, 2, bm.BTMonth);
				_fixBit.SetBits(8, 5, 5, bm.BTDay);
				_fixBit.SetBits(4, 7, 5, bm.BTHour);
				// Minutes are stored halved, so the resolution is two minutes; minute 37 is stored
				// as 18.
				_fixBit.SetBits(4, 2, 5, bm.BTMinute / 2);
				_fixBit.SetBits(5, 5, 5, bm.CompanyOffset);
				_fixBit.SetBits(8, 0, 2, bm.CompanyOffset >> 5);
				_fixBit.SetBits(7, 2, 3, bm.UseCounter);
				_fixBit.SetBits(3, 5, 3, bm.Vip);
				_fixBit.SetBits(15, 0, 2, bm.Vip >> 3);
				_fixBit.SetBits(9, 4, 4, bm.Checksum);
			}
			else
			{
				_fixBit.SetBits(2, 1, 7, bm.CashComputer);
				_fixBit.SetBits(7, 2, 3, bm.Transaction);
				_fixBit.SetBits(10, 5, 18, bm.NoProg);
				_fixBit.SetBits(12, 3, 2, bm.PsLsBits);
				_fixBit.SetBits(12, 1, 4, bm.Graduation);
				_fixBit.SetBits(13, 5, 4, bm.TimeType);
				_fixBit.SetBits(13, 1, 8, bm.TimeValue);
				_fixBit.SetBits(14, 1, 8, bm.LeftNumber);
				_fixBit.SetBits(15, 1, 8, bm.RightNumber);
				// Mask 53 skips the position and last-use block, because its sections are written
				// over that area below.
				if (bm.MaskNumber != 53)
				{
					_fixBit.SetBits(3, 2, 3, bm.Position);
					_fixBit.SetBits(4, 7, 4, bm.BTMonth);
					_fixBit.SetBits(4, 3, 5, bm.BTDay);
					_fixBit.SetBits(5, 6, 5, bm.BTHour);
					_fixBit.SetBits(5, 1, 5, bm.BTMinute / 2);
					_fixBit.SetBits(6, 4, 7, bm.CompanyOffset);
					_fixBit.SetBits(7, 5, 3, bm.UseCounter);
				}
			}
			// Mask 25 has no case here, so only the common fields are written for it.
			switch (bm.MaskNumber)
			{
				case 14:
					// HoursAccount loses its lowest bit. Bits 1–10 go into the 10-bit field, and
					// the value shifted right by 11 supplies the 2 bits above them.
					_fixBit.SetBits(5, 0, 10, bm14.HoursAccount >> 1);
					_fixBit.SetBits(9, 6, 2, bm14.HoursAccount >> 11);
					break;
				case 50:
					_fixBit.SetBits(9, 7, 5, bm50.DTHour);
					_fixBit.SetBits(9, 2, 5, bm50.DTMinute / 2);
					break;
				case 51:
					_fixBit.SetBits(8, 6, 6, bm51.RemainingDays);
					_fixBit.SetBits(8, 0, 8, bm51.FirstEntry);
					break;
				case 52:
					_fixBit.SetBits(8, 6, 16, bm52.RemainingPoints);
					break;
				case 53:
					{
						// Sections are packed as consecutive 4-bit values starting at logical bit
						// (3, 2).
						var bitIndex = CodeBitArray.MakeLogicalBitIndex(3, 2);
						for (var j = 0; j < bm53.Sections.Length; ++j)
						{
							_fixBit.SetBits(bitIndex, 4, bm53.Sections[j]);
							bitIndex += 4;
						}

						break;
					}
				case 54:
					_fixBit.SetBits(8, 6, 16, bm54.RawData);
					break;
			}
		}

		/// <summary>
		/// Writes the ISO layout. The expiration date goes at the start of the fix data. The
		/// remaining fix fields are written in sequence from bit (2, 7) and end with an 8-bit
		/// checksum. The var data gets a mask-specific layout with its own checksum.
		/// </summary>
		private void PrepareDataIso(bool openBitmapsV3)
		{
			// Only masks 25 and 50 carry a departure time in the fix data; every other mask writes
			// zeros there.
			byte dtHour = 0;
			byte dtHalfMinute = 0;
			_fixBit.SetBits(0, 8, nSetExpirationMonthSince1996);
			_fixBit.SetBits(1, 7, 5, nSetExpirationDay);
			switch (bm.MaskNumber)
			{
				case 25:
					dtHour = bm25.DTHour;
					dtHalfMinute = (byte)(bm25.DTMinute / 2);
					break;
				case 50:
					dtHour = bm50.DTHour;
					dtHalfMinute = (byte)(bm50.DTMinute / 2);
					break;
			}
			var fixBits = new CodeBitArrayWithChecksum(_fixBit);
			fixBits.SetStart(2, 7);
			int numBitFix;
			byte korrLayCntFix;
			// The V3 layout widens LeftNumber and RightNumber to 16 bits and NoProg to 32 bits,
			// and changes the field order. Layer code 3 marks it, while V1 uses 2 for mask 25 and
			// 1 otherwise.
			if (bm.MaskNumber >= 50 && bm.MaskNumber <= 54 && openBitmapsV3)
			{
				numBitFix = SkiHelper.NB_BITS_ISO_FIX_V3;
				var layCodeFix = 3;
				fixBits.SetBits(6, useChecksum: false, bm.MaskNumber);
				fixBits.SetBits(3, useChecksum: false, layCodeFix);
				fixBits.SetBits(5, useChecksum: false, bm.Vip);
				fixBits.SetBits(2, useChecksum: false, bm.PsLsBits);
				fixBits.SetBits(16, useChecksum: false, bm.LeftNumber);
				fixBits.SetBits(16, useChecksum: false, bm.RightNumber);
				fixBits.SetBits(32, useChecksum: false, bm.NoProg);
				fixBits.SetBits(8, useChecksum: false, bm.CashComputer);
				fixBits.SetBits(8, useChecksum: false, bm.TimeValue);
				fixBits.SetBits(4, useChecksum: false, bm.TimeType);
				fixBits.SetBits(4, useChecksum: false, bm.Graduation);
				fixBits.SetBits(5, useChecksum: false, dtHour);
				fixBits.SetBits(5, useChecksum: false, dtHalfMinute);
			}
			else
			{
				numBitFix = SkiHelper.NB_BITS_ISO_FIX_V1;
				var layCodeFix = bm.MaskNumber == 25 ? 2 : 1;
				fixBits.SetBits(6, useChecksum: false, bm.MaskNumber);
				fixBits.SetBits(3, useChecksum: false, layCodeFix);
				fixBits.SetBits(5, useChecksum: false, bm.Vip);
				fixBits.SetBits(2, useChecksum: false, bm.PsLsBits);
				fixBits.SetBits(8, useChecksum: false, bm.LeftNumber);
				fixBits.SetBits(8, useChecksum: false, bm.RightNumber);
				fixBits.SetBits(8, useChecksum: false, bm.TimeValue);
				fixBits.SetBits(4, useChecksum: false, bm.TimeType);
				fixBits.SetBits(4, useChecksum: false, bm.Graduation);
				fixBits.SetBits(5, useChecksum: false, dtHour);
				fixBits.SetBits(5, useChecksum: false, dtHalfMinute);
				fixBits.SetBits(8, useChecksum: false, bm.CashComputer);
				fixBits.SetBits(18, useChecksum: false, bm.NoProg);
			}
			// The checksum is calculated from the finished fix data, so it must stay after every
			// fix field write.
			korrLayCntFix = SkiHelper.CalcChecksumIsoFix(_fixBit.ToByteArray(), numBitFix);
			fixBits.SetBits(8, useChecksum: false, korrLayCntFix);
			var varBits = new CodeBitArrayWithChecksum(_varBit);
			// The var data always begins with four zero bits.
			varBits.SetBits(4, useChecksum: false, 0);
			switch (bm.MaskNumber)
			{
				case 14:
					varBits.SetBits(4, useChecksum: true, bm.BTMonth);
					varBits.SetBits(5, useChecksum: true, bm.BTDay);
					varBits.SetBits(4, useChecksum: true, bm.Transaction);
					varBits.SetBits(3, useChecksum: true, bm.UseCounter);
					// Only fields written with useChecksum true feed the var checksum;
					// ReserveChecksum marks where StoreChecksum later writes it.
					varBits.ReserveChecksum();
					varBits.SkipBits(3);
					varBits.SetBits(4, useChecksum: true, bm.Position);
					varBits.SetBits(5, useChecksum: true, bm.BTHour);
					varBits.SetBits(5, useChecksum: true, bm.BTMinute / 2);
					varBits.SetBits(7, useChecksum: true, bm.CompanyOffset);
					varBits.SetBits(12, useChecksum: true, bm14.HoursAccount >> 1);
					break;
				case 25:
					varBits.SetBits(4, useChecksum: true, bm.BTMonth);
					varBits.SetBits(5, useChecksum: true, bm.BTDay);
					varBits.SetBits(11, useChecksum: true, bm25.FirstEntry);
					varBits.SetBits(14, useChecksum: true, bm25.Account1);
					varBits.SetBits(9, useChecksum: true, bm25.Account3);
					varBits.SetBits(5, useChecksum: true, bm25.LastDebitHour);
					varBits.SetBits(4, useChecksum: true, bm25.HourAccountToday);
					varBits.ReserveChecksum();
					varBits.SetBits(6, useChecksum: true, bm25.Account2);
					// From here, mask 25 fields are written outside the checksum.
					varBits.SetBits(4, useChecksum: false, bm.Position);
					varBits.SetBits(5, useChecksum: false, bm.BTHour);
					varBits.SetBits(5, useChecksum: false, bm.BTMinute / 2);
					varBits.SetBits(7, useChecksum: false, bm.CompanyOffset);
					varBits.SkipBits(26);
					varBits.SetBits(3, useChecksum: false, bm.UseCounter);
					varBits.SetBits(4, useChecksum: false, bm.Transaction);
					break;
				case 50:
					varBits.SetBits(8, useChecksum: true, nSetDepositMonthSince1996Var);
					varBits.SetBits(5, useChecksum: true, nSetDepositDayVar);
					varBits.SkipBits(8);
					varBits.SetBits(4, useChecksum: true, bm.BTMonth);
					varBits.SetBits(5, useChecksum: true, bm.BTDay);
					varBits.ReserveChecksum();
					break;
				case 51:
					varBits.SetBits(8, useChecksum: true, nSetDepositMonthSince1996Var);
					varBits.SetBits(5, useChecksum: true, nSetDepositDayVar);
					varBits.SetBits(6, useChecksum: true, bm51.RemainingDays);
					varBits.SetBits(4, useChecksum: true, bm.BTMonth);
					varBits.SetBits(5, useChecksum: true, bm.BTDay);
					varBits.SetBits(8, useChecksum: true, bm51.FirstEntry);
					varBits.ReserveChecksum();
					break;
				case 52:
					varBits.SetBits(4, useChecksum: true, bm.BTMonth);
					varBits.SetBits(5, useChecksum: true, bm.BTDay);
					varBits.SetBits(5, useChecksum: true, bm.BTHour);
					varBits.SetBits(5, useChecksum: true, bm.BTMinute / 2);
					varBits.SetBits(4, useChecksum: true, bm.Position);
					varBits.SetBits(16, useChecksum: true, bm52.RemainingPoints);
					varBits.SkipBits(6);
					varBits.SetBits(7, useChecksum: true, bm.CompanyOffset);
					varBits.ReserveChecksum();
					// RemainingPoints is written a second time after the checksum slot, and both
					// copies count toward the checksum.
					varBits.SetBits(16, useChecksum: true, bm52.RemainingPoints);
					varBits.SkipBits(6);
					varBits.SetBits(4, useChecksum: true, bm.Transaction);
					varBits.SetBits(3, useChecksum: true, bm.UseCounter);
					break;
				case 53:
					varBits.ReserveChecksum();
					varBits.SkipBits(20);
					for (var i = 0; i < bm53.Sections.Length; ++i)
					{
						varBits.SetBits(4, useChecksum: true, bm53.Sections[i]);
					}
					varBits.SetBits(4, useChecksum: true, bm.Transaction);
					break;
				case 54:
					// Mask 54 does not write sequentially: it jumps to (6, 5) for the deposit
					// date, then back to (0, 3) for the remaining fields.
					varBits.SetStart(6, 5);
					varBits.SetBits(8, useChecksum: true, nSetDepositMonthSince1996Var);
					varBits.SetBits(5, useChecksum: true, nSetDepositDayVar);
					varBits.SetStart(0, 3);
					varBits.SetBits(4, useChecksum: true, bm.BTMonth);
					varBits.SetBits(5, useChecksum: true, bm.BTDay);
					varBits.SetBits(29, useChecksum: true, bm54.RawData);
					varBits.ReserveChecksum();
					break;
			}

			// Masks 50, 51 and 54 share a trailer at (8, 7) that is written outside the checksum,
			// so changing it does not change the stored checksum.
			switch (bm.MaskNumber)
			{
				case 50:
				case 51:
				case 54:
					varBits.SetStart(8, 7);
					varBits.SetBits(4, useChecksum: false, bm.Position);
					varBits.SetBits(5, useChecksum: false, bm.BTHour);
					varBits.SetBits(5, useChecksum: false, bm.BTMinute / 2);
					varBits.SetBits(7, useChecksum: false, bm.CompanyOffset);
					varBits.SetBits(3, useChecksum: false, bm.UseCounter);
					varBits.SetBits(4, useChecksum: false, bm.Transaction);
					break;
			}

			// The checksum is computed only after every var field is written, and then stored at
			// the reserved position.
			var korrLayCntVar = SkiHelper.CalcChecksumIsoVar(varBits.ChecksumByteArray, varBits.CountBitChecksum);
			varBits.StoreChecksum(korrLayCntVar);
		}
	}
}
