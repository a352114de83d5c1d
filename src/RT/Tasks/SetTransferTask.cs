/*
 * Switches a load port's E84 handoff between AMHS and manual. Execute maps the first argument to a
 * load port module, runs six gates and finds the E84Passiver named for that port. It calls SetAMHS
 * when the second argument parses as true and SetManual when it parses as false. Monitor waits
 * until the port is not busy and clamped, and routes errors to CheckError with only the internal
 * category.
 */
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.Util;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using Aitex.Sorter.Common;

namespace EFEM.RT.Tasks
{
    public class SetTransferTask : CheckImp, ITask
    {
        public SetTransferTask()
        {
        }

        public bool Execute(out string result, params string[] args)
        {
            string moduleName = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            IServerModule module = GetEntity(moduleName);
            if (module == null || !(module is LoadPortServerModule))
            {
                result = PARAM_NG;
                return false;
            }
            // The gates cover ready, busy, remove, maintenance, link and function states;
            // initialization, error and pod checks are not part of this sequence.
            if (!Check<NoReadyPolicy>(moduleName, out result))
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

            if (!Check<NoFuncPolicy>(moduleName, out result))
            {
                return false;
            }
            // EfemEntity supplies the E84 device name for the port. When no such device is
            // registered, Execute returns false with result as the last gate left it.
            E84Passiver _plc = DEVICE.GetDevice<E84Passiver>(Singleton<EfemEntity>.Instance.GetE84LpName(moduleName.ToString()));
            if (_plc == null)
            {
                return false;
            }

            // Text other than "True" or "False" throws a FormatException.
            if (bool.Parse(args[1]))
                return _plc.SetAMHS(out result);
            // bool.Parse ignores case, so "false" and "FALSE" both select manual; the device
            // call's result text and success value become Execute's.
            return _plc.SetManual(out result);
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            string moduleName = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            LoadPortBaseDevice _loadPortDevice = DEVICE.GetDevice<LoadPortBaseDevice>(moduleName);

            if (_loadPortDevice.IsError)
            {
                // Only the internal category is placed in flag3 before CheckError; flag1 and flag2
                // are not assigned here.
                flag3 = ErrorCheckList3.INTERNAL;
                return CheckError(moduleName, out result);
            }
            else if (false == _loadPortDevice.IsBusy && _loadPortDevice.ClampState == FoupClampState.Clamp)
            {
                return true;
            }
            return null;
        }
    }
}
