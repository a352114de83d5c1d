/*
 * Handles a wafer transfer command. Execute parses the source, two arms and the destination from
 * the arguments, then rejects slot 1 on 3-inch load ports and load-lock ends when load-lock Z
 * motion is disabled. It then runs robot-state and module-state policy checks along with
 * wafer-presence checks, stopping at the first failure. If all pass, it hands a seven-element move
 * request to RouteManager under the name MoveWafer. Monitor is polled afterwards and reads that
 * same named task, together with the robot's error flag, to report failure, completion or still
 * running.
 */
using Aitex.Core.Common;
using Aitex.Core.Common.DeviceData;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Fsm;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.SCCore;
using Aitex.Core.RT.Recovery;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.Schedule;
using Aitex.Core.Util;
using Aitex.Sorter.Common;

using EFEM.RT.Modules;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.BufferStations;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.AITEX;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.FlipFoup;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.OpenStage;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.OpenStage.AITEX;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.OpenStage.Berkeley;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.OpenStage.CROSSING;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.OpenStage.SMCI;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.OpenStage.TECH;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.OpenStage.TSK;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.SXGG;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RRambt;
using MECF.Framework.RT.EquipmentLibrary.LotOperation;
using MECF.Framework.RT.EquipmentLibrary.VacModules.AITEX.AligBufferAITEX;
using MECF.Framework.RT.EquipmentLibrary.VacModules.ALBAMA.Align;
using MECF.Framework.RT.EquipmentLibrary.VacModules.AMAT.Align;
using MECF.Framework.RT.EquipmentLibrary.VacModules.BAOJIN.Aligner;
using MECF.Framework.RT.EquipmentLibrary.VacModules.BERKELEY.Align;
using MECF.Framework.RT.EquipmentLibrary.VacModules.CHUANGWEI.Buffer;
using MECF.Framework.RT.EquipmentLibrary.VacModules.HANON.Aligner;
using MECF.Framework.RT.EquipmentLibrary.VacModules.HDKJ_Buffer;
using MECF.Framework.RT.EquipmentLibrary.VacModules.HirataAligner;
using MECF.Framework.RT.EquipmentLibrary.VacModules.IAI_Aligner;
using MECF.Framework.RT.EquipmentLibrary.VacModules.JIEYI;
using MECF.Framework.RT.EquipmentLibrary.VacModules.SHENYOU.STORAGE;
using MECF.Framework.RT.EquipmentLibrary.VacModules.TECH.Align;
using MECF.Framework.RT.EquipmentLibrary.VacModules.TSK.Align;
using Aitex.Sorter.RT.Message;
using Efem.Protocol;
using EFEM.RT.ABS;
using EFEM.RT.Devices;

