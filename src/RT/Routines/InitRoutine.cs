/*
 * Runs the system homing sequence as a step-driven routine. Start reads timeouts, robot speed and
 * FFU speed from configuration, fetches the robot device, posts the homing-start event and
 * reconciles the pre-aligner wafer record. Monitor is then polled repeatedly and walks the steps
 * in a fixed order: device reset, FFU start, robot reset and home, blade wafer checks, cooling
 * buffer and aligner homing, then load port reset and init. A step helper throws
 * RoutineBreakException while its step is still active, which Monitor turns into RUN, or
 * RoutineFaildException on failure or timeout, which ends the run with FAIL. Notify and Stop turn
 * step messages into posted events, and IsStopped tells Monitor whether a run is active.
 */
using System;
using System.Collections.Generic;

using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using Aitex.Sorter.Common;

using EFEM.RT.Devices;
using EFEM.RT.Modules.EfemR1.PMC;

using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robot;

namespace EFEM.RT.Routines
{
    /// <summary>
    /// Implements the routine contract through Initalize, Start, Monitor and Terminate. The step
    /// helpers below share one pattern: run a step by id, then map its result to a normal return or
    /// one of two exceptions.
    /// </summary>
    public class InitRoutine : CommonRoutine, IRoutine, IEfemRoutine
    {
        /// <summary>
        /// Step ids. Each member's position gives the integer passed to the base helpers, so
        /// DeviceReset is 0 and FfuStart1 is 1. Inserting or reordering members changes those ids
        /// and also the delay DeviceReset receives in Monitor.
        /// </summary>
        private enum Home
        {
            DeviceReset,

            FfuStart1,

            FfuStart2,

            RobotClear,

            RobotInit,
            WaitingRobotInit,

            RobotHome,
            WaitingRobotHome,

            RobotSet,

            AlignClear,

            AlignerInit,
            WaitingAlignerInit,

            AlignerHome,
            WaitingAlignerHome,

            AlignerMoveUp,
            WaitingAlignerUp,

            Coolingbuffer1Home,

            Coolingbuffer2Home,

            Aligner1Home,

            Aligner2Home,

            AxisClearAlarm,

            AxisServon,
            AxisServonDelay,

            AxisSetConfig,
            AxisSetConfigDelay,

            AxisHome,

            CloseAtmShutterDoor,
            CloseVtmShutterDoor,

            LoadportAClear,

            LoadportAHome,
            WaitingLoadportAHome,

            LoadportBClear,

            LoadportBHome,
            WaitingLoadportBHome,

            LoadportCClear,

            LoadportCHome,
            WaitingLoadportCHome,

            LoadportDClear,

            LoadportDHome,
            WaitingLoadportDHome,

            LoadportEClear,

            LoadportEHome,
            WaitingLoadportEHome,

            LoadportFClear,

            LoadportFHome,
            WaitingLoadportFHome,

            LoadportGClear,

            LoadportGHome,
            WaitingLoadportGHome,

            LoadportHClear,

            LoadportHHome,
            WaitingLoadportHHome,

            LoadportIClear,

            LoadportIHome,
            WaitingLoadportIHome,

            LoadportJClear,

            LoadportJHome,
            WaitingLoadportJHome,

            LoadportAllReset,

            LoadportAllInit,

            RobotBlade1Grip,

            RobotBlade1ConfirmWafer,

            RobotBlade1Release,

            CheckWaferPrecense,

            CheckBlade1WaferPrecense,

            CheckBlade1WaferPrecenseWait,

            CheckBlade2WaferPrecense,

            CheckBlade2WaferPrecenseWait,

            RobotBlade2Grip,

            RobotBlade2ConfirmWafer,

            RobotBlade2Release,

            QuerySignalStatus,

            RobotBlade1Hold,

            RobotBlade2Hold
        }
        /// <summary>
        /// Loaded in Start only when FfuMemoBusControl is defined true. Otherwise it keeps its
        /// previous value, which is 0 before the first such read.
        /// </summary>
        private int _scFfuSpeed;
        /// <summary>
        /// Created with the same module and name. Its lifetime follows Initalize and Terminate, and
        /// Start loads its Speed from Robot.RobotSpeed.
        /// </summary>
        private SetSpeedRoutine RbSetRoutine = null;
        /// <summary>
        /// Set true by Start and false at the end of WaferSensorResetCreate, so the wafer record
        /// reconciliation runs once per Start.
        /// </summary>
        private bool _scanBuffer = true;  // 联锁排除操作允许清空晶圆锁存

