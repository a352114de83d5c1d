/*
 * Runs a robot pick from a load-lock source as a stepped routine. Start resets the steps, copies
 * the pick timeout from config, posts a begin event and returns FAIL unless Source is a load lock
 * and TaskEnum is not ParamNg. Monitor is then polled, and TaskEnum picks its steps: G1 and GB
 * check state and extend the robot to the loading position, while G4 optionally grips, retracts to
 * the wait position and checks the blade sensors. Each step helper wraps its work in Execute under
 * an int step id, and throws RoutineFaildException when that step's result is FAIL. Monitor maps a
 * RoutineBreakException to RUN, a RoutineFaildException to FAIL, and a finished case to DONE with
 * an end event. Initalize must run before Start, because Start reads the config item that
 * Initalize loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Aitex.Core.Common;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;

using EFEM.RT.Tasks;

using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.RobotArms;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots;

using Aitex.Sorter.Common;

using MECF.Framework.Common.SubstrateTrackings;

namespace EFEM.RT.Routines
{
    /// <summary>
    /// Pick for Extend Robot
    /// </summary>
    public class PickExtendRoutine : CommonRoutine, IEfemPickRoutine
    {
        #region steps
        /// <summary>
        /// Step ids passed to the helpers as ints. Within each TaskEnum case every helper call uses
        /// a different id, so Execute keeps each step's progress separate; the ids need not follow
        /// the member names (the extend move runs under PickExWafer).
        /// </summary>
        enum PickEx
        {
            CheckBeforePick = 0,
            GotoReadyPosition = 1,
            WaitReadyPosition = 2,
            PickExWafer = 3,
            WaitExPick = 4,
            PickReWafer = 5,
            WaitRePick = 6,
            CheckAfterPick = 7,
            RobotBladeGrip = 8,
            CheckWaferPrecenseBeforePick = 9,
            CheckWaferPrecenseAfterPick = 10,
            QuerySignalStatusBeforePick = 11,
            QuerySignalStatusAfterPick = 12,
            CheckTriggerSignalOn = 13,
        }
       
        #endregion

        private LoadPort _lpDevice;
        /// <summary>
        /// Read once, when the routine is constructed; a missing define gives false through
        /// GetValueOrDefault.
        /// </summary>
        protected bool MultiWaferSize = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("MultiWaferSize").GetValueOrDefault();

        /// <summary>
        /// Stays null until Initalize runs; Start dereferences it, so calling Start first throws
        /// NullReferenceException.
        /// </summary>
        private SCConfigItem _scPickTimeout = null;
        /// <summary>
        /// Copied from the config item on every Start and passed as the limit to each wait, grip
        /// and presence-check helper.
        /// </summary>
        private int _timeout = 0;
        /// <summary>
        /// This and _axisSpeed are loaded only when HaveMotionAxis is true; otherwise they stay 0.
        /// </summary>
        private int _axisTimeout = 0;
        private int _axisSpeed = 0;

        /// <summary>
        /// Extend时，等待Pick wafer完成总时间；
        /// </summary>
        public double WaitForPickTime = 0.0;

        /// <summary>
        /// Only Module comes from the arguments; the routine's Name is set to "Pick" in Start.
        /// </summary>
        public PickExtendRoutine(string module, string name)
        {
            Module = module;
            name = "Pick";
        }

        /// <summary>
        /// Loads the pick time limit and, for machines with a motion axis, its move timeout and
        /// auto speed; it returns true in every case.
        /// </summary>
        public bool Initalize()
        {
            _scPickTimeout = SC.GetConfigItem("Robot.TimeLimitForPickWafer");

            if (HaveMotionAxis)
            {
                _axisTimeout = SC.GetValue<int>("MotionAxis.MoveTimeout");
                _axisSpeed = SC.GetValue<int>("MotionAxis.AutoSpeed");
            }

            return true;
        }

        /// <summary>
        /// The module picked from; Start fails the routine unless ModuleHelper reports it as a load
        /// lock.
        /// </summary>
        public ModuleName Source
        {
            get;
            set;
        }

        /// <summary>
        /// Zero-based source slot; messages show it one-based with two digits, so Slot 4 prints as
        /// "05".
        /// </summary>
        public int Slot
        {
            get;
            set;
        }

        /// <summary>
        /// Selects the branch of CheckBeforePick and CheckAfterPick, and so which robot and source
        /// slots are checked.
        /// </summary>
        public Hand Blade
        {
            get;
            set;
        }

        /// <summary>
        /// Decides which phase Monitor runs; G1, GB and G4 are handled, and any other value fails
        /// the routine.
        /// </summary>
        public MpntTaskEnum TaskEnum { get; set; }

        #region override methods
        /// <summary>
        /// The begin event is posted before the source and task checks, so a rejected pick still
        /// logs its start. The text joins the source name, the two-digit slot and the blade, e.g.
        /// Slot 0 gives "01 by " followed by the blade.
        /// </summary>
        public override Result Start(params object[] objs)
        {
            base.Reset();

            _timeout = _scPickTimeout.IntValue;

            Name = "Pick";
            base.Reset();

            EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotPickBegin, Source.ToString() + string.Format("{0:D2}", Slot + 1) + " by " + Blade.ToString());
            if (!ModuleHelper.IsLoadLock(Source) || TaskEnum == MpntTaskEnum.ParamNg)
                return Result.FAIL;
            else
                return Result.RUN;
        }

        /// <summary>
        /// Polled repeatedly. Each helper whose step is already done returns at once, so a later
        /// call moves on to the next step.
        /// </summary>
        public override Result Monitor()
        {
            try
            {
                switch (TaskEnum)
                {
                    // Extend phase with no blade presence query: validate records, sensors and
                    // interlocks, move to LoadingPosition, then wait for the motion within
                    // _timeout.
                    case MpntTaskEnum.G1:
                        CheckBeforePick((int)PickEx.CheckBeforePick, "Check wafer information", Source, Slot, Blade, Notify, Stop);

                        RobotGoto((int)PickEx.PickExWafer, "Extend to LoadingPosition", Source, Slot, Blade, RobotPostionEnum.LoadingPosition, Notify, Stop);
                        WaitRobotMotion((int)PickEx.WaitReadyPosition, robot, "Wait picked", _timeout, Notify, Stop);
                        break;
                    // Same as G1, but it first queries whether the chosen blade holds a wafer.
                    case MpntTaskEnum.GB:

                        CheckBladeWaferIsExist((int)PickEx.CheckWaferPrecenseBeforePick, robot, Blade, _timeout);
                        CheckBeforePick((int)PickEx.CheckBeforePick, "Check wafer information", Source, Slot, Blade, Notify, Stop);
                        RobotGoto((int)PickEx.PickExWafer, "Extend to LoadingPosition", Source, Slot, Blade, RobotPostionEnum.LoadingPosition, Notify, Stop);
                        WaitRobotMotion((int)PickEx.WaitReadyPosition, robot, "Wait picked", _timeout, Notify, Stop);
                        break;
                    // Retract phase. The grip step runs only when NeedRobotGripAndUngrip is set;
                    // the robot then returns to WaitPosition, and the blade presence and sensors
                    // are checked after the motion finishes.
                    case MpntTaskEnum.G4:
                        if (NeedRobotGripAndUngrip)
                            GripRobotBlade((int)PickEx.RobotBladeGrip, Blade, robot, _timeout);
                        RobotGoto((int)PickEx.PickReWafer, "Retract from LoadingPosition", Source, Slot, Blade, RobotPostionEnum.WaitPosition, Notify, Stop);
                        WaitRobotMotion((int)PickEx.WaitRePick, robot, "Wait picked", _timeout, Notify, Stop);

                        CheckBladeWaferIsExist((int)PickEx.CheckWaferPrecenseAfterPick, robot, Blade, _timeout);
                        CheckAfterPick((int)PickEx.CheckAfterPick, "Check wafer information", Source, Slot, Blade, Notify, Stop);
                        break;
                    // The thrown exception is caught just below and turns into Result.FAIL.
                    default://还有 G2、G3 类型为反面取片，G5为入wafer前的夹爪状态更新（机械手实际在释放wafer时夹爪状态就已经为释放状态，为保证位置回零，需要发送RTC夹爪机构信号状态更新）
                        throw new RoutineFaildException();
                }
            }
            catch (RoutineBreakException)
            {
                // A step still in progress breaks out here; RUN makes the caller call Monitor
                // again.
                return Result.RUN;
            }
            catch (RoutineFaildException)
            {
                return Result.FAIL;
            }

            // Reached only when every step of the selected case has completed without throwing.
            EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotPickEnd, Source.ToString() + string.Format("{0:D2}", Slot + 1) + " by " + Blade.ToString() + ".");
            return Result.DONE;
        }
        #endregion

        #region sequence methods

        /// <summary>
        /// Validates everything before the robot moves: motion interlock, source wafer records,
        /// robot records and sensors per blade, buffer sensors and cooling-buffer pins. Any failed
        /// check posts its own event and returns false; a FAIL step result then reports through
        /// error and throws RoutineFaildException.
        /// </summary>
        public void CheckBeforePick(int id, string name, ModuleName chamber, int slot, Hand blade, Action<string> notify, Action<string> error)
        {
            var status = Execute(id, () =>
            {
                notify(name);

                //Check Interlock, 开/关腔门、升/降针均会触发机械手移动中断
                string reason = string.Empty;
                // On failure, reason is added to the abort event next to the one-based target
                // slot.
                if (!CheckRobotMotionInterlock(chamber, slot, out reason))
                {    
                    EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotAbortForInterlock, string.Format("target {0}{1:D2},{2}", chamber.ToString(), slot + 1, reason));
                    return false;
                }

                //Check Wafer状态
                notify(string.Format("Check {0}{1:D2} wafer information", chamber.ToString(), slot));
                // Single-slot blade: one source slot and robot slot 0. Each failed check returns
                // at once.
                if (blade == Hand.Blade1)//for Blade1
                {
                    bool hasWafer;
                    // An online-mode load-lock source has its record check skipped; hasWafer is
                    // assigned below before it is read.
                    if (ModuleHelper.IsLoadLock(chamber) && Singleton<EfemEntity>.Instance.IsOnlineMode)
                    {
                    }
                    else
                    {
                        hasWafer = Singleton<WaferManager>.Instance.CheckWafer(chamber, slot, WaferStatus.Process);
                        if (!hasWafer)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotAbortForTargetWafer, string.Format("target {0}{1:D2}", chamber.ToString(), slot + 1));
                            return false;
                        }
                    }

                    // Requires the robot's slot 0 record to have status None, so a blade that
                    // already holds a wafer aborts the pick.
                    hasWafer = Singleton<WaferManager>.Instance.CheckWafer(ModuleName.Robot, 0, WaferStatus.None);
                    if (!hasWafer)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotAbortForBelowUpSlot);
                        return false;
                    }

                    // The sensor has to agree with the record; either one alone reporting a wafer
                    // aborts.
                    hasWafer = CheckSensorNoWafer(ModuleName.Robot, 0);
                    if (!hasWafer)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotAbortForBelowUpSlot);
                        return false;
                    }

                    // A buffer source also needs its slot sensor to see a wafer, on top of the
                    // record check.
                    if (ModuleHelper.IsBuffer(chamber))
                    {
                        bool result = CheckSeneorHasWafer(chamber, slot);
                        if (!result)
                        {
                            EV.PostWarningLog(chamber.ToString(), "Can not pick wafer from buffer, Buffer slot has no wafer.");
                            return false;
                        }
                    }

                }
                else if (blade == Hand.Blade2)//for Blade2
                {
                    // Blade2 covers Blade2Slots consecutive source slots starting at slot, e.g.
                    // Blade2Slots 2 and slot 3 check source slots 3 and 4. Robot-side failures
                    // return at once, but source record results are ANDed and judged after the
                    // loop.
                    bool hasWafer = true;
                    for (int i = 0; i < robot.Blade2Slots; i++)
                    {
                        if (ModuleHelper.IsLoadLock(chamber) && Singleton<EfemEntity>.Instance.IsOnlineMode)
                        {
                        }
                        else
                        {
                            hasWafer &= Singleton<WaferManager>.Instance.CheckWafer(chamber, slot + i, WaferStatus.Process);
                        }

                        // The robot slot is the blade's enum value plus the loop offset.
                        bool blackHasWafer = Singleton<WaferManager>.Instance.CheckWafer(ModuleName.Robot, (int)blade + i, WaferStatus.None);
                        if (!blackHasWafer)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotAbortForBelowUpSlot);
                            return false;
                        }

                        blackHasWafer = CheckSensorNoWafer(ModuleName.Robot, (int)blade + i);
                        if (!blackHasWafer)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotAbortForBelowUpSlot);
                            return false;
                        }

                        if (ModuleHelper.IsBuffer(chamber))
                        {
                            // Buffer sensor results join the same accumulated flag, so a record
                            // miss from an earlier pass also triggers this warning.
                            hasWafer &= CheckSeneorHasWafer(chamber, slot + i);
                            if (!hasWafer)
                            {
                                EV.PostWarningLog(chamber.ToString(), "Can not pick wafer from buffer, Buffer slot has no wafer.");
                                return false;
                            }
                        }
                    }
                    // This test fails when any loop pass found no Process wafer at its source
                    // slot, unless the source is a load lock in online mode.
                    if (!hasWafer)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotAbortForTargetWafer, string.Format("target {0}{1:D2}", chamber.ToString(), slot + 1));
                        return false;
                    }
                }
                else//for Blade1&2
                {
                    // Any other blade value runs Blade2Slots + 1 passes over robot slots 0 upward,
                    // e.g. Blade2Slots 1 checks robot slots 0 and 1 against source slots slot and
                    // slot+1.
                    bool hasWafer = true;
                    for (int i = 0; i < robot.Blade2Slots + 1; i++)
                    {
                        if (ModuleHelper.IsLoadLock(chamber) && Singleton<EfemEntity>.Instance.IsOnlineMode)
                        {
                            // In online mode a load-lock source gets a Process wafer record at each
                            // source slot instead of being checked. Later record checks then find
                            // a wafer there.
                            Singleton<WaferManager>.Instance.CreateWafer(chamber, slot + i, WaferStatus.Process, WaferType.Normal);
                        }
                        else
                        {
                            hasWafer &= Singleton<WaferManager>.Instance.CheckWafer(chamber, slot + i, WaferStatus.Process);
                        }

                        // Here the robot slot is the loop index alone, not offset by the blade
                        // value.
                        bool blackHasWafer = Singleton<WaferManager>.Instance.CheckWafer(ModuleName.Robot, i, WaferStatus.None);
                        if (!blackHasWafer)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotAbortForBelowUpSlot);
                            return false;
                        }

                        blackHasWafer = CheckSensorNoWafer(ModuleName.Robot, i);
                        if (!blackHasWafer)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotAbortForBelowUpSlot);
                            return false;
                        }
                        // The buffer sensor check in this branch runs only when the blade is
                        // exactly Hand.Both.
                        if (ModuleHelper.IsBuffer(chamber) && blade == Hand.Both)
                        {
                            hasWafer &= CheckSeneorHasWafer(chamber, slot + i);
                            if (!hasWafer)
                            {
                                EV.PostWarningLog(chamber.ToString(), "Can not pick wafer from buffer, Buffer slot has no wafer.");
                                return false;
                            }
                        }
                    }
                    if (!hasWafer)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotAbortForTargetWafer, string.Format("target {0}{1:D2}", chamber.ToString(), slot));
                        return false;
                    }
                }

                // Applies to every blade branch: a cooling-buffer source has to report its pins up
                // before the pick can go ahead.
                if (ModuleHelper.IsCoolingBuffer(chamber))
                {
                    // The device is looked up under the module name.
                    IoCoolingBuffer device = DEVICE.GetDevice<IoCoolingBuffer>(chamber.ToString());
                    if (!device.CheckPinUp())
                    {
                        EV.PostWarningLog(chamber.ToString(), "Can not pick wafer from buffer, buffer isn't pick position.");
                        return false;
                    }
                }
                return true;
            });

            // Item1 and Item2 together decide whether to throw; any other combination leaves
            // Monitor going on to the next step.
            if (status.Item1)
            {
                if (Result.FAIL == status.Item2)
                {
                    error(string.Format("Failed to check wafer information."));
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// Sends the robot to the ready position of the given chamber and slot, and the GoTo return
        /// value becomes the step result. On FAIL it passes the local reason to error before
        /// throwing.
        /// </summary>
        protected void PickReadyPosition(int id, string name, ModuleName chamber, int slot, Hand blade, Action<string> notify, Action<string> error)
        {
            string reason = string.Empty;
            var status = Execute(id, () =>
            {
                notify("Robot go to " + chamber.ToString() + " ready position");
                return robot.GoTo(blade, chamber.ToString(), slot, RobotPostionEnum.ReadyPosition);
            });

            if (status.Item1)
            {
                if (Result.FAIL == status.Item2)
                {
                    error(reason);
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// Only sends a notification and reports success; it commands no robot motion.
        /// </summary>
        protected void PickExWafer(int id, string name, ModuleName chamber, int slot, Hand blade, Action<string> notify, Action<string> error)
        {
            string reason = string.Empty;
            var status = Execute(id, () =>
            {
                notify(string.Format("pick extend to {0}", chamber.ToString()));

                return true;
            });

            if (status.Item1)
            {
                if (Result.FAIL == status.Item2)
                {
                    error(reason);
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// Like PickExWafer, it reports success after the notification and moves nothing.
        /// </summary>
        protected void PickReWafer(int id, string name, ModuleName chamber, int slot, Hand blade, Action<string> notify, Action<string> error)
        {
            string reason = string.Empty;
            var status = Execute(id, () =>
            {
                notify(string.Format("pick retract from {0}", chamber.ToString()));

                return true;
            });

            if (status.Item1)
            {
                if (Result.FAIL == status.Item2)
                {
                    error(reason);
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// Confirms by sensor that the blade now holds the wafer(s); a missing wafer posts a
        /// mapping-check abort and the step fails.
        /// </summary>
        public void CheckAfterPick(int id, string name, ModuleName chamber, int slot, Hand blade, Action<string> notify, Action<string> error)
        {
            var status = Execute(id, () =>
            {
                notify(name);

                if (blade == Hand.Blade1)
                {
                    // The Blade1 robot slot is the blade's enum value.
                    bool result = CheckSeneorHasWafer(ModuleName.Robot, (int)blade);
                    if (!result)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotAbortForCheckMapping);
                        return false;
                    }
                }
                else if (blade == Hand.Blade2)
                {
                    // Blade2 checks robot slots 1 to Blade2Slots, e.g. slots 1 and 2 when
                    // Blade2Slots is 2.
                    for (int i = 0; i < robot.Blade2Slots; i++)
                    {
                        bool result = CheckSeneorHasWafer(ModuleName.Robot, 1 + i);
                        if (!result)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotAbortForCheckMapping);
                            return false;
                        }
                    }
                }
                else
                {
                    // Every other blade value checks robot slots 0 to Blade2Slots, one more slot
                    // than Blade2.
                    for (int i = 0; i < robot.Blade2Slots + 1; i++)
                    {
                        bool result = CheckSeneorHasWafer(ModuleName.Robot, i);
                        if (!result)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotAbortForCheckMapping);
                            return false;
                        }
                    }
                }
                return true;
            });

            // A FAIL result is reported through error and thrown, so Monitor returns Result.FAIL.
            if (status.Item1)
            {
                if (Result.FAIL == status.Item2)
                {
                    error(string.Format("Failed to check wafer information."));
                    throw new RoutineFaildException();
                }
            }
        }
        #endregion
    }
}