namespace EFEM.RT.Tasks
{
    public class TransferTask : RobotImp, ITask
    {
        public TransferTask() { }
        /// <summary>
        /// args[0] and args[3] are parsed into a module and a 1-based slot, and args[1] and args[2]
        /// into arms. At least four entries are needed because they are indexed directly, and any
        /// parse failure returns PARAM_NG.
        /// </summary>
        public bool Execute(out string result, params string[] args)
        {
            // Robot-state policies below run against this fixed device name, not against the
            // source or destination modules.
            string device = "Robot";
            var handler = GetEntity(device);
            ModuleName srcMod = ModuleName.LoadPort1;
            int srcslot = 1;
            if (!ParseMoveTarget(args[0], out srcMod, out srcslot)) { result = PARAM_NG; return false; }
            Hand rbarm = Hand.A;
            // args[1] must parse as an arm or the command fails, but only the arm parsed from
            // args[2] is placed in the move request.
            if (!ParseMoveArm(args[1], out rbarm)) { result = PARAM_NG; return false; }
            Hand rbarmD = Hand.A;
            if (!ParseMoveArm(args[2], out rbarmD)) { result = PARAM_NG; return false; }
            ModuleName dstMod = ModuleName.LoadPort1;
            int dstslot = 1;
            if (!ParseMoveTarget (args[3], out dstMod, out dstslot)) { result = PARAM_NG; return false; }

            // A load port whose size-aware device reports WS3 rejects slot 1. With ?. a port not
            // registered as that device type yields null, which is not WS3, so the rule is
            // skipped.
            if (ModuleHelper.IsLoadPort(dstMod))
            {
                var dHandler = DEVICE.GetDevice<OpenStageWithWaferSizeLoadPort>(dstMod.ToString());
                if (dstslot == 1 && dHandler?.WaferSize == WaferSize.WS3)
                {
                    EV.PostWarningLog("EFEM", $"{dstMod} is 3\', slot 1 is disabled");
                    result = PARAM_NG;
                    return false;
                }
            }
            if (ModuleHelper.IsLoadPort(srcMod))
            {
                var sHandler = DEVICE.GetDevice<OpenStageWithWaferSizeLoadPort>(srcMod.ToString());
                if (srcslot == 1 && sHandler?.WaferSize == WaferSize.WS3)
                {
                    EV.PostWarningLog("EFEM", $"{srcMod} is 3\', slot 1 is disabled");
                    result = PARAM_NG;
                    return false;
                }
            }
            // A load lock at either end requires System.IsLoadLockEnableZMotion to be true;
            // otherwise a warning is posted and PARAM_NG is returned before any policy runs.
            if(ModuleHelper.IsLoadLock(srcMod)&& !SC.GetValue<bool>("System.IsLoadLockEnableZMotion"))
            {
                EV.PostWarningLog("Server", $"not support LL z motion, can not TRANS {srcMod}");
                result = PARAM_NG;
                return false;
            }
            if (ModuleHelper.IsLoadLock(dstMod) && !SC.GetValue<bool>("System.IsLoadLockEnableZMotion"))
            {
                EV.PostWarningLog("Server", $"not support LL z motion, can not TRANS {dstMod}");
                result = PARAM_NG;
                return false;
            }
            // Each check writes its reason into result, and the first failure ends Execute with
            // that reason. The order therefore decides which reason the host receives when several
            // conditions hold.
            if (!Check<NoReadyPolicy>(device, out result)) return false;
            if (!Check<NoInitCompletedPolicy>(device, out result)) return false;
            if (!Check<NoOriginCompletedPolicy>(device, out result)) return false;
            if (!Check<VacPolicy>(device, out result)) return false;
            if (!Check<EMSPolicy>(device, out result)) return false;
            if (!Check<ErrorPolicy>(device, out result)) return false;
            if (ModuleHelper.IsLoadPort(srcMod))
            {
                if (!Check<NoWaferMappingCompletedPolicy>(srcMod.ToString(), out result)) return false;
            }
            if (ModuleHelper.IsLoadPort(dstMod))
            {
                if (!Check<NoWaferMappingCompletedPolicy>(dstMod.ToString(), out result)) return false;
            }
            if (!ModuleHelper.IsLoadLock(dstMod))
            {
                // The destination slot must be empty. Slot 5 checks zero-based index 4, and an
                // occupied slot returns WAFER. Load locks skip both presence checks.
                if (!Singleton<WaferManager>.Instance.CheckNoWafer(dstMod, dstslot - 1))
                {
                    result = "WAFER";
                    return false;
                }
            }
            if (!ModuleHelper.IsLoadLock(srcMod))
            {
                // The source slot must already hold a wafer, otherwise NONWAF is returned.
                if (!Singleton<WaferManager>.Instance.CheckHasWafer(srcMod, srcslot - 1))
                {
                    result = "NONWAF";
                    return false;
                }
            }
            if (!Check<BusyPolicy>(device, out result)) return false;
            if (!Check<HoldPolicy>(device, out result)) return false;
            if (!Check<RemovePolicy>(device, out result)) return false;
            if (!Check<MaintenancePolicy>(device, out result)) return false;
            if (!Check<LinkPolicy>(device, out result)) return false;
            if (!Check<PowerDownPolicy>(device, out result)) return false;

            // These module checks apply to both ends whatever their module type and run after the
            // robot-state checks. result again carries the first failing reason.
            if (!Check<NoWaferMappingCompletedPolicy>(srcMod.ToString(), out result)) return false;
            if (!Check<NoWaferMappingCompletedPolicy>(dstMod.ToString(), out result)) return false;
            if (!Check<NoPodPolicy>(srcMod.ToString(), out result)) return false;
            if (!Check<NoPodPolicy>(dstMod.ToString(), out result)) return false;
            if (!Check<ClosePolicy>(srcMod.ToString(), out result)) return false;
            if (!Check<ClosePolicy>(dstMod.ToString(), out result)) return false;
            // The request is positional: move type, option, arm from args[2], source module,
            // zero-based source slot, destination module, zero-based destination slot. For
            // example, slots 3 and 7 become indices 2 and 6.
            object[] value = new object[7];
            value[0] = MoveType.Normal;
            value[1] = MoveOption.Normal;
            value[2] = rbarmD;
            value[3] = srcMod;
            value[4] = srcslot - 1;
            value[5] = dstMod;
            value[6] = dstslot - 1;
            // Execute returns true once the request is handed over. Actual progress is observed
            // only through Monitor, using the task name MoveWafer.
            Singleton<RouteManager>.Instance.InvokeMoveWafer("MoveWafer", value);
            return true;
        }

