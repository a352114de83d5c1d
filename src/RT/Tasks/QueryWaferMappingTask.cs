/*
 * Reports the wafer slot map of a load port or buffer station. Execute verifies that the unit's
 * server module exists and runs policy checks; buffers take a shorter path that skips the remove,
 * link, pod and door checks. Monitor returns the device's SlotMap and sends a map event once
 * mapping is available. For load ports, Monitor reports errors through CheckError and returns null
 * until the port is ready and mapped.
 */
using EFEM.RT.Interface;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using EFEM.RT;
using Aitex.Core.RT.Device;
using Aitex.Core.Util;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.BufferStations;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using System;
using MECF.Framework.Common.Equipment;

namespace EFEM.RT.Tasks
{
	//(Query Mapping)
	//QM[Str:UnitId(Fixed "LP1|LP2|LP3")]
    public class QueryWaferMappingTask : CheckImp, ITask
    {
        public QueryWaferMappingTask()
        {
        }
        
        //[in] [0] LP1|LP2|LP3|FM [1]
        //[out] [0]
        public bool Execute(out string result, params string[] args)
        {
            string unit = Args2Unit(args.Length > 0 ? args[0] : string.Empty);

            // The entity type is checked only for load ports and buffers; a unit of any other kind
            // goes straight to the policy checks.
            if (ModuleHelper.IsLoadPort(ModuleHelper.Converter(unit)) == true)
            {
                LoadPortServerModule lp = (LoadPortServerModule)GetEntity(unit);
                if (lp == null)
                {
                    result = PARAM_NG;
                    return false;
                }
            }

            if (ModuleHelper.IsBuffer(ModuleHelper.Converter(unit)) == true)
            {
                BufferStationServerModule bf = (BufferStationServerModule)GetEntity(unit);
                if (bf == null)
                {
                    result = PARAM_NG;
                    return false;
                }
            }

            if (!Check<NoReadyPolicy>(unit, out result)) return false;
            if (!Check<NoInitCompletedPolicy>(unit, out result)) return false;
            if (!Check<NoOriginCompletedPolicy>(unit, out result)) return false;
            if (!Check<HoldPolicy>(unit, out result)) return false;
            if (!Check<EMSPolicy>(unit, out result)) return false;
            if (!Check<ErrorPolicy>(unit, out result))
            {
                return false;
            }
            if (!Check<BusyPolicy>(unit, out result)) return false;
            if (!Check<MaintenancePolicy>(unit, out result)) return false;
            // Buffers end here with an empty result and true. The mapping check applies only when
            // the buffer's IsNeedMap is set, so a buffer that needs no map is accepted unmapped.
            if (ModuleHelper.IsBuffer(ModuleHelper.Converter(unit)) == true)
            {
                if (DEVICE.GetDevice<MECF.Framework.RT.EquipmentLibrary.HardwareUnits.BufferStations.BufferStation>(unit).IsNeedMap)
                {
                    if (!Check<NoWaferMappingCompletedPolicy>(unit, out result)) return false;
                }
                result = "";
                return true;
            }

            // Load ports and any other non-buffer unit must also pass the remove, link, pod, close
            // and mapping checks, in that order.
            if (!Check<RemovePolicy>(unit, out result)) return false;
            if (!Check<LinkPolicy>(unit, out result)) return false;
            if (!Check<NoPodPolicy>(unit, out result)) return false;
            if (!Check<ClosePolicy>(unit, out result)) return false;
            if (!Check<NoWaferMappingCompletedPolicy>(unit, out result)) return false;

            return true;
        }

        //[in] [0] LP1|LP2|LP3|FM [1] 
        //[out] [0] 1n[1] 2n[2] 3n ...
        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            string unit = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            ModuleName module;
            // If unit does not parse as a ModuleName, module keeps the enum's default value for
            // the buffer test.
            Enum.TryParse(unit, out module);
            if (ModuleHelper.IsBuffer(module))
            {
                BufferStation buffer = DEVICE.GetDevice<BufferStation>(unit);
                // Both outcomes return true. Only a buffer that needs no map, or is already
                // mapped, fills result with its SlotMap and sends a map event; otherwise result
                // stays empty.
                if (!buffer.IsNeedMap || buffer.IsMapped)
                {
                    result = buffer.SlotMap;
                    Singleton<EfemEntity>.Instance.SendMapEvent(buffer);
                    return true;
                }
                return true;
            }
            else
            {
                LoadPortBaseDevice lp = DEVICE.GetDevice<LoadPortBaseDevice>(unit);
                if (lp.IsError)
                {
                    // The three masks are assigned just before CheckError, so they hold this
                    // task's categories when it runs.
                    flag1 =  ErrorCheckList1.VAC | ErrorCheckList1.AIR | ErrorCheckList1.STALL | ErrorCheckList1.LIMIT | ErrorCheckList1.SENSOR | ErrorCheckList1.POSITION | ErrorCheckList1.EMS | ErrorCheckList1.COMM | ErrorCheckList1.COMM2 | ErrorCheckList1.VACON | ErrorCheckList1.VACOFF | ErrorCheckList1.CLAMPON | ErrorCheckList1.CLAMPOF;
                    flag2 =  ErrorCheckList2.RRTWAF | ErrorCheckList2.CRSWAF | ErrorCheckList2.THICKWAF | ErrorCheckList2.THINWAF | ErrorCheckList2.DBLWAF | ErrorCheckList2.BAOWAF | ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG | ErrorCheckList2.PODMISMATCH | ErrorCheckList2.VAC_S | ErrorCheckList2.CLAMP_S | ErrorCheckList2.SAFTY | ErrorCheckList2.LOCKNG | ErrorCheckList2.UNLOCKNG | ErrorCheckList2.L_KEY_LK | ErrorCheckList2.L_KEY_UL;
                    flag3 =  ErrorCheckList3.MAP_S | ErrorCheckList3.MAP_S1 | ErrorCheckList3.MAP_S2 | ErrorCheckList3.WAFLOST | ErrorCheckList3.ALIGNNG | ErrorCheckList3.DRIVER | ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE | ErrorCheckList3.INTERNAL | ErrorCheckList3.E84_TIMEOUTx | ErrorCheckList3.E84_CS_VALID | ErrorCheckList3.READFAIL;
                    return CheckError(unit, out result);
                }
                else if (lp.IsReady()) //for auto
                {
                    // A ready but unmapped port, or one that is neither ready nor in error, falls
                    // through to null.
                    if (lp.IsMapped)
                    {
                        result = lp.SlotMap;
                        Singleton<EfemEntity>.Instance.SendMapEvent(lp);
                        return true;
                    }
                }
            }

            return null;
        }

    }
}
