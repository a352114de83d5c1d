/*
 * Blocks a command with reason ARMEXTEND while the robot entity is busy and either blade is
 * targeting the module named by device. Otherwise the check passes.
 */
using System;
using Aitex.Core.RT.Device;
using Aitex.Core.Util;
using EFEM.RT.Tasks;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;

namespace EFEM.RT
{
    public class ArmExtendPolicy : CheckImp, IPolicy
    {
        public ArmExtendPolicy() : base()
        { }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;

            var robot = GetEntity("Robot");
            var robotDevice = DEVICE.GetDevice<RobotBaseDevice>("Robot");

            // Both blade targets are compared with the converted module, so a match on either
            // blade blocks the command. An idle robot passes even if a blade still targets the
            // module.
            if (robot.Busy && (robotDevice.Blade1Target == ModuleHelper.Converter(device) || robotDevice.Blade2Target == ModuleHelper.Converter(device)))
            {
                reason = ("ARMEXTEND");
                return false;
            }

            return true;
        }
    }
}