        /// <summary>
        /// Kept from Initalize so that Start can reread the current integer value on every run.
        /// </summary>
        private SCConfigItem _scRobotHomeTimeout = null;
        /// <summary>
        /// Robot and general step timeout in seconds; the helpers multiply it by 1000, so 30
        /// becomes 30000 ms.
        /// </summary>
        private int _timeoutRobot = 0;
        /// <summary>
        /// Timeout in seconds for cooling buffer and aligner moves down, read from
        /// Coolbuffer.DownTimeout at each Start.
        /// </summary>
        private int _timeoutBuffer = 0;

        /// <summary>
        /// The name given here is replaced with "Init" as soon as Start runs.
        /// </summary>
        public InitRoutine(string module, string name)
        {
            Module = module;
            Name = name;
            RbSetRoutine = new SetSpeedRoutine(module, name);
        }

        /// <summary>
        /// Must run before Start, because Start dereferences _scRobotHomeTimeout. Leaving IsStopped
        /// true makes Monitor report DONE until Start is called.
        /// </summary>
        public bool Initalize()
        {
            RbSetRoutine.Initalize();

            _scRobotHomeTimeout = SC.GetConfigItem("Robot.TimeLimitRobotHome");

            IsStopped = true;
            return true;
        }

        public void Terminate()
        {
            RbSetRoutine.Terminate();
        }

        /// <summary>
        /// objs is not read. Settings are loaded fresh on each call, so configuration changes take
        /// effect at the next start.
        /// </summary>
        public Result Start(params object[] objs)
        {
            Name = "Init";
            Reset();
            _timeoutRobot = _scRobotHomeTimeout.IntValue;
            _timeoutBuffer = SC.GetValue<int>("Coolbuffer.DownTimeout");

            RbSetRoutine.Speed = SC.GetValue<int>("Robot.RobotSpeed");
            // GetValueOrDefault treats a missing or null define as false, which leaves _scFfuSpeed
            // unchanged.
            if (Singleton<DeviceDefineManager>.Instance.GetValue<bool>("FfuMemoBusControl").GetValueOrDefault())
            {
                _scFfuSpeed = SC.GetValue<int>("System.FFUSetSpeed");
            }
            EV.PostMessage(ModuleName.System.ToString(), EventEnum.ChamberHomingStart, ModuleName.System.ToString());
            // The robot is looked up again on every Start, so Monitor drives whatever device is
            // registered under "Robot" at that moment.
            robot = DEVICE.GetDevice<RobotBaseDevice>("Robot");

            // Arms the one-shot wafer reconciliation and runs it at once, before any Monitor step
            // moves hardware.
            _scanBuffer = true;

            WaferSensorResetCreate();

            // Cleared only after every setting above is loaded, so Monitor starts walking steps
            // with complete values.
            IsStopped = false;

            return Result.RUN;
        }

