/*
 * Applies only when device names a load lock. In that case it reads LoadPort1's state and rejects
 * with NOPOS when that door is open while the clamp state is Null. Every other device passes.
 */
using System;
using Aitex.Core.RT.Device;
using Aitex.Core.Util;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Foups;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadLocks;
using Aitex.Sorter.Common;
using EFEM.RT.Tasks;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;

namespace EFEM.RT
{
    // EFEM Server不需要检查LoadPort是否OpenDoor在位
    public class NoPosPolicy : CheckImp, IPolicy
    {
        public NoPosPolicy() : base()
        {
        }


        public bool Check(string device, out string reason)
        {
            reason = string.Empty;

            var dev = GetEntity(device);

            // Enum.Parse requires device to be an exact ModuleName member name and throws
            // ArgumentException otherwise, so even non-load-lock names must be valid module names.
            if (ModuleHelper.IsLoadLock((ModuleName)Enum.Parse(typeof(ModuleName), device)))
            {
                // The load port is always LoadPort1, whichever load lock was named.
                var ll = DEVICE.GetDevice<LoadPortBaseDevice>(ModuleName.LoadPort1.ToString());

                if (ll.DoorState == FoupDoorState.Open && ll.ClampState == FoupClampState.Null)
                {
                    reason = ("NOPOS");
                    return false;
                }
            }

            return true;
        }
    }
}
