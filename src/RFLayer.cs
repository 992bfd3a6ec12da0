using System;
using System.Xml.Serialization;

namespace SolnoVex
{
  /// <summary>
  /// One layer of a data carrier: an application's data in a fixed block and, on ISO chips, a
  /// variable block.
  /// </summary>
  public class RFLayer
  {
    /// <summary>
    /// Data set with SetFixDataWithExpiryDate holds the expiry date in its first bytes.
    /// </summary>
    private const int ExpiryDateByteCount = 2;

    /// <summary>
    /// For XmlSerializer; RFDataCarrier.AllLayers links the layer to its carrier.
    /// </summary>
    public RFLayer()
    {
    }

    public RFLayer(RFDataCarrier dataCarrier, LayerActionEnum layerAction)
    {
      DataCarrier = dataCarrier;
      LayerAction = layerAction;
    }

    /// <summary>
    /// Start an update of the given layer and add it to the same carrier, with copies of its data
    /// when copyData is true, else with no data. The source layer stays on the carrier.
    /// </summary>
    public RFLayer(RFLayer source, bool copyData) : this(source.DataCarrier, LayerActionEnum.Update)
    {
      CopyFromAndJoinCarrier(source, copyData);
    }

    /// <summary>
    /// Start a new layer on the given carrier with copies of the old layer's contents.
    /// </summary>
    public RFLayer(RFLayer oldLayer, RFDataCarrier dataCarrier) : this(dataCarrier, LayerActionEnum.Create)
    {
      CopyFromAndJoinCarrier(oldLayer, true);
    }

    private void CopyFromAndJoinCarrier(RFLayer source, bool copyData)
    {
      ApplicationNumber = source.ApplicationNumber;
      CompanyNumber = source.CompanyNumber;
      LayerNumber = source.LayerNumber;
      DataContainsExpiryDateInfo = source.DataContainsExpiryDateInfo;
      ExpiryDate = source.ExpiryDate;
      if (copyData)
      {
        Data = (byte[])source.Data?.Clone();
        DataBitCount = source.DataBitCount;
        VarData = (byte[])source.VarData?.Clone();
        VarDataBitCount = source.VarDataBitCount;
      }
      DataCarrier.AddLayer(this);
    }

    [XmlIgnore]
    public RFDataCarrier DataCarrier { get; internal set; }

    public LayerActionEnum LayerAction { get; set; }

    public void MarkLayerForDeletion()
    {
      LayerAction = LayerActionEnum.Delete;
    }

    public int ApplicationNumber { get; set; }
    public int CompanyNumber { get; set; }
    public int LayerNumber { get; set; }

    /// <summary>
    /// True when Data holds the expiry date itself, false when ExpiryDate gives it.
    /// </summary>
    public bool DataContainsExpiryDateInfo { get; set; }
    public DateTime ExpiryDate { get; set; }

    public byte[] Data { get; set; }
    public int DataBitCount { get; set; }
    public byte[] VarData { get; set; }
    public int VarDataBitCount { get; set; }

    /// <summary>
    /// Store fixed data that holds its own expiry date.
    /// </summary>
    public void SetFixDataWithExpiryDate(byte[] data)
    {
      Data = data;
      DataContainsExpiryDateInfo = true;
    }

    /// <summary>
    /// Return the fixed data; without withExpiryDate, the bytes that hold the expiry date are left
    /// out where the data holds them.
    /// </summary>
    public byte[] GetData(bool withExpiryDate)
    {
      if (withExpiryDate || !DataContainsExpiryDateInfo)
      {
        return Data;
      }
      byte[] data = new byte[Data.Length - ExpiryDateByteCount];
      Array.Copy(Data, ExpiryDateByteCount, data, 0, data.Length);
      return data;
    }

    /// <summary>
    /// Return the number of bits that GetData gives.
    /// </summary>
    public int GetDataBitCount(bool withExpiryDate)
    {
      return withExpiryDate || !DataContainsExpiryDateInfo ? DataBitCount : DataBitCount - ExpiryDateByteCount * 8;
    }
  }
}