        /// <summary>
        /// Called repeatedly after Start. The whole chain is evaluated on every call: each helper
        /// either returns, so control falls to the next step, or throws to end this call.
        /// </summary>
        public Result Monitor()
        {
            // Covers the time before Start and the time after completion or failure. Once a FAIL
            // has been returned, later polls report DONE.
            if (IsStopped)
                return Result.DONE;

            // The third argument of DeviceReset is its delay in seconds. (int)Home.FfuStart1 is 1,
            // so the reset step holds for 1000 ms.
            try
            {
                /***********Device Reset***********/
                DeviceReset((int)Home.DeviceReset, "Device Reset", (int)Home.FfuStart1,
                    (x) => Notify(x), (x) => Stop(x));
                // The FFU steps exist only when the FFU is under MemoBus control, and both use the
                // robot timeout.
                if (Singleton<DeviceDefineManager>.Instance.GetValue<bool>("FfuMemoBusControl").GetValueOrDefault())
                {
                    /***********FFU Speed Set Start***********/
                    FfuSpeedSet((int)Home.FfuStart1, "FFU1", _scFfuSpeed, _timeoutRobot,
                        (x) => Notify(x), (x) => Stop(x));

                    FfuSpeedSet((int)Home.FfuStart2, "FFU2", _scFfuSpeed, _timeoutRobot,
                        (x) => Notify(x), (x) => Stop(x));
                    /***********FFU Speed Set End***********/
                }


                /***********Robot Clear Invoke***********/
                RobotReset((int)Home.RobotClear, robot, "Robot reset", _timeoutRobot,
                    (x) => Notify(x), (x) => Stop(x));

                /***********Robot Home Invoke***********/
                RobotHome((int)Home.RobotHome, robot, "Robot home",
                   (x) => Notify(x), (x) => Stop(x));

                // The home command and its completion wait are separate steps with separate ids.
                // The wait fails the run if the robot is still moving after _timeoutRobot seconds.
                WaitRobotMotion((int)Home.WaitingRobotHome, robot, "Robot homing...", _timeoutRobot,
                   (x) => Notify(x), (x) => Stop(x));

                /***********Wait Robot Blade1 Wafer Exist***********/
                CheckBladeWaferIsExist((int)Home.CheckBlade1WaferPrecense, this.robot, Hand.BLADE1, _timeoutRobot);

                // Each blade presence check is followed by its own motion wait, so the robot
                // finishes one check before the next blade is queried.
                WaitRobotMotion((int)Home.CheckBlade1WaferPrecenseWait, robot, "wait check blade1", _timeoutRobot,
                   (x) => Notify(x), (x) => Stop(x));

                /***********Wait Robot Blade2 Wafer Exist***********/
                CheckBladeWaferIsExist((int)Home.CheckBlade2WaferPrecense, this.robot, Hand.BLADE2, _timeoutRobot);

                WaitRobotMotion((int)Home.CheckBlade2WaferPrecenseWait, robot, "wait check blade2", _timeoutRobot,
                   (x) => Notify(x), (x) => Stop(x));

                // Wafer confirmation for both blades comes only after both presence checks have
                // been waited on.
                ConfirmRobotBladeWafer((int)Home.RobotBlade1ConfirmWafer, Hand.BLADE1);

                ConfirmRobotBladeWafer((int)Home.RobotBlade2ConfirmWafer, Hand.BLADE2);

                /***********Robot Blade1 Grip***********/
                HomeGripAndUngripRobotBlade((int)Home.RobotBlade1Grip, Hand.BLADE1, robot, _timeoutRobot);

                /***********Robot Blade2 Grip***********/
                HomeGripAndUngripRobotBlade((int)Home.RobotBlade2Grip, Hand.BLADE2, robot, _timeoutRobot);

                // Cooling buffer and aligner homing run only when cooling buffer hardware is
                // defined. Aligners reuse CooingbufferHome only when Aligner.AlignerType exists
                // and equals 1; ContainsItem is checked first so GetValue is never asked for a
                // missing item.
                if (Singleton<DeviceDefineManager>.Instance.GetValue<bool>("CoolingBufferInstalled").GetValueOrDefault())
                {
                    /***********Cooling Buffer1 Home***********/
                    if (!SC.GetValue<bool>("System.CoolingBuffer1Disable"))
                        CooingbufferHome((int)Home.Coolingbuffer1Home, buffer1, "Cooling buffer1 moving down", _timeoutBuffer,
                             (x) => Notify(x), (x) => Stop(x));

                    /***********Cooling Buffer2 Home***********/
                    if (!SC.GetValue<bool>("System.CoolingBuffer2Disable"))
                        CooingbufferHome((int)Home.Coolingbuffer2Home, buffer2, "Cooling buffer2 moving down", _timeoutBuffer,
                            (x) => Notify(x), (x) => Stop(x));

                    /***********Aligner1 Home***********/
                    if (!SC.GetValue<bool>("System.Aligner1Disable") && SC.ContainsItem("Aligner.AlignerType") 
                        && SC.GetValue<int>("Aligner.AlignerType") == 1)
                        CooingbufferHome((int)Home.Aligner1Home, aligner1, "Aligner1 moving down", _timeoutBuffer,
                             (x) => Notify(x), (x) => Stop(x));

                    /***********Aligner2 Home***********/
                    if (!SC.GetValue<bool>("System.Aligner2Disable") && SC.ContainsItem("Aligner.AlignerType") 
                        && SC.GetValue<int>("Aligner.AlignerType") == 1)
                        CooingbufferHome((int)Home.Aligner2Home, aligner2, "Aligner2 moving down", _timeoutBuffer,
                            (x) => Notify(x), (x) => Stop(x));
                }

                /***********Loadport All Reset***********/
                LoadportAllReset((int)Home.LoadportAllReset, _timeoutRobot);

                /***********Loadport All Init***********/
                LoadportAllInit((int)Home.LoadportAllInit, _timeoutRobot);
            }
            catch (RoutineBreakException)
            {
                // A step is still in progress, so RUN tells the caller to poll again.
                return Result.RUN;
            }
            catch (RoutineFaildException)
            {
                // Failure ends the run. Helpers that had a message have already posted it through
                // Stop before throwing.
                IsStopped = true;
                return Result.FAIL;
            }

            // Reached only on a pass where no step threw, after which the end-of-homing event is
            // posted once.
            EV.PostMessage(ModuleName.System.ToString(), EventEnum.ChamberHomingEnd, ModuleName.System.ToString());

            IsStopped = true;
            return Result.DONE;
        }

