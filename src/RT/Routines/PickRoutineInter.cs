/*
 * Runs one robot pick of a wafer from a source module as a step routine. Initalize loads the
 * timeout configuration, and the caller sets Source, Slot and Blade. Start then reads the timeout,
 * posts a picking message and loads the robot offsets for the source. It returns FAIL if the
 * offsets cannot be found. Monitor is then polled, walking the steps in order: optional load lock
 * door open, pre-pick checks, optional wafer-size settings, pick and wait, optional door close, a
 * ready-position move after load lock picks, and a blade sensor check. Each step ends the call
 * with RUN or FAIL through the two routine exceptions.
 */
using System;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.SCCore;
using Aitex.Sorter.Common;
using Aitex.Core.Common;
using Aitex.Core.Common.DeviceData;
using EFEM.RT.Devices;
using Aitex.Core.Util;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.CommonData.SemiStd;
using EFEM.RT.Modules;

namespace EFEM.RT.Routines
{
    /// <summary>
    /// Call order is Initalize, then set Source, Slot and Blade, then Start, then Monitor
    /// repeatedly until it returns DONE or FAIL.
    /// </summary>
    public class PickRoutineInter : CommonRoutine, IRoutine, IEfemPickRoutine
    {
        /// <summary>
        /// Step identifiers passed as the id of each Monitor step. Values start at 0 and follow
        /// declaration order, so inserting a member renumbers every later step.
        /// </summary>
        enum Pick
        {
            QueryState = 0,                 //query state

            CheckBeforePick,                //check wafer information

            OpenLoadLockDoor,

            /// <summary>
            /// The two wafer-size steps need distinct ids because both run in the same pick, each
            /// sending a different value to SetWaferSize.
            /// </summary>
            SetWaferSizeParameter0000,
            SetWaferSizeParameter0114,

            PickWafer,                      //send pick command

            WaitPick,                       //wait pick finish
            XMove,                          //move

            CloseLoadLockDoor,

            RobotTurnToReadyPosition,
            WaitRobotTurn,

            CheckAfterPick
        }

        /// <summary>
        /// Looked up in Start from the device registry under the source module's name.
        /// </summary>
        private MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase.LoadPortBaseDevice _lpDevice;

        /// <summary>
        /// Read once when the instance is built; when true, Monitor adds the two wafer-size steps
        /// for load port sources.
        /// </summary>
        protected bool MultiWaferSize = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("MultiWaferSize") == true;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="module">module name</param>
        /// <param name="name">routine name</param>
        public PickRoutineInter(string module, string name)
        {
            Module = module;

            name = "Pick";
        }

        /// <summary>
        /// Fetched in Initalize; Start copies its IntValue into _timeout on every start, so a
        /// changed limit applies from the next pick.
        /// </summary>
        private SCConfigItem _scPickTimeout = null;
        private int _timeout = 0;
        /// <summary>
        /// Loaded only when HaveMotionAxis is set; otherwise both keep their default of 0.
        /// </summary>
        private int _axisTimeout = 0;
        private int _axisSpeed = 0;

        /// <summary>
        /// initalize pick routine
        /// </summary>
        /// <returns></returns>
        public bool Initalize()
        {
            // Start reads IntValue from this item, so Initalize must run before Start or Start
            // fails on a null reference.
            _scPickTimeout = SC.GetConfigItem("Robot.TimeLimitForPickWafer");

            if (HaveMotionAxis)
            {
                _axisTimeout = SC.GetValue<int>("MotionAxis.MoveTimeout");
                _axisSpeed = SC.GetValue<int>("MotionAxis.AutoSpeed");
            }

            return true;
        }

        /// <summary>
        /// Get or Set pick soruce module name
        /// </summary>
        public ModuleName Source { get; set; }

        /// <summary>
        /// Get or Set wafer position
        /// </summary>
        public int Slot { get; set; }

        /// <summary>
        /// Get or Set blade
        /// </summary>
        public Hand Blade { get; set; }

