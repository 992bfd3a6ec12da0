/*
 * Writes a rental record to an RF layer and reads it back through the bit array produced by
 * bm_rental. On ISO chips the bits are split into a 112-bit Data part and a 110-bit VarData part.
 * Otherwise the whole array goes into Data. DecodeLayer rejoins them the same way.
 */
using System;

namespace SolnoVex.Coding.Rental
{
    public static class CodeRental
    {
        public static RFLayer MakeNewLayer(RFDataCarrier datacarrier, int companyId, bool deleteExisting, bm_rental bm, DateTime expiryDate)        {
            if (deleteExisting)
            {
                datacarrier.MarkLayerForDeletionIfExist((int)SD_APPLICATION_ID.Rental, companyId);
            }
            RFLayer layer = datacarrier.CreateNewlayer();
            layer.DataContainsExpiryDateInfo = false;
            layer.ExpiryDate = expiryDate;
            layer.ApplicationNumber = (int)SD_APPLICATION_ID.Rental;
            layer.CompanyNumber = companyId;
            PutDataInLayer(layer, bm);
            return layer;
        }

        public static RFLayer UpdateLayer(RFLayer layerToBeUpdated, bm_rental bm, DateTime expiryDate)
        {
            // Returns a new layer built from the argument; no new data is assigned to the argument
            // here.
            RFLayer layer = new RFLayer(layerToBeUpdated, false);
            layer.ExpiryDate = expiryDate;
            PutDataInLayer(layer, bm);
            return layer;
        }

        private static void PutDataInLayer(RFLayer layer, bm_rental bm)
        {
            CodeBitArray baToEncode = bm.ToBitArray();
            if (KDHelper.IsChipIso(layer.DataCarrier.Descriptor.ChipId))
            {
                // Bits 0-111 go to Data and the 110 bits starting at index 112 go to VarData, 222
                // bits in all.
                layer.Data = baToEncode.ToByteArray(0, 112);
                layer.DataBitCount = 112;

                layer.VarData = baToEncode.ToByteArray(112, 110);
                layer.VarDataBitCount = 110;
            }
            else
            {
                layer.Data = baToEncode.ToByteArray();
                layer.DataBitCount = baToEncode.Length;

                layer.VarDataBitCount = 0;
                layer.VarData = null;
            }
        }

        public static bm_rental DecodeLayer(RFLayer layer) 
        {
            DecodeBitArray bitdata;
            try
            {
                if (KDHelper.IsChipIso(layer.DataCarrier.Descriptor.ChipId))
                {
                    // Joins the two parts with the same 112/110 split that PutDataInLayer writes.
                    bitdata = new DecodeBitArray(layer.GetData(false), 112, layer.VarData, 110);
                }
                else
                {
                    bitdata = new DecodeBitArray(layer.GetData(false));
                }

                return bm_rental.FromDecodeBitArray(bitdata);
            }
            catch (Exception ex)
            {
                // Any failure while reading is reported as DecodeException carrying both bit
                // counts and the original message.
                throw new DecodeException(DecodeError.InvalidData, $"Insufficient data - bit count: {layer.GetDataBitCount(false)}/{layer.VarDataBitCount} - {ex.Message}");
            }
        }
    }
}