        /// <summary>
        /// Starts the named FFU and waits up to time seconds for the static SpeedSet flag that
        /// matches its name. Only FFU1 and FFU2 have flags, so any other name never satisfies the
        /// check and ends in a timeout. FAIL or TIMEOUT throws RoutineFaildException, with the
        /// timeout reported through error; any other active result throws RoutineBreakException.
        /// </summary>
        public void FfuSpeedSet(int id, string name, int speed, int time, Action<string> notify, Action<string> error)
        {
            var result = ExecuteAndWait(id,
                     () =>
                     {
                         Ffu dev = DEVICE.GetDevice<Ffu>(name);
                         notify(dev.Name + " start and set speed");
                         var errMsg = string.Empty;
                         dev.StartAndSetSpeed(speed);
                         return true;
                     },
                     () =>
                     {
                         // The device is fetched again inside the check, but the result depends on
                         // a static flag of Ffu, not on state read from dev.
                         Ffu dev = DEVICE.GetDevice<Ffu>(name);
                         switch (dev.Name)
                         {
                             case "FFU1":
                                 if (Ffu.SpeedSet1)
                                 {
                                     notify(dev.Name + " is running");
                                     return true;
                                 }
                                 break;

                             case "FFU2":
                                 if (Ffu.SpeedSet2)
                                 {
                                     notify(dev.Name + " is running");
                                     return true;
                                 }
                                 break;

                             default:
                                 break;
                         }

                         return false;
                     },
                     time * 1000);

            // When Item1 is false the method returns normally and Monitor moves on to the next
            // step.
            if (result.Item1)
            {
                if (result.Item2 == Result.FAIL)
                    throw new RoutineFaildException();
                else if (result.Item2 == Result.TIMEOUT)
                {
                    error(string.Format("{0} timeout, than {1} seconds", name, time));
                    throw new RoutineFaildException();
                }
                else
                    throw new RoutineBreakException();
            }
        }

        /// <summary>
        /// Runs a child routine as one step. Only FAIL, reported through error with name, and RUN
        /// throw; any other result while Item1 is true, such as DONE, returns normally.
        /// </summary>
        protected void WaitRobotSet(int id, string name, IRoutine routines, Action<string> notify, Action<string> error)
        {
            var result = ExecuteAndWait(id, routines);
            if (result.Item1)
            {
                if (result.Item2 == Result.FAIL)
                {
                    error(name);
                    throw new RoutineFaildException();
                }
                else if (result.Item2 == Result.RUN)
                {
                    throw new RoutineBreakException();
                }
            }
        }

        /// <summary>
        /// Posts a RESET message to the device entity, then holds the step for time seconds. Only a
        /// RUN result throws, so this step can delay the routine but never fail it.
        /// </summary>
        protected void DeviceReset(int id, string name, int time, Action<string> notify, Action<string> error)
        {
            var result = Delay(id,
                    () =>
                    {
                        notify(string.Format("Device reset"));
                        Singleton<DeviceEntity>.Instance.PostMsg(DeviceEntity.MSG.RESET);
                        return true;
                    },
                    time * 1000);
            if (result.Item1)
            {
                if (result.Item2 == Result.RUN)
                    throw new RoutineBreakException();
            }
        }