        /// <summary>
        /// Polled after Execute. It returns false with a reason on failure, true on completion, and
        /// null while neither condition holds yet.
        /// </summary>
        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            RobotBaseDevice robot = DEVICE.GetDevice<RobotBaseDevice>("Robot");
            // A FAIL state on the MoveWafer task is checked before the robot error flag, so a
            // failed route reports MoveFailed even if the robot is also in error.
            if (Singleton<RouteManager>.Instance.GetTaskState("MoveWafer") == Result.FAIL)
            {
                result = "MoveFailed";
                return false;
            }
            if (robot.IsError)
            {
                // These three inherited masks are set to the listed error kinds immediately before
                // CheckError runs for the robot, and its result becomes Monitor's result.
                flag1 = ErrorCheckList1.VAC | ErrorCheckList1.AIR |
            ErrorCheckList1.STALL | ErrorCheckList1.LIMIT |
            ErrorCheckList1.SENSOR | ErrorCheckList1.POSITION |
            ErrorCheckList1.EMS | ErrorCheckList1.COMM |
            ErrorCheckList1.COMM2 | ErrorCheckList1.VACON |
            ErrorCheckList1.VACOFF | ErrorCheckList1.CLAMPON |
            ErrorCheckList1.CLAMPOF;
                flag2 = ErrorCheckList2.RRTWAF | ErrorCheckList2.CRSWAF |
            ErrorCheckList2.THICKWAF | ErrorCheckList2.THINWAF |
            ErrorCheckList2.DBLWAF | ErrorCheckList2.BAOWAF |
            ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG |
            ErrorCheckList2.PODMISMATCH | ErrorCheckList2.VAC_S |
            ErrorCheckList2.CLAMP_S | ErrorCheckList2.SAFTY |
            ErrorCheckList2.LOCKNG | ErrorCheckList2.UNLOCKNG |
            ErrorCheckList2.L_KEY_LK | ErrorCheckList2.L_KEY_UL;
                flag3 = ErrorCheckList3.MAP_S | ErrorCheckList3.MAP_S1 |
            ErrorCheckList3.MAP_S2 | ErrorCheckList3.WAFLOST |
            ErrorCheckList3.ALIGNNG | ErrorCheckList3.DRIVER |
            ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE |
            ErrorCheckList3.INTERNAL | ErrorCheckList3.E84_TIMEOUTx |
            ErrorCheckList3.E84_CS_VALID | ErrorCheckList3.READFAIL;
                return CheckError("Robot", out result);
            }
            // Completion is reported only when RouteManager's Running is true while IsRunning is
            // false. Any other combination keeps the task pending.
            if (Singleton<RouteManager>.Instance.Running && Singleton<RouteManager>.Instance.IsRunning == false)
                return true;
            return null;
        }
    }
}
