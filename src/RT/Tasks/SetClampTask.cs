/*
 * Switches the robot's clamp on or off for one arm. Execute parses the arm, runs three readiness
 * checks and calls Grip or Release on the robot device according to args[1]. Monitor treats an ARM
 * argument as done once the robot is ready, and fails if the robot reports an error.
 */
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using EFEM.RT;
using EFEM.RT.Interface;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Sorter.Common;
using MECF.Framework.Common.Equipment;

namespace EFEM.RT.Tasks
{
    //(Set Clamp Sensor)
    //SC[Str:Lift Stage][Int:L/R]{STR:Test}
    //ex: SetClampTask ARM1
	public class SetClampTask : RobotImp, ITask
    {
        public SetClampTask()
        {
        }

        //[in] [0] ARM1 [1] [2]
        //[out] []
        public bool Execute(out string result, params string[] args)
        {
            // The arm parsed here is only used in this method. Monitor parses args[0] again and
            // accepts the same arms as Execute.
            Hand hand = Hand.ARM2;
            if (!ParseMoveArm(args[0], out hand))
            {
                // A bad arm is logged as a warning under Server before PARAM_NG is returned.
                EV.PostWarningLog("Server", $"{args[0]} not valid arm parameter");
                result = PARAM_NG;
                return false;
            }


            string unit = ModuleName.Robot.ToString();
            // Only the ready, init and origin policies are checked; busy, hold and maintenance
            // states are not tested before the clamp command.
            if (!Check<NoReadyPolicy>(unit, out result)) return false;
            if (!Check<NoInitCompletedPolicy>(unit, out result)) return false;
            if (!Check<NoOriginCompletedPolicy>(unit, out result)) return false;

            {
                RobotBaseDevice robot = DEVICE.GetDevice<RobotBaseDevice>(ModuleName.Robot.ToString());

                if (robot != null)
                {
                    if (robot.IsError)
                    {
                        result = "HASERROR";
                        return false;
                    }

                    // Only the exact texts ON and OFF act. Any other args[1] sends no command but
                    // still returns true with an empty result.
                    if (args[1].ToString() == "ON")
                        robot.Grip(hand);
                    else if (args[1].ToString() == "OFF")
                        robot.Release(hand);

                    result = string.Empty;
                    return true;
                }
                else
                {
                    // Without a robot device the task fails with NOFUNC.
                    result = "NOFUNC";
                    return false;
                }
            }
        }

        //[in] [0] [1] [2]
        //[out] []
        public bool? Monitor(out string result, params string[] args)
        {
            result = "";
            // An args[0] that does not start with ARM completes at once.
            if (args[0].StartsWith("ARM"))
            {
                string unit = ModuleName.Robot.ToString();

                Hand hand = Hand.ARM2;
                // BOTH is accepted when monitoring, as Execute accepted it for grip or
                // release.
                if (!ParseMoveArm(args[0], out hand))
                {
                    result = PARAM_NG;
                    return false;
                }
                RobotBaseDevice robot = DEVICE.GetDevice<RobotBaseDevice>(unit);
                // An error returns false with the empty result set above. The task completes on
                // IsReady and returns null until then.
                if (robot.IsError)
                {
                    return false;
                }

                if (robot.IsReady())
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
