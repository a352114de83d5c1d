/*
 * Carries a robot wafer place into a load lock as task phases selected by TaskEnum. P1 checks the
 * target and extends the blade. PB also checks that the blade holds a wafer before extending, and
 * may ungrip. P4 may ungrip, then retracts and checks the blade sensors are clear. Initalize must
 * run before Start, because Start reads the timeout from the config item that Initalize loads.
 * Monitor is then called repeatedly: each helper runs one numbered step through Execute, a
 * RoutineBreakException maps to RUN so Monitor is re-entered, and a RoutineFaildException maps to
 * FAIL.
 */
using Aitex.Core.Common;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using Aitex.Sorter.RT;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
using System;
using System.Collections.Generic;
using System.Linq;
using Aitex.Core.RT.Log;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots;
using Aitex.Core.Common.DeviceData;
using EFEM.RT.Tasks;
using Aitex.Sorter.Common;

namespace EFEM.RT.Routines
{
    public class PlaceExtendRoutine : CommonRoutine, IRoutine, IEfemPlaceRoutine
    {
        /// <summary>
        /// Step identifiers; each value is cast to int and passed as the step id to Execute or the
        /// base step helpers.
        /// </summary>
        private enum PlaceEx
        {
            CheckBeforePlace,
            PlaceReady,
            WaitPlaceReady,
            PlaceWafer,
            WaitPlace,
            PlaceRetract,
            WaitPlaceRetract,
            CheckAfterPlace,
            RobotBladeUnGrip,
            CheckWaferPrecenseBeforePlace,
            CheckWaferPrecenseAfterPlace,
            QuerySignalStatusBeforePlace,
            QuerySignalStatusAfterPlace,
            CheckTriggerSignalOn,
        }

        public LoadPort _lpDevice;
        /// <summary>
        /// Read once when the object is constructed; a missing device-define value yields false,
        /// which switches off the load-port wafer-size check in CheckBeforePlace.
        /// </summary>
        protected bool MultiWaferSize = DeviceDefineManager.Instance.GetValue<bool>("MultiWaferSize").GetValueOrDefault();
        private SCConfigItem _scPlaceTimeout = null;

        /// <summary>
        /// Copied from _scPlaceTimeout on each Start, so a config change takes effect on the next
        /// place.
        /// </summary>
        private int _timeout = 0;
        /// <summary>
        /// Loaded only when HaveMotionAxis is true; otherwise both axis values stay 0.
        /// </summary>
        private int _axisTimeout = 0;
        private int _axisSpeed = 0;

        public PlaceExtendRoutine(string module, string name)
           : base()
        {

        }

        /// <summary>
        /// Loads the place timeout config item and, for machines with a motion axis, the axis
        /// timeout and speed; always returns true.
        /// </summary>
        public bool Initalize()
        {
            _scPlaceTimeout = SC.GetConfigItem("Robot.TimeLimitForPlaceWafer");
            if (HaveMotionAxis)
            {
                _axisTimeout = SC.GetValue<int>("MotionAxis.MoveTimeout");
                _axisSpeed = SC.GetValue<int>("MotionAxis.AutoSpeed");
            }
            return true;
        }

        /// <summary>
        /// Station, Slot, Blade and TaskEnum are set by the caller before Start; Slot is zero-based
        /// and is shown one-based in messages, so Slot 4 prints as "05".
        /// </summary>
        public ModuleName Station { get; set; }
        public int Slot { get; set; }
        public Hand Blade { get; set; }
        public MpntTaskEnum TaskEnum { get; set; }

        public Result Start(params object[] objs)
        {
            Name = "Place";
            // Reset clears step progress from any earlier run, so step ids are executed afresh.
            base.Reset();
            _timeout = _scPlaceTimeout.IntValue;

            // Raises a user alarm message naming the target, such as station, two-digit slot and
            // blade; Monitor posts the matching reset text when all steps finish.
            EV.PostMessage(ModuleName.System.ToString(), EventEnum.UserAlarmMessage, string.Format("{0}{1:D2} by {2}", Station.ToString(), Slot + 1, Blade.ToString()));

            // Only load-lock stations are accepted, and a ParamNg task is refused before any
            // motion.
            if (!ModuleHelper.IsLoadLock(Station) || TaskEnum == MpntTaskEnum.ParamNg)
                return Result.FAIL;

            return Result.RUN;
        }

