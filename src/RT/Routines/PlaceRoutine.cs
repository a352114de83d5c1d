/*
 * Runs a single robot place of a wafer from a blade into a station slot as a stepped routine.
 * Start fixes the timeout and pin delay, and each later Monitor call walks the numbered steps,
 * returning RUN while a step is still in progress, FAILED when a step throws RoutineFaildException
 * and DONE at the end. The sequence raises cooling-buffer or aligner pins, confirms the blade
 * holds a wafer, validates target and tracking state in CheckBeforePlace, and places. Then,
 * outside online mode, it closes a load-lock door when so configured and lowers the pins after a
 * delay. CheckAfterPlace finishes by clearing online-mode tracking for load locks and buffers and
 * confirming that the blade sensors read empty. Station, Slot and Blade must be set before Start.
 */
using Aitex.Core.Common;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using MECF.Framework.Common;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots;
using System;
using Aitex.Core.RT.Device.Unit;
using Aitex.Sorter.Common;
using EFEM.RT.Devices;

namespace EFEM.RT.Routines
{
    public class PlaceRoutine : CommonRoutine, IRoutine, IEfemPlaceRoutine
    {
        public MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPort _lpDevice;
        /// <summary>
        /// Bounds the extra Monitor pass in the RoutineBreakException handler to one, so that
        /// handler cannot recurse more than once.
        /// </summary>
        bool _skipWait = false;

        /// <summary>
        /// True:  enable LP slot not match place
        /// </summary>
        protected bool EnableMoveInDiffSlotsNumLP
        {
            // The setting is read only when the key exists, so a configuration without it behaves
            // as false and CheckBeforePlace refuses load ports whose valid slot counts differ.
            get
            {
                if (SC.ContainsItem("System.IsEnableMoveInDiffSlotsNumLP"))
                    return SC.GetValue<bool>("System.IsEnableMoveInDiffSlotsNumLP");
                return false;
            }
        }
        /// <summary>
        /// GetValueOrDefault makes this false when the device definition holds no MultiWaferSize
        /// value.
        /// </summary>
        protected bool MultiWaferSize = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("MultiWaferSize").GetValueOrDefault();
        #region OverRide
        /// <summary>
        /// The members serve as the step ids passed to the step helpers, so each step in Monitor
        /// must use a distinct member; reordering the enum changes the ids.
        /// </summary>
        private enum Place
        {
            QueryState,
            OpenLoadLockDoor,
            CoolBufferMoveUP,
            WaitCoolBufferMoveUP,
            CheckBeforePlace,
            QueryRobotParameter,
            RobotServoOff,
            WaitRobotServoOff,
            SetWaferSizeParameter0000,
            SetWaferSizeParameter0114,       
            RobotServoOn,
            WaitRobotServoOn,
            PlaceWafer,
            WaitPlace,
            CloseLoadLockDoor,
            CoolBufferMoveDown,
            WaitCoolBufferMoveDown,
            CheckAfterPlace,                //17
            XMove,
            PostMessage,
            RobotBusytoSimifOn,
            RobotBusytoSimifOff,
            PinDown,
            CheckWaferPrecense,
            WaitCheckWaferPrecense,
            CheckWaferPrecenseAfterPlace,
            QuerySignalStatus,
            RobotBladeGrip,
        }
        #endregion


        private SCConfigItem _scPlaceTimeout = null;

        /// <summary>
        /// Refreshed from robot.RobotCommandTimeout at each Start and passed as the limit to every
        /// wait step in Monitor.
        /// </summary>
        private int _timeout = 0;
        private int _axisTimeout = 0;
        private int _axisSpeed = 0;
        private int _alignerdelay = 0;
        private int _coolingdelay = 0;
        int delaytime=0;
        public PlaceRoutine(string module, string name)
        {
            Module = module;
            Name = name;
            // Both pin-down delays are read once, in seconds. Start converts the chosen one to
            // milliseconds, so a value of 2 gives a 2000 ms wait before the pins go down.
            _alignerdelay = SC.GetValue<int>("System.AlignerPinDownDelay");
            _coolingdelay = SC.GetValue<int>("System.CoolingPinDownDelay");
            _scPlaceTimeout = SC.GetConfigItem("Robot.TimeLimitForPlaceWafer");
            // Without a motion axis the axis timeout and speed stay 0.
            if (HaveMotionAxis)
            {
                _axisTimeout = SC.GetValue<int>("MotionAxis.MoveTimeout");
                _axisSpeed = SC.GetValue<int>("MotionAxis.AutoSpeed");
            }
        }

