/*
 * Reads a carrier ID on a load port. Execute checks that the first argument maps to a load port
 * module and runs eleven policy gates. It then starts a read: the parameterless Read when the
 * port's CstType setting is 0 and ExternalSmartTagReader is on, otherwise the module's Read with
 * an optional second argument. Monitor follows the load port device. On error it hands a wide set
 * of error categories to CheckError. Once the port is not busy it reports the ID, or "NOREAD" if
 * the ID is blank, and it returns null while anything is still busy.
 */
using Aitex.Core.RT.SCCore;
using Aitex.Core.RT.Device;
using Aitex.Core.Util;
using EFEM.RT.Devices;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.CarrierIDReaderBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using Aitex.Core.RT.Log;


namespace EFEM.RT.Tasks
{
    public class CstidTask : CheckImp, ITask
    {
        /// <summary>
        /// Holds the raw first argument of the last Execute call, before Args2Unit mapping.
        /// </summary>
        string _param1;
        public CstidTask()
        {
        }

        public bool Execute(out string result, params string[] args)
        {
            string moduleName = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            IServerModule module = GetEntity(moduleName);
            // Whatever unit Args2Unit returns must resolve to a LoadPortServerModule, otherwise
            // the reply is PARAM_NG.
            if (module == null || (module is LoadPortServerModule) == false)
            {
                result = PARAM_NG;
                return false;
            }
            _param1 = args[0];

            // The eleven gates run in this order, and the first failure returns false with result
            // set by that check. So when several conditions apply, the order decides which reason
            // is reported.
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


            // Second lookup of the same entity, already known to be a load port module from the
            // type test above.
            LoadPortServerModule _device = (LoadPortServerModule)GetEntity(moduleName);
            if (_device == null)
            {
                result = PARAM_NG;
                return false;
            }
            // Setting keys are built from the unit name, for example "LoadPort.LP1.CstType" for
            // LP1. Both conditions must hold to take the parameterless Read, which returns only a
            // bool and leaves result as the last gate set it.
            if (SC.GetValue<int>("LoadPort." + moduleName + ".CstType") == 0 && SC.GetValue<bool>("LoadPort." + moduleName + ".ExternalSmartTagReader"))
            {
                if (!_device.Read())
                {
                    return false;
                }
            }
            else
            {
                // One argument reads with the default call, and two pass the second argument to
                // Read. With three or more, neither branch runs and Execute still returns true.
                if (args.Length == 1)
                {
                    if (!_device.Read(out result))
                    {
                        return false;
                    }
                }

                if (args.Length == 2)
                {
                    if (!_device.Read(args[1].ToString(), out result))
                    {
                        return false;
                    }
                }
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
                // The full set of load port categories in all three inherited flag fields is put
                // in place before CheckError, and CheckError's value becomes the Monitor result.
                flag1 = ErrorCheckList1.VAC|
                    ErrorCheckList1.AIR | ErrorCheckList1.STALL | ErrorCheckList1.LIMIT | ErrorCheckList1.SENSOR | ErrorCheckList1.POSITION | ErrorCheckList1.EMS | ErrorCheckList1.COMM | ErrorCheckList1.COMM2 | ErrorCheckList1.VACON | ErrorCheckList1.VACOFF | ErrorCheckList1.CLAMPON | ErrorCheckList1.CLAMPOF;
                flag2 = ErrorCheckList2.RRTWAF | ErrorCheckList2.CRSWAF | ErrorCheckList2.THICKWAF | ErrorCheckList2.THINWAF | ErrorCheckList2.DBLWAF | ErrorCheckList2.BAOWAF |
                    ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG | ErrorCheckList2.PODMISMATCH | ErrorCheckList2.VAC_S | ErrorCheckList2.CLAMP_S | ErrorCheckList2.SAFTY | ErrorCheckList2.LOCKNG | ErrorCheckList2.UNLOCKNG | ErrorCheckList2.L_KEY_LK | ErrorCheckList2.L_KEY_UL;
                flag3 = ErrorCheckList3.MAP_S | ErrorCheckList3.MAP_S1 | ErrorCheckList3.MAP_S2 | ErrorCheckList3.WAFLOST | ErrorCheckList3.ALIGNNG | ErrorCheckList3.DRIVER | ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE | ErrorCheckList3.INTERNAL | ErrorCheckList3.E84_TIMEOUTx | ErrorCheckList3.E84_CS_VALID | ErrorCheckList3.READFAIL;
                return CheckError(moduleName, out result);
            }
            else if (false == _loadPortDevice.IsBusy)
            {
                // The reply source follows the same settings as Execute. CstType 0 without the
                // external reader reports the port's LPLotID; every other combination waits on the
                // general barcode reader and reports CarrierId.
                if (SC.GetValue<int>("LoadPort." + moduleName + ".CstType") == 0)
                {
                    if (!SC.GetValue<bool>("LoadPort." + moduleName + ".ExternalSmartTagReader"))
                    {
                        // Blank or whitespace-only IDs become "NOREAD"; the ?? is reached only
                        // with a non-blank value.
                        if (string.IsNullOrWhiteSpace(_loadPortDevice.LPLotID))
                            result = "NOREAD";
                        else
                            result = _loadPortDevice.LPLotID ?? "";
                    }
                    else
                    {
                        CIDReaderBaseDevice _cidDevice = Singleton<DeviceManager>.Instance.GetGeneralBarcodeReader(moduleName);
                        // Returning null while the reader is busy, or not yet in the Finished
                        // state, keeps the task open even though the port itself is idle.
                        if (_cidDevice.IsBusy)
                            return null;

                        if (_cidDevice.DeviceState != CIDReaderStateEnum.Finished)
                            return null;

                        if (string.IsNullOrWhiteSpace(_loadPortDevice.CarrierId))
                            result = "NOREAD";
                        else
                            result = _loadPortDevice.CarrierId ?? "";
                    }
                }
                else
                {
                    // Same reader wait and NOREAD rule as the branch above, used whenever CstType
                    // is not 0.
                    CIDReaderBaseDevice _cidDevice = Singleton<DeviceManager>.Instance.GetGeneralBarcodeReader(moduleName);
                    if (_cidDevice.IsBusy)
                        return null;

                    if (_cidDevice.DeviceState != CIDReaderStateEnum.Finished)
                        return null;

                    if (string.IsNullOrWhiteSpace(_loadPortDevice.CarrierId))
                        result = "NOREAD";
                    else
                        result = _loadPortDevice.CarrierId ?? "";
                }

                return true;
            }
            return null;
        }
    }
}
