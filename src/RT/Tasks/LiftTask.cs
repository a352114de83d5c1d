/*
 * Raises or lowers the lift of a buffer-type module, where the first argument names the unit and
 * the second must be UP or DOWN. Execute checks both arguments, runs the interlock policies in
 * order, reads the wafer size recorded for slot 0 of the unit and issues the move. Monitor polls
 * the unit's IoCoolingBuffer device. It returns false through CheckError on an error, true once
 * the device is no longer busy, and null while it is.
 */
using System;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Wafers;
using Aitex.Core.RT.Device;
using Aitex.Core.Common;
using Aitex.Core.RT.Log;

namespace EFEM.RT.Tasks
{
    public class LiftTask : CheckImp, ITask
    {
        public LiftTask()
        {
        }

        public bool Execute(out string result, params string[] args)
        {
            result = string.Empty;
            // A missing unit argument is passed on as an empty string instead of raising an index
            // error, and a missing action likewise becomes empty below.
            string dest = Args2Unit(args.Length >= 1 ? args[0] : string.Empty);

            BufferServerModule buffer = GetEntity(dest) as BufferServerModule;
            if (buffer == null)
            {
                result = PARAM_NG;
                return false;
            }

            // The action match is exact and case-sensitive: "UP" is accepted, but "up" or "Up"
            // gets PARAM_NG.
            string action = args.Length >= 2 ? args[1] : string.Empty;
            //判断指令是否正确
            if (action != "UP" && action != "DOWN")
            {
                LOG.Write("Lift command parameter 1 must be 'UP|DOWN'");
                result = PARAM_NG;
                return false;
            }
            //检查互锁
            if (!Check<NoReadyPolicy>(dest, out result)) return false;
            if (!Check<NoInitCompletedPolicy>(dest, out result)) return false;
            if (!Check<NoOriginCompletedPolicy>(dest, out result)) return false;
            if (!Check<VacPolicy>(dest, out result)) return false;
            if (!Check<EMSPolicy>(dest, out result)) return false;
            if (!Check<ErrorPolicy>(dest, out result)) return false;
            // Unlike the align tasks, a lift also checks DisablePolicy.
            if (!Check<DisablePolicy>(dest, out result)) return false;
            if (!Check<BusyPolicy>(dest, out result)) return false;
            if (!Check<HoldPolicy>(dest, out result)) return false;
            if (!Check<RemovePolicy>(dest, out result)) return false;
            if (!Check<MaintenancePolicy>(dest, out result)) return false;
            if (!Check<LinkPolicy>(dest, out result)) return false;
            if (!Check<ArmExtendPolicy>(dest, out result)) return false;

            if (!Check<PowerDownPolicy>(dest, out result)) return false;

            //检查并转换调准Wafer Size
            WaferSize size = Aitex.Core.Util.Singleton<WaferManager>.Instance.GetWaferSize((ModuleName)Enum.Parse(typeof(ModuleName), dest), 0);
            // The size comes from what WaferManager records for slot 0 of the module, not from an
            // argument. dest must also be a ModuleName member, or the parse above throws
            // ArgumentException.
            if (action == "UP")
            {
                // LiftUp moves with the lift flag true and LiftDown with it false. Their bool
                // results are not used, and result receives the module's reason text.
                buffer.LiftUp(size, out result);
            }
            else
            {
                buffer.LiftDown(size, out result);
            }
            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;

            string dest = Args2Unit(args.Length >= 1 ? args[0] : string.Empty);

            // The device is looked up directly under the same name the module wraps.
            Aitex.Core.RT.Device.Unit.IoCoolingBuffer buffer = DEVICE.GetDevice<Aitex.Core.RT.Device.Unit.IoCoolingBuffer>(dest);

            if (buffer.Error)
            {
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

            // Error is tested before Busy, so a device that is in error and idle reports failure.
            if (!buffer.Busy)
            {
                return true;
            }
            return null;
        }
    }
}
