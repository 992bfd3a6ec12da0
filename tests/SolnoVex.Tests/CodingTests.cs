/*
 * Round-trips the smaller coders: the handshake barcode, the loyalty and rental layers on an ISO
 * chip and a 125 kHz chip, and the mask-54 area packing of CodeSki. Each layer test codes a new
 * layer and decodes it. It then updates it into a second layer and checks that the first layer is
 * left as it was. Finally it cuts the data short and expects a DecodeException. The OCC and ski
 * tests also use NewCarrier.
 */
using System;
using SolnoVex.Coding;
using SolnoVex.Coding.Handshake;
using SolnoVex.Coding.Loyalty;
using SolnoVex.Coding.Rental;
using SolnoVex.Coding.Ski;
using Xunit;

namespace SolnoVex.Tests
{
    public class CodingTests
    {
        /// <summary>
        /// The reading unit is the same for every caller; only chipId and serialNumber vary.
        /// </summary>
        internal static RFDataCarrier NewCarrier(byte chipId, ulong serialNumber = 0x04A1B2C3D4E5F6)
        {
            return new RFDataCarrier(new RFDataCarrierDescriptor { ChipId = chipId, SerialNumber = serialNumber }, ReadingUnit.Internal13MHz);
        }

        [Fact]
        public void HandshakeBarcodeRoundTrips()
        {
            var hs = new bm_HS2
            {
                IssuerID = 17, CompanyID = 5000, CashDeskID = 99, TicketID = 1000001,
                ProductCategory = (byte)'Z', PersonCategory = (byte)'7', ValidityType = (byte)'A', ValidityTypeNumber = 200
            };
            string barcode = hs.ToBarcodeString();

            // The barcode is 22 characters long. Dropping its first character must fail as
            // InvalidData rather than decode to other values.
            Assert.Equal(22, barcode.Length);
            Assert.Equal(hs, bm_HS2.FromBarcodeString(barcode));
            var ex = Assert.Throws<DecodeException>(() => bm_HS2.FromBarcodeString(barcode.Substring(1)));
            Assert.Equal(DecodeError.InvalidData, ex.Error);
        }

        [Theory]
        [InlineData(KDHelper.ChipIdIso14443)]
        [InlineData(KDHelper.ChipId125KHz)]
        public void LoyaltyLayerCodesUpdatesAndDecodes(byte chipId)
        {
            RFDataCarrier carrier = NewCarrier(chipId);
            var bm = new bm_client { nClientCode = 123456, nCardType = 3, ContractCode = "AB" };
            // Company 9, checked again on the update below, and an expiry of 1 March 2027.
            RFLayer layer = CodeLoyalty.MakeNewLayer(carrier, 9, true, bm, new DateTime(2027, 3, 1));

            bm_client decoded = CodeLoyalty.DecodeLayer(layer);
            Assert.Equal((123456, 3, "AB"), (decoded.nClientCode, decoded.nCardType, decoded.ContractCode));
            // The fixed part takes 40 bits on an ISO chip and 88 bits on a 125 kHz chip.
            Assert.Equal(KDHelper.IsChipIso(chipId) ? 40 : 88, layer.DataBitCount);

            bm.ContractCode = "XYZVWU";
            RFLayer updated = CodeLoyalty.UpdateLayer(layer, bm, new DateTime(2028, 3, 1));
            // Six characters are given, but only the first five come back.
            Assert.Equal("XYZVW", CodeLoyalty.DecodeLayer(updated).ContractCode);
            // UpdateLayer returns a new layer; the first layer still decodes to the old code.
            Assert.Equal("AB", CodeLoyalty.DecodeLayer(layer).ContractCode);
            Assert.Equal((LayerActionEnum.Update, 27, 9), (updated.LayerAction, updated.ApplicationNumber, updated.CompanyNumber));

            // Data too short for the layout must raise a DecodeException.
            updated.Data = new byte[2];
            updated.VarData = new byte[1];
            Assert.Throws<DecodeException>(() => CodeLoyalty.DecodeLayer(updated));
        }

        [Theory]
        [InlineData(KDHelper.ChipIdIso15693)]
        [InlineData(KDHelper.ChipId125KHz)]
        public void RentalLayerKeepsEveryDivision(byte chipId)
        {
            RFDataCarrier carrier = NewCarrier(chipId);
            // Only divisions 0, 1 and 5 are filled. The others stay default and must still compare
            // equal after decoding.
            var bm = new bm_rental { Divisions = new bm_rental_div[bm_rental.NB_DIVISIONS] };
            bm.Divisions[0] = new bm_rental_div { nDivisionState = DIVISION_STATE.DIV_TICKET, bStick = 1, TicketCode = "9876543210" };
            // int.MaxValue checks that the article code keeps all of its bits.
            bm.Divisions[1] = new bm_rental_div { nDivisionState = DIVISION_STATE.DIV_ARTICLE, nArticleCode = int.MaxValue };
            bm.Divisions[5] = new bm_rental_div { nDivisionState = DIVISION_STATE.DIV_ARTICLE, bStick = 1, nArticleCode = 77 };
            RFLayer layer = CodeRental.MakeNewLayer(carrier, 3, false, bm, new DateTime(2027, 1, 1));

            // An ISO chip splits the rental data into 112 fixed and 110 variable bits, while a 125
            // kHz chip holds all 222 bits in the fixed part.
            Assert.Equal(KDHelper.IsChipIso(chipId) ? (112, 110) : (222, 0), (layer.DataBitCount, layer.VarDataBitCount));
            Assert.Equal(bm.Divisions, CodeRental.DecodeLayer(layer).Divisions);

            bm.Divisions[5].nArticleCode = 78;
            RFLayer updated = CodeRental.UpdateLayer(layer, bm, new DateTime(2028, 1, 1));
            Assert.Equal(bm.Divisions, CodeRental.DecodeLayer(updated).Divisions);
            // The update leaves the first layer's article code at 77.
            Assert.Equal(77, CodeRental.DecodeLayer(layer).Divisions[5].nArticleCode);

            updated.Data = new byte[2];
            Assert.Throws<DecodeException>(() => CodeRental.DecodeLayer(updated));
        }

        [Fact]
        public void Mask54AreasEncodeAndDecode()
        {
            var code = new CodeSki();
            code.mm54[0] = new sd_mask54_area { Len = 8, Marker = true, Days = 100 };
            code.mm54[1] = new sd_mask54_area { Len = 20, Marker = false, Days = 300000 };
            code.mm54[2] = new sd_mask54_area { Len = 4, Marker = true, Days = 5 };
            // Packs the three areas into bm54.RawData.
            code.UpdateMask54RawData();

            var areas = new sd_mask54_area[CodeMask54.MAX_AREA];
            for (int i = 0; i < 3; i++)
            {
                // Only Len is copied, so Decode is given the lengths and must fill Marker and Days
                // from the raw value alone.
                areas[i].Len = code.mm54[i].Len;
            }
            Assert.True(CodeMask54.Decode(areas, code.bm54.RawData));
            Assert.Equal(code.mm54, areas);

            code.mm54[3] = new sd_mask54_area { Len = 1, Marker = true };
            // With a fourth area of Len 1 added, Encode is expected to give 0, and Decode of the
            // raw value -1 is expected to fail.
            Assert.Equal(0, CodeMask54.Encode(code.mm54));
            Assert.False(CodeMask54.Decode(code.mm54, -1));
        }
    }
}
