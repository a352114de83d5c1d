/*
 * Docks a carrier on a load port. Execute resolves the unit from the first argument, runs fourteen
 * policy gates in order and then asks the load port module to dock. Monitor watches the load port
 * device. On error it hands a limited set of categories to CheckError. Once the port is idle it
 * sends a status event for the module and reports true; otherwise it returns null.
 */
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using MECF.Framework.Common.Equipment;
using Aitex.Core.RT.RecipeCenter;

namespace EFEM.RT.Tasks
{
    public class DockTask : CheckImp, ITask
    {

        public DockTask()
        {
        }

        public bool Execute(out string result, params string[] args)
        {
            string moduleName = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            // The cast is explicit, so an entity of another type throws InvalidCastException here
            // instead of reaching the null test; only a missing entity gives PARAM_NG.
            LoadPortServerModule _device = (LoadPortServerModule)GetEntity(moduleName);
            if (_device == null)
            {
                result = PARAM_NG;
                return false;
            }

            // The first failing gate returns false with its reason in result; the pod check runs
            // last, just before Dock.
            if (!Check<NoReadyPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<NoInitCompletedPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<NoOriginCompletedPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<AirPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<EMSPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<ErrorPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<BusyPolicy>(moduleName, out result))
            {
                return false;
            }


            if (!Check<HoldPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<RemovePolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<MaintenancePolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<LinkPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<ArmExtendPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<PowerDownPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<NoPodPolicy>(moduleName, out result))
            {
                return false;
            }
            // Dock's own result text is what the caller receives, whether Dock fails or succeeds.
            if (!_device.Dock(out result))
            {
                return false;
            }

            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            string moduleName = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            LoadPortBaseDevice _loadPortDevice = DEVICE.GetDevice<LoadPortBaseDevice>(moduleName);

            // Error is tested before idle; the categories cover air, sensor, communication,
            // command, pod, safety, lock and driver faults.
            if (_loadPortDevice.IsError)
            {
                flag1 = ErrorCheckList1.AIR | ErrorCheckList1.SENSOR | ErrorCheckList1.COMM | ErrorCheckList1.COMM2;
                flag2 = ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG | ErrorCheckList2.PODMISMATCH | ErrorCheckList2.SAFTY | ErrorCheckList2.LOCKNG;
                flag3 = ErrorCheckList3.DRIVER | ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE | ErrorCheckList3.INTERNAL;
                return CheckError(moduleName, out result);
            }
            else if (_loadPortDevice.IsIdle)
            {
                // ModuleHelper.Converter maps the unit name for the status event, which is sent on
                // each Monitor call that finds the port idle, just before returning true.
                Singleton<EfemEntity>.Instance.SendSigStatEvent(ModuleHelper.Converter(moduleName));

                return true;
            }
            return null;
        }
    }
}
