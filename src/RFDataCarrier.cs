using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SolnoVex
{
  public class RFDataCarrier
  {
    /// <summary>
    /// Create a new data carrier with no descriptor and no actual unit.
    /// </summary>
    public RFDataCarrier()
    {
      // An empty list is always set so layer lookups can go through it without a null check.
      _actualReadingUnit = ReadingUnit.None;
      _descriptor = null;
      _layers = new List<RFLayer>();
    }

    /// <summary>
    /// Create a new blank data carrier of the given unit
    /// </summary>
    public RFDataCarrier(Directory kcdir)
    {
      _actualReadingUnit = kcdir.ActualReadingUnit;
      _descriptor = kcdir.Descriptor;
      _layers = new List<RFLayer>();
    }

    /// <summary>
    /// Create a new blank data carrier of the given unit
    /// </summary>
    public RFDataCarrier(RFDataCarrierDescriptor descriptor, ReadingUnit readingUnit)
    {
      _actualReadingUnit = readingUnit;
      _descriptor = descriptor;
      _layers = new List<RFLayer>();
    }

    public RFDataCarrierDescriptor Descriptor
    {
      get => _descriptor;
      set => _descriptor = value;
    }

    public ReadingUnit ActualReadingUnit
    {
      get => _actualReadingUnit;
      set => _actualReadingUnit = value;
    }

    /// <summary>
    /// The contents of the data carrier split into layers.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public RFLayer[] AllLayers
    {
      // Returns a copy. Changing the array does not change the carrier, so assign the property
      // again to replace the layers.
      get => _layers.ToArray();
      set
      {
        // The list is rebuilt from the given array and each layer is linked back to this carrier.
        // The XML loader fills layers through this setter, and it throws on null.
        _layers = new List<RFLayer>(value);
        foreach (RFLayer layer in _layers)
        {
          layer.DataCarrier = this;
        }
      }
    }

    /// <summary>
    /// Layers marked for deletion stay in the list so the delete can still be carried out, but they
    /// are hidden here and from every search below.
    /// </summary>
    public RFLayer[] Layers
    {
      get
      {
        var layers = new List<RFLayer>();
        foreach (RFLayer layer in _layers)
        {
          if (layer.LayerAction != LayerActionEnum.Delete)
          {
            layers.Add(layer);
          }
        }
        return layers.ToArray();
      }
    }

    /// <summary>
    /// Start a new read layer and add it to the data carrier contents.
    /// </summary>
    public RFLayer AddReadLayer()
      => AddLayer(new RFLayer(this, LayerActionEnum.Read));

    /// <summary>
    /// Start a new layer to be written to a data carrier and add it to the carrier contents.
    /// </summary>
    public RFLayer CreateNewlayer()
      => AddLayer(new RFLayer(this, LayerActionEnum.Create));

    internal RFLayer AddLayer(RFLayer layer)
    {
      _layers.Add(layer);
      return layer;
    }

    /// <summary>
    /// Return a reference to the layer containing the given application, if any, or null.
    /// </summary>
    public RFLayer FindLayer(int applicationNumber, int companyNumber)
    {
      // Searches only the layers not marked for deletion, so a layer that is already marked is
      // never found or marked again. Only the first match is returned.
      foreach (RFLayer layer in Layers)
      {
        if (layer.ApplicationNumber == applicationNumber && layer.CompanyNumber == companyNumber)
        {
          return layer;
        }
      }
      return null;
    }

    /// <summary>
    /// If the given application exists on the data carrier, mark its layer for deletion.
    /// If not, do nothing.
    /// </summary>
    public void MarkLayerForDeletionIfExist(int applicationNumber, int companyNumber)
    {
      RFLayer layer = FindLayer(applicationNumber, companyNumber);
      if (layer != null)
      {
        layer.MarkLayerForDeletion();
      }
    }

    /// <summary>
    /// Return a reference to the layers containing the given application.
    /// </summary>
    public RFLayer[] FindLayers(SD_APPLICATION_ID applicationNumber)
    {
      List<RFLayer> found = new List<RFLayer>();
      foreach (RFLayer layer in Layers)
      {
        // Matches on the application number alone, so layers from every company are returned.
        if (layer.ApplicationNumber == (int)applicationNumber)
        {
          found.Add(layer);
        }
      }
      return found.ToArray();
    }

    /// <summary>
    /// Return a reference to the layers containing a ski application.
    /// </summary>
    public RFLayer[] FindSkiLayers()
    {
      List<RFLayer> found = new List<RFLayer>();
      foreach (RFLayer layer in Layers)
      {
        if (KDHelper.IsApplicationSki(layer.ApplicationNumber))
        {
          found.Add(layer);
        }
      }
      return found.ToArray();
    }

    public void RemoveLayer(RFLayer layer)
    {
      // Drops the layer from the list outright, unlike marking it for deletion. Nothing happens if
      // the layer is not there.
      _layers.Remove(layer);
    }

    #region Serialization

    /// <summary>
    /// Return a string containing the current state of this serialized as XML,
    /// ready to be saved to a file or otherwise reloaded later.
    /// </summary>
    public string SaveAsXML()
    {
      // Serializes the public read-write properties, so the layers go through AllLayers, including
      // the ones marked for deletion.
      XmlSerializer serializer = new XmlSerializer(typeof(RFDataCarrier));
      StringBuilder sb = new StringBuilder();
      XmlWriterSettings settings = new XmlWriterSettings();
      // No XML declaration is written, so the text can be put inside other content. LoadFromXML
      // reads it back without one.
      settings.OmitXmlDeclaration = true;
      settings.Indent = true;
      using (XmlWriter writer = XmlWriter.Create(sb, settings))
      {
        serializer.Serialize(writer, this);
      }
      return sb.ToString();
    }

    /// <summary>
    /// Return a new data carrier object containing the data retrieved from the 
    /// given XML string.
    /// </summary>
    public static RFDataCarrier LoadFromXML(string xml)
    {
      XmlSerializer serializer = new XmlSerializer(typeof(RFDataCarrier));
      using (StringReader reader = new StringReader(xml))
      {
        return (RFDataCarrier)serializer.Deserialize(reader);
      }
    }

    #endregion

    private List<RFLayer> _layers;
    private RFDataCarrierDescriptor _descriptor;
    private ReadingUnit _actualReadingUnit;
  }
}