        /// <summary>
        /// Uses the return value of Clear as the start result, then waits until the aligner is no
        /// longer Busy, within time seconds. A timeout is reported through error with name.
        /// </summary>
        public void AlignerReset(int id, Aligner device, string name, int time, Action<string> notify, Action<string> error)
        {
            var result = ExecuteAndWait(id,
                () =>
                {
                    notify(string.Format("{0} clear error", device.Name));
                    var errMsg = string.Empty;
                    return device.Clear(out errMsg);
                },
                () =>
                {
                    if (!device.Busy) return true;
                    else return false;
                },
                 time * 1000);

            if (result.Item1)
            {
                if (result.Item2 == Result.FAIL)
                    throw new RoutineFaildException();
                else if (result.Item2 == Result.TIMEOUT)
                {
                    error(string.Format("{0} timeout, than {1} seconds", name, time));
                    throw new RoutineFaildException();
                }
                else
                    throw new RoutineBreakException();
            }
        }

        /// <summary>
        /// A single-shot step: Execute runs the lambda once, only a FAIL result throws, and no wait
        /// for the aligner to finish follows.
        /// </summary>
        public void AlignerInit(int id, Aligner device, string name, Action<string> notify, Action<string> error)
        {
            var result = Execute(id,
                  () =>
                  {
                      notify(string.Format("{0} Home", device.Name));
                      var errMsg = string.Empty;
                      return device.Init(out errMsg);
                  });

            if (result.Item1)
            {
                if (result.Item2 == Result.FAIL)
                    throw new RoutineFaildException();
            }
        }

        /// <summary>
        /// Same single-shot pattern as AlignerInit, with Home as the command.
        /// </summary>
        public void AlignerHome(int id, Aligner device, string name, Action<string> notify, Action<string> error)
        {
            var result = Execute(id,
                  () =>
                  {
                      notify(string.Format("{0} Home", device.Name));
                      var errMsg = string.Empty;
                      return device.Home(out errMsg);
                  });

            if (result.Item1)
            {
                if (result.Item2 == Result.FAIL)
                    throw new RoutineFaildException();
            }
        }

        /// <summary>
        /// Same single-shot pattern, issuing LiftUp; any wait for the lift belongs to a separate
        /// step.
        /// </summary>
        public void AlignerMoveUp(int id, Aligner device, string name, Action<string> notify, Action<string> error)
        {
            var result = Execute(id,
                  () =>
                  {
                      notify(string.Format("{0} Lift up", device.Name));
                      var errMsg = string.Empty;
                      return device.LiftUp(out errMsg);
                  });

            if (result.Item1)
            {
                if (result.Item2 == Result.FAIL)
                    throw new RoutineFaildException();
            }
        }

        /// <summary>
        /// Sends a state query, treats the send as started regardless of its return value, and
        /// waits within time seconds until the load port is no longer busy.
        /// </summary>
        public void QueryLoadportState(int id, LoadPort device, string name, int time, Action<string> notify, Action<string> error)
        {
            var result = ExecuteAndWait(id,
                 () =>
                 {
                     notify(string.Format("{0} query state", device.Name));
                     var errMsg = string.Empty;
                     device.QueryState(out errMsg);
                     return true;
                 },
                 () =>
                 {
                     if (!device.IsBusy)
                     {
                         return true;
                     }
                     else
                     {
                         return false;
                     }
                 },
                 time * 1000);

            if (result.Item1)
            {
                if (result.Item2 == Result.FAIL)
                    throw new RoutineFaildException();
                else if (result.Item2 == Result.TIMEOUT)
                {
                    error(string.Format("{0} query timeout, than {1} seconds", name, time));
                    throw new RoutineFaildException();
                }
                else
                    throw new RoutineBreakException();
            }
        }