        public Result Monitor()
        {
            try
            {
                // Each TaskEnum value is one phase of the place; the phases run as separate
                // Start/Monitor cycles, so the robot may stay extended between PB and P4.
                switch (TaskEnum)
                {
                    case MpntTaskEnum.P1:
                        CheckBeforePlace((int)PlaceEx.CheckBeforePlace, "Check wafer before place", Station, Slot, Blade, Notify, Stop);

                        // Moves the blade to the loading position; the step id is PlaceWafer while
                        // the wait uses WaitPlaceReady, so the two ids must stay distinct.
                        RobotGoto((int)PlaceEx.PlaceWafer, "Extend to unLoadingPosition", Station, Slot, Blade, RobotPostionEnum.LoadingPositon, Notify, Stop);
                        WaitRobotMotion((int)PlaceEx.WaitPlaceReady, robot, "Wait wafer placed", _timeout, Notify, Stop);
                        break;
                    case MpntTaskEnum.PB:
                        // PB starts with a blade wafer-presence check that P1 does not make.
                        CheckBladeWaferIsExist((int)PlaceEx.CheckWaferPrecenseBeforePlace, robot, Blade, _timeout);

                        CheckBeforePlace((int)PlaceEx.CheckBeforePlace, "Check wafer before place", Station, Slot, Blade, Notify, Stop);

                        RobotGoto((int)PlaceEx.PlaceWafer, "Extend to unLoadingPosition", Station, Slot, Blade, RobotPostionEnum.LoadingPositon, Notify, Stop);
                        WaitRobotMotion((int)PlaceEx.WaitPlaceReady, robot, "Wait wafer placed", _timeout, Notify, Stop);
                        // In vacuum mode the blade is released while still extended in PB; the
                        // non-vacuum case is handled at the start of P4, so when both phases run
                        // the blade is ungripped once at most.
                        if(IsVacuumMode&&NeedRobotGripAndUngrip)
                        UnGripRobotBlade((int)PlaceEx.RobotBladeUnGrip, Blade, robot, _timeout);
                        break;
                    case MpntTaskEnum.P4:
                        if(!IsVacuumMode && NeedRobotGripAndUngrip)
                        UnGripRobotBlade((int)PlaceEx.RobotBladeUnGrip, Blade, robot, _timeout);


                        // Retracts to the backward loading position after the wafer has been
                        // released.
                        RobotGoto((int)PlaceEx.PlaceRetract, "Retract from unLoadingPosition", Station, Slot, Blade, RobotPostionEnum.BackwardLoadingPositon, Notify, Stop);
                        WaitRobotMotion((int)PlaceEx.WaitPlaceRetract, robot, "Wait wafer placed", _timeout, Notify, Stop);

                        // Re-checks blade presence after the retract, then CheckAfterPlace
                        // confirms with the sensors that no wafer remains on the blade.
                        CheckBladeWaferIsExist((int)PlaceEx.CheckWaferPrecenseAfterPlace, robot, Blade, _timeout);

                        CheckAfterPlace((int)PlaceEx.CheckAfterPlace, "Check wafer information after wafer placed", Station, Slot, Blade, Notify, Stop);
                        break;
                    // ParamNg and unknown task values do nothing and fall through to DONE.
                    case MpntTaskEnum.ParamNg:
                    default:
                        break;
                }
            }
            catch (RoutineBreakException)
            {
                // A pending step breaks out of the switch; returning RUN makes the caller invoke
                // Monitor again.
                return Result.RUN;
            }
            catch (RoutineFaildException)
            {
                return Result.FAIL;
            }

            // Reached only when every step of the selected phase has completed without an
            // exception.
            EV.PostMessage(ModuleName.System.ToString(), EventEnum.UserAlarmReset, string.Format("{0}{1:D2} by {2}", Station.ToString(), Slot + 1, Blade.ToString()));

            return Result.DONE;
        }
        /// <summary>
        /// Posts step progress with a "Place sequence:" prefix to this routine's module.
        /// </summary>
        protected override void Notify(string message)
        {
            EV.PostMessage(Module, EventEnum.DefaultNotify, string.Format("Place sequence:{0}", message));
        }

        /// <summary>
        /// Raises RobotFailEvent with the station, one-based slot, blade and the failure text
        /// passed by the step helper.
        /// </summary>
        protected override void Stop(string failReason)
        {
            string hintMsg = String.Empty;

            EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotFailEvent, Station.ToString(), Slot + 1, Blade.ToString(), failReason);
        }

