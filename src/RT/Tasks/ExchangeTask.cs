/*
 * Handles the robot swap command in two phases. Execute parses a target with its slot, a pick arm
 * and a place arm, runs a fixed chain of robot state policies against "Robot", and then issues one
 * Swap call to the robot device. Monitor is polled after Execute and reads the same device to
 * report the outcome. Execute returning true only means the swap was started. Nothing is kept
 * between the two calls except the inherited error masks that Monitor sets.
 */
using Aitex.Core.RT.Device;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.SCCore;
using Aitex.Core.RT.Event;
using MECF.Framework.Common.DBCore;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using Aitex.Core.Util;
using Aitex.Core.RT.IOCore;
using Aitex.Core.RT.DataCenter;
using Aitex.Sorter.Common;
using Aitex.Sorter.RT;
using MECF.Framework.Common.CommonData;
using SubstrateType = MECF.Framework.Common.SubstrateTrackings.SubstrateType;

using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
namespace EFEM.RT.Tasks
{
    /// <summary>
    /// Command task for the robot exchange: Execute validates the target, both arms and the robot's
    /// state and starts the swap, and Monitor polls until the robot is ready or in error.
    /// </summary>
    public class ExchangeTask : RobotImp, ITask
    {
        public bool Execute(out string result, params string[] args)
        {
            string robotName = "Robot";
            var robot = GetEntity(robotName);

            ModuleName targetModule = ModuleName.LP1;
            int index = 1;
            // args[0] yields both the module and its slot. Any parse failure rejects the command
            // with PARAM_NG before a single state check runs, so a malformed request never reaches
            // the robot.
            if (!ParseMoveTarget(args[0], out targetModule, out index))
            {
                result = PARAM_NG;
                return false;
            }

            Hand pickArm = Hand.ARM1;
            if (!ParseMoveArm(args[1], out pickArm))
            {
                result = PARAM_NG;
                return false;
            }

            Hand placeArm = Hand.ARM1;
            // args[2] must also parse as an arm; otherwise the whole command fails with PARAM_NG,
            // even when the target and pick arm were valid.
            if (!ParseMoveArm(args[2], out placeArm))
            {
                result = PARAM_NG;
                return false;
            }

            // The policies run in this fixed order and each one writes result. The first failure
            // ends Execute with its reason, so moving a check changes which reason a caller sees
            // when several conditions fail at once.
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

   

            // The robot takes the wafer at the target with the pick arm and puts the other arm's
            // wafer in its place; the Monitor completes when the robot is ready again.
            var robotDevice = DEVICE.GetDevice<RobotBaseDevice>(robotName);
            // The slot parsed from args[0] is passed reduced by one, so a parsed slot 1 reaches
            // the device as index 0.
            robotDevice.Swap(pickArm, targetModule.ToString(), index - 1);

            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            //monitor robot
            var device = DEVICE.GetDevice<RobotBaseDevice>("Robot");

            //if robot in error
            if (device.IsError)
            {
                // flag1, flag2 and flag3 are inherited fields. They are set to these full code
                // lists immediately before CheckError is called, so editing a list changes what is
                // in place while CheckError runs.
                flag1 = ErrorCheckList1.VAC | ErrorCheckList1.AIR | ErrorCheckList1.STALL | ErrorCheckList1.LIMIT | ErrorCheckList1.SENSOR | ErrorCheckList1.POSITION | ErrorCheckList1.EMS | ErrorCheckList1.COMM | ErrorCheckList1.COMM2 | ErrorCheckList1.VACON | ErrorCheckList1.VACOFF | ErrorCheckList1.CLAMPON | ErrorCheckList1.CLAMPOF;
                flag2 = ErrorCheckList2.RRTWAF | ErrorCheckList2.CRSWAF | ErrorCheckList2.THICKWAF | ErrorCheckList2.THINWAF | ErrorCheckList2.DBLWAF | ErrorCheckList2.BAOWAF | ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG | ErrorCheckList2.PODMISMATCH | ErrorCheckList2.VAC_S | ErrorCheckList2.CLAMP_S | ErrorCheckList2.SAFTY | ErrorCheckList2.LOCKNG | ErrorCheckList2.UNLOCKNG | ErrorCheckList2.L_KEY_LK | ErrorCheckList2.L_KEY_UL;
                flag3 = ErrorCheckList3.MAP_S | ErrorCheckList3.MAP_S1 | ErrorCheckList3.MAP_S2 | ErrorCheckList3.WAFLOST | ErrorCheckList3.ALIGNNG | ErrorCheckList3.DRIVER | ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE | ErrorCheckList3.INTERNAL | ErrorCheckList3.E84_TIMEOUTx | ErrorCheckList3.E84_CS_VALID | ErrorCheckList3.READFAIL;
                // On error, the result of CheckError is returned as is, so the poll ends with
                // whatever that call reports.
                return CheckError("Robot", out result);
            }



            //if read finished
            if (device.IsReady())
            {
          
                return true;
            }

            // null means the robot is neither in error nor ready yet, so the caller keeps polling.
            return null;
        }
    }
}