        /// <summary>
        /// Reconciles the wafer records for the pre-aligner and aligners with the pre-aligner
        /// sensor. It runs once per Start.
        /// </summary>
        private void WaferSensorResetCreate()
        {
            // 联锁排除操作允许清空晶圆锁存
            if (!_scanBuffer)
                return;

            // Only slot 0 is involved for every module touched here.
            int slotNo = 0;
            // A wafer is created at slot 0 only if the sensor exists, its value is false, and no
            // wafer is recorded there yet. In every other case, including a missing sensor, the
            // delete branch runs; a wafer on the sensor keeps the pre-aligner record.
            if (DeviceModel.SensorPreAlignerWaferOn != null && !DeviceModel.SensorPreAlignerWaferOn.Value && Singleton<WaferManager>.Instance.CheckNoWafer(ModuleName.PreAlign, slotNo))
            {
                Singleton<WaferManager>.Instance.CreateWafer(ModuleName.PreAlign, slotNo,
                     Aitex.Core.Common.WaferStatus.Normal, Aitex.Core.Common.WaferType.WAFER, "");
            }
            else
            {
                // The pre-aligner record is deleted only when an aligner is defined and the sensor
                // is either missing or reads true.
                if (Singleton<DeviceDefineManager>.Instance.GetValue<bool>("AlignerInstalled").GetValueOrDefault() && (DeviceModel.SensorPreAlignerWaferOn == null || DeviceModel.SensorPreAlignerWaferOn.Value))
                    Singleton<WaferManager>.Instance.DeleteWafer(ModuleName.PreAlign, slotNo, slotNo + 1);
                // A missing disable item counts as disabled and leaves the aligner record alone.
                // Only an existing item set to false clears slot 0.
                if (SC.ContainsItem("System.Aligner1Disable") ? !SC.GetValue<bool>("System.Aligner1Disable") : false)
                    Singleton<WaferManager>.Instance.DeleteWafer(ModuleName.Aligner1, slotNo, slotNo + 1);
                if (SC.ContainsItem("System.Aligner2Disable") ? !SC.GetValue<bool>("System.Aligner2Disable") : false)
                    Singleton<WaferManager>.Instance.DeleteWafer(ModuleName.Aligner2, slotNo, slotNo + 1);
            }
            // Clearing the flag makes later calls return at once until the next Start sets it
            // again.
            _scanBuffer = false;
        }

        /// <summary>
        /// Homes a cooling buffer or aligner unit, then waits within time seconds until it has
        /// moved down and is not busy. Both lambdas recheck System.&lt;device name&gt;Disable, so a
        /// unit disabled under that key passes at once. A device error makes the check return null
        /// instead of false, and name is used only in message text.
        /// </summary>
        public void CooingbufferHome(int id, Aitex.Core.RT.Device.Unit.IoCoolingBuffer device, string name, int time, Action<string> notify, Action<string> error)
        {
            var result = ExecuteAndWait(id,
                 () =>
                 {
                     if (SC.GetValue<bool>("System." + device.Name + "Disable"))
                     {
                         EV.PostInfoLog("System", string.Format("{0} is Disable", device.Name));
                         return true;
                     }
                     else
                     {
                         notify(string.Format("{0} {1}", device.Name, name));
                         var errMsg = string.Empty;
                         return device.Home(out errMsg);
                     }
                 },
                 () =>
                 {
                     if (SC.GetValue<bool>("System." + device.Name + "Disable"))
                     {
                         return true;
                     }
                     else if (device.Error)
                     {
                         return null;
                     }

                     // Both conditions must hold; a unit that reports moved down but is still Busy
                     // keeps the step waiting.
                     return device.CheckMovedDown() && !device.Busy;
                 },
                 time * 1000);

            if (result.Item1)
            {
                if (result.Item2 == Result.FAIL)
                    throw new RoutineFaildException();
                else if (result.Item2 == Result.TIMEOUT)
                {
                    error(string.Format("{0} timeout, than {1} seconds", name, time));
                    throw new RoutineFaildException();
                }
                else
                    throw new RoutineBreakException();
            }
        }

        /// <summary>
        /// Step progress is posted under this routine's Module as a DefaultWarning event prefixed
        /// "Home sequence :".
        /// </summary>
        protected override void Notify(string message)
        {
            EV.PostMessage(Module, EventEnum.DefaultWarning, string.Format("Home sequence :{0}", message));
        }

        /// <summary>
        /// Only posts the reason as a ChamberHomingFailed event. The run itself ends through the
        /// RoutineFaildException that the calling helper throws afterwards.
        /// </summary>
        protected override void Stop(string failReason)
        {
            var errMsg = string.Empty;
            EV.PostMessage(Module, EventEnum.ChamberHomingFailed, failReason);
        }
    }
}
