/*
 * Stops the robot. Execute checks robot-level policies, clears the route manager's IsEMSStop flag
 * and calls Stop on the robot device. Monitor sets the flag back to true once the robot reports
 * ready, returns false if the robot reports an error, and returns null in between.
 */
using System.Threading;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using EFEM.RT.Modules;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using Efem.Protocol;

namespace EFEM.RT.Tasks
{
    public class EmsTask : CheckImp, ITask
    {
        public EmsTask()
        {
        }

        public bool Execute(out string result, params string[] args)
        {
            string moduleName = "Robot";

            if (!Check<NoReadyPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<EMSPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<ErrorPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<HoldPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<MaintenancePolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<NoReadyPolicy>(moduleName, out result))
            {
                return false;
            }

            RobotBaseDevice _device = DEVICE.GetDevice<RobotBaseDevice>(moduleName);
            // The flag is cleared before Stop, so it stays false from the command until a Monitor
            // call sees the robot ready. A failing Stop returns false with the flag still false.
            Singleton<RouteManager>.Instance.IsEMSStop = false;

            if (!_device.Stop())
            {
                return false;
            }

            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            string moduleName = "Robot";

            RobotBaseDevice _device = DEVICE.GetDevice<RobotBaseDevice>(moduleName);

            // Error is checked before readiness and ends the task with false, without calling
            // CheckError; result stays the empty string.
            if (_device.IsError)
            {
                return false;
            }
            else if (_device.IsReady())
            {
                Singleton<RouteManager>.Instance.IsEMSStop = true;
                return true;
            }
            return null;
        }
    }
}