        /// <summary>
        /// Marking the routine stopped makes Monitor return DONE at once until Start clears
        /// IsStopped.
        /// </summary>
        public bool Initalize()
        {
            IsStopped = true;
            return true;
        }

        /// <summary>
        /// Slot is zero-based but is shown to users as Slot + 1 with two digits, so slot 4 prints
        /// as 05.
        /// </summary>
        public ModuleName Station { get; set; }
        public int Slot { get; set; }
        public Hand Blade { get; set; }

        /// <summary>
        /// The arguments are ignored; the target comes from Station, Slot and Blade.
        /// </summary>
        public Result Start(params object[] objs)
        {
            IsStopped = false;
            Name = "Place";
            Reset();
            _timeout = robot.RobotCommandTimeout;
            // A cooling buffer uses the cooling delay; every other station, the aligner included,
            // uses the aligner delay.
            if (ModuleHelper.IsCoolingBuffer(Station))
                delaytime = _coolingdelay * 1000;
            else
                delaytime = _alignerdelay * 1000;
            EV.PostMessage(ModuleName.System.ToString(), EventEnum.PlaceStart, $"{Station}{Slot + 1:D2} by {Blade}");
            return Result.RUN;
        }

        public Result Monitor()
        {
            try
            {
                // Once the routine has finished or failed, further calls report DONE without
                // touching the robot.
                if (IsStopped) return Result.DONE;
                // The pins are raised before the place so the wafer lands on them. The size comes
                // from the placing blade's robot slot, the wafer still on the blade.
                if (ModuleHelper.IsCoolingBuffer(Station) || ModuleHelper.IsAligner(Station))
                {
                    // When GetCoolBuffer returns null, both pin steps are skipped and the place
                    // goes ahead without raising pins.
                    var cool = GetCoolBuffer(Station);
                    if (cool != null)
                    {
                        CoolBufferMoveUP((int)Place.CoolBufferMoveUP, GetCoolBuffer(Station), WaferManager.Instance.GetWaferSize(ModuleName.Robot, Blade == Hand.Blade1 ? 0 : 1), _timeout, Notify, Stop);
                        WaitCoolBufferMoveUp((int)Place.WaitCoolBufferMoveUP, GetCoolBuffer(Station), "Wait CoolingBuffer Move Up...", _timeout, Notify, Stop);
                    }
                }

                // The robot's own presence check on the blade is made and waited for before the
                // tracking checks.
                CheckBladeWaferIsExist((int)Place.CheckWaferPrecense, robot, Blade, _timeout);
                WaitRobotMotion((int)Place.WaitCheckWaferPrecense, robot, "Wait finish check wafer", _timeout, Notify, Stop);
                CheckBeforePlace((int)Place.CheckBeforePlace, "Check wafer before place", Station, Slot, Blade, Notify, Stop);
                // The place is only reached after CheckBeforePlace passes, because a failure there
                // throws and ends this pass.
                PlaceWafer((int)Place.PlaceWafer, "Place wafer", Station, Slot, Blade, OffsetX, OffsetY, OffsetZ, Notify, Stop);
                WaitRobotMotion((int)Place.WaitPlace, robot, "Wait wafer placed", _timeout, Notify, Stop);
                // The door is closed only when the station controls it, the target is a load lock,
                // and the equipment is not in online mode.
                if (LoadLockDoorControlByStation && ModuleHelper.IsLoadLock(Station) && !(Singleton<EfemEntity>.Instance.IsOnlineMode))
                {
                    LoadLockCloseAtmDoor((int)Place.CloseLoadLockDoor, DEVICE.GetDevice<LoadLockDevice>($"{Station}"), "Wait Atm Door Close", _timeout, Notify, Stop);
                }
                // In online mode the pins are left up after the place.
                if (!(Singleton<EfemEntity>.Instance.IsOnlineMode))
                {
                    if (ModuleHelper.IsCoolingBuffer(Station) || ModuleHelper.IsAligner(Station))
                    {
                        var cool = GetCoolBuffer(Station);
                        if (cool != null)
                        {
                            // The delay is held before the pins go down. The size for the move is
                            // now read from the target slot rather than from the blade.
                            TimeDelay((int)Place.PinDown, delaytime);
                            CoolBufferMoveDown((int)Place.CoolBufferMoveDown, GetCoolBuffer(Station), WaferManager.Instance.GetWaferSize(Station, Slot), _timeout, Notify, Stop);
                            WaitCoolBufferMoveDown((int)Place.WaitCoolBufferMoveDown, GetCoolBuffer(Station), "Wait CoolingBuffer Move Down...", _timeout, Notify, Stop);                           
                        }
                    }               
                }
                PostMessage((int)Place.PostMessage, $"{Station}{Slot + 1:D2} by {Blade}");
                // Final step; the routine reaches DONE only after it passes.
                CheckAfterPlace((int)Place.CheckAfterPlace, "Check wafer information after wafer placed", Station, Slot, Blade, Notify, Stop);
            }
            catch (RoutineBreakException)
            {
                //判断是否打断等机械手完成再退出
                if (IsActived(TokenId) == false && !_skipWait)
                {
                    // When the token is no longer active, one more Monitor pass is run right away.
                    // Otherwise the break means a step is still waiting, so RUN is returned and
                    // the same step is polled on the next call.
                    _skipWait = true;
                    return Monitor();
                }
                return Result.RUN;
            }
            catch (RoutineFaildException)
            {
                // A step failure has already been reported through Stop, so only the routine state
                // and result are set here.
                IsStopped = true;
                return Result.FAILED;
            }


            IsStopped = true;
            return Result.DONE;
        }


