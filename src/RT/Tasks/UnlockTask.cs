/*
 * Handles an unlock command for a load port. Execute resolves the unit from the first argument,
 * requires a load-port server entity and runs the policy chain, where the first failing reason is
 * returned. It then asks the entity to unlock. Monitor is polled afterwards and reports errors
 * through CheckError. It sends a status event and returns true only when the device is idle, ready
 * and its clamp state is Unlocked; otherwise it returns null.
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
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using Aitex.Sorter.Common.SubstrateTrackings;
using EFEM.RT.ABS;

namespace EFEM.RT.Tasks
{
    public class UnlockTask : CheckImp, ITask
    {
        public bool Execute(out string result, params string[] args)
        {
            // An empty argument list gives Args2Unit an empty string. Monitor repeats this
            // derivation, so both methods address the same unit.
            string device = Args2Unit(args.Length == 0 ? string.Empty : args[0]);
            var lp = GetEntity(device) as LoadPortServerModule;
            // A unit that is missing or is not a load-port server entity returns PARAM_NG before
            // any policy is evaluated.
            if (lp == null) { result = PARAM_NG; return false; }
            // Checks run in this order and the first failure returns its reason in result. The
            // order decides which reason the host receives when several conditions apply.
            if (!Check<NoReadyPolicy>(device, out result)) return false;
            if (!Check<NoInitCompletedPolicy>(device, out result)) return false;
            if (!Check<NoOriginCompletedPolicy>(device, out result)) return false;
            if (!Check<AirPolicy>(device, out result)) return false;
            if (!Check<EMSPolicy>(device, out result)) return false;
            if (!Check<ErrorPolicy>(device, out result)) return false;
            if (!Check<BusyPolicy>(device, out result)) return false;
            if (!Check<HoldPolicy>(device, out result)) return false;
            if (!Check<RemovePolicy>(device, out result)) return false;
            if (!Check<MaintenancePolicy>(device, out result)) return false;
            if (!Check<LinkPolicy>(device, out result)) return false;
            if (!Check<ArmExtendPolicy>(device, out result)) return false;
            if (!Check<PowerDownPolicy>(device, out result)) return false;
            if (!Check<LinkPolicy>(device, out result)) return false;
            if (!Check<VacPolicy>(device, out result)) return false;
            if (!Check<NoPodPolicy>(device, out result)) return false;
            // The entity's own result string is returned. Acceptance here does not mean the clamp
            // has opened; Monitor waits for that.
            if (!lp.Unlock(out result)) return false;
            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            string device = Args2Unit(args.Length == 0 ? string.Empty : args[0]);
            var dev = DEVICE.GetDevice<LoadPortBaseDevice>(device);
            // DEVICE.GetDevice is used without a null check and assumes the unit Execute
            // validated.
            if (dev.IsError)
            {
                // The inherited error masks are set to these kinds immediately before CheckError
                // runs for this unit.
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
                return CheckError(device, out result);
            }
            // All three conditions must hold together. An idle device whose clamp is not yet
            // Unlocked keeps Monitor returning null. The status event goes out before true is
            // returned.
            if (dev.IsIdle && dev.IsReady() && dev.ClampState == Aitex.Sorter.Common.FoupClampState.Unlocked)
            {
                Singleton<EfemEntity>.Instance.SendSigStatEvent(ModuleHelper.Converter(device));
                return true;
            }
            return null;
        }
    }
}
