/*
 * Exercises RFDataCarrier's layer bookkeeping and its XML round trip. The first test builds
 * carriers from a Directory and from a descriptor with a reading unit, adds layers in the read and
 * create states, and checks lookup by application and company, the ski filter, marking for
 * deletion and removal. The second test saves a carrier holding one filled layer and one marked
 * layer to XML, loads it back and checks that the descriptor, reading unit, layer fields and
 * carrier link all come back.
 */
using SolnoVex;
using Xunit;

namespace SolnoVex.Tests
{
    public class CarrierTests
    {
        /// <summary>
        /// Adds a layer in the Read state (checked below for skiOpen) and sets its application and
        /// company, the two numbers that FindLayer matches on.
        /// </summary>
        private static RFLayer AddLayer(RFDataCarrier carrier, SD_APPLICATION_ID application, int company)
        {
            RFLayer layer = carrier.AddReadLayer();
            layer.ApplicationNumber = (int)application;
            layer.CompanyNumber = company;
            return layer;
        }

        [Fact]
        public void LayersAreFoundMarkedAndRemoved()
        {
            var descriptor = new RFDataCarrierDescriptor { ChipId = KDHelper.ChipIdIso14443, SerialNumber = 42 };
            // A carrier built from a Directory keeps the same descriptor object, not a copy, and
            // takes the directory's reading unit.
            var fromDirectory = new RFDataCarrier(new Directory { Descriptor = descriptor, ActualReadingUnit = ReadingUnit.Internal13MHz });
            Assert.Same(descriptor, fromDirectory.Descriptor);
            Assert.Equal(ReadingUnit.Internal13MHz, fromDirectory.ActualReadingUnit);

            var carrier = new RFDataCarrier(descriptor, ReadingUnit.External125KHz);
            RFLayer skiOpen = AddLayer(carrier, SD_APPLICATION_ID.SkiOpen, 5);
            RFLayer skiVar = AddLayer(carrier, SD_APPLICATION_ID.SkiVAR, 6);
            RFLayer rental = AddLayer(carrier, SD_APPLICATION_ID.Rental, 5);
            // CreateNewlayer gives a layer in the Create state that is already linked to the
            // carrier; once its application is set, FindLayers counts it as a Rental layer.
            RFLayer created = carrier.CreateNewlayer();
            created.ApplicationNumber = (int)SD_APPLICATION_ID.Rental;
            created.CompanyNumber = 7;

            Assert.Equal(LayerActionEnum.Read, skiOpen.LayerAction);
            Assert.Equal(LayerActionEnum.Create, created.LayerAction);
            Assert.Same(carrier, created.DataCarrier);
            Assert.Same(rental, carrier.FindLayer((int)SD_APPLICATION_ID.Rental, 5));
            // The application matches but the company is 6, so nothing is found: both numbers must
            // match.
            Assert.Null(carrier.FindLayer((int)SD_APPLICATION_ID.Rental, 6));
            Assert.Equal(new[] { rental, created }, carrier.FindLayers(SD_APPLICATION_ID.Rental));
            // Only SkiOpen and SkiVAR come back, in the order they were added; the Rental layers
            // are left out.
            Assert.Equal(new[] { skiOpen, skiVar }, carrier.FindSkiLayers());

            carrier.MarkLayerForDeletionIfExist((int)SD_APPLICATION_ID.SkiOpen, 5);
            // No Loyalty layer exists, so this call must change nothing and must not throw.
            carrier.MarkLayerForDeletionIfExist((int)SD_APPLICATION_ID.Loyalty, 5);
            Assert.Equal(LayerActionEnum.Delete, skiOpen.LayerAction);
            Assert.Equal(new[] { skiVar }, carrier.FindSkiLayers());
            // A layer marked for deletion is no longer found. Layers hides it, while AllLayers
            // still holds all four.
            Assert.Null(carrier.FindLayer((int)SD_APPLICATION_ID.SkiOpen, 5));
            Assert.Equal(new[] { skiVar, rental, created }, carrier.Layers);
            Assert.Equal(4, carrier.AllLayers.Length);

            // Unlike marking, RemoveLayer takes the layer out of AllLayers; the remaining layers
            // keep their order.
            carrier.RemoveLayer(rental);
            Assert.Equal(new[] { skiOpen, skiVar, created }, carrier.AllLayers);
        }

        [Fact]
        public void XmlRoundTripKeepsDescriptorUnitAndLayers()
        {
            var carrier = new RFDataCarrier(new RFDataCarrierDescriptor { ChipId = KDHelper.ChipIdIso15693, SerialNumber = 0x0102030405060708 }, ReadingUnit.External13Mhz);
            RFLayer layer = AddLayer(carrier, SD_APPLICATION_ID.SkiOpen, 12);
            layer.LayerNumber = 3;
            // Marks the data as holding its expiry date. This call does not set the bit count, so
            // the next line gives it.
            layer.SetFixDataWithExpiryDate(new byte[] { 1, 2, 3, 4 });
            layer.DataBitCount = 30;
            layer.VarData = new byte[] { 9, 8 };
            layer.VarDataBitCount = 16;
            RFLayer marked = AddLayer(carrier, SD_APPLICATION_ID.Loyalty, 4);
            marked.MarkLayerForDeletion();

            RFDataCarrier loaded = RFDataCarrier.LoadFromXML(carrier.SaveAsXML());

            Assert.Equal(KDHelper.ChipIdIso15693, loaded.Descriptor.ChipId);
            Assert.Equal(0x0102030405060708UL, loaded.Descriptor.SerialNumber);
            Assert.Equal(ReadingUnit.External13Mhz, loaded.ActualReadingUnit);
            Assert.Equal(2, loaded.AllLayers.Length);
            RFLayer first = loaded.AllLayers[0];
            // DataCarrier is not serialised, so the loaded layers must be linked back to the
            // loaded carrier.
            Assert.Same(loaded, first.DataCarrier);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, first.Data);
            Assert.True(first.DataContainsExpiryDateInfo);
            Assert.Equal(new byte[] { 9, 8 }, first.VarData);
            Assert.Equal((30, 16, 3, 12, LayerActionEnum.Read), (first.DataBitCount, first.VarDataBitCount, first.LayerNumber, first.CompanyNumber, first.LayerAction));
            // The Delete action survives the round trip, and the marked layer is relinked as well.
            Assert.Equal(LayerActionEnum.Delete, loaded.AllLayers[1].LayerAction);
            Assert.Same(loaded, loaded.AllLayers[1].DataCarrier);
        }
    }
}
