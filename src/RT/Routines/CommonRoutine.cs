/*
 * Provides shared step methods for EFEM sequence routines. Each step wraps one device command or
 * wait (robot, aligner, load ports, cooling buffers, load locks, buffer stations, SMIF triggers)
 * and runs it through the inherited Execute, ExecuteAndWait or Delay helpers. A step passes its
 * id, an action that issues the command and reports progress, and for waits a condition plus a
 * timeout given in seconds and multiplied by 1000. When the returned tuple's first element is
 * true, FAIL and TMOUT become RoutineFaildException, and in most wait steps any other result
 * becomes RoutineBreakException; a false first element lets the caller continue. Devices are
 * looked up once in the constructor, settings come from SC and DeviceDefineManager, and the
 * private _timerQuery serves as a polling timer shared by the wait steps.
 */
namespace EFEM.RT.Routines
{
    using Aitex.Core.Common;
    using Aitex.Core.RT.Device;
    using Aitex.Core.RT.Device.Unit;
    using Aitex.Core.RT.Event;
    using Aitex.Core.RT.Log;
    using Aitex.Core.RT.Routine;
    using Aitex.Core.RT.SCCore;
    using Aitex.Core.Util;
    using EFEM.RT.Devices;
    using MECF.Framework.Common.Equipment;
    using MECF.Framework.Common.SubstrateTrackings;
    using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.BufferStations;
    using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
    using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
    using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.OcrReaders;
    using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robot;
    using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots;
    using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Timers;
    using Hand = Aitex.Sorter.Common.Hand;
    using LoadportCassetteState = Aitex.Sorter.Common.LoadportCassetteState;

    /// <summary>
    /// 初始化关联的功能模块命令
    /// 
    /// 仅用于维护和 UI 管理,不记录
    /// </summary>
    public class CommonRoutine : SeqenecRoutine
    {
        protected bool bUINotify;

        /// <summary>
        /// Module is the event source for Notify, Stop, Warning and the wafer-confirm warnings.
        /// Name is put in front of each Notify and Stop message as "Name, message".
        /// </summary>
        public string Module { get; set; }

        public string Name { get; set; }

        public string Display { get; set; }

        /// <summary>
        /// Holds the last result of GetCoolBuffer. That method assigns it only for CoolingBuffer1,
        /// CoolingBuffer2, Aligner1 and Aligner2. An unmatched name therefore returns whatever an
        /// earlier call stored, or null before any match.
        /// </summary>
        protected Aitex.Core.RT.Device.Unit.IoCoolingBuffer _ioCoolBuffer;

        /// <summary>
        /// Reads the setting on every access, so a changed configuration value takes effect without
        /// rebuilding the routine. A missing key gives false instead of an error.
        /// </summary>
        public bool IsEnableIdentifyThickness
        {
            get
            {
                if (SC.ContainsItem("System.IsEnableIdentifyThickness"))
                    return SC.GetValue<bool>("System.IsEnableIdentifyThickness");
                return false;
            }
        }
        /// <summary>
        /// Same lookup pattern as IsEnableIdentifyThickness: re-read on each access, and false when
        /// System.IsEnableMultiWaferSize is not defined.
        /// </summary>
        public bool IsEnableMultiWaferSize
        {
            get
            {
                if (SC.ContainsItem("System.IsEnableMultiWaferSize"))
                    return SC.GetValue<bool>("System.IsEnableMultiWaferSize");
                return false;
            }
        }

        /// <summary>
        /// Falls back to "001" when System.EFEMNUM is not configured.
        /// </summary>
        public string EFemNum
        {
            get
            {
                if (SC.ContainsItem("System.EFEMNUM"))
                    return SC.GetStringValue("System.EFEMNUM");

                return "001";
            }
        }
        /// <summary>
        /// Defaults to true when Robot.Robot.IsVacuumMode is missing, unlike the other flags here,
        /// which default to false.
        /// </summary>
        public bool IsVacuumMode
        {
            get
            {
                if (SC.ContainsItem("Robot.Robot.IsVacuumMode"))
                    return SC.GetValue<bool>("Robot.Robot.IsVacuumMode");
                else
                    return true;
            }
        }


        /// <summary>
        /// Device references are resolved once in the constructor by fixed device names such as
        /// "Robot", "Aligner", "LL1" and "Buffer2". The step methods dereference these fields
        /// directly and never look them up again.
        /// </summary>
        protected RobotBaseDevice robot = null;

        protected Aligner aligner = null;

        /// <summary>
        /// Holds only the load ports whose LoadPort.&lt;name&gt;.Disable setting is false.
        /// LoadportAllReset and LoadportAllInit act on this list, so a disabled port is never reset
        /// or homed by them.
        /// </summary>
        private List<LoadPortBaseDevice> LPs;

        protected OcrReader widreader = null;

        protected IoCoolingBuffer buffer1 = null;

        protected IoCoolingBuffer buffer2 = null;

        protected IoCoolingBuffer aligner1 = null;

        protected IoCoolingBuffer aligner2 = null;

        protected LoadLockDevice ll1 = null;

        protected LoadLockDevice ll2 = null;

        protected BufferStation bf1 = null;

        protected BufferStation bf2 = null;

        /// <summary>
        /// Hardware-definition flags are read once per instance; LoadLockDoorControlByStation is
        /// static and so is read once per type. GetValueOrDefault turns a missing definition into
        /// false or 0.
        /// </summary>
        protected readonly bool HaveAligner = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("AlignerInstalled").GetValueOrDefault();

        protected readonly bool AlignerNeedMoveUpCommand = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("AlignerNeedMoveUpCommand").GetValueOrDefault();

        protected static readonly bool LoadLockDoorControlByStation = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("LLDoorControlByStation").GetValueOrDefault();

        protected readonly int LoadPortQuantity = Singleton<DeviceDefineManager>.Instance.GetValue<int>("LoadPortQuantity").GetValueOrDefault();

        protected readonly string RobotTypeDefine = Singleton<DeviceDefineManager>.Instance.GetValue("RobotType");

        protected readonly bool HaveMotionAxis = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("MotionAxisInstalled").GetValueOrDefault();

        /// <summary>
        /// Shared polling timer. Wait steps start it with the 500 ms period in their action and
        /// stop it once their condition holds. query() restarts it whenever a period has elapsed,
        /// and Wait measures its elapsed time.
        /// </summary>
        DeviceTimer _timerQuery = new DeviceTimer();
        int _queryPeriod = 500;

        /// <summary>
        /// Read once at construction from Robot.Robot.ExistInterval. It is passed as the third
        /// argument of the CheckWaferIsPresence parameter read in CheckBladeWaferIsExist.
        /// </summary>
        int _existInterval = SC.GetValue<int>("Robot.Robot.ExistInterval");

        /// <summary>
        /// These protected offsets are not assigned in this class. RobotGoto hands OffsetY to
        /// load-lock moves and stores it on ll1 or ll2.
        /// </summary>
        protected int OffsetX;
        protected int OffsetY;
        protected int OffsetZ;

        protected bool NeedSetParameter;
        protected bool IsStopped;

        protected bool NeedRobotGripAndUngrip = SC.GetValue<bool>("System.EnableRobotGripAndUngrip");

        DeviceTimer _timerPerf = new DeviceTimer();

