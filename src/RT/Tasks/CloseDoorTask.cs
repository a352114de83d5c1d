/*
 * Closes a load port door in two steps. Execute checks the named port against a chain of policies
 * and, if every check passes, calls Close on the port's server module. Monitor then checks the
 * port device: on error it ends with CheckError, once the port is idle it sends a status event and
 * returns true, and otherwise it returns null. Both methods derive the unit from args[0] the same
 * way, so they must be called with the same first argument.
 */
using EFEM.RT.Interface;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using EFEM.RT;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.SCCore;
using System.Threading;
using Aitex.Core.Util;
using MECF.Framework.Common.Equipment;
using System;
using Aitex.Core.RT.Event;

namespace EFEM.RT.Tasks
{
    //(Close Door)
    //ex: CloseDoorTask LP1 
    public class CloseDoorTask : CheckImp, ITask
    {
        public CloseDoorTask()
        {
        }

        //[in] [0] LP1
        //[out] []
        public bool Execute(out string result, params string[] args)
        {
            // A missing args[0] is passed to Args2Unit as an empty string rather than read past
            // the end of the array.
            string unit = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            LoadPortServerModule lp = (LoadPortServerModule)GetEntity(unit);
            // A null entity gives PARAM_NG before any policy is checked.
            if (lp == null)
            {
                result = PARAM_NG;
                return false;
            }

            // Each check writes its own code into result, and the method stops at the first
            // failure. The order of these lines therefore decides which code is reported when
            // several conditions fail at once.
            if (!Check<NoReadyPolicy>(unit, out result)) return false;
            if (!Check<NoInitCompletedPolicy>(unit, out result)) return false;
            if (!Check<NoOriginCompletedPolicy>(unit, out result)) return false;
            if (!Check<AirPolicy>(unit, out result)) return false;
            if (!Check<EMSPolicy>(unit, out result)) return false;
            if (!Check<ErrorPolicy>(unit, out result))
            {
                return false;
            }
            // The busy check runs only when the System.LPRobotActionIntervene setting is true;
            // with it false, a busy port can still be sent Close.
            bool busyLPRobotActionIntervene = SC.GetValue<bool>("System.LPRobotActionIntervene");
            if (busyLPRobotActionIntervene)
            {
                if (!Check<BusyPolicy>(unit, out result)) return false;
            }
            if (!Check<HoldPolicy>(unit, out result)) return false;
            if (!Check<RemovePolicy>(unit, out result)) return false;
            if (!Check<MaintenancePolicy>(unit, out result)) return false;
            if (!Check<LinkPolicy>(unit, out result)) return false;
            if (!Check<ArmExtendPolicy>(unit, out result)) return false;
            if (!Check<PowerDownPolicy>(unit, out result)) return false;
            if (!Check<VacPolicy>(unit, out result)) return false;

            if (!Check<NoPodPolicy>(unit, out result)) return false;
            // result comes from Close, so a refusal there is reported with whatever text Close
            // writes.
            if (!lp.Close(out result)) return false;
            return true;
        }

        //[in] [0] LP1
        //[out] [0]
        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;

            string unit = Args2Unit(args.Length > 0 ? args[0] : string.Empty);

            LoadPortBaseDevice lp = DEVICE.GetDevice<LoadPortBaseDevice>(unit);
            if (lp.IsError)
            {
                // The masks are assigned to the inherited fields just before CheckError, so they
                // hold this task's categories when that call runs.
                flag1 = ErrorCheckList1.VAC | ErrorCheckList1.SENSOR | ErrorCheckList1.COMM | ErrorCheckList1.COMM2 | ErrorCheckList1.VACOFF;
                flag2 = ErrorCheckList2.RRTWAF | ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG | ErrorCheckList2.VAC_S | ErrorCheckList2.SAFTY | ErrorCheckList2.L_KEY_LK;
                flag3 = ErrorCheckList3.DRIVER | ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE | ErrorCheckList3.INTERNAL;

                return CheckError(unit, out result);

            }
            else if (lp.IsIdle)
            {
                // Idle counts as success: a status event is sent for the module converted from the
                // unit name before true is returned.
                Singleton<EfemEntity>.Instance.SendSigStatEvent(ModuleHelper.Converter(unit));
                return true;
            }

            return null;
        }
    }
}
