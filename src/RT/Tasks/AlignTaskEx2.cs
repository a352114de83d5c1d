/*
 * Aligns the fixed unit CoolingBuffer2 to a wafer size named by the first argument, then polls
 * that unit's IoCoolingBuffer device for the result. Execute checks the interlock policies against
 * the buffer module before moving. Monitor skips GetEntity and reads the device directly. It
 * returns false through CheckError on an error, true once the device stops moving, and null while
 * it moves.
 */
using System;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Wafers;
using Aitex.Core.RT.Device;
using Aitex.Core.Common;
using Aitex.Core.RT.Log;

namespace EFEM.RT.Tasks
{
    public class AlignTaskEx2 : CheckImp, ITask
    {
        public AlignTaskEx2()
        {
        }

        public bool Execute(out string result, params string[] args)
        {
            // The unit is fixed here, so args carries only the wafer size and no unit name.
            string dest = "CoolingBuffer2";

            BufferServerModule buffer = GetEntity(dest) as BufferServerModule;
            if (buffer == null)
            {
                result = PARAM_NG;
                return false;
            }

            if (MultiWaferSize)
            {
            }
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

            // args[0] must spell a WaferSize member. Any other text makes Enum.Parse throw
            // ArgumentException, and by then every policy has already passed.
            buffer.Align((WaferSize)Enum.Parse(typeof(WaferSize), args[0]), out result);

            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            string dest = "CoolingBuffer2";

            // The device is looked up under the same name that the BufferServerModule constructor
            // uses, so Monitor sees the same hardware without going through the module wrapper.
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
            // Completion is judged by the device's Moving flag here, not by Busy as in the other
            // buffer tasks.
            if (!buffer.Moving)
            {
                return true;
            }
            return null;
        }
    }
}