        /// <summary>
        /// Start routine
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public Result Start(params object[] objs)
        {
            Reset();

            // This one value bounds every timed step in Monitor: door open and close, the
            // wafer-size steps, and both robot waits.
            _timeout = _scPickTimeout.IntValue;

            Name = "Pick";

            Reset();

            // Slot is zero-based and the message shows it one-based with two digits; for example,
            // Source LP1 with Slot 4 gives "LP105 by HAND_UP".
            EV.PostMessage(ModuleName.System.ToString(), EventEnum.PickingWafer, $"{Source.ToString()}{Slot + 1:D2} by {Blade.ToString()}");
            _lpDevice = DEVICE.GetDevice<MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase.LoadPortBaseDevice>(Source.ToString());
            // Load locks use the offset stored for the GET motion, and other sources use the
            // general offset. Both write OffsetX, OffsetY and OffsetZ, which Monitor later passes
            // to PickWafer. A failed lookup raises an alarm and returns FAIL before any motion.
            if (ModuleHelper.IsLoadLock(Source))
            {
                string msg;
                if (!Singleton<RobotOffsetConfig>.Instance.GetOffset(Source, RobotOffsetConfig.MotionName.GET, ref OffsetX, ref OffsetY, ref OffsetZ, out msg))
                {
                    EV.PostAlarmLog(ModuleName.System.ToString(), $"Can not {Name}, " + msg);
                    return Result.FAIL;
                }
            }
            else
            {
                string msg;
                if (!Singleton<RobotOffsetConfig>.Instance.GetOffset(Source, ref OffsetX, ref OffsetY, ref OffsetZ, out msg))
                {
                    EV.PostAlarmLog(ModuleName.System.ToString(), $"Can not {Name}, " + msg);
                    return Result.FAIL;
                }
            }

            return Result.RUN;
        }

        /// <summary>
        /// monitor pick status
        /// </summary>
        /// <returns></returns>
        public Result Monitor()
        {
            // The whole sequence is walked on every call. A step raising RoutineBreakException
            // ends the call with RUN so the caller polls again. RoutineFaildException ends it with
            // FAIL.
            try
            {
                // The routine opens the door only when the load lock door is station-controlled
                // and the EFEM is not in online mode. The same condition guards the close step, so
                // an open is always paired with a close.
                if (ModuleHelper.IsLoadLock(Source) && LoadLockDoorControlByStation && !Singleton<EfemEntity>.Instance.IsOnlineMode)
                {
                    LoadLockOpenAtmDoor((int)Pick.OpenLoadLockDoor, DEVICE.GetDevice<LoadLockDevice>(Source.ToString()), "Wait Atm Door Open", _timeout, Notify, Stop);
                }

                // Runs before any motion, so a tracking, interlock or sensor mismatch stops the
                // pick without moving the robot.
                CheckBeforePick((int)Pick.CheckBeforePick, "Check wafer information", Source, Slot, Blade, Notify, Stop);

                // For load port sources with MultiWaferSize, the value 0 is sent and then 114,
                // both before the pick command.
                if (ModuleHelper.IsLoadPort(Source) && MultiWaferSize)
                {
                    SetWaferSize(
                     (int)Pick.SetWaferSizeParameter0000,
                     "Set Wafer Size Parameter 0000",
                     0,
                     Source,
                     Slot,
                     _timeout,
                     Notify,
                     Stop);

                    SetWaferSize(
                        (int)Pick.SetWaferSizeParameter0114,
                        "Set Wafer Size Parameter 0114",
                        114,
                        Source,
                        Slot,
                        _timeout,
                        Notify,
                        Stop);
                }

                PickWafer((int)Pick.PickWafer, "Pick wafer", Source, Slot, Blade, OffsetX, OffsetY, OffsetZ, Notify, Stop);

                // Waits on the same robot that received the pick command, bounded by the
                // configured pick time limit.
                WaitRobotMotion((int)Pick.WaitPick, robot, "Wait picked", _timeout, Notify, Stop);

                if (ModuleHelper.IsLoadLock(Source) && LoadLockDoorControlByStation && !Singleton<EfemEntity>.Instance.IsOnlineMode)
                {
                    LoadLockCloseAtmDoor((int)Pick.CloseLoadLockDoor, DEVICE.GetDevice<LoadLockDevice>(Source.ToString()), "Wait Atm Door Close", _timeout, Notify, Stop);
                }

                // Unlike the door steps, this runs for every load lock pick whatever the door
                // control or online mode. It moves the same blade to the LP1 slot 22 position and
                // then waits for the robot.
                if (ModuleHelper.IsLoadLock(Source))
                {
                    RobotMoveToPickReadyPosition((int)Pick.RobotTurnToReadyPosition, "Robot turn to ready position", ModuleName.LP1, 22, Blade, Notify, Stop);
                    WaitRobotMotion((int)Pick.WaitRobotTurn, robot, "Wait robot turn", _timeout, Notify, Stop);
                }

                // Confirms through the blade sensors that the wafer is now on the blade.
                CheckAfterPick((int)Pick.CheckAfterPick, "Check wafer information", Source, Slot, Blade, Notify, Stop);
            }
            catch (RoutineBreakException)
            {
                return Result.RUN;
            }
            catch (RoutineFaildException)
            {
                return Result.FAIL;
            }

            // Reached only when no step threw during this call, so the complete message is posted
            // once per successful pick.
            EV.PostMessage(ModuleName.System.ToString(), EventEnum.PickComplete, $"{Source.ToString()}{Slot + 1:D2} by {Blade.ToString()}.");

            return Result.DONE;
        }

