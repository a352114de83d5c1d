using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.CarrierIDReaderBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;

namespace EFEM.RT.Devices.LoadPorts.SmartTagReader
{
    /// <summary>
    /// External smart-tag reader of a SMIF port; reading and writing are the base reader's.
    /// </summary>
    public class SmartTagReader : CIDReaderBaseDevice
    {
        public SmartTagReader(string module, string name, string display, LoadPortBaseDevice loadPort)
            : base(module, name, display, loadPort)
        {
        }
    }
}
