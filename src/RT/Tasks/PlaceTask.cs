/*
 * Validates and starts a robot place of a wafer into a module slot, then tracks it to completion.
 * Execute parses the target module and 1-based slot from the first argument and the arm from the
 * second. It then applies configuration, wafer-size and policy checks to the robot and the target.
 * It confirms the slot is free and the chosen blade holds a wafer, and hands the move to the
 * RouteManager as a "Place" job, keeping the returned token in _token. Monitor reports failure
 * while the robot device or the RouteManager is in error. It reports success only when the router
 * is idle, the robot is ready and that token is acknowledged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.SCCore;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using Aitex.Core.RT.Device;
using Aitex.Core.Util;
using MECF.Framework.Common.Equipment;
using EFEM.RT.Modules;
using Aitex.Sorter.Common;

namespace EFEM.RT.Tasks
{
    public class PlaceTask : RobotImp, ITask
    {
        public PlaceTask()
        {
            
        }

        public bool Execute(out string result, params string[] args)
        {
            string unit = "Robot";
            IServerModule mRobot = GetEntity(unit);

            // These starting values are replaced by the out parameters. On a parse failure the
            // request is rejected with PARAM_NG before either value is used.
            ModuleName module = default(ModuleName);
            int slot = 1;
            if (!ParseMoveTarget(args[0], out module, out slot))
            {
                result = PARAM_NG;
                return false;
            }

            Hand arm = Hand.Blade2;
            if (!ParseMoveArm(args[1], out arm))
            {
                result = PARAM_NG;
                return false;
            }

            // Placing into a load lock is refused unless the System.IsLoadLockEnableZMotion
            // setting is true. The refusal also posts a warning naming the module.
            if (ModuleHelper.IsLoadLock(module) && !SC.GetValue<bool>("System.IsLoadLockEnableZMotion"))
            {
                EV.PostWarningLog("Server", string.Format("not support LL z motion, can not LOAD {0}", module));
                result = PARAM_NG;
                return false; 
            }

            //check wafer size match or not
            if (MultiWaferSize)
            {
                //load must have wafersize param
                if (args.Length < 3)
                {
                    result = PARAM_NG;
                    return false;
                }

                // With several wafer sizes configured, the third argument must carry a size. That
                // size is checked against the target slot converted to 0-based, so slot 3 becomes
                // index 2.
                if (!CheckWaferSize(args[2], module, slot - 1))
                {
                    result = PARAM_NG;
                    return false;
                }
            }

            if (!Check<NoReadyPolicy>(unit, out result))
                return false;
            if (!Check<NoInitCompletedPolicy>(unit, out result))
                return false;
            if (!Check<NoOriginCompletedPolicy>(unit, out result))
                return false;

            if (!Check<VacPolicy>(unit, out result))
                return false;
            if (!Check<EMSPolicy>(unit, out result))
                return false;
            if (!Check<ErrorPolicy>(unit, out result))
                return false;
            if (!Check<DisablePolicy>(unit, out result))
                return false;
            // DisablePolicy is applied twice, once to the robot and once to the destination
            // module, so either being disabled rejects the place.
            if (!Check<DisablePolicy>(module.ToString(), out result))
                return false;
            // A busy robot is the one rejection that is also written to the log.
            if (!Check<BusyPolicy>(unit, out result))
            {
                LOG.Write("PlaceTask " + unit + " Busy");
                return false;
            }
            if (!Check<HoldPolicy>(unit, out result))
                return false;
            if (!Check<RemovePolicy>(unit, out result))
                return false;
            if (!Check<MaintenancePolicy>(unit, out result))
                return false;
            if (!Check<LinkPolicy>(unit, out result))
                return false;
            // These three checks use the destination module's name rather than the robot's.
            if (!Check<NoWaferMappingCompletedPolicy>(module.ToString(), out result))
                return false;
            if (!Check<NoPodPolicy>(module.ToString(), out result))
                return false;
            if (!Check<ClosePolicy>(module.ToString(), out result))
                return false;
            if (ModuleHelper.IsLoadPort(module))
            {
                if (!Check<ErrorPolicy>(module.ToString(), out result))
                    return false;
            }
            // Every destination except a load lock must have an empty target slot in WaferManager;
            // otherwise the reply is "WAFER".
            if (ModuleHelper.IsLoadLock(module) == false)
            {
                if (!Singleton<WaferManager>.Instance.CheckNoWafer(module, slot - 1))
                {
                    result = "WAFER";
                    return false;
                }
            }          

            // The chosen blade must hold a wafer. Blade1 maps to robot slot 0 and Blade2 to robot
            // slot 1, and any other arm value needs wafers on both. A missing wafer gives
            // "NONWAF".
            if (arm == Hand.Blade1)
            {
                if (!Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.Robot, 0))
                {
                    result = "NONWAF";
                    return false;
                }
            }
            else if (arm == Hand.Blade2)
            {
                if (!Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.Robot, 1))
                {
                    result = "NONWAF";
                    return false;
                }
            }
            else
            {
                if (!Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.Robot, 0))
                {
                    result = "NONWAF";
                    return false;
                }
                if (!Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.Robot, 1))
                {
                    result = "NONWAF";
                    return false;
                }
            }
            if (!Check<PowerDownPolicy>(unit, out result))
                return false;

            // A new job is started only when the RouteManager is idle; otherwise the reply is
            // "BUSY" and the refusal is logged.
            if (!Singleton<RouteManager>.Instance.IsIdle)
            {
                LOG.Write("PlaceTask RouteManager is Busy");
                result = "BUSY";
                return false;
            }

            // The slot is passed 0-based. The token returned here is what Monitor later checks for
            // acknowledgement.
            _token = Singleton<RouteManager>.Instance.Invoke("Place", module.ToString(), slot - 1, arm);

            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;

            var rb = DEVICE.GetDevice<RobotBaseDevice>("Robot");   
            if (rb.IsError || Singleton<EFEM.RT.Modules.RouteManager>.Instance.IsError)
            {
                // The masks are set before CheckError writes the robot's error reply into result.
                // Its return value is ignored because this branch always returns false.
                flag1 = ErrorCheckList1.VAC | ErrorCheckList1.AIR | ErrorCheckList1.STALL | ErrorCheckList1.LIMIT | ErrorCheckList1.SENSOR |
                    ErrorCheckList1.POSITION | ErrorCheckList1.EMS | ErrorCheckList1.COMM | ErrorCheckList1.COMM2 | ErrorCheckList1.VACON |
                    ErrorCheckList1.VACOFF | ErrorCheckList1.CLAMPON | ErrorCheckList1.CLAMPOF;
                flag2 = ErrorCheckList2.RRTWAF | ErrorCheckList2.CRSWAF | ErrorCheckList2.THICKWAF | ErrorCheckList2.THINWAF | ErrorCheckList2.DBLWAF |
                    ErrorCheckList2.BAOWAF | ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG | ErrorCheckList2.PODMISMATCH | ErrorCheckList2.VAC_S |
                    ErrorCheckList2.CLAMP_S | ErrorCheckList2.SAFTY | ErrorCheckList2.LOCKNG | ErrorCheckList2.UNLOCKNG | ErrorCheckList2.L_KEY_LK | ErrorCheckList2.L_KEY_UL;
                flag3 = ErrorCheckList3.MAP_S | ErrorCheckList3.MAP_S1 | ErrorCheckList3.MAP_S2 | ErrorCheckList3.WAFLOST | ErrorCheckList3.ALIGNNG |
                    ErrorCheckList3.DRIVER | ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE | ErrorCheckList3.INTERNAL | ErrorCheckList3.E84_TIMEOUTx |
                    ErrorCheckList3.E84_CS_VALID | ErrorCheckList3.READFAIL;
                CheckError("Robot", out result);
                //if err u_def=>get the syserr/rberr which happen before.
                if (result == "UNDEFINITION")
                {
                    result = "";
                    if (Singleton<EfemEntity>.Instance.EventError != null)
                    {
                        List<Aitex.Core.RT.Event.EventItem> errs = Singleton<EfemEntity>.Instance.EventError.ToList().Where(m => m.Source == "System" || m.Source == "Robot").Reverse().ToList();

                        for (int i = 0; i < errs.Count; i++)
                        {
                            if (i >= 3)
                                break;
                            result += errs[i].Description + "|";
                        }
                    }
                }
                // If no matching entries exist, the reply falls back to "UNDEFINITION", so the
                // error branch never returns an empty result.
                if (result == "")
                    result = "UNDEFINITION";

                return false;
            }

            // Success needs all three conditions. While any one of them is false the place is
            // treated as still running and null is returned.
            if (Singleton<RouteManager>.Instance.IsIdle && rb.IsReady() && Singleton<RouteManager>.Instance.CheckAcked(_token))
                return true;
            else
                return null;
        }
    }
}
