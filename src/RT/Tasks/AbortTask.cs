/*
 * Aborts by releasing the system hold and homing the robot, but only when no arguments were given
 * and each robot interlock policy passes. Execute starts the action, and Monitor is then polled to
 * learn how it ended.
 */
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using Aitex.Core.RT.Device;

namespace EFEM.RT.Tasks
{
    public class AbortTask : CheckImp, ITask
    {
        public AbortTask()
        {
        }

        public bool Execute(out string result, params string[] args)
        {
            string unit = "Robot";
            // Abort takes no parameters, so any argument, even an empty string, is rejected with
            // PARAM_NG before a policy is checked.
            if (args.Length != 0)
            {
                result = PARAM_NG;
                return false;
            }
            // The policies run in this order, and the first one that fails ends Execute with its
            // message left in result.
            if (!Check<NoReadyPolicy>(unit, out result)) return false;
            if (!Check<VacPolicy>(unit, out result)) return false;
            if (!Check<EMSPolicy>(unit, out result)) return false;
            if (!Check<CMPLPolicy>(unit, out result)) return false;
            if (!Check<ErrorPolicy>(unit, out result)) return false;
            if (!Check<NoHoldPolicy>(unit, out result)) return false;
            if (!Check<MaintenancePolicy>(unit, out result)) return false;
            if (!Check<PowerDownPolicy>(unit, out result)) return false;
 
            // The hold is released before homing starts, so it stays released even if Home then
            // returns false.
            Aitex.Core.Util.Singleton<EfemEntity>.Instance.SetSystemUnHold();

            RobotBaseDevice robot = DEVICE.GetDevice<RobotBaseDevice>(unit);
            if (!robot.Home(null))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false on a robot error, true once the robot is idle again, and null while it
        /// is still busy.
        /// </summary>
        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            string unit = "Robot";
            RobotBaseDevice robot = DEVICE.GetDevice<RobotBaseDevice>(unit);
            if (robot.IsError)
            {
                return false;
            }
            if (robot.IsIdle)
            {
                return true;
            }
            return null;
        }
    }
}
