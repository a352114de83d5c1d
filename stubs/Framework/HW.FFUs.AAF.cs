// Stand-in for the external equipment framework (FFUs.AAF): a fan-filter unit device with nothing to drive here.
using Aitex.Core.RT.Device;

namespace MECF.Framework.RT.EquipmentLibrary.HardwareUnits.FFUs.AAF
{
    public class FfuAAF : BaseDevice
    {
        public FfuAAF(string module, string name, string display) : base(module, name, display, name) { }
    }
}
