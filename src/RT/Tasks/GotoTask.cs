/*
 * Handles the robot goto command. Execute parses a target with its slot and one arm, and uses
 * wafer tracking to decide whether that arm is empty. It then runs the robot policy chain, makes
 * sure a load port target allows a transfer, and moves the robot to the teach or leave position of
 * that slot. A configuration switch can make Execute succeed without any motion. Monitor is polled
 * afterwards: it returns true when the robot is ready, the CheckError result on error, and null
 * while the move is still running.
 */
using System.Linq;

using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.SCCore;
using MECF.Framework.Common.DBCore;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using Aitex.Core.Util;
using Aitex.Core.RT.IOCore;
using Aitex.Sorter.Common;
using Aitex.Sorter.RT;
using MECF.Framework.Common.CommonData;
using SubstrateType = MECF.Framework.Common.SubstrateTrackings.SubstrateType;

using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using MECF.Framework.Common.RecipeCenter;

namespace EFEM.RT.Tasks
{
    public class GotoTask : RobotImp, ITask
    {
        /// <summary>
        /// Reads the system config item when it exists. When the key is missing, goto motion stays
        /// enabled, so a configuration without this key still moves the robot.
        /// </summary>
        public bool EnableGotoReady
        {
            get
            {
                if (SC.ContainsItem("Robot.Robot.EnableGotoReady"))
                    return SC.GetValue<bool>("Robot.Robot.EnableGotoReady");
                else
                    return true;
            }
        }

        public bool Execute(out string result, params string[] args)
        {
            //Goto LP1,ARM2
            string robotName = "Robot";
            var robot = GetEntity(robotName);

            // get target module
            ModuleName targetModule = ModuleName.LP1;
            int index = 1;
            if (!ParseMoveTarget(args[0], out targetModule, out index))
            {
                result = PARAM_NG;
                return false;
            }

            // get arm
            Hand moveArm = Hand.ARM1;
            if (!ParseMoveArm(args[1], out moveArm))
            {
                result = PARAM_NG;
                return false;
            }
            bool isPick = true;
            // The arm counts as picking when wafer tracking shows no wafer on the matching RB1
            // slot. ARM1 maps to slot 1 and every other arm to slot 0, so an empty ARM1 gives
            // isPick = true.
            isPick = !Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.RB1, moveArm == Hand.ARM1 ? 1 : 0);

            // The policy order matches the other robot tasks. The first failing check sets result
            // and ends Execute, so the order decides which reason is reported.
            if(!Check<NoReadyPolicy>(robotName, out result))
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

            if (!Check<VacPolicy>(robotName, out result))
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

            if (!Check<BusyPolicy>(robotName, out result))
            {
                return false;
            }

            if (!Check<HoldPolicy>(robotName, out result))
            {
                return false;
            }

            if (!Check<RemovePolicy>(robotName, out result))
            {
                return false;
            }

            if (!Check<MaintenancePolicy>(robotName, out result))
            {
                return false;
            }

            if (!Check<LinkPolicy>(robotName, out result))
            {
                return false;
            }


            if (!Check<PowerDownPolicy>(robotName, out result))
            {
                return false;
            }



            var robotDevice = DEVICE.GetDevice<RobotBaseDevice>(robotName);

            // goto from/to Load Port
            if (ModuleHelper.IsLoadPort(targetModule))
            {
                var loadport = DEVICE.GetDevice<LoadPortBaseDevice>(targetModule.ToString());
                // For a load port target, the port itself must allow a transfer. If it does not, a
                // warning is logged with the port's own message and the command fails with NOPOS
                // before any motion.
                if (!loadport.IsEnableTransferWafer(out var strMessage))
                {
                    EV.PostWarningLog("EFEM", $"Can not goto, {strMessage}");
                    result = "NOPOS";
                    return false;
                }
            }

            // This switch is read after the load port check, so a blocked port is still rejected
            // when goto motion is disabled. When motion is disabled, Execute returns true without
            // commanding the robot, and Monitor then finishes as soon as the robot reports ready.
            if (!EnableGotoReady) return true;                
            {
                // An empty arm goes to the teach position and a loaded arm to the leave position.
                // The slot is passed minus one, so slot 1 becomes index 0.
                if (isPick)
                    robotDevice.GoTo(moveArm, targetModule, index - 1, RobotPostionEnum.TeachPostion);
                else
                {
                    robotDevice.GoTo(moveArm, targetModule, index - 1, RobotPostionEnum.LeavePostion);
                }
                return true;
            }
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            //monitor robot
            var device = DEVICE.GetDevice<RobotBaseDevice>("Robot");

            //if robot in error
            if (device.IsError)
            {
                // The inherited masks flag1 to flag3 are set to the full code lists right before
                // CheckError is called.
                flag1 = ErrorCheckList1.VAC | ErrorCheckList1.AIR | ErrorCheckList1.STALL | ErrorCheckList1.LIMIT | ErrorCheckList1.SENSOR | ErrorCheckList1.POSITION | ErrorCheckList1.EMS | ErrorCheckList1.COMM | ErrorCheckList1.COMM2 | ErrorCheckList1.VACON | ErrorCheckList1.VACOFF | ErrorCheckList1.CLAMPON | ErrorCheckList1.CLAMPOF;
                flag2 = ErrorCheckList2.RRTWAF | ErrorCheckList2.CRSWAF | ErrorCheckList2.THICKWAF | ErrorCheckList2.THINWAF | ErrorCheckList2.DBLWAF | ErrorCheckList2.BAOWAF | ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG | ErrorCheckList2.PODMISMATCH | ErrorCheckList2.VAC_S | ErrorCheckList2.CLAMP_S | ErrorCheckList2.SAFTY | ErrorCheckList2.LOCKNG | ErrorCheckList2.UNLOCKNG | ErrorCheckList2.L_KEY_LK | ErrorCheckList2.L_KEY_UL;
                flag3 = ErrorCheckList3.MAP_S | ErrorCheckList3.MAP_S1 | ErrorCheckList3.MAP_S2 | ErrorCheckList3.WAFLOST | ErrorCheckList3.ALIGNNG | ErrorCheckList3.DRIVER | ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE | ErrorCheckList3.INTERNAL | ErrorCheckList3.E84_TIMEOUTx | ErrorCheckList3.E84_CS_VALID | ErrorCheckList3.READFAIL;
                return CheckError("Robot", out result);
            }



            //if read finished
            if (device.IsReady())
            {
            
                return true;
            }

            // The robot is neither in error nor ready, so null keeps the caller polling.
            return null;
        }

       
    }
}
