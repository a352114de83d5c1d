/*
 * Handles the lock command for a load port. Execute resolves the unit from the first argument and
 * requires it to be a LoadPortServerModule. It then runs a fixed sequence of policy checks and
 * asks the module to lock. Monitor is polled afterwards: it returns null while the lock is in
 * progress, true once the port is idle, ready and clamped, and the CheckError outcome if the
 * device reports an error. Both methods derive the unit the same way, so they must be called with
 * the same arguments.
 */
using System;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using Aitex.Sorter.Common;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;

namespace EFEM.RT.Tasks
{
    public class LockTask : CheckImp, ITask
    {
        public LockTask()
        {

        }

        /// <summary>
        /// Each check fills result, and the first one that fails ends the method with its text, so
        /// the order of the checks decides which reason is reported when several apply. An empty
        /// args array maps the unit from an empty string.
        /// </summary>
        public bool Execute(out string result, params string[] args)
        {
            string unit = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            // A unit that resolves to no entity, or to one that is not a load port module, is
            // rejected with PARAM_NG before any policy runs.
            LoadPortServerModule module = GetEntity(unit) as LoadPortServerModule;
            if (module == null)
            {
                result = PARAM_NG;
                return false;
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

            if (!Check<AirPolicy>(unit, out result))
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


            if (!Check<BusyPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<NoPodPolicy>(unit, out result))
            {
                return false;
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

            if (!Check<ArmExtendPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<PowerDownPolicy>(unit, out result))
            {
                return false;
            }

            // Only reached after every check passes; result then carries whatever Lock writes, and
            // a false return is passed straight through.
            if (!module.Lock(out result))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Null means still running and true means finished; on an error, the value of CheckError
        /// is returned and result is set by it.
        /// </summary>
        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            string unit = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            LoadPortBaseDevice lp = DEVICE.GetDevice<LoadPortBaseDevice>(unit);
            if (lp.IsError)
            {

                // The three masks are inherited fields set just before CheckError, which reads
                // them; they choose which error categories are considered for this unit.
                flag1 = ErrorCheckList1.VAC | ErrorCheckList1.AIR | ErrorCheckList1.STALL | ErrorCheckList1.LIMIT | ErrorCheckList1.SENSOR |
                  ErrorCheckList1.POSITION | ErrorCheckList1.EMS | ErrorCheckList1.COMM | ErrorCheckList1.COMM2 | ErrorCheckList1.VACON |
                  ErrorCheckList1.VACOFF | ErrorCheckList1.CLAMPON | ErrorCheckList1.CLAMPOF;

                flag2 = ErrorCheckList2.RRTWAF | ErrorCheckList2.CRSWAF | ErrorCheckList2.THICKWAF | ErrorCheckList2.THINWAF | ErrorCheckList2.DBLWAF |
                    ErrorCheckList2.BAOWAF | ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG | ErrorCheckList2.PODMISMATCH | ErrorCheckList2.VAC_S |
                    ErrorCheckList2.CLAMP_S | ErrorCheckList2.SAFTY | ErrorCheckList2.LOCKNG | ErrorCheckList2.UNLOCKNG | ErrorCheckList2.L_KEY_LK | ErrorCheckList2.L_KEY_UL;

                flag3 = ErrorCheckList3.MAP_S | ErrorCheckList3.MAP_S1 | ErrorCheckList3.MAP_S2 | ErrorCheckList3.WAFLOST | ErrorCheckList3.ALIGNNG |
                ErrorCheckList3.DRIVER | ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE | ErrorCheckList3.INTERNAL |
                ErrorCheckList3.E84_TIMEOUTx | ErrorCheckList3.E84_CS_VALID | ErrorCheckList3.READFAIL;
                return CheckError(unit, out result);
            }

            // Completion needs all three conditions: idle, ready and clamp state Clamp. Only then
            // is the status event sent for the unit converted to a module name.
            if (lp.IsIdle && lp.IsReady() && lp.ClampState == FoupClampState.Clamp)
            {
                Singleton<EfemEntity>.Instance.SendSigStatEvent(ModuleHelper.Converter(unit));
                return true;
            }

            return null;
        }

    }
}
