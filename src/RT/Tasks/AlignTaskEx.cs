/*
 * Starts an align on the buffer-type module named by the first argument and reports its progress
 * when polled. Execute resolves the unit through Args2Unit and GetEntity, runs the interlock
 * policies in order and issues the move. Monitor resolves the same unit again on each call. It
 * returns false through CheckError on a device error, true once the module is no longer busy, and
 * null while it still is.
 */
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Wafers;
using Aitex.Core.RT.Device;
using Aitex.Core.Common;
using Aitex.Core.RT.Log;

namespace EFEM.RT.Tasks
{
    public class AlignTaskEx : CheckImp, ITask
    {
        public AlignTaskEx()
        {
        }

        public bool Execute(out string result, params string[] args)
        {
            result = string.Empty;

            // Execute needs at least one argument, because args[0] names the unit.
            string dest = Args2Unit(args[0]);

            // Only a BufferServerModule is accepted, so a name that maps to another module type,
            // or to nothing, yields PARAM_NG. For example, Aligner1 gives PARAM_NG when GetEntity
            // returns the mechanical aligner for it.
            BufferServerModule buffer = GetEntity(dest) as BufferServerModule;
            if (buffer == null)
            {
                result = PARAM_NG;
                return false;
            }

            if (MultiWaferSize)
            {
            }

            // The first policy that fails returns false and leaves its message in result.
            if (!Check<NoReadyPolicy>(dest, out result)) return false;
            if (!Check<NoInitCompletedPolicy>(dest, out result)) return false;
            if (!Check<NoOriginCompletedPolicy>(dest, out result)) return false;
            if (!Check<VacPolicy>(dest, out result)) return false;
            if (!Check<EMSPolicy>(dest, out result)) return false;
            if (!Check<ErrorPolicy>(dest, out result)) return false;
            if (!Check<BusyPolicy>(dest, out result)) return false;
            if (!Check<HoldPolicy>(dest, out result)) return false;
            if (!Check<RemovePolicy>(dest, out result)) return false;
            if (!Check<MaintenancePolicy>(dest, out result)) return false;
            if (!Check<LinkPolicy>(dest, out result)) return false;
            if (!Check<ArmExtendPolicy>(dest, out result)) return false;
            if (!Check<PowerDownPolicy>(dest, out result)) return false;

            // Align makes the same Move call as LiftDown, with the lift flag false. Its bool
            // return is not used: Execute returns true once the move is issued, and the outcome is
            // learned through Monitor.
            buffer.Align(default(WaferSize), out result);
            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            string dest = Args2Unit(args[0]);

            BufferServerModule buffer = GetEntity(dest) as BufferServerModule;
            if (buffer == null)
            {
                result = PARAM_NG;
                return false;
            }
            if (buffer.Error)
            {
                // The inherited flag1, flag2 and flag3 fields are loaded with the error categories
                // for this unit before CheckError is called, and CheckError's answer becomes the
                // return value and result.
                flag1 = ErrorCheckList1.VAC |
                           ErrorCheckList1.STALL |
                           ErrorCheckList1.LIMIT |
                           ErrorCheckList1.POSITION |
                           ErrorCheckList1.EMS |
                           ErrorCheckList1.COMM |
                           ErrorCheckList1.COMM2 |
                           ErrorCheckList1.CLAMPON |
                           ErrorCheckList1.CLAMPOF;

                flag2 = ErrorCheckList2.COMMAND |
                            ErrorCheckList2.CLAMP_S;

                flag3 = ErrorCheckList3.WAFLOST |
                            ErrorCheckList3.ALIGNNG |
                            ErrorCheckList3.HARDWARE |
                            ErrorCheckList3.INTERNAL;

                return CheckError(dest, out result);
            }
            // Error is tested first, so a module that is both in error and not busy reports
            // failure rather than success.
            if (!buffer.Busy)
            {
                return true;
            }
            return null;
        }
    }
}
