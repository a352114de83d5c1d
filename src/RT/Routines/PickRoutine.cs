/*
 * Runs one EFEM robot pick as a sequence of numbered steps. Start arms the routine and caches the
 * robot command timeout. Each Monitor call then walks the list in order: an optional delay, a pin
 * raise for cooling-buffer or aligner sources, a blade presence check, pre-pick validation, the
 * pick motion, a completion message and post-pick sensor checks. Source, Slot and Blade must be
 * set before Start, because every step reads them. Blade0 covers one robot slot, Blade1 covers
 * robot.Blade2Slots slots, and any other Hand value covers Blade2Slots + 1 slots.
 */
using Aitex.Core.Common;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using Aitex.Sorter.Common;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
using System;

namespace EFEM.RT.Routines
{
    /// <summary>
    /// Keeps IsStopped as the on/off gate. Initalize and each finished or failed Monitor set it,
    /// and Start clears it.
    /// </summary>
    public class PickRoutine : CommonRoutine, IRoutine, IEfemPickRoutine
    {
        /// <summary>
        /// Step ids passed to the base-class steps. Each call site in Monitor and in the check
        /// methods gets its own value, which keeps the steps apart.
        /// </summary>
        private enum Pick
        {
            ReserveRobot,
            WaitForPick,
            QueryState,
            OpenLoadLockDoor,
            CoolBufferMoveUP,
            WaitCoolBufferMoveUP,
            CheckBeforePick,
            QueryRobotParameter,
            RobotServoOff,
            WaitRobotServoOff,
            SetWaferSizeParameter0000,
            SetWaferSizeParameter0114,
            RobotServoOn,
            WaitRobotServoOn,
            PickWafer,
            WaitPick,
            XMove,
            CloseLoadLockDoor,
            CoolBufferMoveDown,
            WaitCoolBufferMoveDown,
            CheckAfterPick,
            PostMessage,
            RobotBusytoSimifOn,
            RobotBusytoSimifOff,
            CheckWaferPrecense,
            WaitCheckWaferPrecense,
            CheckWaferPrecenseAfterPick,

            QuerySignalStatus,
            RobotBladeUnGrip,
        }

        #region Private Members

        protected bool MultiWaferSize = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("MultiWaferSize").GetValueOrDefault();

        private LoadPort _lpDevice;
        /// <summary>
        /// Lets Monitor re-enter itself once after a RoutineBreakException caught while TokenId is
        /// not active. After that first re-entry the flag stays set and a later break of that kind
        /// just returns Result.RUN.
        /// </summary>
        private bool _skipWait;

        private SCConfigItem _scPickTimeout = null;

        private int _timeout = 0;
        private int _axisTimeout = 0;
        private int _axisSpeed = 0;

        #endregion Private Members

        #region Public Propertys 

        /// <summary>
        /// Delay run as the first step through Wait. A value of zero or less leaves that step out
        /// of the sequence.
        /// </summary>
        public double WaitForPickTime = 0;

        #endregion Public Propertys

        #region Constructor

        /// <summary>
        /// Module and Name come from the caller. The pick time-limit config item is looked up here.
        /// The motion-axis timeout and speed are read only when HaveMotionAxis is true, so without
        /// an axis both stay 0.
        /// </summary>
        public PickRoutine(string module, string name)
        {
            Module = module;
            Name = name;

            _scPickTimeout = SC.GetConfigItem("Robot.TimeLimitForPickWafer");

            // Motion Axis Related
            if (HaveMotionAxis)
            {
                _axisTimeout = SC.GetValue<int>("MotionAxis.MoveTimeout");
                _axisSpeed = SC.GetValue<int>("MotionAxis.AutoSpeed");
            }

        }

        #endregion Constructor

        #region Public Methods

        #region [IRoutine Override]

        /// <summary>
        /// Marks the routine stopped, so a Monitor call that comes before Start returns Result.DONE
        /// without running any step.
        /// </summary>
        public bool Initalize()
        {
            IsStopped = true;

            return true;
        }

        #endregion [IRoutine Override]

        #endregion Public Methods

        #region IRoutine Interface Methods

        /// <summary>
        /// source chamber
        /// </summary>
        public ModuleName Source { get; set; }