        protected override void Notify(string message)
        {
            EV.PostMessage(Module, EventEnum.DefaultMessage, $"Place sequence:{message}");
        }

        /// <summary>
        /// Used as the error callback of the steps. The PlaceFailed event carries the station, the
        /// one-based slot, the blade and the reason.
        /// </summary>
        protected override void Stop(string failReason)
        {
            EV.PostMessage(ModuleName.System.ToString(), EventEnum.PlaceFailed, Station.ToString(), Slot + 1, Blade.ToString(), failReason);
        }
        #region Place
        /// <summary>
        /// place 流程
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="chamber"></param>
        /// <param name="slot"></param>
        /// <param name="blade"></param>
        /// <param name="notify"></param>
        /// <param name="error"></param>
        public void PlaceWafer(int id, string name, ModuleName chamber, int slot, Hand blade, Action<string> notify, Action<string> error)
        {
            // Sends robot.Place for the given blade, station and slot. A FAILED result throws
            // without calling error, unlike CheckBeforePlace.
            var (isExecute, res) = Execute<int>(id, () =>
            {
                notify($"Place wafer to {chamber}");
                return robot.Place(blade, chamber.ToString(), slot, false);
            });

            if (isExecute)
            {
                if (res == Result.FAILED)
                {
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// Check before place
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="chamber"></param>
        /// <param name="slot"></param>
        /// <param name="blade"></param>
        /// <param name="notify"></param>
        /// <param name="error"></param>
        public void CheckBeforePlace(int id, string name, ModuleName chamber, int slot, Hand blade, Action<string> notify, Action<string> error)
        {
            var (isExecute, res) = Execute<int>(id, () =>
            {
                notify($"Check {chamber}{slot:D2} wafer information before place wafer");
                string failReason = string.Empty;

                // check interlock first 
                if (!CheckRobotMotionInterlock(chamber, slot, out failReason))
                {
                    EV.PostMessage(ModuleName.System.ToString(), EventEnum.InterLock, $"Target {chamber}{slot + 1:D2},{failReason}");
                    return false;
                }

                // A single blade covers one slot: the target slot must be empty, the robot slot
                // must be tracked as Normal, and the blade sensor must see a wafer.
                if (blade == Hand.Blade0)
                {
                    bool ret = WaferManager.Instance.CheckWafer(chamber, slot, WaferStatus.Empty);
                    if (!ret)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.NotExistTargetPlace, $"Target {chamber}{slot + 1:D2}");
                        return false;
                    }

                    ret = WaferManager.Instance.CheckWafer(ModuleName.Robot, (int)blade, WaferStatus.Normal);
                    if (!ret)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.WaferAlreadyTeachedTargetPlace);
                        return false;
                    }
                    ret = CheckSeneorHasWafer(ModuleName.Robot, (int)blade);
                    if (!ret)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.WaferAlreadyTeachedTargetPlace);
                        return false;
                    }
                    // With thickness identification on, the lower-arm thickness type string must
                    // equal the target load port's type string.
                    if (IsEnableIdentifyThickness)
                    {
                        if (ModuleHelper.IsLoadPort(chamber))
                        {
                            if (SC.GetStringValue("CarrierInfo.LowerThicknessType") != SC.GetStringValue($"CarrierInfo.{chamber}ThicknessType"))
                            {
                                EV.PostAlarmLog("System", $"The wafer thickness of the lower arm is different from {chamber}.");
                                return false;
                            }
                        }
                    }
                }
                else if (blade == Hand.Blade1)
                {
                    bool ret = true;
                    // The blade covers Blade2Slots consecutive slots. With Blade2Slots 2 and slot
                    // 3, target slots 3 and 4 are checked against robot slots (int)blade and
                    // (int)blade + 1. An occupied target or an empty sensor fails at once, while
                    // the Normal checks are only combined.
                    for (int i = 0; i < robot.Blade2Slots; i++)
                    {
                        bool targetEmpty = WaferManager.Instance.CheckWafer(chamber, slot + i, WaferStatus.Empty);
                        if (!targetEmpty)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.NotExistTargetPlace, $"Target {chamber}{slot + i + 1:D2}");
                            return false;
                        }
                        ret &= WaferManager.Instance.CheckWafer(ModuleName.Robot, (int)blade + i, WaferStatus.Normal);
                        var result = CheckSeneorHasWafer(ModuleName.Robot, (int)blade + i);
                        if (!result)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.WaferAlreadyTeachedTargetPlace);
                            return false;
                        }
                    }
                    
                    // A slot not tracked as Normal is reported only after every slot has passed
                    // the empty-target and sensor tests, using the same event as a sensor failure.
                    if (!ret)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.WaferAlreadyTeachedTargetPlace);
                        return false;
                    }
                    if (IsEnableIdentifyThickness)
                    {
                        if (ModuleHelper.IsLoadPort(chamber))
                        {
                            if (SC.GetStringValue("CarrierInfo.UpperThicknessType") != SC.GetStringValue($"CarrierInfo.{chamber}ThicknessType"))
                            {
                                EV.PostAlarmLog("System", $"The wafer thickness of the upper arm is different from {chamber}.");
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    bool ret = true;
                    // Both blades together cover Blade2Slots + 1 slots, starting from robot slot
                    // 0. With Blade2Slots 1, target slots slot and slot + 1 pair with robot slots
                    // 0 and 1.
                    for (int i = 0; i < robot.Blade2Slots + 1; i++)
                    {
                        bool targetEmpty = WaferManager.Instance.CheckWafer(chamber, slot + i, WaferStatus.Empty);
                        if (!targetEmpty)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.NotExistTargetPlace, $"Target {chamber}{slot + i + 1:D2}");
                            return false;
                        }
                        ret &= WaferManager.Instance.CheckWafer(ModuleName.Robot, i, WaferStatus.Normal);
                        var result = CheckSeneorHasWafer(ModuleName.Robot, i);
                        if (!result)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.WaferAlreadyTeachedTargetPlace);
                            return false;
                        }

                        // For the double hand, as for one blade, the thickness is checked only when
                        // identification is enabled. Robot slot 0 is taken as the lower arm and
                        // every other slot as the upper arm.
                        if (IsEnableIdentifyThickness && ModuleHelper.IsLoadPort(chamber))
                        {
                            string upperLowerText = i == 0 ? "Lower" : "Upper";

                            if (SC.GetStringValue($"CarrierInfo.{upperLowerText}ThicknessType") != SC.GetStringValue($"CarrierInfo.{chamber}ThicknessType"))
                            {
                                EV.PostAlarmLog("System", $"The wafer thickness of the {upperLowerText} arm is different from {chamber}.");
                                return false;
                            }
                        }
                    }

                    if (!ret)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.WaferAlreadyTeachedTargetPlace);
                        return false;
                    }
                }
                // Placing on a cooling buffer requires its pins to be up already.
                if (ModuleHelper.IsCoolingBuffer(chamber))
                {
                    var cool = DEVICE.GetDevice<IoCoolingBuffer>(chamber.ToString());
                    if (!cool.CheckPinUp())
                    {
                        EV.PostWarningLog(chamber.ToString(), "Can not place wafer to buffer, buffer isn't pick position.");
                        return false;
                    }
                }
                if (ModuleHelper.IsLoadPort(chamber))
                {
                    // For the double blade, the wafer on Blade0 stands for the whole set when its
                    // origin and size are read.
                    var waferInfo = WaferManager.Instance.GetWafer(ModuleName.Robot, (int)(blade == Hand.BladeDouble ? Hand.Blade0 : blade));
                    var lpCurrent = DEVICE.GetDevice<LoadPortBaseDevice>($"{chamber}");
                    var lpOrgin = DEVICE.GetDevice<LoadPortBaseDevice>(((ModuleName)waferInfo.OriginStation).ToString());
                    // When the wafer's origin has no load port device, the slot-count comparison
                    // is skipped. An origin with 25 valid slots and a target with 13 fails unless
                    // EnableMoveInDiffSlotsNumLP is set.
                    if (!EnableMoveInDiffSlotsNumLP && lpOrgin != null && lpOrgin.ValidSlotsNumber != lpCurrent.ValidSlotsNumber)
                    {
                        EV.PostWarningLog(chamber.ToString(), $"Can not place wafer to loadport, SlotsNumber is unmatch.");
                        return false;
                    }
                    // The blade wafer's tracked size must equal the size the target load port
                    // currently reports.
                    if (IsEnableMultiWaferSize)
                    {
                        WaferSize size = WaferManager.Instance.GetWaferSize(ModuleName.Robot, (int)(blade == Hand.BladeDouble ? Hand.Blade0 : blade));
                        lpCurrent = DEVICE.GetDevice<LoadPortBaseDevice>(chamber.ToString());
                        if (size != lpCurrent.GetCurrentWaferSize())
                        {
                            EV.PostWarningLog(chamber.ToString(), $"Can not place wafer to loadport, size is unmatch.");
                            return false;
                        }
                    }

                }
                return true;
            });

            if (isExecute)
            {
                // The failure is reported through error (Stop in Monitor), then the throw makes
                // Monitor return FAILED.
                if (res == Result.FAILED)
                {
                    error($"Check wafer information failed, can not place.");
                    throw new RoutineFaildException();
                }
            }
        }
        public void CheckAfterPlace(int id, string name, ModuleName chamber, int slot, Hand blade, Action<string> notify, Action<string> error)
        {
            var (isExcute, res) = Execute<int>(id, () =>
            {
                notify(name);

                //when online mode ,if place in lpload or lpunload
                if (ModuleHelper.IsLoadLock(chamber) && (Singleton<EfemEntity>.Instance.IsOnlineMode))
                {
                    WaferManager.Instance.DeleteWafer(chamber, slot, 1);
                }
                if (ModuleHelper.IsBuffer(chamber) && (Singleton<EfemEntity>.Instance.IsOnlineMode))
                {
                    WaferManager.Instance.DeleteWafer(chamber, slot, 1);
                }


                // The sensor checks cover the same robot slots as CheckBeforePlace for each blade
                // choice, but now each sensor must report no wafer.
                if (blade == Hand.Blade0)
                {
                    var result = CheckSensorNoWafer(ModuleName.Robot, (int)blade);
                    if (!result)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.StillExistsAfterPlace);
                        return false;
                    }
                }
                else if (blade == Hand.Blade1)
                {
                    for (int i = 0; i < robot.Blade2Slots; i++)
                    {
                        var result = CheckSensorNoWafer(ModuleName.Robot, (int)blade + i);
                        if (!result)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.StillExistsAfterPlace);
                            return false;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < robot.Blade2Slots + 1; i++)
                    {
                        var result = CheckSensorNoWafer(ModuleName.Robot, i);
                        if (!result)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.StillExistsAfterPlace);
                            return false;
                        }
                    }
                }

                return true;
            });
            if (isExcute)
            {
                // The failure is reported through error, then the throw makes Monitor return
                // FAILED.
                if (res == Result.FAILED)
                {
                    error($"Failed to check wafer information");
                    throw new RoutineFaildException();
                }
            }
        }
        #endregion

    }
}
