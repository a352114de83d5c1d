/*
 * Handles the pick command, in which the robot takes a wafer from a target module and slot.
 * Execute parses the target and slot from the first argument, the arm from the second and, when
 * several wafer sizes are in use, the size from the third. It then checks robot and target
 * policies, wafer presence on both sides and that the RouteManager is idle. The pick is handed to
 * the RouteManager, whose returned token Monitor uses to detect acknowledgement. On robot or route
 * errors, Monitor builds an error text from recent events when no specific code is found.
 */
using System.Collections.Generic;
using System.Linq;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using Aitex.Sorter.Common;
using EFEM.RT.Modules;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;

namespace EFEM.RT.Tasks
{
    public class PickTask : RobotImp, ITask
    {
        public PickTask()
        {
        }

        public bool Execute(out string result, params string[] args)
        {
            // All robot policies run against the fixed unit name Robot, not against the target.
            string unit = "Robot";
            IServerModule module = GetEntity(unit);
            ModuleName dstModule;
            int dstSlot = 1;
            // dstSlot comes back 1-based and is converted to a 0-based index wherever it is used:
            // slot 5 becomes index 4 for the wafer checks and the RouteManager call.
            if (!ParseMoveTarget(args[0], out dstModule, out dstSlot))
            {
                result = PARAM_NG;
                return false;
            }

            Hand handUsed = Hand.Lower;
            if (!ParseMoveArm(args[1], out handUsed))
            {
                EV.PostWarningLog("Server", $"{args[1]} not valid arm parameter");
                result = PARAM_NG;
                return false;
            }

            // Load lock targets are allowed only when System.IsLoadLockEnableZMotion is true.
            if (dstModule.IsLoadLock() && !SC.GetValue<bool>("System.IsLoadLockEnableZMotion"))
            {
                EV.PostWarningLog("Server", $"not support LL z motion, can not LOAD {dstModule}");
                result = PARAM_NG;
                return false;
            }

            // With several wafer sizes a third argument is required, and it must fit the wafer in
            // the target slot.
            if (MultiWaferSize)
            {
                if (args.Length < 3)
                {
                    result = PARAM_NG;
                    return false;
                }

                if (!CheckWaferSize(args[2], dstModule, dstSlot - 1))
                {
                    result = PARAM_NG;
                    return false;
                }
            }

            if (!Check<NoReadyPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<NoInitCompletedPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<NoOriginCompletedPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<VacPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<EMSPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<ErrorPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<DisablePolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<BusyPolicy>(unit, out result))
            {
                LOG.Write($"PickTask {unit} Busy");
                return false;
            }

            if(!Check<DisablePolicy>(dstModule.ToString(),out result))
            {
                return false;
            }

            if (!Check<ClosePolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<NoWaferMappingCompletedPolicy>(unit, out result))
            {
                return false;
            }

            if(!Check<NoWaferMappingCompletedPolicy>(dstModule.ToString(),out result))
            {
                return false;
            }

            if (!Check<NoPodPolicy>(unit, out result))
            {
                return false;
            }

            // Buffers and load locks skip the presence check; every other target must hold a wafer
            // in the slot, otherwise NONWAF is returned.
            if (!dstModule.IsBuffer())
            {
                if (!dstModule.IsLoadLock() && !Singleton<WaferManager>.Instance.CheckHasWafer(dstModule, dstSlot - 1))
                {
                    result = "NONWAF";
                    return false;
                }
            }

            // Load port targets get an ErrorPolicy check of their own, on top of the one run on
            // the robot.
            if (dstModule.IsLoadPort())
            {
                if (!Check<ErrorPolicy>(dstModule.ToString(), out result))
                {
                    return false;
                }
            }

            // The upper arm maps to robot slot 0 and the lower arm to slot 1; any other hand value
            // requires both slots to be empty. An occupied slot returns WAFER.
            if (handUsed == Hand.Upper)
            {
                if (!Singleton<WaferManager>.Instance.CheckNoWafer(ModuleName.Robot, 0))
                {
                    result = "WAFER";
                    return false;
                }
            }
            else if (handUsed == Hand.Lower)
            {
                if (!Singleton<WaferManager>.Instance.CheckNoWafer(ModuleName.Robot, 1))
                {
                    result = "WAFER";
                    return false;
                }
            }
            else
            {
                if (!Singleton<WaferManager>.Instance.CheckNoWafer(ModuleName.Robot, 0))
                {
                    result = "WAFER";
                    return false;
                }

                if (!Singleton<WaferManager>.Instance.CheckNoWafer(ModuleName.Robot, 1))
                {
                    result = "WAFER";
                    return false;
                }
            }

            if (!Check<HoldPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<RemovePolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<MaintenancePolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<LinkPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<PowerDownPolicy>(unit, out result))
            {
                return false;
            }

            // This check runs last, so BUSY is reported only after every other check has passed.
            if (!Singleton<RouteManager>.Instance.IsIdle)
            {
                LOG.Write("PickTask RouteManager is Busy");
                result = "BUSY";
                return false;
            }

            // _token is an inherited field that Monitor passes to CheckAcked, so a new Execute
            // replaces the token of any earlier pick.
            _token = Singleton<RouteManager>.Instance.Invoke("Pick", dstModule.ToString(), dstSlot - 1, handUsed);

            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            var robot = DEVICE.GetDevice<MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase.RobotBaseDevice>("Robot");
            // The error path always returns false; retst is not used.
            if (robot.IsError || Singleton<RouteManager>.Instance.IsError)
            {
                flag1 = ErrorCheckList1.VAC | ErrorCheckList1.AIR | ErrorCheckList1.STALL | ErrorCheckList1.LIMIT | ErrorCheckList1.SENSOR |
                  ErrorCheckList1.POSITION | ErrorCheckList1.EMS | ErrorCheckList1.COMM | ErrorCheckList1.COMM2 | ErrorCheckList1.VACON |
                  ErrorCheckList1.VACOFF | ErrorCheckList1.CLAMPON | ErrorCheckList1.CLAMPOF;

                flag2 = ErrorCheckList2.RRTWAF | ErrorCheckList2.CRSWAF | ErrorCheckList2.THICKWAF | ErrorCheckList2.THINWAF | ErrorCheckList2.DBLWAF |
                    ErrorCheckList2.BAOWAF | ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG | ErrorCheckList2.PODMISMATCH | ErrorCheckList2.VAC_S |
                    ErrorCheckList2.CLAMP_S | ErrorCheckList2.SAFTY | ErrorCheckList2.LOCKNG | ErrorCheckList2.UNLOCKNG | ErrorCheckList2.L_KEY_LK | ErrorCheckList2.L_KEY_UL;

                flag3 = ErrorCheckList3.MAP_S | ErrorCheckList3.MAP_S1 | ErrorCheckList3.MAP_S2 | ErrorCheckList3.WAFLOST | ErrorCheckList3.ALIGNNG |
                ErrorCheckList3.DRIVER | ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE | ErrorCheckList3.INTERNAL |
                ErrorCheckList3.E84_TIMEOUTx | ErrorCheckList3.E84_CS_VALID | ErrorCheckList3.READFAIL;
                var retst = CheckError("Robot", out result);
                // When CheckError finds no specific code, result is rebuilt from up to three
                // events whose source is System or Robot, taken from the reversed list, each
                // followed by a bar. With events A then B in the list, the text becomes B|A|. If
                // no such event exists, result ends as UNDEFINITION again.
                if (result == "UNDEFINITION")
                {
                    result = "";
                    if (Singleton<EfemEntity>.Instance.EventError != null)
                    {
                        List<EventItem> eves = Singleton<EfemEntity>.Instance.EventError.ToList().Where(m => m.Source == "System" || m.Source == "Robot").Reverse().ToList();
                        for (int i = 0; i < eves.Count; i++)
                            if (i < 3) result = result + eves[i].Description + "|";
                    }
                }
                if (result == "")
                    result = "UNDEFINITION";
                return false;
            }

            // Completion requires the route manager to be idle, the robot ready and the stored
            // token acknowledged; until then null is returned.
            if (Singleton<RouteManager>.Instance.IsIdle && robot.IsReady() && Singleton<RouteManager>.Instance.CheckAcked(_token))
                return true;

            return null;
        }

    }
}
