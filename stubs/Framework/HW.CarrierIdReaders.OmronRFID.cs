// Stand-in for the external equipment framework (MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.OmronRFID): the members the EFEM RT code calls.
using System.Xml;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.CarrierIDReaderBase;

namespace MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.OmronRFID
{
    /// <summary>
    /// RFID reader declared in DeviceModel.xml (RFIDReaderA…); reads and writes are the base
    /// reader's.
    /// </summary>
    public class OmronRfidReader : CIDReaderBaseDevice
    {
        public OmronRfidReader(string module, XmlElement node, string ioModule)
            : base(module, node, ioModule)
        {
        }
    }
}