        /// <summary>
        /// Looks up every device field by name, then builds LPs from the DeviceManager's load-port
        /// names, keeping a port only when its Disable setting is false.
        /// </summary>
        public CommonRoutine()
        {
            robot = DEVICE.GetDevice<RobotBaseDevice>("Robot");
            aligner = DEVICE.GetDevice<Aligner>("Aligner");
            widreader = DEVICE.GetDevice<OcrReader>("WIDReader");
            buffer1 = DEVICE.GetDevice<IoCoolingBuffer>("CoolingBuffer1");
            buffer2 = DEVICE.GetDevice<IoCoolingBuffer>("CoolingBuffer2");
            aligner1 = DEVICE.GetDevice<IoCoolingBuffer>("Aligner1");
            aligner2 = DEVICE.GetDevice<IoCoolingBuffer>("Aligner2");
            ll1 = DEVICE.GetDevice<LoadLockDevice>("LL1");
            ll2 = DEVICE.GetDevice<LoadLockDevice>("LL2");
            bf1 = DEVICE.GetDevice<BufferStation>("Buffer1");
            bf2 = DEVICE.GetDevice<BufferStation>("Buffer2");
            // new List copies LpNames, so the ForEach below walks this local list and not the
            // manager's collection.
            List<ModuleName> m = new List<ModuleName>(Singleton<DeviceManager>.Instance.LpNames);
            LPs = new List<LoadPortBaseDevice>();
            m.ForEach(
                lp =>
                {
                    // The key is built from the enum name; for example, ModuleName.LoadPort1 reads
                    // LoadPort.LoadPort1.Disable.
                    if (SC.GetValue<bool>($"LoadPort.{lp}.Disable") == false)
                        LPs.Add(DEVICE.GetDevice<LoadPortBaseDevice>(lp.ToString()));
                });
        }

        public bool InitCommon()
        {
            return true;
        }
        protected void UpdateSCValue()
        {

        }
        /// <summary>
        /// Delay for a sencond.
        /// </summary>
        public void Delay(int id, string name, double time, Action<string> notify, Action<string> error)
        {
            // Converts seconds to milliseconds for the inherited Delay helper; for example, time
            // 1.5 gives 1500 ms. The action only reports name through notify and returns true.
            var func = Delay(id, () =>
            {
                notify(name);
                return true;
            }
             , time * 1000);

            // Only a RUN result with the first element true raises RoutineBreakException, so the
            // caller goes no further while the delay is still running. Every other outcome returns
            // normally.
            if (func.Item1)
            {
                if (func.Item2 == Result.RUN)
                {
                    throw new RoutineBreakException();
                }
            }
        }

