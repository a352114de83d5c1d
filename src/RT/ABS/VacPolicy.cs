/*
 * Policy check that fails with reason "VAC" when the shared DeviceModel.SensorVACPressureSW input
 * reads false, and passes otherwise.
 */
using Aitex.Core.Common;
using Aitex.Core.Common.DeviceData;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Log;

using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.Core.Services;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.BufferStations;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.FlipFoup;
using MECF.Framework.RT.EquipmentLibrary.LotOperation;
using MECF.Framework.RT.EquipmentLibrary.Robots.RRAMBT;
using MECF.Framework.RT.EquipmentLibrary.VacModules.CHAMBERS;

using EFEM.RT.Devices;

namespace EFEM.RT.ABS
{
    public class VacPolicy : CheckImp, IPolicy
    {
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            // The result depends only on this shared input, not on the device argument, so every
            // caller sees the same answer at a given moment.
            if (!DeviceModel.SensorVACPressureSW.Value)
            {
                reason = string.Format("VAC");
                return false;
            }
            return true;
        }
    }
}
