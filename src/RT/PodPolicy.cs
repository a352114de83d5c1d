/*
 * Blocks with reason POD when device names a load port whose carrier reports both placement and
 * presence. Non-load-port devices always pass.
 */
using System;
using Aitex.Core.RT.Device;
using Aitex.Core.Util;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;

namespace EFEM.RT
{
    public class PodPolicy : CheckImp, IPolicy
    {
        public PodPolicy() : base()
        {
        }


        public bool Check(string device, out string reason)
        {
            reason = string.Empty;

            if (ModuleHelper.IsLoadPort(ModuleHelper.Converter(device)))
            {
                var loadPort = DEVICE.GetDevice<LoadPortBaseDevice>(device);
                // Both sensors must report true: placement without presence, or presence without
                // placement, still passes.
                if (loadPort.IsPlacement && loadPort.IsPresent)
                {
                    reason = ("POD");
                    return false;
                }
            }

            return true;
        }
    }
}