        /// <summary>
        /// Wraps a robot GoTo to the given chamber and slot as one step. A FAIL result throws
        /// RoutineFaildException without calling the error callback, and Monitor turns this into
        /// Result.FAIL.
        /// </summary>
        public void RobotMoveToPickReadyPosition(int id, string name, ModuleName chamber, int slot, Hand blade, Action<string> notify, Action<string> error)
        {
            var ret = Execute<int>(
                id,
                () =>
                {
                    notify($"Pick ready position at {chamber.ToString()}");
                    string msg = string.Empty;

                    if (blade == Hand.HAND_UP)
                        return robot.GoTo(blade,chamber.ToString(), slot);
                    else
                        return robot.GoTo(blade, chamber.ToString(), slot);
                }
            );

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// Runs all pre-pick checks as a single step. Any check that returns false posts its event
        /// and fails the step, which calls error and throws RoutineFaildException. Checks run in
        /// this order: interlock, source tracking, blade tracking and blade sensor, buffer sensor,
        /// then cooling buffer pins.
        /// </summary>
        public void CheckBeforePick(int id, string name, ModuleName chamber, int slot, Hand blade, Action<string> notify, Action<string> error)
        {
            var ret = Execute<int>(
                id,
                () =>
                {
                    notify($"{name}");

                    string msg = string.Empty;
                    // An interlock refusal posts InterlockFailed with the one-based slot and the
                    // reason returned by the check.
                    if (!CheckRobotMotionInterlock(chamber, slot, out msg))
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.InterlockFailed, $"target {chamber.ToString()}{slot+1:D2},{msg}");
                        return false;
                    }

                    notify($"Check {chamber.ToString()}{slot:D2} wafer information");


                    if (blade == Hand.HAND_UP)
                    {
                        // For a load lock in online mode the source is not checked; a wafer record
                        // with InProcess status is created in that slot instead.
                        if (ModuleHelper.IsLoadLock(chamber) && Singleton<EfemEntity>.Instance.IsOnlineMode)
                        {
                            Singleton<WaferManager>.Instance.CreateWafer(chamber, slot, WaferStatus.InProcess, WaferType.Normal);
                        }
                        else if (!Singleton<WaferManager>.Instance.CheckWafer(chamber, slot, WaferStatus.InProcess))
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.WaferAbsentInSource, $"target {chamber.ToString()}{slot+1:D2}");
                            return false;
                        }
                        // The upper blade is robot slot 0, and it must read empty both in wafer
                        // tracking and on the physical sensor before picking.
                        if (!Singleton<WaferManager>.Instance.CheckWafer(ModuleName.Robot, 0, WaferStatus.NoWafer))
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.WaferPresentOnBlade);
                            return false;
                        }
                        if (!CheckSensorNoWafer(ModuleName.Robot, 0))
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.WaferPresentOnBlade);
                            return false;
                        }
                        // Buffer sources also need the slot sensor to see a wafer, on top of the
                        // tracking check.
                        if (ModuleHelper.IsBuffer(chamber))
                        {
                            bool result = CheckSeneorHasWafer(chamber, slot);
                            if(!result)
                            {
                                EV.PostWarningLog(chamber.ToString(), "Can not pick wafer from buffer, Buffer slot has no wafer.");
                                return false;
                            }
                        }
                    }
                    else if (blade == Hand.HAND_DOWN)
                    {
                        // The lower blade covers robot.Blade2Slots robot slots starting at
                        // (int)blade and the same number of source slots starting at slot. For
                        // example, with Blade2Slots 2 and slot 3, source slots 3 and 4 are
                        // checked.
                        bool result = true;
                        for (int i = 0; i < robot.Blade2Slots ; i++)
                        {
                            if (ModuleHelper.IsLoadLock(chamber) && Singleton<EfemEntity>.Instance.IsOnlineMode)
                            {
                                Singleton<WaferManager>.Instance.CreateWafer(chamber, slot + i, WaferStatus.InProcess, WaferType.Normal);
                            }
                            else
                                result &= Singleton<WaferManager>.Instance.CheckWafer(chamber, slot + i, WaferStatus.InProcess);
                            if (!Singleton<WaferManager>.Instance.CheckWafer(ModuleName.Robot, (int)blade + i, WaferStatus.NoWafer))
                            {
                                EV.PostMessage(ModuleName.System.ToString(), EventEnum.WaferPresentOnBlade);
                                return false;
                            }
                            if (!CheckSensorNoWafer(ModuleName.Robot, (int)blade + i))
                            {
                                EV.PostMessage(ModuleName.System.ToString(), EventEnum.WaferPresentOnBlade);
                                return false;
                            }

                            if (ModuleHelper.IsBuffer(chamber))
                            {
                                result = CheckSeneorHasWafer(chamber, slot + i);
                                if (!result)
                                {
                                    EV.PostWarningLog(chamber.ToString(), "Can not pick wafer from buffer, Buffer slot has no wafer.");
                                    return false;
                                }
                            }
                        }
                        // result combines the source checks of all slots, so any absent source slot
                        // gives the absent-in-source message; a failed blade or buffer check returns
                        // before this point.
                        if (!result)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.WaferAbsentInSource, $"target {chamber.ToString()}{slot+1:D2}");
                            return false;
                        }
                    }
                    else
                    {
                        // Any other Hand value, such as HAND_UP_DOWN, checks Blade2Slots + 1
                        // slots, with robot slots counted from 0 so that both blades are covered.
                        // The buffer sensor check applies here only for HAND_UP_DOWN.
                        bool result = true;
                        for (int i = 0; i < robot.Blade2Slots + 1; i++)
                        {
                            if (ModuleHelper.IsLoadLock(chamber) && Singleton<EfemEntity>.Instance.IsOnlineMode)
                            {
                                Singleton<WaferManager>.Instance.CreateWafer(chamber, slot + i, WaferStatus.InProcess, WaferType.Normal);
                            }
                            else
                                result &= Singleton<WaferManager>.Instance.CheckWafer(chamber, slot + i, WaferStatus.InProcess);
                            if (!Singleton<WaferManager>.Instance.CheckWafer(ModuleName.Robot, i, WaferStatus.NoWafer))
                            {
                                EV.PostMessage(ModuleName.System.ToString(), EventEnum.WaferPresentOnBlade);
                                return false;
                            }
                            if (!CheckSensorNoWafer(ModuleName.Robot, i))
                            {
                                EV.PostMessage(ModuleName.System.ToString(), EventEnum.WaferPresentOnBlade);
                                return false;
                            }

                            if (ModuleHelper.IsBuffer(chamber))
                            {
                                if (blade == Hand.HAND_UP_DOWN)
                                {
                                    result &= CheckSeneorHasWafer(chamber, slot + i);
                                    if (!result)
                                    {
                                        EV.PostWarningLog(chamber.ToString(), "Can not pick wafer from buffer, Buffer slot has no wafer.");
                                        return false;
                                    }
                                }
                            }
                        }
                        if (!result)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.WaferAbsentInSource, $"target {chamber.ToString()}{slot}");
                            return false;
                        }
                    }
                    // Runs after the blade checks for every blade choice; a cooling buffer source
                    // must report its pins up before the pick can go ahead.
                    if (ModuleHelper.IsCoolingBuffer(chamber))
                    {
                        IoCoolingBuffer dev = DEVICE.GetDevice<IoCoolingBuffer>(chamber.ToString());
                        if (!dev.CheckPinUp())
                        {
                            EV.PostWarningLog(chamber.ToString(), "Can not pick wafer from buffer, buffer isn't pick position.");
                            return false;
                        }
                    }
                    return true;
                }
            );
            // Item1 shows whether this step ran in this call; only a FAIL result is turned into an
            // error and an exception.
            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    error($"Failed to check wafer information.");
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// Post-pick check using blade sensors only, without wafer tracking. The upper blade checks
        /// sensor index (int)blade. The lower blade checks indexes 1 to Blade2Slots. Any other
        /// value checks 0 to Blade2Slots; with Blade2Slots 1, that is indexes 0 and 1.
        /// </summary>
        public void CheckAfterPick(int id, string name, ModuleName chamber, int slot, Hand blade, Action<string> notify, Action<string> error)
        {
            var ret = Execute<int>(
                id,
                () =>
                {
                    notify($"{name}");

                    if (blade == Hand.HAND_UP)
                    {
                        bool result = CheckSeneorHasWafer(ModuleName.Robot, (int)blade);
                        if (!result)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.WaferAbsentOnBlade);
                            return false;
                        }
                    }
                    else if (blade == Hand.HAND_DOWN)
                    {
                        for (int i = 0; i < robot.Blade2Slots; i++)
                        {
                            // Lower-blade indexes start at 1 here, whereas CheckBeforePick counts
                            // them from (int)blade.
                            bool result = CheckSeneorHasWafer(ModuleName.Robot, 1 + i);
                            if (!result)
                            {
                                EV.PostMessage(ModuleName.System.ToString(), EventEnum.WaferAbsentOnBlade);
                                return false;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < robot.Blade2Slots+1; i++)
                        {
                            bool result = CheckSeneorHasWafer(ModuleName.Robot,  i);
                            if (!result)
                            {
                                EV.PostMessage(ModuleName.System.ToString(), EventEnum.WaferAbsentOnBlade);
                                return false;
                            }
                        }
                    }

                    return true;
                }
            );

            // A missing wafer calls error and throws, so Monitor returns FAIL and the complete
            // message is never posted.
            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    error($"Failed to check wafer information.");
                    throw new RoutineFaildException();
                }
            }
        }



    }
}
