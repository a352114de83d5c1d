/*
 * Runs a robot pick or place at a load lock through the route manager. Execute parses the target,
 * action code and arm from args and rejects anything but a load lock. When MultiWaferSize is set
 * it checks wafer size, then checks robot and module policies and the arm's wafer state. It then
 * starts an MPNTPick or MPNTPlace route and keeps the returned token in _token. Monitor fails on a
 * robot or route error, and returns true only when the route is idle, the robot is ready and not
 * busy, and the token has been acknowledged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aitex.Core.RT.Device;
using EFEM.RT.Interface;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.SCCore;
using Aitex.Core.RT.Event;
using EFEM.RT.Modules;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadLocks.Default;
using Aitex.Core.Util;
using EFEM.RT;
using Aitex.Sorter.Common;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;


namespace EFEM.RT.Tasks
{
	//MPNT LL1 ARM1 G1
	//MPNT {AL|LL1|LL2} {ARM1|ARM2|BOTH} {G1|GB|G4|P1|PB|P4} MAP1 MAP2 MAP3 MAP4 MAP5 MAP6 MAP7 MAP8 MAP9 MAP10 MAP11 MAP12 MAP13 MAP14 MAP15 MAP16 MAP17 MAP18 MAP19 MAP20 MAP21 MAP22 MAP23 MAP24 MAP25  
    public class MpntTask : CheckImp, ITask
    {
        /// <summary>
        /// Maps the action text by exact, case-sensitive match; anything else returns false and
        /// leaves taskEnum at ParamNg, so "g1" and "G2" both fail.
        /// </summary>
        private bool ParseTaskEnum(string args, out MpntTaskEnum taskEnum)
        {
            taskEnum = MpntTaskEnum.ParamNg;
            switch (args)
            {
                case "G1": taskEnum = MpntTaskEnum.G1; break;
                case "GB": taskEnum = MpntTaskEnum.GB; break;
                case "G4": taskEnum = MpntTaskEnum.G4; break;
                case "P1": taskEnum = MpntTaskEnum.P1; break;
                case "PB": taskEnum = MpntTaskEnum.PB; break;
                case "P4": taskEnum = MpntTaskEnum.P4; break;
                default: return false;
            }

            return true;
        }

        /// <summary>
        /// G1, GB and G4 are gets and lead to MPNTPick; every other parsed code (P1, PB, P4) takes
        /// the place branch.
        /// </summary>
        private bool IsGetCommand(MpntTaskEnum taskEnum)
        {
            return (taskEnum == MpntTaskEnum.G1 || taskEnum == MpntTaskEnum.GB || taskEnum == MpntTaskEnum.G4);
        }


        //[in] [0] LL1 [1] G1 [2] ARM1 [3] wafer size  [out] []            
        public bool Execute(out string result, params string[] args)
        {           
            string robotName = ModuleName.Robot.ToString();
            IServerModule robot = GetEntity(robotName);
            ModuleName fromModule; //from
            MpntTaskEnum taskEnum = MpntTaskEnum.ParamNg;
            // slot is overwritten by ParseMoveTarget and later sent on minus one, so a parsed slot
            // of 1 goes out as index 0.
            int slot = 1;
            if (!ParseMoveTarget(args[0], out fromModule, out slot))
            {
                result = PARAM_NG;
                return false;
            }

            if (!ParseTaskEnum(args[1], out taskEnum))
            {
                result = PARAM_NG;
                return false;
            }

            Hand hand = Hand.ARM2;
            if (!ParseMoveArm(args[2], out hand))
            {
                result = PARAM_NG;
                return false;
            }

            // Any target that ModuleHelper does not class as a load lock gets PARAM_NG, even
            // though it parsed.
            if (!ModuleHelper.IsLoadLock(fromModule))
            {
                result = PARAM_NG;
                return false;
            }

            if (MultiWaferSize)
            {
                if (args.Length < 2)
                {
                    result = PARAM_NG;
                    return false;
                }

                // With four arguments the given size is checked; otherwise WS6 is used. The slot
                // checked is 1 for ARM1 and 0 for any other arm text, so ARM2 and BOTH both check
                // FM slot 0.
                if (args.Length == 4)
                {                  
                    if (!CheckWaferSize(args[3], ModuleName.FM, (args[2] == "ARM1" ? 1 : 0)))
                    {
                        result = PARAM_NG;
                        return false;
                    }
                }
                else
                {                    
                    if (!CheckWaferSize("WS6", ModuleName.FM, (args[2] == "ARM1" ? 1 : 0)))
                    {
                        result = PARAM_NG;
                        return false;
                    }
                }
            }

            // Robot-wide policies are checked against the robot's name, and the mapping, pod and
            // close checks below against the load lock's name; the first failure supplies result.
            if (!Check<NoReadyPolicy>(robotName, out result)) return false;
            if (!Check<NoInitCompletedPolicy>(robotName, out result)) return false;
            if (!Check<NoOriginCompletedPolicy>(robotName, out result)) return false;
            if (!Check<VacPolicy>(robotName, out result)) return false;
            if (!Check<EMSPolicy>(robotName, out result)) return false;
            if (!Check<ErrorPolicy>(robotName, out result))
            {               
                return false;
            }
            // A busy robot is also logged before the busy code is returned.
            if (!Check<BusyPolicy>(robotName, out result))
            { 
                LOG.Write("MPNTTask " + robotName + " Busy");
                return false;
            }
            if (!Check<HoldPolicy>(robotName, out result)) return false;
            if (!Check<RemovePolicy>(robotName, out result)) return false;
            if (!Check<MaintenancePolicy>(robotName, out result)) return false;
            if (!Check<LinkPolicy>(robotName, out result)) return false;
            if (!Check<NoWaferMappingCompletedPolicy>(fromModule.ToString(), out result)) return false;
            if (!Check<NoPodPolicy>(fromModule.ToString(), out result)) return false;
            if (!Check<ClosePolicy>(fromModule.ToString(), out result)) return false;

            if(!ModuleHelper.IsLoadLock(fromModule) && !Singleton<WaferManager>.Instance.CheckNoWafer(fromModule, slot - 1))
            {
                result = "WAFER";
                return false;
            }

            if (!Check<PowerDownPolicy>(robotName, out result)) return false;
      
            // A route that is still running blocks a new one with BUSY, since the single _token
            // field tracks only one route at a time.
            if (!Singleton<RouteManager>.Instance.IsIdle)
            {
                LOG.Write("Mpnt Task RouteManager is Busy");
                result = "BUSY";
                return false;
            }

            if (IsGetCommand(taskEnum))
            {
                #region Get Precondition
                // Only GB checks the arm: the chosen FM slot (ARM1 is slot 1, ARM2 is slot 0, BOTH
                // is both) must be empty before the pick. G1 and G4 skip this check.
                if (taskEnum == MpntTaskEnum.GB)
                {
                    if (hand == Hand.ARM1)
                    {
                        if (!Singleton<WaferManager>.Instance.CheckNoWafer(ModuleName.FM, 1))
                        {
                            result = "WAFER";
                            return false;
                        }
                    }
                    else if (hand == Hand.ARM2)
                    {
                        if (!Singleton<WaferManager>.Instance.CheckNoWafer(ModuleName.FM, 0))
                        {
                            result = "WAFER";
                            return false;
                        }
                    }
                    else
                    {
                        if (!Singleton<WaferManager>.Instance.CheckNoWafer(ModuleName.FM, 0))
                        {
                            result = "WAFER";
                            return false;
                        }

                        if (!Singleton<WaferManager>.Instance.CheckNoWafer(ModuleName.FM, 1))
                        {
                            result = "WAFER";
                            return false;
                        }
                    }
                }
                #endregion

                // The route receives the load lock name, the zero-based slot, the hand and the
                // action code in that order. The returned token is what Monitor later passes to
                // CheckAcked.
                _token = Singleton<RouteManager>.Instance.Invoke("MPNTPick", new object[] { fromModule.ToString(), slot - 1, hand, taskEnum });
                return true;
            }
            else
            {
                #region Place Precondition
                // Only PB checks that the arm holds a wafer: ARM1 needs FM slot 1, ARM2 needs slot
                // 0, and BOTH needs both. P1 and P4 skip this check, and a missing wafer gives
                // NONWAF.
                if (taskEnum == MpntTaskEnum.PB)
                {
                    if (hand == Hand.ARM1)
                    {
                        if (!Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.FM, 1))
                        {
                            result = "NONWAF";
                            return false;
                        }
                    }
                    else if (hand == Hand.ARM2)
                    {
                        if (!Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.FM, 0))
                        {
                            result = "NONWAF";
                            return false;
                        }
                    }
                    else
                    {
                        if (!Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.FM, 0))
                        {
                            result = "NONWAF";
                            return false;
                        }

                        if (!Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.FM, 1))
                        {
                            result = "NONWAF";
                            return false;
                        }
                    }
                }
                #endregion

                // The arguments follow the same order as the pick route. Execute returns true as
                // soon as the route starts, leaving completion to Monitor.
                _token = Singleton<RouteManager>.Instance.Invoke("MPNTPlace", new object[] { fromModule.ToString(), slot - 1, hand, taskEnum });
                return true;
            }
        }

       
        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;

            RobotBaseDevice robot = DEVICE.GetDevice<RobotBaseDevice>(ModuleName.Robot.ToString());
            // An error on either the robot device or the route manager ends the task with false,
            // whatever CheckError returns.
            if (robot.IsError || Singleton<RouteManager>.Instance.IsError)
            {
                // The three masks are assigned to the inherited fields just before CheckError, so
                // they hold this task's full category set when it runs.
                flag1 = ErrorCheckList1.VAC | ErrorCheckList1.AIR | ErrorCheckList1.STALL | ErrorCheckList1.LIMIT | ErrorCheckList1.SENSOR | ErrorCheckList1.POSITION | ErrorCheckList1.EMS | ErrorCheckList1.COMM | ErrorCheckList1.COMM2 | ErrorCheckList1.VACON | ErrorCheckList1.VACOFF | ErrorCheckList1.CLAMPON | ErrorCheckList1.CLAMPOF;
                flag2 = ErrorCheckList2.RRTWAF | ErrorCheckList2.CRSWAF | ErrorCheckList2.THICKWAF | ErrorCheckList2.THINWAF | ErrorCheckList2.DBLWAF | ErrorCheckList2.BAOWAF | ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG | ErrorCheckList2.PODMISMATCH | ErrorCheckList2.VAC_S | ErrorCheckList2.CLAMP_S | ErrorCheckList2.SAFTY | ErrorCheckList2.LOCKNG | ErrorCheckList2.UNLOCKNG | ErrorCheckList2.L_KEY_LK | ErrorCheckList2.L_KEY_UL;
                flag3 = ErrorCheckList3.MAP_S | ErrorCheckList3.MAP_S1 | ErrorCheckList3.MAP_S2 | ErrorCheckList3.WAFLOST | ErrorCheckList3.ALIGNNG | ErrorCheckList3.DRIVER | ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE | ErrorCheckList3.INTERNAL | ErrorCheckList3.E84_TIMEOUTx | ErrorCheckList3.E84_CS_VALID | ErrorCheckList3.READFAIL;

                bool hr = CheckError(ModuleName.Robot.ToString(), out result);

                // UNDEFINITION is replaced with event text: matching System or Robot events are
                // reversed, and the first three are joined, each followed by |. With matching
                // events E1 to E4 in list order, the result is E4|E3|E2|.
                if (result == "UNDEFINITION")
                {
                    result = "";

                    //for error event
                    if (Singleton<EfemEntity>.Instance.EventError != null)
                    {
                        List<EventItem> lastError = Singleton<EfemEntity>.Instance.EventError.ToList().Where(m => m.Source == "System" || m.Source == "Robot").Reverse().ToList();
                        for (int i = 0; i < lastError.Count; i++)
                        {
                            if (i < 3) //Top 3
                                result += lastError[i].Description + "|";
                        }
                    }

                }
                // If EventError is null or holds no matching event, result is empty here and
                // UNDEFINITION is restored.
                if (result == "") result = "UNDEFINITION";
                return false;
            }
            // All four conditions must hold at once; while any is false, null is returned and the
            // task stays open.
            if (Singleton<RouteManager>.Instance.IsIdle && robot.IsReady() && !robot.IsBusy && Singleton<RouteManager>.Instance.CheckAcked(_token))
            {
                return true;
            }
            return null;
        }

   
    }
}
