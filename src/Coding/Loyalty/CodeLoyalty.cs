/*
 * Stores a loyalty client record in an RF layer and reads it back. bm_client serializes to a
 * 5-byte fixed block and a 6-byte variable block. On ISO chips CodeLoyalty puts these in separate
 * Data and VarData areas; on other chips it concatenates them into one 11-byte Data block.
 * DecodeLayer must take the same branch to split them again.
 */
using System;

namespace SolnoVex.Coding.Loyalty
{
    public struct bm_client
    {
        public int nClientCode;
        public byte nCardType;
        public string ContractCode;

        internal byte[] ToFixByteArray()
        {
            // Byte 0 stays zero. Bytes 1-4 hold nClientCode in BitConverter byte order, and
            // FromByteArray reads it back from offset 1.
            byte[] rData = new byte[5];
            rData[0] = 0;
            BitConverter.GetBytes(nClientCode).CopyTo(rData, 1);
            return rData;
        }

        internal byte[] ToVarByteArray()
        {
            byte[] rData = new byte[6];
            rData[0] = nCardType;
            if (!String.IsNullOrEmpty(ContractCode))
            {
                // Pads with NUL and cuts to 5 characters, e.g. "AB" becomes "AB\0\0\0" and
                // "ABCDEFG" becomes "ABCDE". A null or empty code leaves those bytes zero, which
                // reads back as an empty string.
                System.Text.Encoding.ASCII.GetBytes(this.ContractCode.PadRight(5, '\0').Substring(0, 5)).CopyTo(rData, 1);
            }
            return rData;
        }

        internal byte[] ToByteArray()
        {
            byte[] data1 = ToFixByteArray();
            byte[] data2 = ToVarByteArray();
            byte[] data = new byte[data1.Length + data2.Length];
            data1.CopyTo(data, 0);
            data2.CopyTo(data, data1.Length);
            return data;
        }

        internal static bm_client FromByteArray(byte[] fixData, byte[] varData)
        {
            bm_client client = new bm_client();
            client.nClientCode = BitConverter.ToInt32(fixData, 1);
            client.nCardType = varData[0];
            // Trims the NUL padding added by ToVarByteArray.
            client.ContractCode = System.Text.Encoding.ASCII.GetString(varData, 1, 5).TrimEnd('\0');
            return client;
        }

        /// <summary>
        /// Splits the 11-byte layout produced by ToByteArray. Shorter input makes Array.Copy throw,
        /// and DecodeLayer turns that into a DecodeException.
        /// </summary>
        internal static bm_client FromByteArray(byte[] data)
        {
            byte[] fixData = new byte[5];
            Array.Copy(data, 0, fixData, 0, fixData.Length);

            byte[] varData = new byte[6];
            Array.Copy(data, fixData.Length, varData, 0, varData.Length);

            return FromByteArray(fixData, varData);
        }
    }

    public static class CodeLoyalty
    {
        public static RFLayer MakeNewLayer(RFDataCarrier datacarrier, int companyId, bool deleteExisting, bm_client bm, DateTime expiryDate)
        {
            if (deleteExisting)
            {
                // Marks an existing loyalty layer of this company for deletion, if there is one,
                // before the new layer is created.
                datacarrier.MarkLayerForDeletionIfExist((int)SD_APPLICATION_ID.Loyalty, companyId);
            }
            RFLayer layer = datacarrier.CreateNewlayer();
            layer.DataContainsExpiryDateInfo = false;
            layer.ExpiryDate = expiryDate;
            layer.ApplicationNumber = (int)SD_APPLICATION_ID.Loyalty;
            layer.CompanyNumber = companyId;
            PutDataInLayer(layer, bm);
            return layer;
        }

        public static RFLayer UpdateLayer(RFLayer layerToBeUpdated, bm_client bm, DateTime expiryDate)
        {
            // Works on a new RFLayer built from the given one and returns it, so callers must use
            // the return value.
            RFLayer layer = new RFLayer(layerToBeUpdated, false);
            layer.ExpiryDate = expiryDate;
            PutDataInLayer(layer, bm);
            return layer;
        }

        private static void PutDataInLayer(RFLayer layer, bm_client bm)
        {
            // ISO chips get the two blocks separately, 40 and 48 bits. Other chips get one 88-bit
            // block with VarData cleared.
            if (KDHelper.IsChipIso(layer.DataCarrier.Descriptor.ChipId))
            {
                layer.Data = bm.ToFixByteArray();
                layer.DataBitCount = layer.Data.Length * 8;

                layer.VarData = bm.ToVarByteArray();
                layer.VarDataBitCount = layer.VarData.Length * 8;
            }
            else
            {
                layer.Data = bm.ToByteArray();
                layer.DataBitCount = layer.Data.Length * 8;
                layer.VarDataBitCount = 0;
                layer.VarData = null;
            }
        }

        public static bm_client DecodeLayer(RFLayer layer)
        {
            bm_client bm;
            if (KDHelper.IsChipIso(layer.DataCarrier.Descriptor.ChipId))
            {
                try
                {
                    // Any failure here, such as a block that is too short, is rethrown as
                    // DecodeException with both bit counts.
                    bm = bm_client.FromByteArray(layer.GetData(false), layer.VarData);
                }
                catch (Exception ex)
                {
                    throw new DecodeException(DecodeError.InvalidData, $"Insufficient data - bit count: {layer.GetDataBitCount(false)}/{layer.VarDataBitCount} - {ex.Message}");
                }
            }
            else
            {
                try
                {
                    bm = bm_client.FromByteArray(layer.GetData(false));
                }
                catch (Exception ex)
                {
                    throw new DecodeException(DecodeError.InvalidData, $"Insufficient data - bit count: {layer.GetDataBitCount(false)} - {ex.Message}");
                }
            }
            return bm;
        }
    }
}