        /// <summary>
        /// Sends RobotReset, then waits up to time seconds (10 becomes 10000 ms) for the robot to
        /// be idle.
        /// </summary>
        public void RobotReset(int id, RobotBaseDevice device, string name, int time, Action<string> notify, Action<string> error)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                notify($"{device.Name} clear error");
                string err = string.Empty;
                device.RobotReset();
                return true;
            }, () =>
            {
                // Requires IsBusy to be false and the state to be Idle. Because Idle and Error are
                // different enum values, the not-Error test always holds whenever the Idle test
                // does.
                if (device.IsBusy == false &&
                device.RobotState != RobotStateEnum.Error &&
                device.RobotState == RobotStateEnum.Idle)
                {
                    return true;
                }
                return false;
            }, time * 1000);
            // When the first element is false, no exception is raised and the caller proceeds to
            // its next step.
            if (ret.Item1)
            {
                //执行失败,引发一个异常导致例程停止
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    error($"{name} timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else //其他任何原因导致的例程结束,但不终止任务的运行
                {
                    throw new RoutineBreakException();
                }
            }
        }
        /// <summary>
        /// Single-shot step: Execute runs the action once and waits for no completion condition, so
        /// the servo change is not confirmed here. Only a FAIL result raises.
        /// </summary>
        public void RobotServoOnOff(int id, Robot device, bool trueForOnFalseForOff, Action<string> notify, Action<string> error)
        {
            var ret = Execute(id, () =>
            {
                notify($"{device.Name} Home");
                string err = string.Empty;
                return device.SetServoOnOff(trueForOnFalseForOff, out err);
            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
            }
        }
        /// <summary>
        /// Same single-shot pattern as RobotServoOnOff, calling Init on the Robot device.
        /// </summary>
        public void RobotInit(int id, Robot device, string name, Action<string> notify, Action<string> error)
        {
            var ret = Execute(id, () =>
            {
                notify($"{device.Name} Home");
                string err = string.Empty;
                return device.Init(out err);
            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// Starts Home with a null argument and returns without waiting for the motion. A separate
        /// WaitRobotMotion step can wait for the robot to become ready.
        /// </summary>
        public void RobotHome(int id, RobotBaseDevice device, string name, Action<string> notify, Action<string> error)
        {
            var ret = Execute(id, () =>
            {
                notify($"{device.Name} Home");
                string err = string.Empty;
                return device.Home(null);
            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// Issues the same Home(null) call as RobotHome and differs only in the text sent to
        /// notify.
        /// </summary>
        public void RobotArmHome(int id, RobotBaseDevice device, string name, Action<string> notify, Action<string> error)
        {
            var ret = Execute(id, () =>
            {
                notify($"{device.Name} Arm Home");
                string err = string.Empty;
                return device.Home(null);
            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// Waits up to time seconds for IsReady. The action starts _timerQuery, and the condition
        /// stops it once the robot is ready.
        /// </summary>
        public void WaitRobotMotion(int id, RobotBaseDevice device, string name, int time, Action<string> notify, Action<string> error)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                notify("Wait robot finish motion");
                _timerQuery.Start(_queryPeriod);
                return true;
            }, () =>
            {
                if (device.IsReady())
                {
                    _timerQuery.Stop();
                    return true;
                }
                else
                {
                    // While the robot is not ready, query() restarts the shared timer each time a
                    // 500 ms period elapses.
                    if (query())
                    {
                    }
                }
                return false;
            }, time * 1000);

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    //超时
                    error($"{name} timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }

        /// <summary>
        /// Sets IsBusy to true directly without sending any command. Waits that test IsBusy ==
        /// false, such as RobotReset and UnGripRobotBlade, cannot complete until something else
        /// clears the flag.
        /// </summary>
        public void ReserveRobotToBusy(int id, RobotBaseDevice robot, string name, Action<string> notify, Action<string> error)
        {
            var ret = Execute(id, () =>
            {
                notify($"{robot.Name} set robot to busy");

                string err = string.Empty;
                robot.IsBusy = true;
                return true;
            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }

            }
        }

        /// <summary>
        /// Delay for a sencond.
        /// </summary>
        public void Wait(int id, string name, double time, Action<string> notify, Action<string> error)
        {
            // Waits on elapsed time rather than device state. The action starts _timerQuery, and
            // the condition compares its elapsed milliseconds with time * 1000; for example, 2.5 s
            // ends after 2500 ms.
            var func = ExecuteAndWait(id, () =>
            {
                notify($"Wait {time} seconds");
                _timerQuery.Start(_queryPeriod);
                return true;
            }, () =>
            {
                if (_timerQuery.GetElapseTime() >= time * 1000)
                {
                    _timerQuery.Stop();
                    return true;
                }
                return false;
            }, int.MaxValue);

            if (func.Item1)
            {
                if (func.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }
        /// <summary>
        /// Skips the command when the pins already read up, so a repeated step sends nothing.
        /// Otherwise Move(size, true) starts the lift, and a refusal posts its reason as an alarm.
        /// Arrival is checked by WaitCoolBufferMoveUp, not here.
        /// </summary>
        public void CoolBufferMoveUP(int id, IoCoolingBuffer device, WaferSize size, int time, Action<string> notify, Action<string> error)
        {
            var ret = Execute(id, () =>
            {
                notify("Start " + device.Name + " Move Up");
                if (device.CheckPinUp()) return true;

                if (!device.Move(size, true, out string reason))
                {
                    Stop(reason);
                    return false;
                }
                return true;

            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// Drives the robot-busy trigger toward a SMIF unit. A trigger write that fails posts an
        /// alarm carrying only the Name prefix and then fails the step.
        /// </summary>
        public void RobotBusytoSimif(int id, ModuleName moduleName, bool on, int time, Action<string> notify, Action<string> error)
        {
            var ret = Execute(id, () =>
            {
                notify($"set TrigRBbusytoSIMF of {moduleName} signal {on} ");
                string reason;
                if (on == true)
                {
                    // ModuleName.LoadPort1 selects TrigRBbusytoSIMF1, and every other module name
                    // selects TrigRBbusytoSIMF2; the off branch below uses the same mapping.
                    var reta = moduleName == ModuleName.LoadPort1 ? DeviceModel.TrigRBbusytoSIMF1.SetTrigger(true, out reason) : DeviceModel.TrigRBbusytoSIMF2.SetTrigger(true, out reason);
                    if (reta == false)
                    {
                        Stop(null);
                        return false;
                    }
                }
                else
                {
                    var reta = moduleName == ModuleName.LoadPort1 ? DeviceModel.TrigRBbusytoSIMF1.SetTrigger(false, out reason) : DeviceModel.TrigRBbusytoSIMF2.SetTrigger(false, out reason);
                    if (reta == false)
                    {
                        Stop(null);
                        return false;
                    }
                }


                return true;
            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// Releases the blade, then waits until the robot is no longer busy, whereas the grip steps
        /// wait for IsReady. A refused release posts an alarm and fails.
        /// </summary>
        public void UnGripRobotBlade(int id, Hand blade, RobotBaseDevice device, int time)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                Notify($"Release robot {blade}");
                if (!device.Release(blade))
                {
                    Stop(null);
                    return false;
                }
                else
                {
                    return true;
                }
            }, () =>
            {
                if (device.IsBusy == false)
                {
                    return true;
                }
                return false;
            }, time * 1000);
            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    Stop($"Release robot {blade} timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }

        /// <summary>
        /// Grips the blade and waits up to time seconds for IsReady. A timeout posts an alarm
        /// before raising RoutineFaildException.
        /// </summary>
        public void GripRobotBlade(int id, Hand blade, RobotBaseDevice device, int time)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                Notify($"Grip robot {blade}");
                if (!device.Grip(blade))
                {
                    Stop(null);
                    return false;
                }
                return true;
            }, () =>
            {
                if (device.IsReady())
                {
                    return true;
                }
                return false;
            }, time * 1000);
            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    Stop($"Release robot {blade} timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }

        /// <summary>
        /// Sends the same release command as UnGripRobotBlade, but judges completion by IsReady
        /// instead of IsBusy.
        /// </summary>
        public void HomeReleaseRobotBlade(int id, Hand blade, RobotBaseDevice device, int time)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                Notify($"Release robot {blade}");
                if (!device.Release(blade))
                {
                    Stop(null);
                    return false;
                }
                return true;
            }, () =>
            {
                if (device.IsReady())
                {
                    return true;
                }
                return false;
            }, time * 1000);
            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    Stop($"Release robot {blade} timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }

        /// <summary>
        /// Chooses grip or release from the tracked wafer record, not from the blade sensor.
        /// </summary>
        public void HomeGripAndUngripRobotBlade(int id, Hand blade, RobotBaseDevice device, int time)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                Notify($"Grip or Ungrip robot {blade}");
                // Blade1 maps to robot slot 0 and any other hand to slot 1. A recorded wafer in
                // that slot means grip; an empty slot means release.
                int index = blade == Hand.Blade1 ? 0 : 1;
                if (Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.Robot, index))
                {
                    if (!device.Grip(blade))
                    {
                        Stop(null);
                        return false;
                    }
                }
                else
                {
                    if (!device.Release(blade))
                    {
                        Stop(null);
                        return false;
                    }
                }
                return true;
            }, () =>
            {
                if (device.IsReady())
                {
                    return true;
                }
                return false;
            }, time * 1000);
            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    Stop($"Grip robot {blade} timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }

        /// <summary>
        /// Asks the robot to read its CheckWaferIsPresence parameter for one blade, then waits up
        /// to time seconds for IsReady.
        /// </summary>
        public void CheckBladeWaferIsExist(int id, RobotBaseDevice device, Hand blade, int time)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                Notify($"Check Blade {blade} Wafer Is Exist");
                try
                {
                    // If the robot is not ready, the action logs this and throws
                    // RoutineBreakException. The first catch rethrows it so the general handler
                    // below does not turn it into a false return.
                    if (!device.IsReady())
                    {
                        Aitex.Core.RT.Log.LOG.Write($"CheckBladeWaferIsExist:Robot IsReady={device.IsReady()}");
                        throw new RoutineBreakException();
                    }

                    // Blade1 is index 0 and any other hand is index 1. The configured
                    // _existInterval goes along as the third argument.
                    if (device.ReadParameter("CheckWaferIsPresence", blade == Hand.Blade1 ? 0 : 1, _existInterval) == false)
                    {
                        Stop(null);
                        return false;
                    }
                }
                catch (RoutineBreakException)
                {
                    throw;
                }
                catch (Exception err)
                {
                    Aitex.Core.RT.Log.LOG.Write(err);
                    return false;
                }

                Aitex.Core.RT.Log.LOG.Write("Check Blade Wafer Is Exist");
                return true;
            }, () =>
            {
                // Exceptions while polling readiness are logged and count as not yet ready, so a
                // fault that persists ends in TMOUT.
                try
                {
                    if (device.IsReady())
                    {
                        Aitex.Core.RT.Log.LOG.Write("CheckBladeWaferIsExist: IsReady=true");

                        return true;
                    }
                }
                catch (Exception err)
                {
                    Aitex.Core.RT.Log.LOG.Write(err);
                }

                return false;
            }, time * 1000);
            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    Stop($"Check robot WaferPresence timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }

        /// <summary>
        /// Requests the SignalStatus parameter and waits for IsReady. Unlike the other waits, a
        /// timeout fails the step without posting any message.
        /// </summary>
        public void RobotSignalStatus(int id, RobotBaseDevice device, int time)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                Notify("Query robot Signal Status");
                if (device.ReadParameter("SignalStatus") == false)
                {
                    Stop(null);
                    return false;
                }
                return true;
            }, () =>
            {
                if (device.IsReady())
                {
                    return true;
                }
                return false;
            }, time * 1000);
            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }

        /// <summary>
        /// Reconciles wafer tracking with the blade sensors of the robot field, not with a passed
        /// device. This method inspects no result and raises nothing itself.
        /// </summary>
        public void ConfirmRobotBladeWafer(int id, Hand blade)
        {
            Execute(id, () =>
            {
                Notify($"Confirm robot {blade} wafer");
                bool hasWafer = (blade == Hand.Blade1) ? robot.IsWaferPresenceOnBlade1 : robot.IsWaferPresenceOnBlade2;
                int slot = (blade == Hand.Blade1) ? 0 : 1;
                if (hasWafer)
                {
                    // A sensed wafer with no record creates a Normal wafer record; a record with
                    // no sensed wafer is deleted. Each correction posts a warning under Module.
                    if (Singleton<WaferManager>.Instance.CheckNoWafer(ModuleName.Robot, slot))
                    {
                        EV.PostWarningLog(Module, $"Found wafer at robot {blade}");
                        Singleton<WaferManager>.Instance.CreateWafer(ModuleName.Robot, slot, WaferStatus.Normal);
                    }
                }
                else
                {
                    if (Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.Robot, slot))
                    {
                        EV.PostWarningLog(Module, $"Not found wafer at robot {blade}, please manually confirm again.");
                        Singleton<WaferManager>.Instance.DeleteWafer(ModuleName.Robot, slot);
                    }
                }

                return true;
            });
        }

        /// <summary>
        /// Mirror of CoolBufferMoveUP: nothing is sent when the pins already read down; otherwise
        /// Move(size, false) starts the descent.
        /// </summary>
        public void CoolBufferMoveDown(int id, IoCoolingBuffer device, WaferSize size, int time, Action<string> notify, Action<string> error)
        {
            var ret = Execute(id, () =>
            {
                notify("Start " + device.Name + " Move Down");
                if (device.CheckPinDown()) return true;

                if (!device.Move(size, false, out string reason))
                {
                    Stop(reason);
                    return false;
                }

                return true;


            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// Polls until the buffer reports moved up and not busy. A device error posts an alarm and
        /// returns null, an outcome kept apart from the false of still moving.
        /// </summary>
        public void WaitCoolBufferMoveUp(int id, IoCoolingBuffer device, string name, int time, Action<string> notify, Action<string> error)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                notify(name);
                return true;
            }, () =>
            {
                if (device.Error)
                {
                    Stop("Can not move up, device error");
                    return null;
                }
                return device.CheckMovedUp() && !device.Busy;
            }, time * 1000);

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL) throw new RoutineFaildException();
                else if (ret.Item2 == Result.TMOUT)
                {
                    error($"{name} timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else
                {
                    // For a result other than FAIL or TMOUT, arrival is checked again.
                    // RoutineBreakException is raised only if the buffer is not up, is busy or is
                    // in error; otherwise the method returns and the caller continues.
                    bool arrived = device.CheckMovedUp() && !device.Busy && !device.Error;

                    if (arrived == false)
                    {
                        throw new RoutineBreakException();
                    }

                }
            }
        }

        /// <summary>
        /// Same as WaitCoolBufferMoveUp but for the down position, with the same null-on-error
        /// condition and recheck of arrival at the end.
        /// </summary>
        public void WaitCoolBufferMoveDown(int id, IoCoolingBuffer device, string name, int time, Action<string> notify, Action<string> error)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                notify(name);
                _timerQuery.Start(_queryPeriod);
                return true;
            }, () =>
            {
                if (device.Error)
                {
                    Stop("Can not move down, device error");
                    return null;
                }

                return device.CheckMovedDown() && !device.Busy;
            }, time * 1000);

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL) throw new RoutineFaildException();
                else if (ret.Item2 == Result.TMOUT)
                {
                    error($"{name} timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else
                {

                    bool arrived = device.CheckMovedDown() && !device.Busy && !device.Error;

                    if (arrived == false)
                    {
                        throw new RoutineBreakException();
                    }

                }
            }
        }

        /// <summary>
        /// Works out the size of the wafer at station and slot and reports it with cmd through
        /// notify. Then it waits up to time seconds for the robot to be Idle.
        /// </summary>
        public void SetWaferSize(int id, string name, int cmd, ModuleName station, int slot, int time, Action<string> notify, Action<string> error)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                // Load ports keep WS_0; any other station takes the size tracked by WaferManager
                // for that slot.
                WaferSize waferSize = WaferSize.WS_0;
                if (ModuleHelper.IsLoadPort(station))
                {
                }
                else
                {
                    waferSize = Singleton<WaferManager>.Instance.GetWaferSize(station, slot);

                }
                notify(string.Format($"Set WaferSize parameter {cmd} {waferSize.ToString()}"));

                string err = string.Empty;

                return true;
            }, () =>
            {
                if (robot.RobotState == RobotStateEnum.Idle)
                {
                    return true;
                }
                return false;
            }, time * 1000);
            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    error($"Set WaferSize timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }

        /// <summary>
        /// Moves to chamber in one step, choosing the command by module type: the Aligner module,
        /// load ports, cooling buffers and numbered aligners, load locks, then buffers. Any other
        /// type fails with "goto chamber error". The out reason from the chosen command is captured
        /// by the closure and passed to error only on FAIL.
        /// </summary>
        protected void RobotGoto(int id, string name, ModuleName chamber, int slot, Hand blade, RobotPostionEnum postype, Action<string> notify, Action<string> error)
        {
            string reason = string.Empty;
            var ret = Execute(id, () =>
            {
                notify($"Goto robot to {chamber}");
                if (chamber == ModuleName.Aligner)
                {
                    if (postype == RobotPostionEnum.Safe)
                    {
                        // For the Aligner module, a Safe request sends GoSafePosition only when
                        // aligner.CurrentSlot is -1. Any other slot value returns true without
                        // motion.
                        if (aligner.CurrentSlot == -1)
                        {
                            Notify($"GoSafePosition, there is wafer to need call aligner GoSafePosition, OnState={aligner.On}");
                            return aligner.GoSafePosition();
                        }
                        return true;
                    }

                    // With auto size mapping on, the size recorded for the wafer on the blade
                    // (Blade1 is slot 0, otherwise slot 1) drives both the robot scheduler and the
                    // aligner.
                    if (SC.GetValue<bool>("System.EnableAutoMappingSize"))
                    {
                        var substrateSize = Singleton<WaferManager>.Instance.GetWaferSize(ModuleName.Robot, blade == Hand.Blade1 ? 0 : 1);
                        string strError = string.Empty;
                        // A scheduler size failure is only reported; a failure to set the aligner
                        // size returns false and fails the step.
                        if (substrateSize != WaferSize.Unknown)
                        {
                            if (!robot.SetSizeOnScheduler(substrateSize, blade, chamber.ToString(), "S1", out strError))
                                Notify($"Robot set scheduler size failed, {strError}");
                        }
                        if (substrateSize != aligner.SubstrateSize)
                        {
                            Aitex.Core.RT.Log.LOG.Write($"Begin set waferSize:{robot.WaferSize},alignerSize:{aligner.SubstrateSize.ToString()}");
                            if (aligner.SetSubstrateSize(substrateSize, out strError) == false)
                            {
                                Notify($"Aligner SetSize Failed:{strError}");
                                Aitex.Core.RT.Log.LOG.Write($"Aligner SetSize Failed:{strError}");
                                return false;
                            }
                            // Runs a nested wait inside this step's action with the same id and a
                            // 60-second limit. Any exception it throws leaves the action, and
                            // aligner.SubstrateSize is updated only after it returns.
                            WaitAlignerMotion(id, aligner, "Wait aligner change size complete.", 60, Notify, Stop);
                            aligner.SubstrateSize = substrateSize;
                            Aitex.Core.RT.Log.LOG.Write($"End set waferSize:{robot.WaferSize},alignerSize:{aligner.SubstrateSize.ToString()}");
                    }
                    }
                    // On every path through the Aligner branch, the robot's size follows the
                    // aligner's. With auto mapping off, the aligner's current size therefore
                    // decides the approach.
                    robot.WaferSize = aligner.SubstrateSize;
                    if (robot.IsCoordinateValue)
                    {
                        // Mark positions are keyed by the integer value of the size enum, and
                        // mark2 adds the robot's Y offset for that size. For a size whose value is
                        // 8, System.Mark2Position.Y8 and Robot.Robot.OffsetY_8 are summed and
                        // System.Mark1Position.Y8 is used as mark1.
                        double mark2Position = SC.GetValue<double>("System.Mark2Position.Y" + (int)aligner.SubstrateSize);
                        mark2Position = mark2Position + SC.GetValue<double>("Robot.Robot.OffsetY_" + (int)aligner.SubstrateSize);
                        double mark1Position = SC.GetValue<double>("System.Mark1Position.Y" + (int)aligner.SubstrateSize);
                        Notify($"Set mark1Position:{mark1Position},mark2Position:{mark2Position}");
                        if (!robot.SetCoordinates(0, mark1Position, 0, mark2Position, out string Error))
                        {
                            Notify($"Robot.SetCoordinates Failed:{Error}");
                            Aitex.Core.RT.Log.LOG.Write($"Robot.SetCoordinates Failed:{Error}");
                            return false;
                        }
                    }
                    // A Place approaches from the Aligner side and any other type from the Robot
                    // side. The Z offset comes from Robot.OffsetZ_ followed by the chamber's size
                    // value. The aligner, not the robot, receives the converted path steps.
                    var path = robot.GetPath(chamber, postype == RobotPostionEnum.Place ? ModuleName.Aligner : ModuleName.Robot);
                    var zOffset = SC.GetValue<int>("Robot.OffsetZ_" + ((int)robot.GetModuleSize(chamber)).ToString());
                    return aligner.GotoPosition(chamber, 0, zOffset, blade, path.Select(m => new MECF.Framework.Common.Robots.PathStep(m)).ToList(), out reason);
                }
                else if (ModuleHelper.IsLoadPort(chamber))
                {
                    // For load ports, Safe goes straight to the robot's safe location without any
                    // size handling.
                    if (postype == RobotPostionEnum.Safe)
                    {
                        return robot.GotoSafeLocate(blade, out reason);
                    }

                    // A negative slot selects WaferGoto along a path: Place from Robot, otherwise
                    // from FrontOpenJaw. Its Z offset is keyed by the robot's current WaferSize. A
                    // slot of 0 or more uses a plain Goto with zero Y offset.
                    if (slot < 0)
                    { //openjaw woundn't process wafergoto, so must be inhibit here
                        if (SC.GetValue<bool>("System.EnableAutoMappingSize"))
                        {
                            var substrateSize = Singleton<WaferManager>.Instance.GetWaferSize(ModuleName.Robot, blade == Hand.Blade1 ? 0 : 1);
                            var reta = robot.SetSizeOnScheduler(substrateSize, blade, chamber.ToString(), "S1", out var strError);
                        }
                        var path = robot.GetPath(chamber, postype == RobotPostionEnum.Place ? ModuleName.Robot : ModuleName.FrontOpenJaw);
                        var zOffset = SC.GetValue<int>("Robot.OffsetZ_" + ((int)robot.WaferSize).ToString());
                        robot.LpHomeSlot = slot >= 13 ? 24 : 1;
                        if (slot >= 13) slot = slot - 13;
                        return robot.WaferGoto(chamber, slot, blade, path.Select(m => new MECF.Framework.Common.Robots.PathStep(m)).ToList(), out reason);
                    }
                    else if (!robot.Goto(chamber, slot, 0, blade, postype))
                    {
                        reason = "Robot goto position fail";
                        return false;
                    }

                    return true;
                }
                else if (ModuleHelper.IsCoolingBuffer(chamber) || ModuleHelper.IsAligner(chamber))
                {
                    // Cooling buffers and numbered aligners are resolved through GetCoolBuffer,
                    // and that buffer device runs GotoPosition instead of the robot.
                    var ioCoolBuffer = GetCoolBuffer(chamber);
                    if (SC.GetValue<bool>("System.EnableAutoMappingSize"))
                    {
                        var substrateSize = Singleton<WaferManager>.Instance.GetWaferSize(ModuleName.Robot, blade == Hand.Blade1 ? 0 : 1);
                        if (substrateSize != WaferSize.Unknown)
                        {
                            if (!robot.SetSizeOnScheduler(substrateSize, blade, chamber.ToString(), "S1", out string strError))
                                Notify($"Robot set scheduler size failed, {strError}");
                        }
                        // Here robot.WaferSize is set to the tracked size even when it is Unknown,
                        // and coordinates are set only while auto mapping is on.
                        robot.WaferSize = substrateSize;
                        Notify($"Set robot's WaferSize to {substrateSize.ToString()}.");
                        if (robot.IsCoordinateValue)
                        {
                            double mark2Position = SC.GetValue<double>("System.Mark2Position.Y" + (int)substrateSize);
                            mark2Position = mark2Position + SC.GetValue<double>("Robot.Robot.OffsetY_" + (int)substrateSize);
                            double mark1Position = SC.GetValue<double>("System.Mark1Position.Y" + (int)substrateSize);
                            Notify($"Set mark1Position:{mark1Position},mark2Position:{mark2Position}");
                            if (!robot.SetCoordinates(0, mark1Position, 0, mark2Position, out string Error))
                            {
                                Notify($"Robot.SetCoordinates Failed:{Error}");
                                Aitex.Core.RT.Log.LOG.Write($"Robot.SetCoordinates Failed:{Error}");
                                return false;
                            }
                        }
                    }
                    //goto pos
                    var path = robot.GetPath(chamber, postype == RobotPostionEnum.Place ? ioCoolBuffer.ModuleName : ModuleName.Robot);

                    // Place takes its path from the buffer's own module and any other type from
                    // Robot. The Z offset is keyed by the chamber's size value.
                    var zOffset = SC.GetValue<int>("Robot.OffsetZ_" + ((int)robot.GetModuleSize(chamber)).ToString());
                    if (!ioCoolBuffer.GotoPosition(0, zOffset, blade, path.Select(m => new MECF.Framework.Common.Robots.PathStep(m)).ToList(), out reason))
                    {
                        return false;
                    }

                    return true;
                }
                else if (ModuleHelper.IsLoadLock(chamber))
                {
                    if (postype == RobotPostionEnum.Safe)
                    {
                        return robot.GotoSafeLocate(blade, out reason);
                    }
                    else
                    {
                        // The current OffsetY is stored on LL1 or LL2 before the move and is also
                        // passed to Goto. Other load-lock names skip the store.
                        switch (chamber)
                        {
                            case ModuleName.LoadLockChamberA:
                                ll1.YOffset = OffsetY;
                                break;
                            case ModuleName.LoadLockChamberB:
                                ll2.YOffset = OffsetY;
                                break;
                        }
                        if (SC.GetValue<bool>("System.EnableAutoMappingSize"))
                        {
                            var substrateSize = Singleton<WaferManager>.Instance.GetWaferSize(ModuleName.Robot, blade == Hand.Blade1 ? 0 : 1);
                            if (substrateSize != WaferSize.Unknown)
                            {
                                if (!robot.SetSizeOnScheduler(substrateSize, blade, chamber.ToString(), "S1", out string strError))
                                    Notify($"Robot set scheduler size failed, {strError}");
                            }
                        }
                        // Negative slots take the same WaferGoto route used for load ports.
                        // Otherwise the slot and OffsetY are logged and Goto runs.
                        if (slot < 0)
                        { //openjaw woundn't process wafergoto, so must be inhibit here
                            var path = robot.GetPath(chamber, postype == RobotPostionEnum.Place ? ModuleName.Robot : ModuleName.FrontOpenJaw);
                            var zOffset = SC.GetValue<int>("Robot.OffsetZ_" + ((int)robot.WaferSize).ToString());
                            robot.LpHomeSlot = slot >= 13 ? 24 : 1;
                            if (slot >= 13) slot = slot - 13;
                            return robot.WaferGoto(chamber, slot, blade, path.Select(m => new MECF.Framework.Common.Robots.PathStep(m)).ToList(), out reason);
                        }

                        LOG.Write($"RobotGotoPositon {slot},{OffsetY}");
                        return robot.Goto(chamber, slot, OffsetY, blade, postype);
                    }
                }
                else if (ModuleHelper.IsBuffer(chamber))
                {
                    // For buffers, Safe uses the robot's safe location, and every other position
                    // type calls Goto with zero Y offset.
                    if (postype == RobotPostionEnum.Safe)
                    {
                        return robot.GotoSafeLocate(blade, out reason);
                    }

                    else
                    {
                        return robot.Goto(chamber, slot, 0, blade, postype);
                    }
                }
                else
                {
                    reason = "goto chamber error";
                    return false;
                }
            });

            // Only FAIL is handled, and it reports the reason captured from the chosen command.
            // Other results return so the caller moves on.
            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    error(reason);
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// 检查是否可以闭合气缸搬片
        /// </summary>
        protected void CheckTriggerSignalOn(int id, string name, ModuleName module, int time)
        {
            // Waits until the named process module shows both its system interlock and its safety
            // trigger. Simulator mode passes on the first check.
            var ret = ExecuteAndWait(id, () =>
            {
                Notify($"Check Trigger Signal");
                string error = string.Empty;
                return true;
            }, () =>
            {
                if (SC.GetValue<bool>("System.IsSimulatorMode"))
                    return true;
                if (module.Equals(ModuleName.PMA))
                {
                    // Only PMA and PMB have signals here, so any other module keeps returning
                    // false until TMOUT.
                    if (DeviceModel.SensorPMASystemInterlock.Value && DeviceModel.TrigSafetytoPMA.Value)
                    {
                        return true;
                    }
                }
                if (module.Equals(ModuleName.PMB))
                {
                    if (DeviceModel.SensorPMBSystemInterlock.Value && DeviceModel.TrigSafetytoPMB.Value)
                    {
                        return true;
                    }
                }
                return false;
            }, time * 1000);
            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    Stop($"Trigger Signal Change timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }

        /// <summary>
        /// Starts the pick and does not wait for the motion to finish.
        /// </summary>
        protected void PickWafer(int id, string name, ModuleName chamber, int slot, Hand blade, int x, int y, int z, Action<string> notify, Action<string> error)
        {
            string reason = string.Empty;
            var ret = Execute(id, () =>
            {
                notify($"pick from {chamber.ToString()}");
                // A plain Pick is sent when x, y and z are all zero; any nonzero offset sends
                // PickEx. For example, (0, 0, 5) goes to PickEx.
                if (x == 0 && y == 0 && z == 0)
                    return robot.Pick(blade, chamber.ToString(), slot);
                return robot.PickEx(blade, chamber.ToString(), slot, x, y, z);
            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    error(reason);
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// Same offset rule as PickWafer: all zero sends Place, otherwise PlaceEx with the offsets.
        /// Only FAIL raises.
        /// </summary>
        protected void PlaceWafer(int id, string name, ModuleName chamber, int slot, Hand blade, int x, int y, int z, Action<string> notify, Action<string> error)
        {
            var ret = Execute(id, () =>
            {
                notify($"Place wafer to {chamber.ToString()}");
                string reason = string.Empty;
                if (x == 0 && y == 0 && z == 0)
                    return robot.Place(blade, chamber.ToString(), slot);
                return robot.PlaceEx(blade, chamber.ToString(), slot, x, y, z);
            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                    throw new RoutineFaildException();
            }
        }

        /// <summary>
        /// Gates a transfer to chamber by checking robot conditions first, then conditions specific
        /// to the target. The first check that fails sets reason and returns false. An unknown
        /// module type fails with "error target".
        /// </summary>
        protected bool CheckRobotMotionInterlock(ModuleName chamber, int slot, out string reason)
        {
            reason = string.Empty;

            if (robot.RobotState == RobotStateEnum.Error)
            {
                reason = "robot is error.";
                return false;
            }

            if (!CheckRobotReady())
            {
                reason = $"robot isn't Ready.";
                return false;
            }

            if (chamber == ModuleName.Aligner)
            {
                // CheckAlignerReady returns true unconditionally, so within this branch only
                // Moving can block the transfer.
                if (aligner.Moving == true)
                {
                    reason = $"aligner is moving.";
                    return false;
                }
                if (!CheckAlignerReady())
                {
                    reason = $"aligner isn't Ready.";
                    return false;
                }

                return true;
            }
            else if (ModuleHelper.IsLoadPort(chamber))
            {
                // Every load port must allow transfer and have no mapping error. LoadPort1 and
                // LoadPort2 then add cassette and slot checks chosen by their CstType setting.
                // Other load ports pass after the first two checks.
                LoadPortBaseDevice lp = DEVICE.GetDevice<LoadPortBaseDevice>(chamber.ToString());
                if (lp.IsEnableTransferWafer(out string error) == false)
                {
                    reason = $"{chamber.ToString()} isn't Ready.";
                    return false;
                }

                if (lp.MapError)
                {
                    reason = $"{chamber.ToString()} Map has crossed error.";
                    return false;
                }

                if (chamber.Equals(ModuleName.LoadPort1))
                {
                    // CstType 0 requires all three SMIF sensors: pod open, pod present and ready.
                    // CstType 1 requires the cassette state MAP_CPLD. Any other CstType skips the
                    // cassette checks.
                    if (SC.GetValue<int>("LoadPort.LP1.CstType") == 0)
                    {
                        if (DeviceModel.SensorSMIF1PODOPEN.Value == false)
                        {
                            reason = $"{chamber.ToString()} SMIF1PODOPEN signal is Off.";
                            return false;
                        }

                        if (DeviceModel.SensorSMIF1PODPRESENT.Value == false)
                        {
                            reason = $"{chamber.ToString()} SensorSMIF1PODPRESENT signal is Off,Foup is presence.";
                            return false;
                        }

                        if (DeviceModel.SensorSMIF1READY.Value == false)
                        {
                            reason = $"{chamber.ToString()} SensorSMIF1READY signal is Off.";
                            return false;
                        }
                    }
                    else if (SC.GetValue<int>("LoadPort.LP1.CstType") == 1)
                    {
                        //open jaw
                        if (lp.CassetteState != LoadportCassetteState.MAP_CPLD)
                        {
                            reason = $"{chamber.ToString()} Cst Presence signal is Off,Foup is  not presence.";
                            return false;
                        }
                    }

                    //检查是否可以取这个片
                    if (slot + 1 > lp.ValidSlotsNumber)
                    {
                        // slot is zero-based. With 25 valid slots, slot 24 passes and slot 25
                        // gives 26 > 25, which is refused.
                        reason = $"{chamber.ToString()} ValidSlotsNumber less than {slot + 1}.";
                        return false;
                    }
                }
                else if (chamber.Equals(ModuleName.LoadPort2))
                {
                    // LoadPort2 applies the same rules as LoadPort1, using its own CstType setting
                    // and the SMIF2 sensors.
                    if (SC.GetValue<int>("LoadPort.LP2.CstType") == 0)
                    {
                        if (DeviceModel.SensorSMIF2PODOPEN.Value == false)
                        {
                            reason = $"{chamber.ToString()} SMIF2PODOPEN signal is Off.";
                            return false;
                        }

                        if (DeviceModel.SensorSMIF2PODPRESENT.Value == false)
                        {
                            reason = $"{chamber.ToString()} SensorSMIF2PODPRESENT signal is Off,Foup is not presence .";
                            return false;
                        }

                        if (DeviceModel.SensorSMIF2READY.Value == false)
                        {
                            reason = $"{chamber.ToString()} SensorSMIF2READY signal is Off.";
                            return false;
                        }
                    }
                    else if (SC.GetValue<int>("LoadPort.LP2.CstType") == 1)
                    {
                        //open jaw
                        if (lp.CassetteState != LoadportCassetteState.MAP_CPLD)
                        {
                            reason = $"{chamber.ToString()} Cst Presence signal is Off,Foup is  not presence.";
                            return false;
                        }
                    }

                    if (slot + 1 > lp.ValidSlotsNumber)
                    {
                        reason = $"{chamber.ToString()} ValidSlotsNumber less than {slot + 1}.";
                        return false;
                    }
                }

                return true;
            }
            else if (ModuleHelper.IsLoadLock(chamber))
            {
                // Load locks hand the whole check to the device's IsEnableTransferWafer, and its
                // reason is returned as is.
                LoadLockDevice ll = DEVICE.GetDevice<LoadLockDevice>(chamber.ToString());
                if (ll.IsEnableTransferWafer(out reason) == false)
                    return false;

                return true;
            }
            else if (ModuleHelper.IsBuffer(chamber))
            {
                // Buffer stations follow the same pattern as load locks.
                BufferStation bf = DEVICE.GetDevice<BufferStation>(chamber.ToString());
                if (bf.IsEnableTransferWafer(out reason) == false)
                    return false;

                return true;
            }
            else if (ModuleHelper.IsCoolingBuffer(chamber) || ModuleHelper.IsAligner(chamber))
            {
                // A cooling buffer or numbered aligner must be idle with its pins up. If no device
                // is registered under the chamber name, the check passes.
                IoCoolingBuffer ioCoolBuffer = DEVICE.GetDevice<IoCoolingBuffer>(chamber.ToString());
                if (ioCoolBuffer != null)
                {
                    if (ioCoolBuffer.Busy)
                    {
                        reason = $"buffer is not idle";
                        return false;
                    }

                    if (!ioCoolBuffer.CheckPinUp())
                    {
                        reason = $"buffer pin not up position";
                        return false;
                    }
                }

                return true;
            }
            else
            {
                reason = "error target";
                return false;
            }
        }

        /// <summary>
        /// 机械手是否在线
        /// </summary>
        /// <returns></returns>
        protected bool CheckRobotReady()
        {
            return robot.IsReady();
        }

        /// <summary>
        /// 取放片前检查
        /// </summary>
        /// <returns></returns>
        protected bool CheckRobotMotionInterlock(out string reason)
        {
            // Used before pick or place. It requires the Idle state, then calls
            // CheckRobotReadySensor, which tests that same Idle state.
            reason = string.Empty;

            if (robot.RobotState != RobotStateEnum.Idle)
            {
                reason = $"robot is not idle.";
                return false;
            }

            if (!CheckRobotReadySensor())
            {
                reason = $"robot isn't ready.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// query loadport state
        /// </summary>
        /// <param name="id"></param>
        /// <param name="device"></param>
        public void QueryLoadportState(int id, LoadPort device)
        {
            var ret = Execute(id, () =>
            {
                Notify($"Query {device.Name} state");
                // The action's result is the port's IsIdle value. A FAIL posts "not idle" and
                // fails; any other result with the first element true raises
                // RoutineBreakException.
                return device.IsIdle;
            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    Stop("not idle");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }

        public void QueryAlignerState(int id, Aligner device)
        {
            var ret = Execute(id, () =>
            {
                Notify($"Query {device.Name} state");
                // Same shape as the LoadPort query above, with idle meaning the aligner's
                // DeviceState is Idle.
                return device.State == Aitex.Sorter.Common.DeviceState.Idle;
            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    Stop("not idle");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }

        public void QueryCoolBufferState(int id, IoCoolingBuffer device)
        {
            // The action only notifies and returns true, so this step adds no device condition of
            // its own.
            var ret = Execute(id, () =>
            {
                Notify($"Query {device.Name} state");
                return true;
            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    Stop("Station wafer status error");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }

        /// <summary>
        /// return CoolBuffer by ModuleName
        /// </summary>
        /// <param name="coolbufferName"></param>
        /// <returns></returns>
        public IoCoolingBuffer GetCoolBuffer(ModuleName coolbufferName)
        {
            switch (coolbufferName)
            {
                case ModuleName.CoolingBuffer1: _ioCoolBuffer = buffer1; break;
                case ModuleName.CoolingBuffer2: _ioCoolBuffer = buffer2; break;
                case ModuleName.Aligner1: _ioCoolBuffer = aligner1; break;
                case ModuleName.Aligner2: _ioCoolBuffer = aligner2; break;
            }

            return _ioCoolBuffer;
        }

        /// <summary>
        /// Looks the port up by name and sends QueryState. The action returns true whatever
        /// QueryState returns, so only the IsReady wait decides the outcome within time seconds.
        /// </summary>
        public void QueryLoadportState(int id, string deviceName, int time)
        {
            var device = DEVICE.GetDevice<LoadPortBaseDevice>(deviceName);
            var ret = ExecuteAndWait(id, () =>
            {
                Notify($"{deviceName} query state");
                string error = string.Empty;
                device.QueryState(out error);
                return true;
            }, () =>
            {
                if (device.IsReady())
                {
                    return true;
                }
                return false;
            }, time * 1000);
            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    Stop($"{device.Name} query timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }
        /// <summary>
        /// Not a sequenced step: it checks immediately. When the load lock refuses transfer, it
        /// posts the reason as a warning and raises RoutineBreakException without failing.
        /// </summary>
        public void IsLoadLockReadyToTransfer(string deviceName)
        {
            var device = DEVICE.GetDevice<LoadLockDevice>(deviceName);
            if (device.IsEnableTransferWafer(out string error) == false)
            {
                //此处情况为不需要强制中止routine，只中止流程
                EV.PostMessage(deviceName, EventEnum.DefaultWarning, error);
                throw new RoutineBreakException();
            }
        }
        public void LoadLockOpenAtmDoor(int id, LoadLockDevice device, string name, int time, Action<string> notify, Action<string> error)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                notify(name);
                _timerQuery.Start(_queryPeriod);
                // Door state and commands go through static LoadLockDevice members. When the ATM
                // door already reads Opened, the || short-circuit skips OpenAtmDoor.
                return LoadLockDevice.LoadLockAtmDoorState == LoadLockDoorState.Opened || LoadLockDevice.OpenAtmDoor(out string e);
            }, () =>
            {
                // The condition waits until the static ATM door state reads Opened, within time
                // seconds.
                if (LoadLockDevice.LoadLockAtmDoorState == LoadLockDoorState.Opened)
                    return true;
                return false;
            }, time * 1000);

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    error($"{name} timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }

        public void LoadLockCloseAtmDoor(int id, LoadLockDevice device, string name, int time, Action<string> notify, Action<string> error)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                notify(name);
                // Close counterpart of LoadLockOpenAtmDoor: no command is sent when the door
                // already reads Closed, and the wait ends once it does.
                return LoadLockDevice.LoadLockAtmDoorState == LoadLockDoorState.Closed || LoadLockDevice.CloseAtmDoor(out string e);
            }, () =>
            {
                if (LoadLockDevice.LoadLockAtmDoorState == LoadLockDoorState.Closed)
                    return true;
                return false;
            }, time * 1000);

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    error($"{name} timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }
        public void LoadLockOpenVtmDoor(int id, LoadLockDevice device, string name, int time, Action<string> notify, Action<string> error)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                notify(name);
                _timerQuery.Start(_queryPeriod);
                // Same short-circuit pattern for the VTM door: OpenVtmDoor is sent only when the
                // door is not already Opened.
                return LoadLockDevice.LoadLockVtmDoorState == LoadLockDoorState.Opened || LoadLockDevice.OpenVtmDoor(out string e);
            }, () =>
            {
                if (LoadLockDevice.LoadLockVtmDoorState == LoadLockDoorState.Opened)
                    return true;
                return false;
            }, time * 1000);

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    error($"{name} timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }

        public void LoadLockCloseVtmDoor(int id, LoadLockDevice device, string name, int time, Action<string> notify, Action<string> error)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                notify(name);
                // No CloseVtmDoor command is sent when the VTM door already reads Closed.
                return LoadLockDevice.LoadLockVtmDoorState == LoadLockDoorState.Closed || LoadLockDevice.CloseVtmDoor(out string e);
            }, () =>
            {
                if (LoadLockDevice.LoadLockVtmDoorState == LoadLockDoorState.Closed)
                    return true;
                return false;
            }, time * 1000);

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    error($"{name} timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }
        /// <summary>
        /// 关于该函数的处理，只须声明一个函数，不要去声明一个具体的功能
        /// </summary>
        protected void Default()
        {
            string reason = string.Empty;
        }

        /// <summary>
        /// post a warning message
        /// </summary>
        protected virtual void Warning(string message)
        {
            // Posts the message as a DefaultWarning event under Module, without the Name prefix
            // that Notify and Stop add.
            EV.PostMessage(Module, EventEnum.DefaultWarning, message);
        }

        /// <summary>
        /// Waits up to time seconds for the aligner to leave Busy. RobotGoto's Aligner branch also
        /// calls it, nested inside its own step.
        /// </summary>
        public void WaitAlignerMotion(int id, Aligner device, string name, int time, Action<string> notify, Action<string> error)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                notify(name);
                _timerQuery.Start(_queryPeriod);
                return true;
            }, () =>
            {
                // Because CheckAlignerReady returns true, only the Busy flag decides completion
                // here.
                if (!device.Busy && CheckAlignerReady())
                {
                    _timerQuery.Stop();
                    return true;
                }
                else
                {
                    if (query())
                    {
                    }
                }
                return false;
            }, time * 1000);

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    error($"{name} timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }
        protected virtual void Notify(string message)
        {
            // Posts an info log entry under Module with the text "Name, message". Subclasses can
            // override this virtual method.
            EV.PostInfoLog(Module, Name + ", " + message);
        }

        protected virtual void Stop(string failReason)
        {
            // Posts an alarm and stops nothing by itself; the exception the caller raises
            // afterwards ends the step. Stop(null) posts just the Name prefix.
            EV.PostAlarmLog(Module, Name + ", " + failReason);
        }

        public void Abort()
        {
        }

        private bool query()
        {
            // Returns true once per elapsed 500 ms period and restarts the timer at that moment.
            // Calls made again within the same period return false.
            if (_timerQuery.IsTimeout())
            {
                _timerQuery.Start(_queryPeriod);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检查传感器是否有，模拟器模式直接读取模拟数据
        /// </summary>
        /// <returns></returns>
        protected bool CheckSeneorHasWafer(ModuleName chamber, int slot)
        {
            // On real hardware the robot reads its blade sensors: slot 0 is blade 1 and any other
            // slot is blade 2. Every other chamber, and the robot in simulator mode, use the
            // WaferManager record.
            if (!SC.GetValue<bool>("System.IsSimulatorMode"))
            {
                if (chamber == ModuleName.Robot)
                {
                    if (slot == 0)
                        return robot.IsWaferPresenceOnBlade1;
                    else
                        return robot.IsWaferPresenceOnBlade2;
                }
            }

            return Singleton<WaferManager>.Instance.CheckHasWafer(chamber, slot);
        }

        /// <summary>
        /// 检查传感器是否有，模拟器模式直接读取模拟数据
        /// </summary>
        /// <returns></returns>
        protected bool CheckSensorNoWafer(ModuleName chamber, int slot)
        {
            // Negated form of CheckSeneorHasWafer, with the same sensor-versus-record rule.
            if (!SC.GetValue<bool>("System.IsSimulatorMode"))
            {
                if (chamber == ModuleName.Robot)
                {
                    if (slot == 0)
                        return !robot.IsWaferPresenceOnBlade1;
                    else
                        return !robot.IsWaferPresenceOnBlade2;
                }
            }

            return Singleton<WaferManager>.Instance.CheckNoWafer(chamber, slot);
        }

        protected bool CheckRobotReadySensor()
        {
            // Tests only the Idle state reported by the robot device.
            return robot.RobotState == RobotStateEnum.Idle;
        }

        protected bool CheckAlignerReady()
        {
            return true;
        }

        /// <summary>
        /// Loadport复位
        /// </summary>
        public void LoadportReset(int id, LoadPortBaseDevice device, string name, int time, Action<string> notify, Action<string> error)
        {
            // Sends LoadportReset, whose boolean result becomes the action's result, then waits up
            // to time seconds for IsReady.
            var ret = ExecuteAndWait(id, () =>
            {
                notify($"{device.Name} clear error");
                string err = string.Empty;
                return device.LoadportReset(out err);
            }, () =>
            {
                if (device.IsReady())
                {
                    return true;
                }
                return false;
            }, time * 1000);
            if (ret.Item1)
            {
                //执行失败,引发一个异常导致例程停止
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    //超时
                    error($"{name} timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else //其他任何原因导致的例程结束,但不终止任务的运行
                {
                    throw new RoutineBreakException();
                }
            }
        }

        /// <summary>
        /// Loadport初始化
        /// </summary>
        public void LoadportInit(int id, LoadPortBaseDevice device, string name, Action<string> notify, Action<string> error)
        {
            // Sends Home and does not wait; WaitLoadportMotion can wait for the port afterwards.
            var ret = Execute(id, () =>
            {
                notify($"{device.Name} Home");
                string err = string.Empty;
                return device.Home(out err);
            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
            }
        }

        protected bool CheckLoadportMotionInterlock(ModuleName chamber, out string reason)
        {
            reason = string.Empty;

            // Only robot conditions are checked: the Idle state first, then IsReady.
            if (robot.RobotState != RobotStateEnum.Idle)
            {
                reason = $"robot is not idle.";
                return false;
            }

            if (!CheckRobotReady())
            {
                reason = $"robot isn't ready.";
                return false;
            }

            return true;
        }

        public void WaitLoadportMotion(int id, LoadPortBaseDevice device, string name, int time, Action<string> notify, Action<string> error)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                notify(name);
                string err = string.Empty;
                _timerQuery.Start(_queryPeriod);
                return true;
            }, () =>
            {
                // An Error state returns null from the condition, an outcome kept apart from the
                // false of still moving. Reaching IsReady stops _timerQuery.
                if (device.CurrentState == LoadPortStateEnum.Error)
                {
                    return null;
                }
                if (device.IsReady())
                {
                    _timerQuery.Stop();
                    return true;
                }

                return false;
            }, time * 1000);

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    error($"{name} timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }

        protected void LoadportAllReset(int id, int time)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                Notify($"clear error for all loadports");
                string reason = string.Empty;
                // Clears errors on every enabled port in LPs within one action; the shared reason
                // variable keeps only the last port's text.
                LPs.ForEach(lp => lp.ClearError(out reason));

                return true;
            }, () =>
            {
                // The wait ends once no port is busy. With an empty LPs, Any returns false and the
                // step completes on the first check.
                if (LPs.Any(lp => lp.IsBusy))
                {
                    return false;
                }
                return true;
            }, time * 1000);

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    Stop($"LoadportAllReset timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }

        protected void LoadportAllInit(int id, int time)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                // Homes every enabled port in one action, then waits for all of them.
                Notify($"All loadports Homing");
                string reason = string.Empty;
                LPs.ForEach(lp => lp.Home(out reason));

                _timerQuery.Start(_queryPeriod);
                return true;
            }, () =>
            {
                // Any port in Error returns null; any port not yet homed keeps the wait going.
                // With an empty LPs, the condition is true on the first check.
                if (LPs.Any(lp => lp.CurrentState == LoadPortStateEnum.Error))
                    return null;

                if (LPs.Any(lp => !lp.IsHomed))
                    return false;

                // Once all ports report homed, each port's homed flag is written to the log.
                LPs.ForEach(m => LOG.Write($"{m.Name}:{m.IsHomed}"));
                return true;
            }, time * 1000);

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TMOUT)
                {
                    Stop($"LoadportAllInit timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                else
                {
                    throw new RoutineBreakException();
                }
            }
        }

        protected void PostMessage(int id,string v)
        {
            // Posts v as a GeneralInfo event under the System module in one step. Only FAIL
            // raises.
            var ret = Execute(id, () =>
            {
                EV.PostMessage(ModuleName.System.ToString(), EventEnum.GeneralInfo, v);
                return true;
            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
            }
        }

        public void TimeDelay(int id, int timeMs)
        {
            // Millisecond variant of Delay: timeMs goes to the helper unchanged, so 500 waits 500
            // ms. Only RUN with the first element true raises RoutineBreakException.
            var ret = Delay(id, () =>
            {
                Notify($"Delay {timeMs} milliseconds");
                return true;
            }, timeMs);

            //延时一定时间
            if (ret.Item1)
            {
                if (ret.Item2 == Result.RUN)
                {
                    throw new RoutineBreakException();
                }

            }

        }

    }
}
