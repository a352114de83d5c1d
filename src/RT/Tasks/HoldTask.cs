/*
 * Handles the robot hold command. Execute runs a shorter policy chain that includes
 * NoMovingPolicy, requires the robot to be busy, stops it, and only then puts the EFEM entity into
 * system hold. Monitor waits for the robot to report ready and ends with a plain false on a device
 * error.
 */
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.Util;

using Aitex.Core.RT.SCCore;

using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;

namespace EFEM.RT.Tasks
{
    public class HoldTask : CheckImp, ITask
    {
        public bool Execute(out string result, params string[] args)
        {
            string robotName = "Robot";
            //1. not ready
            //2. not init
            //3. ems on
            //4. alarm
            //5. maintenance mode
            //6. hold state
            if (!Check<NoReadyPolicy>(robotName, out result))
            {
                return false;
            }

            if (!Check<NoInitCompletedPolicy>(robotName, out result))
            {
                return false;
            }

            if (!Check<NoOriginCompletedPolicy>(robotName, out result))
            {
                return false;
            }

            if (!Check<EMSPolicy>(robotName, out result))
            {
                return false;
            }

            if (!Check<ErrorPolicy>(robotName, out result))
            {
                return false;
            }

            if (!Check<NoMovingPolicy>(robotName, out result))
            {
                return false;
            }

            if (!Check<HoldPolicy>(robotName, out result))
            {
                return false;
            }

            if (!Check<MaintenancePolicy>(robotName, out result))
            {
                return false;
            }

            if (!Check<PowerDownPolicy>(robotName, out result))
            {
                return false;
            }

            var device = DEVICE.GetDevice<RobotBaseDevice>(robotName);

            // Hold applies only to a robot in motion. An idle robot is rejected with NOTINMOTION
            // and no stop is sent.
            if (!device.IsBusy)
            {
                result = "NOTINMOTION";
                return false;
            }

            // If Stop fails, Execute returns false with the result left by the last passed check,
            // and the system hold is not set.
            if (!device.Stop())
            {
                return false;
            }

            // The system hold is set only after Stop has been accepted, so a rejected stop leaves
            // the system state untouched.
            Singleton<EfemEntity>.Instance.SetSystemHold();


            return true;
        }

        /// <summary>
        /// monitor task state
        /// </summary>
        /// <param name="result"></param>
        /// <returns>
        /// true-the task is finished
        /// false-the task is error
        /// null-the task is not finished
        /// </returns>
        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            string robotName = "Robot";
            //check robot state
            var device = DEVICE.GetDevice<RobotBaseDevice>(robotName);

            //robot error
            if (device.IsError)
            {
                // An error ends the task with false and an empty result; CheckError is not called
                // here, unlike the other task monitors.
                return false;
            }

            //if read finished
            if (device.IsReady())
            {
                return true;
            }

            return null;
        }
    }
}
