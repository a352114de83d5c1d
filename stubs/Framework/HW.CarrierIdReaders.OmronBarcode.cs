// Stand-in for the external equipment framework (MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.OmronBarcode): the members the EFEM RT code calls.
using System.Xml;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.CarrierIDReaderBase;

namespace MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.OmronBarcode
{
    /// <summary>
    /// Barcode reader declared in DeviceModel.xml, the carrier-ID reader of its port; reading is the
    /// base reader's, a label can not be written.
    /// </summary>
    public class OmronBarcodeReader : CIDReaderBaseDevice
    {
        public OmronBarcodeReader(string module, XmlElement node, string ioModule)
            : base(module, node, ioModule)
        {
            IsPortReader = true;
        }

        public override bool Write(string carrierId, out string reason)
        {
            reason = $"{Name} reads barcodes, it can not write {carrierId}";
            return false;
        }
    }
}
