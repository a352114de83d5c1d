/*
 * Validates a load port for a mode command. Execute maps the first argument to a load port module
 * and runs twelve policy gates, but sends nothing to the device. Monitor then waits on the load
 * port device, failing on error and reporting true once the port is not busy and the FOUP clamp is
 * in the Clamp state.
 */
using Aitex.Core.RT.Device;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;

namespace EFEM.RT.Tasks
{
    public class SetModeTask : CheckImp, ITask
    {

        public SetModeTask()
        {
        }

        public bool Execute(out string result, params string[] args)
        {
            string moduleName = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            IServerModule module = GetEntity(moduleName);
            if (module == null || (module is LoadPortServerModule) == false)
            {
                result = PARAM_NG;
                return false;
            }
            // Gates run in order, and the first failure returns false with its reason; the pod and
            // function checks come last.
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

            if (!Check<ErrorPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<BusyPolicy>(moduleName, out result))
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

            if (!Check<NoPosPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<NoPodPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<NoFuncPolicy>(moduleName, out result))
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
            // An error returns false directly, without setting any flag fields or calling
            // CheckError, so result stays empty.
            if (_loadPortDevice.IsError)
            {
                return false;
            }

            // Both conditions are needed: an idle but unclamped port keeps returning null.
            if (false == _loadPortDevice.IsBusy && _loadPortDevice.ClampState == Aitex.Sorter.Common.FoupClampState.Clamp)
            {
                return true;
            }
            return null;
        }
    }
}