        /// <summary>
        /// Extends the blade to the loading position with zero offsets. As in PlaceExtend and
        /// PlaceRetract, a failed step throws RoutineFaildException without calling error; Monitor
        /// instead uses the base RobotGoto.
        /// </summary>
        public void PlaceReady(int id, string name, ModuleName chamber, int slot, Hand blade, Action<string> notify, Action<string> error)
        {
            var o = Execute(id, () =>
            {
                notify($"Place wafer to {chamber.ToString()}");
                string hintMsg = string.Empty;
                return robot.GoTo(blade,
                                  chamber.ToString(),
                                  slot,
                                  RobotPostionEnum.LoadingPositon,
                                  0,
                                  0,
                                  0,
                                  0,
                                  true, false);
            });
            if (o.Item1)
            {
                if (o.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException() { };
                }
            }
        }

        /// <summary>
        /// Same as PlaceReady, but the target position is PlaceableCheckWafer.
        /// </summary>
        public void PlaceExtend(int id, string name, ModuleName chamber, int slot, Hand blade, Action<string> notify, Action<string> error)
        {
            var o = Execute(id, () =>
            {
                notify($"Place wafer to {chamber.ToString()}");
                string hintMsg = string.Empty;
                return robot.GoTo(blade,
                                  chamber.ToString(),
                                  slot,
                                  RobotPostionEnum.PlaceableCheckWafer,
                                  0,
                                  0,
                                  0,
                                  0,
                                  true, false);
            });
            if (o.Item1)
            {
                if (o.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException() { };
                }
            }
        }

        /// <summary>
        /// Same as PlaceReady, but the target position is BackwardLoadingPositon.
        /// </summary>
        public void PlaceRetract(int id, string name, ModuleName chamber, int slot, Hand blade, Action<string> notify, Action<string> error)
        {
            var o = Execute(id, () =>
            {
                notify($"Place wafer to {chamber.ToString()}");
                string hintMsg = string.Empty;
                return robot.GoTo(blade,
                                  chamber.ToString(),
                                  slot,
                                  RobotPostionEnum.BackwardLoadingPositon,
                                  0,
                                  0,
                                  0,
                                  0,
                                  true, false);
            });
            if (o.Item1)
            {
                if (o.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException() { };
                }
            }
        }