        /// <summary>
        /// Zero-based slot in Source. Messages show it as Slot + 1. With Blade1 or Both the source
        /// slots used run upward from Slot, one per blade slot checked.
        /// </summary>
        public int Slot { get; set; }
        /// <summary>
        /// Selects the loop form in CheckBeforePick and CheckAfterPick: Blade0, Blade1, or any
        /// other value handled as the multi-slot Both case.
        /// </summary>
        public Hand Blade { get; set; }

        /// <summary>
        /// Clears IsStopped so Monitor runs the steps, and stores robot.RobotCommandTimeout in
        /// _timeout. Every robot and buffer wait in Monitor uses that value. The objs arguments are
        /// not read.
        /// </summary>
        public Result Start(params object[] objs)
        {
            IsStopped = false;

            Reset();

            _timeout = robot.RobotCommandTimeout;

            Reset();

            // The slot is shown one-based with two digits. For example, Source "Buffer1" with Slot
            // 4 and Blade0 gives "Buffer105 by Blade0".
            EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultOPMove, string.Format("{0}{1:D2} by {2}",Source.ToString(), Slot + 1, Blade.ToString()));

            return Result.RUN;
        }

        /// <summary>
        /// Returns DONE at once when stopped. Otherwise it runs the whole step list from the top,
        /// and each step carries its Pick id. A RoutineBreakException from an unfinished step gives
        /// RUN. A RoutineFaildException from a failed check gives FAIL and stops the routine.
        /// Getting past the last step gives DONE.
        /// </summary>
        public Result Monitor()
        {
            try
            {
                if (IsStopped)
                {
                    return Result.DONE;
                }

                if (WaitForPickTime > 0)
                    Wait((int)Pick.WaitForPick, "Wait", WaitForPickTime, m => Notify(m), m => Stop(m));

                // for CoolBuffer Module
                if (ModuleHelper.IsCoolingBuffer(Source) || ModuleHelper.IsAligner(Source))
                {
                    // Aligners go through the same pin raise as cooling buffers. If no
                    // IoCoolingBuffer is found for Source, both the raise and its wait are left
                    // out. The raise receives the wafer size tracked at Source/Slot.
                    IoCoolingBuffer b = GetCoolBuffer(Source);
                    if (b != null)
                    {
                        CoolBufferMoveUP((int)Pick.CoolBufferMoveUP, GetCoolBuffer(Source), Singleton<WaferManager>.Instance.GetWaferSize(Source, Slot), _timeout, m => Notify(m), m => Stop(m));
                        WaitCoolBufferMoveUp((int)Pick.WaitCoolBufferMoveUP, GetCoolBuffer(Source), "Wait CoolingBuffer Move Up...", _timeout, m => Notify(m), m => Stop(m));
                    }
                }
 
                // Starts a wafer presence check on the chosen blade. The next step waits up to
                // _timeout for the robot to finish it, so the sensor data is current before
                // CheckBeforePick reads it.
                CheckBladeWaferIsExist((int)Pick.CheckWaferPrecense, robot, Blade, _timeout);

                WaitRobotMotion((int)Pick.WaitCheckWaferPrecense, robot, "Wait finish check wafer", _timeout, m => Notify(m), m => Stop(m));
       
                // Must follow the pin raise, because CheckBeforePick fails a cooling-buffer source
                // whose pins are not up.
                CheckBeforePick((int)Pick.CheckBeforePick, "Check wafer information", Source, Slot, Blade, m => Notify(m), m => Stop(m));

                // The base-class OffsetX, OffsetY and OffsetZ are passed with the target, so the
                // pick position can be shifted from the taught point.
                PickWafer((int)Pick.PickWafer, "Pick wafer", Source, Slot, Blade, OffsetX, OffsetY, OffsetZ, m => Notify(m), m => Stop(m));

                WaitRobotMotion((int)Pick.WaitPick, robot, "Wait picked", _timeout, m => Notify(m), m => Stop(m));
       
                PostMessage((int)Pick.PostMessage, string.Format("{0}{1:D2} by {2}.", Source.ToString(), Slot + 1, Blade.ToString()));

                // Comes after the motion wait and the message, so the blade sensors are read only
                // once the pick has finished.
                CheckAfterPick((int)Pick.CheckAfterPick, "Check wafer information after wafer picked", Source, Slot, Blade, m => Notify(m), m => Stop(m));
            }
            catch (RoutineBreakException ex)
            {
                // A break while TokenId is not active triggers one immediate re-run of Monitor,
                // guarded by _skipWait. Every other break, and the re-run's own break, returns
                // Result.RUN.
                if (!IsActived(TokenId))
                {
                    if (!_skipWait)
                    {
                        _skipWait = true;
                        return Monitor();
                    }
                }

                return Result.RUN;
            }
            catch (RoutineFaildException ex)
            {
                // A failed check ends the routine. IsStopped is set so any later Monitor call
                // returns DONE instead of repeating the steps.
                IsStopped = true;
                return Result.FAIL;
            }

            IsStopped = true;

            return Result.DONE;
        }


