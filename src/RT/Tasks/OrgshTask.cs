/*
 * Handles the origin search (homing) command for any server module named by the first argument.
 * Execute validates the unit, runs policy checks, clears the module's OriginSearched flag and
 * starts homing. Monitor then waits until the module is no longer busy and sets OriginSearched
 * back to true, so the flag stays false while homing is in flight.
 */
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Log;
using Aitex.Sorter.Common.Module;
using MECF.Framework.Common.Equipment;

namespace EFEM.RT.Tasks
{
    public class OrgshTask : CheckImp, ITask
    {
        public OrgshTask()
        {

        }

        public bool Execute(out string result, params string[] args)
        {
            result = string.Empty;
            string unit = Args2Unit(args.Length > 0 ? args[0] : string.Empty);

            IServerModule module = GetEntity(unit);
            // The Aligner is accepted only when AlignerInstalled is true, even if an entity for it
            // exists.
            if (module == null || (unit == "Aligner" && !AlignerInstalled))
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

            if (!Check<VacPolicy>(unit, out result))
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

            // InitBusyPolicy is used here instead of BusyPolicy, so homing is held to a different
            // busy rule than the other commands.
            if (!Check<InitBusyPolicy>(unit, out result))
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

            // OriginSearched is cleared before Home so that only Monitor sets it again, after the
            // move ends. The return value of Home is not checked: Execute returns true, and result
            // holds what Home wrote.
            module.OriginSearched = false;
            module.Home(out result);

            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            string unit = Args2Unit(args.Length > 0 ? args[0] : string.Empty);

            IServerModule module = GetEntity(unit);
            // The module is used without a null check, so Monitor relies on Execute having
            // accepted the same unit.
            if (module.Error)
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
                return CheckError(unit, out result);
            }

            // The first poll that finds the module not busy marks the origin search as done and
            // ends monitoring.
            if (!module.Busy)
            {
                module.OriginSearched = true;
                return true;
            }

            return null;
        }

    }
}
