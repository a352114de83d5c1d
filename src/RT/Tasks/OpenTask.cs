/*
 * Handles the open command for a load port, which may include wafer mapping. Execute checks that
 * the System entity exists and runs policy checks on the unit, some of them depending on
 * configuration. It then either asks the System module to map wafers or asks the load port module
 * to open. Monitor is polled afterwards and succeeds once the port is ready, mapped and docked and
 * the System module is not busy, sending the map event at that point. Ack accepts only the WAFSH
 * command.
 */
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using Aitex.Sorter.Common;
using Efem.Protocol;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;

namespace EFEM.RT.Tasks
{
    public class OpenTask : CheckImp, ITask
    {
        public OpenTask()
        {

        }

        public bool Execute(out string result, params string[] args)
        {
            string unit = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            // The System entity is fetched first because mapping may be delegated to it; without
            // it the command is rejected with PARAM_NG.
            SystemServerModule system = GetEntity(nameof(System)) as SystemServerModule;
            if (system == null)
            {
                result = PARAM_NG;
                return false;
            }

            if (!Check<NoReadyPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<NoInitCompletedPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<NoOriginCompletedPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<VacPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<AirPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<EMSPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<ErrorPolicy>(unit, out result))
            {
                return false;
            }

            // When System.LPRobotActionIntervene is true, the load port must not be busy, and the
            // robot is checked too unless WAFSHEnable is set. When the setting is false, neither
            // busy check runs.
            bool checkBusy = SC.GetValue<bool>("System.LPRobotActionIntervene");
            if (checkBusy && !Check<BusyPolicy>(unit, out result))
            {
                return false;
            }

            if (Singleton<DeviceDefineManager>.Instance.GetValue<bool>("WAFSHEnable") == false && checkBusy && !Check<BusyPolicy>("Robot", out result))
            {
                return false;
            }

            if (!Check<HoldPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<RemovePolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<MaintenancePolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<LinkPolicy>(unit, out result))
            {
                return false;
            }

            // The arm extension check is skipped when WAFSHEnable is set.
            if (Singleton<DeviceDefineManager>.Instance.GetValue<bool>("WAFSHEnable") == false && !Check<ArmExtendPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<PowerDownPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<NoPosPolicy>(unit, out result))
            {
                return false;
            }

            if (!Check<NoPodPolicy>(unit, out result))
            {
                return false;
            }

            // This check is inverted compared with the others: the command is refused when
            // ClosePolicy passes, and result keeps whatever that check wrote.
            if (Check<ClosePolicy>(unit, out result))
            {
                return false;
            }

            // 调整为 loadport 自己mapping
            bool isMapWafer =  DEVICE.GetDevice<LoadPortBaseDevice>(unit).IsMapWaferByLoadPort;
            // System.MapWafer is used only when the load port does not map by itself and
            // WAFSHEnable is off. In every other case the load port module is resolved here and
            // told to open, with PARAM_NG if the unit is not a load port module.
            if (!isMapWafer && Singleton<DeviceDefineManager>.Instance.GetValue<bool>("WAFSHEnable") == false)
            {
                if (!system.MapWafer(unit, out result))
                {
                    return false;
                }
            }
            else
            {
                LoadPortServerModule module = GetEntity(unit) as LoadPortServerModule;
                if (module == null)
                {
                    result = PARAM_NG;
                    return false;
                }
                if (!module.Open(out result))
                {
                    return false;
                }
            }

            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            string unit = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            LoadPortBaseDevice lp = DEVICE.GetDevice<LoadPortBaseDevice>(unit);
            RobotBaseDevice robot = DEVICE.GetDevice<RobotBaseDevice>("Robot");
            // An error on either the load port or the robot ends monitoring through CheckError,
            // since mapping may involve the robot.
            if (lp.IsError || robot.IsError)
            {
                flag1 = ErrorCheckList1.VAC | ErrorCheckList1.AIR | ErrorCheckList1.STALL | ErrorCheckList1.LIMIT | ErrorCheckList1.SENSOR |
                  ErrorCheckList1.POSITION | ErrorCheckList1.EMS | ErrorCheckList1.COMM | ErrorCheckList1.COMM2 | ErrorCheckList1.VACON |
                  ErrorCheckList1.VACOFF | ErrorCheckList1.CLAMPON | ErrorCheckList1.CLAMPOF;

                flag2 = ErrorCheckList2.RRTWAF | ErrorCheckList2.CRSWAF | ErrorCheckList2.THICKWAF | ErrorCheckList2.THINWAF | ErrorCheckList2.DBLWAF |
                    ErrorCheckList2.BAOWAF | ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG | ErrorCheckList2.PODMISMATCH | ErrorCheckList2.VAC_S |
                    ErrorCheckList2.CLAMP_S | ErrorCheckList2.SAFTY | ErrorCheckList2.LOCKNG | ErrorCheckList2.UNLOCKNG | ErrorCheckList2.L_KEY_LK | ErrorCheckList2.L_KEY_UL;

                flag3 = ErrorCheckList3.MAP_S | ErrorCheckList3.MAP_S1 | ErrorCheckList3.MAP_S2 | ErrorCheckList3.WAFLOST | ErrorCheckList3.ALIGNNG |
                ErrorCheckList3.DRIVER | ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE | ErrorCheckList3.INTERNAL |
                ErrorCheckList3.E84_TIMEOUTx | ErrorCheckList3.E84_CS_VALID | ErrorCheckList3.READFAIL;
                return CheckError(unit, out result);
            }

            SystemServerModule system = GetEntity(nameof(System)) as SystemServerModule;
            // All four conditions must hold at once; while any is missing, null is returned and
            // the caller keeps polling.
            if (lp.IsReady() && lp.IsMapped && !system.Busy && lp.DockState == FoupDockState.Dock)
            {
                Singleton<EfemEntity>.Instance.SendMapEvent(lp);
                return true;
            }

            return null;
        }

        /// <summary>
        /// Returns true for WAFSH and false for every other command; type and args are not read.
        /// </summary>
        public bool Ack(EfemCommandType type, EfemCommand cmd, params string[] args)
        {
            if (cmd == EfemCommand.WAFSH)
            {
                return true;
            }

            return false;
        }

    }
}
