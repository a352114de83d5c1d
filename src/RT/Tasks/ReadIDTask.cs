/*
 * Reads a carrier ID at a load port. Execute resolves the unit from the first argument and rejects
 * anything that is not a load-port module with "PRAM_NG". It then runs the load-port policy checks
 * and starts the read through the module's Read, whose failure text becomes the reply. Monitor
 * polls the load-port device of the same name: on error CheckError gives the reply, when idle the
 * reply is the device's CarrierId, and while busy it returns null.
 */
using Aitex.Core.RT.Log;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using Aitex.Core.RT.Device;
using Aitex.Core.Util;

namespace EFEM.RT.Tasks
{
    public class ReadIDTask : CheckImp, ITask
    {
        public ReadIDTask()
        { 
        }

        public bool Execute(out string result, params string[] args)
        {
            string unit = Args2Unit(args[0]);
            IServerModule mod = GetEntity(unit);
            // A missing entity and a non-load-port entity both fail here, before any policy is
            // evaluated.
            if (mod == null || mod is LoadPortServerModule == false)
            {
                result = string.Format("PRAM_NG");
                return false;
            }

            // The policies run in this order, and the first failure ends Execute with its text in
            // result. Because NoPodPolicy is last, a port with no pod that also fails an earlier
            // check reports the earlier one.
            if (!Check<NoReadyPolicy>(unit, out result))
                return false;
            if (!Check<NoInitCompletedPolicy>(unit, out result))
                return false;
            if (!Check<NoOriginCompletedPolicy>(unit, out result))
                return false;
            if (!Check<AirPolicy>(unit, out result))
                return false;
            if (!Check<EMSPolicy>(unit, out result))
                return false;
            if (!Check<ErrorPolicy>(unit, out result))
                return false;
            if (!Check<BusyPolicy>(unit, out result))
                return false;
            if (!Check<HoldPolicy>(unit, out result))
                return false;
            if (!Check<RemovePolicy>(unit, out result))
                return false;
            if (!Check<MaintenancePolicy>(unit, out result))
                return false;
            if (!Check<LinkPolicy>(unit, out result))
                return false;
            if (!Check<ArmExtendPolicy>(unit, out result))
                return false;
            if (!Check<PowerDownPolicy>(unit, out result))
                return false;
            if (!Check<NoPodPolicy>(unit, out result))
                return false;
            LoadPortServerModule lp = (LoadPortServerModule)GetEntity(unit);
            if (null == lp)
            {
                // Must be Load Port.
                result = PARAM_NG;
                return false;
            }
            // Read's own out text replaces result, so a failed start reports the module's message
            // rather than a policy code.
            if (!lp.Read(out result))
                return false;
            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            // With no arguments, the unit is looked up from an empty string.
            string unit = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            var loadPort = DEVICE.GetDevice<LoadPortBaseDevice>(unit);
            if (loadPort.IsError)
            {
                // The masks are set before CheckError, which supplies both the reply and the
                // return value when the device reports an error.
                flag1 = ErrorCheckList1.VAC | ErrorCheckList1.AIR | ErrorCheckList1.STALL | ErrorCheckList1.LIMIT | ErrorCheckList1.SENSOR |
                    ErrorCheckList1.POSITION | ErrorCheckList1.EMS | ErrorCheckList1.COMM | ErrorCheckList1.COMM2 | ErrorCheckList1.VACON |
                    ErrorCheckList1.VACOFF | ErrorCheckList1.CLAMPON | ErrorCheckList1.CLAMPOF;
                flag2 = ErrorCheckList2.RRTWAF | ErrorCheckList2.CRSWAF | ErrorCheckList2.THICKWAF | ErrorCheckList2.THINWAF | ErrorCheckList2.DBLWAF |
                    ErrorCheckList2.BAOWAF | ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG | ErrorCheckList2.PODMISMATCH | ErrorCheckList2.VAC_S |
                    ErrorCheckList2.CLAMP_S | ErrorCheckList2.SAFTY | ErrorCheckList2.LOCKNG | ErrorCheckList2.UNLOCKNG | ErrorCheckList2.L_KEY_LK | ErrorCheckList2.L_KEY_UL;
                flag3 = ErrorCheckList3.MAP_S | ErrorCheckList3.MAP_S1 | ErrorCheckList3.MAP_S2 | ErrorCheckList3.WAFLOST | ErrorCheckList3.ALIGNNG |
                    ErrorCheckList3.DRIVER | ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE | ErrorCheckList3.INTERNAL | ErrorCheckList3.E84_TIMEOUTx |
                    ErrorCheckList3.E84_CS_VALID | ErrorCheckList3.READFAIL;
                return CheckError(unit, out result);
            }
            if (!loadPort.IsBusy)
            {
                // The ID is returned only after the device stops being busy. A null CarrierId is
                // returned as an empty string, still with success.
                result = loadPort.CarrierId ?? string.Empty;
                return true;
            }
            return null;
        }
    }
}