        /// <summary>
        /// Validates in one Execute step that the place may proceed: the motion interlock, then the
        /// slots covered by the blade, then station-specific conditions; any failed check posts an
        /// event and returns false.
        /// </summary>
        public void CheckBeforePlace(int id, string name, ModuleName chamber, int slot, Hand blade, Action<string> notify, Action<string> error)
        {
            var o = Execute(id, () =>
            {
                notify($"Check {chamber.ToString()}{slot:D2} wafer information before place wafer");

                string hintMsg = String.Empty;
                // The interlock is checked first, so no wafer-tracking check runs while motion is
                // blocked.
                if (!CheckRobotMotionInterlock(chamber, slot, out hintMsg))
                {
                    EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotPlaceFailWithMessage, $"Target {chamber.ToString()}{slot + 1:D2},{hintMsg}");
                    return false;
                }
                // Single-slot blade: the target slot must be empty in tracking, the robot slot at
                // index (int)blade must be Normal, and its sensor must see a wafer.
                if (blade == Hand.Handle_1)
                {
                    bool expectWaferStatus = WaferManager.Instance.CheckWafer(chamber,
                                                                              slot,
                                                                              WaferStatus.Empty);
                    if (!expectWaferStatus)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotPlaceWaferInvalid, $"Target {chamber.ToString()}{slot + 1:D2}");
                        return false;
                    }

                    bool actualBladeStatus = WaferManager.Instance.CheckWafer(ModuleName.Robot,
                                                                              (int)blade,
                                                                              WaferStatus.Normal);
                    if (!actualBladeStatus)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotBladeNoWafer);
                        return false;
                    }

                    actualBladeStatus = CheckSeneorHasWafer(ModuleName.Robot, (int)blade);
                    if (!actualBladeStatus)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotBladeNoWafer);
                        return false;
                    }
                }
                else if(blade == Hand.Handle_2)
                {
                    bool expectWaferStatus = true;
                    for (int i = 0; i < robot.Blade2Slots; i++)
                    {
                        bool b  = WaferManager.Instance.CheckWafer(chamber,
                                                                   slot + i,
                                                                   WaferStatus.Empty);
                        if (!b)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotPlaceWaferInvalid, $"Target {chamber.ToString()}{slot + i + 1:D2}");
                            return false;
                        }

                        // Tracking status is accumulated and reported only after the loop, while a
                        // missing sensor wafer fails at once.
                        expectWaferStatus &= WaferManager.Instance.CheckWafer(ModuleName.Robot,
                                                                              (int)blade + i,
                                                                              WaferStatus.Normal);
                        bool actualBladeSensor = CheckSeneorHasWafer(ModuleName.Robot, (int)blade + i);
                        if (!actualBladeSensor)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotBladeNoWafer);
                            return false;
                        }
                    }
                    if (!expectWaferStatus)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotBladeNoWafer);
                        return false;
                    }
                }
                else
                {
                    bool expectWaferStatus = true;
                    for (int i = 0; i < robot.Blade2Slots + 1; i++)
                    {
                        bool b = WaferManager.Instance.CheckWafer(chamber,
                                                                   slot + i,
                                                                   WaferStatus.Empty);
                        if (!b)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotPlaceWaferInvalid, $"Target {chamber.ToString()}{slot + i + 1:D2}");
                            return false;
                        }

                        expectWaferStatus &= WaferManager.Instance.CheckWafer(ModuleName.Robot,
                                                                              i,
                                                                              WaferStatus.Normal);
                        bool actualBladeSensor = CheckSeneorHasWafer(ModuleName.Robot, i);
                        if (!actualBladeSensor)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotBladeNoWafer);
                            return false;
                        }
                    }
                    if (!expectWaferStatus)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotBladeNoWafer);
                        return false;
                    }
                }

                // A cooling buffer accepts a wafer only when its pins are up.
                if (ModuleHelper.IsCoolingBuffer(chamber))
                {
                    //Pin at pick position
                    IoCoolingBuffer cooler = DEVICE.GetDevice<IoCoolingBuffer>(chamber.ToString());
                    if (!cooler.CheckPinUp())
                    {
                        EV.PostWarningLog(chamber.ToString(), $"Can not place wafer to buffer, buffer isn't pick position.");
                        return false;
                    }
                }
                else if (ModuleHelper.IsLoadPort(chamber))
                {
                    // With mixed wafer sizes, the size recorded for robot slot 0 must equal the
                    // size reported by the load port.
                    if (MultiWaferSize)
                    {
                        //wafer size match cassette size
                        WaferSize waferSize = WaferManager.Instance.GetWaferSize(ModuleName.Robot, 0);
                        OpenStageWithWaferSizeLoadPort lp_00 = DEVICE.GetDevice<OpenStageWithWaferSizeLoadPort>(chamber.ToString());
                        if (waferSize != lp_00.Size)
                        {
                            EV.PostWarningLog(chamber.ToString(), $"Can not place wafer to loadport, size is unmatch.");
                            return false;
                        }
                    }
                }
                return true;
            });
            // Only a step that has run and failed calls error and throws; a step that is still
            // pending falls through without throwing.
            if (o.Item1)
            {
                if (o.Item2 == Result.FAIL)
                {
                    error($"Check wafer information failed, can not place.");
                    throw new RoutineFaildException { };
                }
            }
        }                                                      

        /// <summary>
        /// After the retract, confirms with blade sensors only, not tracking data, that each slot
        /// the blade covers is empty; it uses the same slot ranges as CheckBeforePlace.
        /// </summary>
        public void CheckAfterPlace(int id, string name, ModuleName chamber, int slot, Hand blade, Action<string> notify, Action<string> error)
        {
            var o = Execute(id, () =>
            {
                notify(name);
                // Single blade: only the sensor at robot index (int)blade is read.
                if (blade == Hand.Handle_1)
                {
                    bool actualBladeStatus = CheckSensorNoWafer(ModuleName.Robot, (int)blade);
                    if (!actualBladeStatus)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotPlaceWaferFail);
                        return false;
                    }
                }
                else if (blade == Hand.Handle_2)
                {
                    // Multi-slot blade: Blade2Slots sensors from (int)Handle_2 upward must each
                    // read no wafer; the first one still showing a wafer fails the step.
                    for(int i = 0; i < robot.Blade2Slots; i ++)
                    {
                        bool actualBladeStatus = CheckSensorNoWafer(ModuleName.Robot, (int)blade + i);
                        if (!actualBladeStatus)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotPlaceWaferFail);
                            return false;
                        }
                    }

                }
                else
                {
                    // Both blades: sensors 0 to Blade2Slots are read, so Blade2Slots = 4 reads
                    // five sensors.
                    for(int i = 0; i < robot.Blade2Slots + 1; i ++)
                    {
                        bool actualBladeStatus = CheckSensorNoWafer(ModuleName.Robot, i);
                        if (!actualBladeStatus)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.RobotPlaceWaferFail);
                            return false;
                        }
                    }
                }
                return true;
            });
            // A failed check calls error with the reason and throws, so Monitor returns FAIL.
            if (o.Item1)
            {
                if (o.Item2 == Result.FAIL)
                {
                    error($"Failed to check wafer information");
                    throw new RoutineFaildException { };
                }
            }
        }
    }
}
