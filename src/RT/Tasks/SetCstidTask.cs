/*
 * Writes a carrier ID to a load port. Execute maps the first argument to a load port module and
 * runs the same eleven policy gates as the carrier ID read. It then writes the second argument:
 * with the single-argument Write when CstType is 0 and ExternalSmartTagReader is on, otherwise
 * with the Write that returns text. Monitor follows the load port device, sends errors to
 * CheckError with the full set of categories, and finishes with a null result once the port is not
 * busy.
 */
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.SCCore;

namespace EFEM.RT.Tasks
{
    public class SetCstidTask : CheckImp, ITask
    {
        /// <summary>
        /// Holds the raw first argument of the last Execute call, before Args2Unit mapping.
        /// </summary>
        string _param1;
        public SetCstidTask()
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
            _param1 = args[0];

            // The first failing gate returns false with its reason. When all gates pass, result
            // keeps the value the last check left, and Execute returns it with true.
            if (!Check<NoReadyPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<NoInitCompletedPolicy>(moduleName, out result))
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

            if (!Check<NoPodPolicy>(moduleName, out result))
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

            if (!Check<NoFuncPolicy>(moduleName, out result))
            {
                return false;
            }


            LoadPortServerModule _device = (LoadPortServerModule)GetEntity(moduleName);
            if (_device == null)
            {
                result = PARAM_NG;
                return false;
            }
            // Neither Write outcome changes the return value: Execute returns true after either
            // call, and the second call's text stays in writeResult, not result.
            if (SC.GetValue<int>("LoadPort." + moduleName + ".CstType") == 0 && SC.GetValue<bool>("LoadPort." + moduleName + ".ExternalSmartTagReader"))
            {
                // args[1] must exist, or the indexer throws IndexOutOfRangeException; ToString on
                // a string returns the same text.
                _device.Write(args[1].ToString());
            }
            else
            {
                string writeResult;
                _device.Write(args[1].ToString(), out writeResult);
            }

            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            string moduleName = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            LoadPortBaseDevice _loadPortDevice = DEVICE.GetDevice<LoadPortBaseDevice>(moduleName);

            if (_loadPortDevice.IsError)
            {
                // The same full set of categories as the ID read task is placed in the three flag
                // fields before CheckError.
                flag1 = ErrorCheckList1.VAC|
                    ErrorCheckList1.AIR | ErrorCheckList1.STALL | ErrorCheckList1.LIMIT | ErrorCheckList1.SENSOR | ErrorCheckList1.POSITION | ErrorCheckList1.EMS | ErrorCheckList1.COMM | ErrorCheckList1.COMM2 | ErrorCheckList1.VACON | ErrorCheckList1.VACOFF | ErrorCheckList1.CLAMPON | ErrorCheckList1.CLAMPOF;
                flag2 = ErrorCheckList2.RRTWAF | ErrorCheckList2.CRSWAF | ErrorCheckList2.THICKWAF | ErrorCheckList2.THINWAF | ErrorCheckList2.DBLWAF | ErrorCheckList2.BAOWAF |
                    ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG | ErrorCheckList2.PODMISMATCH | ErrorCheckList2.VAC_S | ErrorCheckList2.CLAMP_S | ErrorCheckList2.SAFTY | ErrorCheckList2.LOCKNG | ErrorCheckList2.UNLOCKNG | ErrorCheckList2.L_KEY_LK | ErrorCheckList2.L_KEY_UL;
                flag3 = ErrorCheckList3.MAP_S | ErrorCheckList3.MAP_S1 | ErrorCheckList3.MAP_S2 | ErrorCheckList3.WAFLOST | ErrorCheckList3.ALIGNNG | ErrorCheckList3.DRIVER | ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE | ErrorCheckList3.INTERNAL | ErrorCheckList3.E84_TIMEOUTx | ErrorCheckList3.E84_CS_VALID | ErrorCheckList3.READFAIL;
                return CheckError(moduleName, out result);
            }

            else if (false == _loadPortDevice.IsBusy)
            {
                // Completion reports a null result instead of an ID, unlike CstidTask, which
                // returns the ID it read.
                result = null;
                return true;
            }
            return null;
        }
    }
}
