/*
 * Handles a wafer-map command for a load port or buffer. Execute resolves the unit, requires the
 * System entity and runs policy checks. The WAFSHEnable setting decides whether error and busy
 * checks also cover the robot and whether ArmExtendPolicy runs. It then starts mapping either
 * through the System entity or, for load ports, through the load port itself: a wafer-map query
 * when docked, an open otherwise. Monitor waits for the device to be mapped, the robot ready and
 * RouteManager to have acknowledged WAFSH while idle, then sends the map event. Ack accepts only
 * the WAFSH command.
 */
using Aitex.Core.Common;
using Aitex.Core.Common.DeviceData;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Fsm;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.SCCore;
using Aitex.Core.RT.Recovery;
using Aitex.Core.RT.Retry;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.Schedule;
using Aitex.Core.RT.Sequence;
using Aitex.Core.Util;
using Aitex.Sorter.Common;

using EFEM.RT.Modules;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.BufferStations;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using EFEM.RT.ABS;
using Efem.Protocol;
using Aitex.Sorter.RT.Message;

namespace EFEM.RT.Tasks
{
    public class WafshTask : CheckImp, ITask
    {
        public bool Execute(out string result, params string[] args)
        {
            // An empty argument list yields Args2Unit(""). Monitor derives the unit the same way,
            // so both methods act on the same device.
            string device = Args2Unit(args.Length == 0 ? string.Empty : args[0]);
            // The System entity is required on every path because it performs the MapWafer calls,
            // even when the load port maps itself.
            var lp = GetEntity("System") as SystemServerModule;
            if (lp == null) { result = PARAM_NG; return false; }

            if (!Check<NoReadyPolicy>(device, out result)) return false;
            if (!Check<NoInitCompletedPolicy>(device, out result)) return false;
            if (!Check<NoOriginCompletedPolicy>(device, out result)) return false;
            if (!Check<VacPolicy>(device, out result)) return false;
            if (!Check<AirPolicy>(device, out result)) return false;
            if (!Check<EMSPolicy>(device, out result)) return false;
            // When WAFSHEnable is false, ErrorPolicy checks "Robot", BusyPolicy checks both the
            // unit and "Robot", and ArmExtendPolicy runs. When it is true, ErrorPolicy checks the
            // unit only and the other two robot-related checks are skipped.
            if (Singleton<DeviceDefineManager>.Instance.GetValue<bool>("WAFSHEnable") == false)
            {
                if (!Check<ErrorPolicy>("Robot", out result)) return false;
            }
            else
            {
                if (!Check<ErrorPolicy>(device, out result)) return false;
            }
            if (!Check<BusyPolicy>(device, out result)) return false;
            if (Singleton<DeviceDefineManager>.Instance.GetValue<bool>("WAFSHEnable") == false)
            {
                if (!Check<BusyPolicy>("Robot", out result)) return false;
            }            
            if (!Check<HoldPolicy>(device, out result)) return false;
            if (!Check<RemovePolicy>(device, out result)) return false;
            if (!Check<MaintenancePolicy>(device, out result)) return false;
            
            if (!Check<LinkPolicy>(device, out result)) return false;
            if (Singleton<DeviceDefineManager>.Instance.GetValue<bool>("WAFSHEnable") == false)
            {
                if (!Check<ArmExtendPolicy>(device, out result)) return false;
            }
            if (!Check<PowerDownPolicy>(device, out result)) return false;
            if (!Check<NoPosPolicy>(device, out result)) return false;
            if (!Check<NoPodPolicy>(device, out result)) return false;
            // A unit that is neither a load port nor a buffer passes every check and returns true
            // without starting any mapping.
            if (ModuleHelper.IsLoadPort(ModuleHelper.Converter(device)))
            {
                // System MapWafer is used only when the load port does not map by itself and
                // WAFSHEnable is false. If either of those changes, the load-port entity handles
                // the request.
                if (!DEVICE.GetDevice<LoadPortBaseDevice>(device).IsMapWaferByLoadPort && Singleton<DeviceDefineManager>.Instance.GetValue<bool>("WAFSHEnable") == false)
                {
                    if (!lp.MapWafer(device, out result)) return false;
                }
                else
                {
                    var loadPort = GetEntity(device) as LoadPortServerModule;
                    if (loadPort == null) { result = PARAM_NG; return false; }
                    // A docked port answers with a wafer-map query, and an undocked one is sent
                    // Open. Both report their own result string.
                    if (loadPort.DockState == Aitex.Sorter.Common.FoupDockState.Dock)
                    {
                        if (!loadPort.QueryWaferMap(out result)) return false;
                    }
                    else
                    {
                        if (!loadPort.Open(out result)) return false;
                    }
                }
            }
            else if (ModuleHelper.IsBuffer(ModuleHelper.Converter(device)))
            {
                if (!lp.MapWafer(device, out result)) return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false with a reason on error, true once the map event is sent, and null while
        /// waiting. Load ports check both their own and the robot's error flag, whereas buffers
        /// check only the robot's.
        /// </summary>
        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            string device = Args2Unit(args.Length == 0 ? string.Empty : args[0]);
            if (ModuleHelper.IsLoadPort(ModuleHelper.Converter(device)))
            {
                var dev = DEVICE.GetDevice<LoadPortBaseDevice>(device);
                var robot = DEVICE.GetDevice<RobotBaseDevice>("Robot");
                if (dev.IsError || robot.IsError)
                {
                    // The inherited error masks are set to these kinds before CheckError is called
                    // with the unit name, even when only the robot is in error.
                    flag1 = ErrorCheckList1.VAC | ErrorCheckList1.AIR |
                    ErrorCheckList1.STALL | ErrorCheckList1.LIMIT |
                    ErrorCheckList1.SENSOR | ErrorCheckList1.POSITION |
                    ErrorCheckList1.EMS | ErrorCheckList1.COMM |
                    ErrorCheckList1.COMM2 | ErrorCheckList1.VACON |
                    ErrorCheckList1.VACOFF | ErrorCheckList1.CLAMPON |
                    ErrorCheckList1.CLAMPOF;
                    flag2 = ErrorCheckList2.RRTWAF | ErrorCheckList2.CRSWAF |
                    ErrorCheckList2.THICKWAF | ErrorCheckList2.THINWAF |
                    ErrorCheckList2.DBLWAF | ErrorCheckList2.BAOWAF |
                    ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG |
                    ErrorCheckList2.PODMISMATCH | ErrorCheckList2.VAC_S |
                    ErrorCheckList2.CLAMP_S | ErrorCheckList2.SAFTY |
                    ErrorCheckList2.LOCKNG | ErrorCheckList2.UNLOCKNG |
                    ErrorCheckList2.L_KEY_LK | ErrorCheckList2.L_KEY_UL;
                    flag3 = ErrorCheckList3.MAP_S | ErrorCheckList3.MAP_S1 |
                    ErrorCheckList3.MAP_S2 | ErrorCheckList3.WAFLOST |
                    ErrorCheckList3.ALIGNNG | ErrorCheckList3.DRIVER |
                    ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE |
                    ErrorCheckList3.INTERNAL | ErrorCheckList3.E84_TIMEOUTx |
                    ErrorCheckList3.E84_CS_VALID | ErrorCheckList3.READFAIL;
                    return CheckError(device, out result);
                }
                var lp = GetEntity("System") as SystemServerModule;
                // All conditions must hold together: robot and port ready, the port mapped, WAFSH
                // acknowledged and RouteManager idle. Otherwise polling continues.
                if (robot.IsReady() && dev.IsReady() && dev.IsMapped)
                {
                    if (Singleton<RouteManager>.Instance.CheckAcked((int)EfemCommand.WAFSH) && Singleton<RouteManager>.Instance.IsIdle)
                    {
                        Singleton<EfemEntity>.Instance.SendMapEvent(dev);
                        return true;
                    }
                }
            }
            else if (ModuleHelper.IsBuffer(ModuleHelper.Converter(device)))
            {
                var dev = DEVICE.GetDevice<BufferStation>(device);
                var robot = DEVICE.GetDevice<RobotBaseDevice>("Robot");
                if (robot.IsError)
                {
                    flag1 = ErrorCheckList1.VAC | ErrorCheckList1.AIR |
                    ErrorCheckList1.STALL | ErrorCheckList1.LIMIT |
                    ErrorCheckList1.SENSOR | ErrorCheckList1.POSITION |
                    ErrorCheckList1.EMS | ErrorCheckList1.COMM |
                    ErrorCheckList1.COMM2 | ErrorCheckList1.VACON |
                    ErrorCheckList1.VACOFF | ErrorCheckList1.CLAMPON |
                    ErrorCheckList1.CLAMPOF;
                    flag2 = ErrorCheckList2.RRTWAF | ErrorCheckList2.CRSWAF |
                    ErrorCheckList2.THICKWAF | ErrorCheckList2.THINWAF |
                    ErrorCheckList2.DBLWAF | ErrorCheckList2.BAOWAF |
                    ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG |
                    ErrorCheckList2.PODMISMATCH | ErrorCheckList2.VAC_S |
                    ErrorCheckList2.CLAMP_S | ErrorCheckList2.SAFTY |
                    ErrorCheckList2.LOCKNG | ErrorCheckList2.UNLOCKNG |
                    ErrorCheckList2.L_KEY_LK | ErrorCheckList2.L_KEY_UL;
                    flag3 = ErrorCheckList3.MAP_S | ErrorCheckList3.MAP_S1 |
                    ErrorCheckList3.MAP_S2 | ErrorCheckList3.WAFLOST |
                    ErrorCheckList3.ALIGNNG | ErrorCheckList3.DRIVER |
                    ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE |
                    ErrorCheckList3.INTERNAL | ErrorCheckList3.E84_TIMEOUTx |
                    ErrorCheckList3.E84_CS_VALID | ErrorCheckList3.READFAIL;
                    return CheckError(device, out result);
                }
                var lp = GetEntity("System") as SystemServerModule;
                // Buffers need only robot readiness and the buffer's mapped flag before the same
                // acknowledgement and idle test.
                if (robot.IsReady() && dev.IsMapped)
                {
                    if (Singleton<RouteManager>.Instance.CheckAcked((int)EfemCommand.WAFSH) && Singleton<RouteManager>.Instance.IsIdle)
                    {
                        Singleton<EfemEntity>.Instance.SendMapEvent(dev);
                        return true;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Only WAFSH is accepted, matching the command whose acknowledgement Monitor waits for
        /// through CheckAcked.
        /// </summary>
        public bool Ack(EfemCommandType type, EfemCommand cmd, params string[] args)
        {
            return cmd == EfemCommand.WAFSH;
        }
    }
}
