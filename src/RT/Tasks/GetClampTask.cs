/*
 * Reports robot arm clamp state through Monitor alone: Execute always fails with NOFUNC, while
 * Monitor validates the arm named in args[0] and waits on the robot device.
 */
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using EFEM.RT;
using EFEM.RT.Interface;
using Aitex.Core.RT.Device;
using Aitex.Sorter.Common;
using MECF.Framework.Common.Equipment;

namespace EFEM.RT.Tasks
{
    //(Get Clamp Sensor)
    //ex: GetClampTask ARM1
	public class GetClampTask : RobotImp, ITask
    {
        public GetClampTask()
        {
        }

        //[in] [0] ARM1 [1] [2]
        //[out] []
        public bool Execute(out string result, params string[] args)
        {
            result = "NOFUNC";
            return false;
        }

        //[in] [0] [1] [2]
        //[out] []
        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;

            // An args[0] that does not start with ARM ends monitoring at once with true; an ARM
            // value that fails to parse, or that names BOTH, gives PARAM_NG.
            if (args[0].StartsWith("ARM"))
            {
                string unit = ModuleName.Robot.ToString();

                Hand hand = Hand.ARM2;
                if (!ParseMoveArm(args[0], out hand) || hand == Hand.BOTH)
                {
                    result = PARAM_NG;
                    return false;
                }
                RobotBaseDevice robot = DEVICE.GetDevice<RobotBaseDevice>(unit);
                // An error returns false with an empty result. The task completes once the robot
                // is not busy, and returns null while it is.
                if (robot.IsError)
                {
                    return false;
                }

                if (!robot.IsBusy)
                {
                    return true;
                }
            }
            else
            { return true; }

            return null;
        }
    }
}