        /// <summary>
        /// Runs as one Execute step with id. The lambda returning false is the failure path, and
        /// each false return posts its own event first. The robot interlock is checked first. Then
        /// the source slots are checked, or created in tracking, and the robot slots must be empty
        /// by both tracking and sensor. Last, a cooling-buffer source must have its pins up.
        /// </summary>
        public void CheckBeforePick(int id, string name, ModuleName chamber, int slot, Hand blade,
           Action<string> notify, Action<string> error)
        {

            var result = Execute(id, () =>
            {
                notify(name);

                string reason = string.Empty;

                // Runs before any tracking change, so a blocked motion leaves the wafer records
                // untouched. The reason text is added to the event.
                if (!CheckRobotMotionInterlock(chamber, slot, out reason))
                {
                    EV.PostMessage(ModuleName.System.ToString(), (EventEnum)(EventCodeEnum.PICK_INTERLOCK_BREAK), string.Format("target {0}{1:D2},{2}", chamber.ToString(), slot + 1, reason));
                    return false;
                }


                notify(string.Format("Check {0}{1:D2} wafer information", chamber.ToString(), slot));

                if (blade == Hand.Blade0)
                {

                    // In online mode, load-lock and buffer slots are not checked. A Processed
                    // wafer record is created for them instead, since the robot is about to take a
                    // wafer from there.
                    if (ModuleHelper.IsLoadLock(chamber) && Singleton<EfemEntity>.Instance.IsOnlineMode)
                            Singleton<WaferManager>.Instance.CreateWafer(chamber, slot, WaferStatus.Processed, WaferType.Normal);
                    else if (ModuleHelper.IsBuffer(chamber) && Singleton<EfemEntity>.Instance.IsOnlineMode)
                    {
                        Singleton<WaferManager>.Instance.CreateWafer(chamber, slot, WaferStatus.Processed, WaferType.Normal);
                        // The created record gets the size of the matching buffer device. A buffer
                        // named anything other than Buffer1 or Buffer2 keeps whatever size
                        // CreateWafer gave it.
                        if (chamber.ToString() == "Buffer1")
                            Singleton<WaferManager>.Instance.UpdateWaferSize(chamber, slot, bf1.Size);
                        if (chamber.ToString() == "Buffer2")
                            Singleton<WaferManager>.Instance.UpdateWaferSize(chamber, slot, bf2.Size);
                    }
                    else
                    {
                        // Every other source, and any source when not online, must already pass
                        // CheckWafer for Processed at that slot, or PICK_WAFER_NG is posted.
                        if (!Singleton<WaferManager>.Instance.CheckWafer(chamber, slot, WaferStatus.Processed))
                        {
                            EV.PostMessage(ModuleName.System.ToString(), (EventEnum)(EventCodeEnum.PICK_WAFER_NG), string.Format("target {0}{1:D2}", chamber.ToString(), slot + 1));
                            return false;
                        }
                    }

                    // The blade must be empty in tracking and also by its sensor. Either check
                    // failing posts PICK_ALGINER_NG.
                    if (!Singleton<WaferManager>.Instance.CheckWafer(ModuleName.Robot, (int)Hand.Blade0, WaferStatus.NoWafer))
                    {
                        EV.PostMessage(ModuleName.System.ToString(), (EventEnum)(EventCodeEnum.PICK_ALGINER_NG));
                        return false;
                    }
                    if (!CheckSensorNoWafer(ModuleName.Robot, (int)Hand.Blade0))
                    {
                        EV.PostMessage(ModuleName.System.ToString(), (EventEnum)(EventCodeEnum.PICK_ALGINER_NG));
                        return false;
                    }

                    // Buffer sources also need their own sensor to see the wafer, whether online
                    // or not.
                    if (ModuleHelper.IsBuffer(chamber))
                    {
                        if (!CheckSeneorHasWafer(chamber, slot))
                        {
                            EV.PostWarningLog(chamber.ToString(), "Can not pick wafer from buffer, Buffer slot has no wafer.");
                            return false;
                        }
                    }
                }
                else if (blade == Hand.Blade1)
                {
                    bool checkResult = true;
                    // Source slot and robot slot advance together. For example, with Blade2Slots =
                    // 4 and Slot = 2, source slots 2 to 5 are paired with robot slots (int)Blade1
                    // + 0 to + 3.
                    for (int i = 0; i < robot.Blade2Slots; i++)
                    {
                        if (ModuleHelper.IsLoadLock(chamber) && Singleton<EfemEntity>.Instance.IsOnlineMode)
                            Singleton<WaferManager>.Instance.CreateWafer(chamber, slot + i, WaferStatus.Processed, WaferType.Normal);
                        else if (ModuleHelper.IsBuffer(chamber) && Singleton<EfemEntity>.Instance.IsOnlineMode)
                        {
                            Singleton<WaferManager>.Instance.CreateWafer(chamber, slot + i, WaferStatus.Processed, WaferType.Normal);
                            if (chamber.ToString() == "Buffer1")
                                Singleton<WaferManager>.Instance.UpdateWaferSize(chamber, slot + i, bf1.Size);
                            if (chamber.ToString() == "Buffer2")
                                Singleton<WaferManager>.Instance.UpdateWaferSize(chamber, slot + i, bf2.Size);

                        }
                        else
                           checkResult &= Singleton<WaferManager>.Instance.CheckWafer(chamber, slot + i, WaferStatus.Processed);

                        // Blade and sensor checks fail at once inside the loop. Records already
                        // created for earlier slots stay in tracking.
                        if (!Singleton<WaferManager>.Instance.CheckWafer(ModuleName.Robot, (int)blade + i, WaferStatus.NoWafer))
                        {
                            EV.PostMessage(ModuleName.System.ToString(), (EventEnum)(EventCodeEnum.PICK_ALGINER_NG));
                            return false;
                        }
                        if (!CheckSensorNoWafer(ModuleName.Robot, (int)blade + i))
                        {
                            EV.PostMessage(ModuleName.System.ToString(), (EventEnum)(EventCodeEnum.PICK_ALGINER_NG));
                            return false;
                        }

                        if (ModuleHelper.IsBuffer(chamber))
                        {
                            // For buffers the sensor result replaces checkResult, and a miss
                            // returns right away with a warning log.
                            checkResult = CheckSeneorHasWafer(chamber, slot + i);
                            if (!checkResult)
                            {
                                EV.PostWarningLog(chamber.ToString(), "Can not pick wafer from buffer, Buffer slot has no wafer.");
                                return false;
                            }
                        }
                    }
                    // The event names the first source slot, one-based, whichever slot failed.
                    if (!checkResult)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), (EventEnum)(EventCodeEnum.PICK_WAFER_NG), string.Format("target {0}{1:D2}", 
                            chamber.ToString(), slot + 1));
                        return false;
                    }
                }
                else
                {
                    bool checkResult = true;
                    // One more slot than Blade1 covers, with robot slots taken from i itself. For
                    // example, with Blade2Slots = 4 and Slot = 0, source slots 0 to 4 pair with
                    // robot slots 0 to 4.
                    for (int i = 0; i < robot.Blade2Slots + 1; i++)
                    {
                        if (ModuleHelper.IsLoadLock(chamber) && Singleton<EfemEntity>.Instance.IsOnlineMode)
                            Singleton<WaferManager>.Instance.CreateWafer(chamber, slot + i, WaferStatus.Processed, WaferType.Normal);
                        else if (ModuleHelper.IsBuffer(chamber) && Singleton<EfemEntity>.Instance.IsOnlineMode)
                        {
                            Singleton<WaferManager>.Instance.CreateWafer(chamber, slot + i, WaferStatus.Processed, WaferType.Normal);
                            if (chamber.ToString() == "Buffer1")
                                Singleton<WaferManager>.Instance.UpdateWaferSize(chamber, slot + i, bf1.Size);
                            if (chamber.ToString() == "Buffer2")
                                Singleton<WaferManager>.Instance.UpdateWaferSize(chamber, slot + i, bf2.Size);

                        }
                        else
                            checkResult &= Singleton<WaferManager>.Instance.CheckWafer(chamber, slot + i, WaferStatus.Processed);

                        if (!Singleton<WaferManager>.Instance.CheckWafer(ModuleName.Robot, (int)i, WaferStatus.NoWafer))
                        {
                            EV.PostMessage(ModuleName.System.ToString(), (EventEnum)(EventCodeEnum.PICK_ALGINER_NG));
                            return false;
                        }
                        if (!CheckSensorNoWafer(ModuleName.Robot, (int)i))
                        {
                            EV.PostMessage(ModuleName.System.ToString(), (EventEnum)(EventCodeEnum.PICK_ALGINER_NG));
                            return false;
                        }

                        // The buffer sensor check here runs only for Hand.Both. Any other unnamed
                        // Hand value skips it.
                        if (ModuleHelper.IsBuffer(chamber) && blade == Hand.Both)
                        {
                            // The sensor result is ANDed in, so a false tracking check on an
                            // earlier slot also triggers this warning and return.
                            checkResult &= CheckSeneorHasWafer(chamber, slot + i);
                            if (!checkResult)
                            {
                                EV.PostWarningLog(chamber.ToString(), "Can not pick wafer from buffer, Buffer slot has no wafer.");
                                return false;
                            }
                        }
                    }
                    if (!checkResult)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), (EventEnum)(EventCodeEnum.PICK_WAFER_NG), string.Format("target {0}{1:D2}", chamber.ToString(), slot + 1));
                        return false;
                    }
                }

                // Only cooling buffers are checked for pin-up here. Aligners get their pins raised
                // in Monitor but are not checked at this point.
                if (ModuleHelper.IsCoolingBuffer(chamber))
                {
                    IoCoolingBuffer cooler = DEVICE.GetDevice<IoCoolingBuffer>(chamber.ToString());
                    if (!cooler.CheckPinUp())
                    {
                        EV.PostWarningLog(chamber.ToString(), "Can not pick wafer from buffer, buffer isn't pick position.");
                        return false;
                    }
                }

                return true;
            }
            );
            // Item2 is only looked at when Item1 is set. A FAIL becomes RoutineFaildException,
            // which Monitor catches to return Result.FAIL.
            if (result.Item1)
            {
                if (result.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// Runs as an Execute step after the pick. Every robot slot the blade choice covers must
        /// now read a wafer on its sensor, using the same slot mapping as CheckBeforePick. The
        /// first empty slot posts PICK_WAFER_DISAPPEAR and fails.
        /// </summary>
        public void CheckAfterPick(int id, string name, ModuleName chamber, int slot, Hand blade,
            Action<string> notify, Action<string> error)
        {

            var result = Execute(id, () =>
            {
                notify(name);

                //check Center Aligner
                if (blade == Hand.Blade0)
                {
                    if (!CheckSeneorHasWafer(ModuleName.Robot, (int)blade))
                    {
                        EV.PostMessage(ModuleName.System.ToString(), (EventEnum)(EventCodeEnum.PICK_WAFER_DISAPPEAR));
                        return false;
                    }
                }
                else if (blade == Hand.Blade1)
                {
                    // Covers robot slots (int)Blade1 up to (int)Blade1 + Blade2Slots − 1.
                    for (int i = 0; i < robot.Blade2Slots; i++)
                    {
                        if (!CheckSeneorHasWafer(ModuleName.Robot, (int)Hand.Blade1 + i))
                        {
                            EV.PostMessage(ModuleName.System.ToString(), (EventEnum)(EventCodeEnum.PICK_WAFER_DISAPPEAR));
                            return false;
                        }
                    }
                }
                else
                {
                    // Covers robot slots 0 up to Blade2Slots, matching the Both loop in
                    // CheckBeforePick.
                    for (int i = 0; i < robot.Blade2Slots + 1; i++)
                    {
                        if (!CheckSeneorHasWafer(ModuleName.Robot, (int)i))
                        {
                            EV.PostMessage(ModuleName.System.ToString(), (EventEnum)(EventCodeEnum.PICK_WAFER_DISAPPEAR));
                            return false;
                        }
                    }
                }

                return true;
            }
            );
            // A FAIL from the step is turned into RoutineFaildException, so Monitor ends with
            // Result.FAIL even though the wafer has already left the source.
            if (result.Item1)
            {
                if (result.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
            }
        }
        #endregion 
    }
}
