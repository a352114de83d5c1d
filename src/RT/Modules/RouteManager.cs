/*
 * Runs the equipment's top-level control as a finite state machine. Operator commands registered
 * through OP and calls to Invoke are checked against the current state, then posted as MSG values.
 * Start handlers launch a routine or transfer object, and TIMER transitions poll it until it
 * reports DONE or FAIL. Load-port commands are not run here: they are forwarded by port number to
 * LoadPortEntity instances. IO sensor callbacks copy interlock and safety sensors onto output
 * triggers, and DATA subscriptions publish state flags and configuration for display. The
 * constructor builds the transition table, but the routines the handlers use are only created in
 * Init, so they stay null until Init has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Aitex.Core.Common;
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Fsm;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using EFEM.RT.Devices;
using EFEM.RT.Routines;
using EFEM.RT.Routines.LP;
using EFEM.RT.Tasks;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.BufferStations;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using Aitex.Sorter.Common;
using Aitex.Sorter.RT.HardwareUnits;
using Aitex.Sorter.RT.Module;
using ModuleName = MECF.Framework.Common.Equipment.ModuleName;

namespace EFEM.RT.Modules
{
    /// <summary>
    /// 机台主要控制模块
    /// </summary>
    public class RouteManager : Entity, Aitex.Core.RT.Fsm.IEntity, IModuleEntity
    {
        /// <summary>
        /// Message ids for the state machine; each is cast to int when transitions are registered.
        /// The numeric value is the position in this list: MultiMoveWafer is 0, StartCycle 13 and
        /// Pick 27. Invoke returns these numbers and CheckAcked takes them back, so inserting or
        /// reordering members changes what external callers see.
        /// </summary>
        public enum MSG
        {
            MultiMoveWafer,
            MoveWafer,
            ReturnWafer,
            SetSpeed,
            HomeUnit,
            ReadID,
            WriteID,
            ReadAndLoad,
            LOAD,
            UNLOAD,
            Pause,
            Resume,
            Stop,
            StartCycle,
            Init,
            HOME,
            RESET,
            ABORT,
            ERROR,
            StartRecipe,
            StopRecipe,
            PauseRecipe,
            ResumeRecipe,
            SetAutoMode,
            SetManualMode,
            SetMaintenanceMode,
            MapWafer,
            Pick,
            Place,
            MPNTPick,
            MPNTPlace,
            RobotActionDone,
            LoadPortActionDone,
            ChangeCassette
        }

        /// <summary>
        /// Robot and mapping routines are built in Init. Each start handler sets the routine's
        /// station, slot and blade properties and calls Start, and the matching TIMER handler calls
        /// Monitor until DONE or FAIL.
        /// </summary>
        private WaferMappingRoutine _waferMapRoutine;
        private LoadFoupRoutine _loadFoupRoutine;
        private PickRoutine _pickRoutine;
        private PickExtendRoutine _pickExtendRoutine;
        private PlaceRoutine _placeRoutine;
        private PlaceExtendRoutine _placeExtendRoutine;
        /// <summary>
        /// Published as System.ClearEventLogEnable; the operation with the same name sets it back
        /// to false.
        /// </summary>
        public bool ClearEventLogEnable;
        /// <summary>
        /// Flags for the current cycle's move. The cycle stop, abort and exit handlers test them to
        /// decide whether to re-enable both robot blades, then reset the value to None.
        /// </summary>
        private MoveOption _moveOption;
        /// <summary>
        /// Read once, when the object is created, from the device definition; a missing entry
        /// counts as false. Init uses it to build either InitRoutine2Step or InitRoutine as the
        /// homing routine.
        /// </summary>
        private readonly bool _isInterferencePrevent = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("InterferencePrevent") ?? false;
        #region private var

        /// <summary>
        /// Cleared whenever a cassette change interrupts work or a cycle is aborted; the setter is
        /// private to this class.
        /// </summary>
        public bool IsTransferMode { get; private set; } = false;

        /// <summary>
        /// Set only by the SetAutoMode handler and cleared by the manual and maintenance handlers
        /// and by InitRouterManager. CheckMsg and Check refuse StartRecipe and StartCycle while it
        /// is false; CheckToPostMsg does not test it.
        /// </summary>
        public bool IsAutoMode { get; private set; }

        /// <summary>
        /// Only read here, through the FFUOk data item; its value comes from outside this class.
        /// </summary>
        public bool IsFFUOk { get; set; } = false;

        public bool IsEMSStop { get; set; } = false;

        #endregion

        #region protect var
        /// <summary>
        /// Set to the System module name before InitRouterManager runs, because
        /// BuildTransitionTable names the state machine after it and every rejection message starts
        /// with it.
        /// </summary>
        public string Name { get; set; } //name of the module.

        /// <summary>
        /// Operations
        /// </summary>
        public bool IsInit => fsm.State == (int)RtState.Init;//初始化状态

        /// <summary>
        /// These state properties compare fsm.State with a single RtState value, so each is true in
        /// exactly one state.
        /// </summary>
        public bool IsIdle => fsm.State == (int)RtState.Idle;//空闲状态

        public bool IsError => fsm.State == (int)RtState.Error;//报警状态

        public bool IsMaintenanceMode => fsm.State == (int)RtState.Maintenance;

        public bool IsCycle => fsm.State == (int)RtState.Cycle;//走片状态

        public bool Initializing => fsm.State == (int)RtState.Initializing;//正在初始化状态

        /// <summary>
        /// True in every state other than Idle, Init, Error and Maintenance, for example
        /// Initializing, SettingSpeed, Transferring, Cycle or Pick.
        /// </summary>
        public bool IsRunning => !IsIdle && !IsInit && !IsError && !IsMaintenanceMode; //正在运行

        /// <summary>
        /// Raw integer state of the machine, the same value published as the RTStatus data item.
        /// </summary>
        public int RTStatus => fsm.State;
        #endregion

        /// <summary>
        /// Assigned in Init to one of the two init routines; HOME starts it and the Initializing
        /// TIMER transition monitors it.
        /// </summary>
        IEfemRoutine initRoutine = null;
        SetSpeedRoutine setspeedRoutine = null;
        /// <summary>
        /// Drives the Cycle state: fStartCycle starts it, fCycle monitors it, and FsmChangeCassette
        /// reads its origin and target stations.
        /// </summary>
        SorterCycleManager _cycle = new SorterCycleManager();
        /// <summary>
        /// Number of load ports, taken from the device definition; a missing value gives 0. It
        /// bounds both the entity initialisation loop in Init and the port numbers Post will
        /// forward, so with 0 no load-port command reaches an entity.
        /// </summary>
        int LoadPortQuantity = Singleton<DeviceDefineManager>.Instance.GetValue<int>("LoadPortQuantity") ?? 0;
        /// <summary>
        /// Only cleared in this class, when a cassette change or cycle abort ends work.
        /// </summary>
        private TransferManager _transferManager = new TransferManager();
        /// <summary>
        /// Runs MoveWafer and ReturnWafer in the Transferring state. Its SourceStation and
        /// TargetStation are compared with a changed cassette, and it is cleared on every exit from
        /// Transferring.
        /// </summary>
        private StaticTransfer _staticTransfer = new StaticTransfer();
        /// <summary>
        /// Only read for the IsProcessPaused data item, where a null value reads as not paused.
        /// </summary>
        private IMoveManager _mover = null;
        /// <summary>
        /// GetMoveManager chooses between these two movers depending on blade enable flags and
        /// whether the aligner is used.
        /// </summary>
        private DualArmMoveManager _dualMover = new DualArmMoveManager();
        private SingleArmMoveManager _singleMover = new SingleArmMoveManager();

        /// <summary>
        /// Fetched in InitRouterManager; GetMoveManager reads its blade enable flags and
        /// FsmChangeCassette stops it.
        /// </summary>
        private RobotBaseDevice _robot = null;
        /// <summary>
        /// Static entities exist for ten port names whatever LoadPortQuantity is. The array order
        /// makes index = port number − 1, which Post relies on: LoadPort3 is index 2 and LoadPort10
        /// is index 9.
        /// </summary>
        private static LoadPortEntity _lp1 = new LoadPortEntity(ModuleName.LoadPort1.ToString());
        private static LoadPortEntity _lp2 = new LoadPortEntity(ModuleName.LoadPort2.ToString());
        private static LoadPortEntity _lp3 = new LoadPortEntity(ModuleName.LoadPort3.ToString());
        private static LoadPortEntity _lp4 = new LoadPortEntity(ModuleName.LoadPort4.ToString());
        private static LoadPortEntity _lp5 = new LoadPortEntity(ModuleName.LoadPort5.ToString());
        private static LoadPortEntity _lp6 = new LoadPortEntity(ModuleName.LoadPort6.ToString());
        private static LoadPortEntity _lp7 = new LoadPortEntity(ModuleName.LoadPort7.ToString());
        private static LoadPortEntity _lp8 = new LoadPortEntity(ModuleName.LoadPort8.ToString());
        private static LoadPortEntity _lp9 = new LoadPortEntity(ModuleName.LoadPort9.ToString());
        private static LoadPortEntity _lp10 = new LoadPortEntity(ModuleName.LoadPort10.ToString());
        private LoadPortEntity[] _loadportEntities = new LoadPortEntity[] { _lp1, _lp2, _lp3, _lp4, _lp5, _lp6, _lp7, _lp8, _lp9, _lp10 };

        #region SystemTime
        /// <summary>
        /// Accumulated seconds that TransferTime adds to the running timer's elapsed time.
        /// </summary>
        private double lastTime = 0;
        DeviceTimer _timerTransfer = new DeviceTimer();

        /// <summary>
        /// Total transfer time
        /// </summary>
        public double TransferTime
        {
            // Converts the timer reading to seconds by dividing by 1000: a reading of 2500 gives
            // 2.5, which is added to lastTime. An idle timer contributes nothing.
            get
            {
                // Reset on every read so that a value from an earlier run is not returned once the
                // timer is idle.
                elapsedTime = 0;

                if (!_timerTransfer.IsIdle())
                {
                    elapsedTime = _timerTransfer.GetElapseTime() / 1000.0;
                }
                return lastTime + elapsedTime;
            }
        }
        private double elapsedTime = 0;
        #endregion

        /// <summary>
        /// Result of each task, keyed by the first argument its operation handler received. Move
        /// handlers write RUN when they post and FAIL when they refuse; fError sets every entry to
        /// FAIL, entering Idle clears the whole table, and leaving Transferring removes the
        /// MoveWafer entry.
        /// </summary>
        Dictionary<string, Result> _taskState = new Dictionary<string, Result>();

        /// <summary>
        /// Unlike IsRunning, this also counts Maintenance as busy: in Maintenance IsRunning is
        /// false and IsBusy is true.
        /// </summary>
        public bool IsBusy => !IsInit && !IsError && !IsIdle;

        public bool IsOnline { get; set; }

        /// <summary>
        /// An unknown task reads as DONE. Because entering Idle clears the table, a task that
        /// ended, or a FAIL recorded before a reset to Idle, also reads DONE afterwards.
        /// </summary>
        public Result GetTaskState(string task)
        {
            if (_taskState.ContainsKey(task)) return _taskState[task];

            return Result.DONE;
        }

        /// <summary>
        /// Equipment variant code from configuration, "001" when the item is absent. The
        /// constructor uses it to choose which sensor callbacks to attach, and the water-leak
        /// callback behaves differently for "005".
        /// </summary>
        public string EFemNum
        {
            get
            {
                if (SC.ContainsItem("System.EFEMNUM")) return SC.GetStringValue("System.EFEMNUM");
                return "001";
            }
        }

        /// <summary>
        /// Drops the first six characters of the configured value, so "ABCDEF002" becomes "002"; a
        /// stored value shorter than six characters makes string.Remove throw. Without the item,
        /// "001" is returned.
        /// </summary>
        public string DeviceType
        {
            get
            {
                if (SC.ContainsItem("System.DeviceType")) return SC.GetStringValue("System.DeviceType").Remove(0, 6);
                return "001";
            }
        }

        #region 设备启动或禁用
        /// <summary>
        /// Load Port是否使用
        /// </summary>
        public bool IsLP1Disable { get; set; }

        /// <summary>
        /// Load Port 2是否使用
        /// </summary>
        public bool IsLP2Disable { get; set; }

        /// <summary>
        /// 校准器1是否使用
        /// </summary>
        public bool IsAligner1Disable { get; set; }

        /// <summary>
        /// 校准器2是否使用
        /// </summary>
        public bool IsAligner2Disable { get; set; }

        /// <summary>
        /// PMA灯塔是否使用
        /// </summary>
        public bool IsPMADisable { get; set; }

        /// <summary>
        /// PMB灯塔是否使用
        /// </summary>
        public bool IsPMBDisable { get; set; }

        /// <summary>
        /// 缓存站是否使用
        /// </summary>
        public bool IsBufferDisable { get; set; }

        /// <summary>
        /// 缓存站1是否使用
        /// </summary>
        public bool IsBuffer1Disable { get; set; }

        /// <summary>
        /// 缓存站2是否使用
        /// </summary>
        public bool IsBuffer2Disable { get; set; }

        /// <summary>
        /// 冷却站1是否使用
        /// </summary>
        public bool IsCoolingBuffer1Disable { get; set; }

        /// <summary>
        /// 冷却站2是否使用
        /// </summary>
        public bool IsCoolingBuffer2Disable { get; set; }

        /// <summary>
        /// The constructor attaches sensor callbacks for the variant chosen by EFemNum, subscribes
        /// to alarm events, and only then calls InitRouterManager, so that Name is already set when
        /// the state machine is created.
        /// </summary>
        public RouteManager()
        {
            Name = ModuleName.System.ToString();

            // "001" and any unknown code attach the same full set, including both PM interlocks
            // and both robot-not-extend sensors. "002" to "004" attach only the two pod-open,
            // water-leak and grating sensors, "005" attaches water leak and CDA pressure, and
            // "006" attaches nothing.
            switch (EFemNum)
            {
                case "001"://SMIF
                    DeviceModel.SensorPMASystemInterlock.OnSignalChanged += SensorPMASystemInterlock_OnSignalChanged;
                    DeviceModel.SensorPMBSystemInterlock.OnSignalChanged += SensorPMBSystemInterlock_OnSignalChanged;
                    DeviceModel.SensorRBNotExtendSIMF1.OnSignalChanged += SensorRBNotExtendSIMF1_OnSignalChanged;
                    DeviceModel.SensorRBNotExtendSIMF2.OnSignalChanged += SensorRBNotExtendSIMF2_OnSignalChanged;
                    DeviceModel.SensorSMIF1PODOPEN.OnSignalChanged += SensorSMIF1PODOPEN_OnSignalChanged;
                    DeviceModel.SensorSMIF2PODOPEN.OnSignalChanged += SensorSMIF2PODOPEN_OnSignalChanged;
                    DeviceModel.SensorWaterLeakSW.OnSignalChanged += SensorWaterLeakSW_OnSignalChanged;
                    DeviceModel.SensorGratingSensorIN1.OnSignalChanged += SensorGratingSensorIN1_OnSignalChanged;

                    break;
                case "002"://AIMF
                    DeviceModel.SensorSMIF1PODOPEN.OnSignalChanged += SensorSMIF1PODOPEN_OnSignalChanged;
                    DeviceModel.SensorSMIF2PODOPEN.OnSignalChanged += SensorSMIF2PODOPEN_OnSignalChanged;
                    DeviceModel.SensorWaterLeakSW.OnSignalChanged += SensorWaterLeakSW_OnSignalChanged;
                    DeviceModel.SensorGratingSensorIN1.OnSignalChanged += SensorGratingSensorIN1_OnSignalChanged;

                    break;
                case "003":
                    DeviceModel.SensorSMIF1PODOPEN.OnSignalChanged += SensorSMIF1PODOPEN_OnSignalChanged;
                    DeviceModel.SensorSMIF2PODOPEN.OnSignalChanged += SensorSMIF2PODOPEN_OnSignalChanged;
                    DeviceModel.SensorWaterLeakSW.OnSignalChanged += SensorWaterLeakSW_OnSignalChanged;
                    DeviceModel.SensorGratingSensorIN1.OnSignalChanged += SensorGratingSensorIN1_OnSignalChanged;

                    break;
                case "004":
                    DeviceModel.SensorSMIF1PODOPEN.OnSignalChanged += SensorSMIF1PODOPEN_OnSignalChanged;
                    DeviceModel.SensorSMIF2PODOPEN.OnSignalChanged += SensorSMIF2PODOPEN_OnSignalChanged;
                    DeviceModel.SensorWaterLeakSW.OnSignalChanged += SensorWaterLeakSW_OnSignalChanged;
                    DeviceModel.SensorGratingSensorIN1.OnSignalChanged += SensorGratingSensorIN1_OnSignalChanged;

                    break;
                case "005":
                    DeviceModel.SensorWaterLeakSW.OnSignalChanged += SensorWaterLeakSW_OnSignalChanged;
                    DeviceModel.SensorCDAPressureSW.OnSignalChanged += SensorCDAPressureSW_OnSignalChanged;

                    break;
                case "006":
                    break;
                default:
                    DeviceModel.SensorPMASystemInterlock.OnSignalChanged += SensorPMASystemInterlock_OnSignalChanged;
                    DeviceModel.SensorPMBSystemInterlock.OnSignalChanged += SensorPMBSystemInterlock_OnSignalChanged;
                    DeviceModel.SensorRBNotExtendSIMF1.OnSignalChanged += SensorRBNotExtendSIMF1_OnSignalChanged;
                    DeviceModel.SensorRBNotExtendSIMF2.OnSignalChanged += SensorRBNotExtendSIMF2_OnSignalChanged;
                    DeviceModel.SensorSMIF1PODOPEN.OnSignalChanged += SensorSMIF1PODOPEN_OnSignalChanged;
                    DeviceModel.SensorSMIF2PODOPEN.OnSignalChanged += SensorSMIF2PODOPEN_OnSignalChanged;
                    DeviceModel.SensorWaterLeakSW.OnSignalChanged += SensorWaterLeakSW_OnSignalChanged;
                    DeviceModel.SensorGratingSensorIN1.OnSignalChanged += SensorGratingSensorIN1_OnSignalChanged;

                    break;
            }
            // Every posted event passes through Instance_OnAlarmEvent, which decides whether it
            // should drive this machine into Error.
            Singleton<EventManager>.Instance.OnAlarmEvent += Instance_OnAlarmEvent;
            // Called last: the transition table, data items and operations all depend on Name and
            // on the sensor setup above.
            InitRouterManager();
        }

        /// <summary>
        /// Copies the sensor level straight onto TrigSafetytoSMIF1: true sets the trigger and false
        /// clears it, without logging.
        /// </summary>
        private void SensorRBNotExtendSIMF1_OnSignalChanged1(IoSensor arg1, bool arg2)
        {

            if (arg2)
            {
                DeviceModel.TrigSafetytoSMIF1.SetTrigger(true,out _);
            }
            else
            {
                DeviceModel.TrigSafetytoSMIF1.SetTrigger(false,out _);
            }
        }

        #endregion
        /// <summary>
        /// Attached only for variant "005". It copies the CDA pressure switch level onto
        /// TrigCDAPressureOkToPM.
        /// </summary>
        private void SensorCDAPressureSW_OnSignalChanged(IoSensor arg1, bool arg2)
        {
            if (arg2)
            {
                DeviceModel.TrigCDAPressureOkToPM.SetTrigger(true, out _);
            }
            else
            {
                DeviceModel.TrigCDAPressureOkToPM.SetTrigger(false, out _);
            }
        }

        /// <summary>
        /// Only events at Alarm level are considered. Load-port alarms are filtered out so a
        /// load-port failure leaves a running system task alone, and every other alarm posts ERROR,
        /// which sets all task results to FAIL in fError.
        /// </summary>
        private void Instance_OnAlarmEvent(EventItem obj)
        {
            // 是alarm才VIEW 界面弹窗
            if (obj.Level == EventLevel.Alarm)
            {

                // LoadPort 的报警不转为系统 ERROR，避免 lp 任务中断未完成。
                if (!CheckIsLpAlarmInfo(obj))
                {
                    CheckToPostMsg(MSG.ERROR);
                }
            }
        }
        /// <summary>
        /// Classifies an alarm as a load-port alarm. With no source it matches only the
        /// UnloadFOUPFailed and LoadFOUPFailed event names; with a source, "LP2" matches by prefix
        /// and "LoadPort1" by substring, while "Robot" does not. Any exception, such as a null
        /// EventEnum, is logged and the alarm is treated as not load-port, so it still raises
        /// ERROR.
        /// </summary>
        public bool CheckIsLpAlarmInfo(EventItem obj)
        {
            try
            {

                if (string.IsNullOrEmpty(obj.Source))
                {
                    if (obj.EventEnum.Equals("UnloadFOUPFailed"))
                    {
                        return true;
                    }
                    if (obj.EventEnum.Equals("LoadFOUPFailed"))
                    {
                        return true;
                    }
                }
                else
                {
                    if (obj.Source.StartsWith("LP"))
                    {
                        return true;
                    }
                    if (obj.Source.Contains("LoadPort"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Opposite polarity to the pod-open handlers: a false reading, which the comment calls the
        /// not-extended state, turns TrigRBbusytoSIMF2 on, and a true reading turns it off. Each
        /// change is logged.
        /// </summary>
        private void SensorRBNotExtendSIMF2_OnSignalChanged(IoSensor arg1, bool arg2)
        {
            if (!arg2)//非伸出状态
            {
                DeviceModel.TrigRBbusytoSIMF2.SetTrigger(true, out _);
                LOG.Write($"SensorRBNotExtendSIMF2 signal change,set TrigRBbusytoSIMF2 signal on.");
            }
            else
            {
                DeviceModel.TrigRBbusytoSIMF2.SetTrigger(false, out _);
                LOG.Write($"SensorRBNotExtendSIM2 signal change,set TrigRBbusytoSIMF2 signal off.");
            }
        }

        /// <summary>
        /// Same inverted mapping as the SIMF2 handler, applied to TrigRBbusytoSIMF1.
        /// </summary>
        private void SensorRBNotExtendSIMF1_OnSignalChanged(IoSensor arg1, bool arg2)
        {
            if (!arg2)//非伸出状态
            {
                DeviceModel.TrigRBbusytoSIMF1.SetTrigger(true, out _);
                LOG.Write($"SensorRBNotExtendSIMF1 signal change,set TrigRBbusytoSIMF1 signal on.");
            }
            else
            {
                DeviceModel.TrigRBbusytoSIMF1.SetTrigger(false, out _);
                LOG.Write($"SensorRBNotExtendSIMF1 signal change,set TrigRBbusytoSIMF1 signal off.");
            }
        }
        /// <summary>
        ///GrattingSensor
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        private void SensorGratingSensorIN1_OnSignalChanged(IoSensor arg1, bool arg2)
        {
            // A false reading pauses the robot only while one of seven robot-moving states is
            // active; outside them the trigger is left as it is. A true reading always clears the
            // pause. The water-leak handler drives the same trigger, so a true reading here can
            // clear a pause that the other sensor requested.
            if (!arg2)//非感知
            {
                //只有在Robot运行状态才PauseRobot
                if (fsm.State == (int)RtState.Cycle || fsm.State == (int)RtState.Transferring || fsm.State == (int)RtState.Place || fsm.State == (int)RtState.Pick
                    || fsm.State == (int)RtState.PickExtend || fsm.State == (int)RtState.PlaceExtend || fsm.State == (int)RtState.Mapping)
                {
                    DeviceModel.TrigPauseResumetoRobot.SetTrigger(true, out _);
                }
            }
            else
            {
                DeviceModel.TrigPauseResumetoRobot.SetTrigger(false, out _);
            }
        }
        /// <summary>
        /// _SensorWaterLeakSW
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        private void SensorWaterLeakSW_OnSignalChanged(IoSensor arg1, bool arg2)
        {
            // For every variant except "005", this works like the grating sensor: a false reading
            // during a robot-moving state sets the pause trigger and a true reading clears it. For
            // "005", the level is copied to TrigWaterLeakOkToPM in any state instead.
            if (!arg2)//非感知
            {
                if (EFemNum != "005")
                {
                    //只有在Robot运行状态才PauseRobot
                    if (fsm.State == (int)RtState.Cycle || fsm.State == (int)RtState.Transferring || fsm.State == (int)RtState.Place || fsm.State == (int)RtState.Pick
                        || fsm.State == (int)RtState.PickExtend || fsm.State == (int)RtState.PlaceExtend || fsm.State == (int)RtState.Mapping)
                    {
                        DeviceModel.TrigPauseResumetoRobot.SetTrigger(true, out _);
                    }
                }
                else
                {
                    DeviceModel.TrigWaterLeakOkToPM.SetTrigger(false, out _);
                }

            }
            else
            {
                if (EFemNum != "005")
                {
                    DeviceModel.TrigPauseResumetoRobot.SetTrigger(false, out _);
                }
                else
                {
                    DeviceModel.TrigWaterLeakOkToPM.SetTrigger(true, out _);
                }
            }
        }

        /// <summary>
        /// SensorSMIF2PODOPEN
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        private void SensorSMIF2PODOPEN_OnSignalChanged(IoSensor arg1, bool arg2)
        {
            // Copies the pod-open level onto TrigSafetytoSMIF2 and logs each change; SMIF1 below
            // does the same for its own trigger.
            if (arg2)
            {
                DeviceModel.TrigSafetytoSMIF2.SetTrigger(true, out _);
                LOG.Write($"SensorSMIF2PODOPEN signal change,set TrigSafetytoSMIF2 signal on.");
            }
            else
            {
                DeviceModel.TrigSafetytoSMIF2.SetTrigger(false, out _);
                LOG.Write($"SensorSMIF2PODOPEN signal change,set TrigSafetytoSMIF2 signal off.");
            }
        }
        /// <summary>
        /// SensorSMIF1PODOPEN
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        private void SensorSMIF1PODOPEN_OnSignalChanged(IoSensor arg1, bool arg2)
        {
            if (arg2)
            {
                DeviceModel.TrigSafetytoSMIF1.SetTrigger(true, out _);
                LOG.Write($"SensorSMIF1PODOPEN signal change,set TrigSafetytoSMIF1 signal on.");
            }
            else
            {
                DeviceModel.TrigSafetytoSMIF1.SetTrigger(false, out _);
                LOG.Write($"SensorSMIF1PODOPEN signal change,set TrigSafetytoSMIF1 signal off.");
            }
        }

        /// <summary>
        /// Copies the PMB interlock level onto TrigSafetytoPMB and logs it. It is attached only for
        /// variant "001" and unknown codes, as is the PMA handler below.
        /// </summary>
        private void SensorPMBSystemInterlock_OnSignalChanged(IoSensor arg1, bool arg2)
        {
            if (arg2)
            {
                DeviceModel.TrigSafetytoPMB.SetTrigger(true, out _);
                LOG.Write($"SensorPMBSystemInterlock signal change,set TrigSafetytoPMB signal on.");
            }
            else
            {
                DeviceModel.TrigSafetytoPMB.SetTrigger(false, out _);
                LOG.Write($"SensorPMBSystemInterlock signal change,set TrigSafetytoPMB signal off.");
            }
        }

        private void SensorPMASystemInterlock_OnSignalChanged(IoSensor arg1, bool arg2)
        {
            if (arg2)
            {
                DeviceModel.TrigSafetytoPMA.SetTrigger(true, out _);
                LOG.Write($"SensorPMASystemInterlock signal change,set TrigSafetytoPMA signal on.");
            }
            else
            {
                DeviceModel.TrigSafetytoPMA.SetTrigger(false, out _);
                LOG.Write($"SensorPMASystemInterlock signal change,set TrigSafetytoPMA signal off.");
            }
        }

        /// <summary>
        /// The state machine must exist before the data items, whose lambdas read fsm.State when
        /// polled. Device enable flags are loaded before they are published, and the robot
        /// reference is taken for GetMoveManager and FsmChangeCassette. Manual mode and a cleared
        /// Running flag are the starting point.
        /// </summary>
        public void InitRouterManager()
        {
            BuildTransitionTable();

            InitModuleInstallment();

            SubscribeDataVariable();

            SubscribeOperation();

            _robot = DEVICE.GetDevice<RobotBaseDevice>(ModuleName.Robot.ToString());

            Running = false;

            IsAutoMode = false;
        }

        private void BuildTransitionTable()
        {
            // The machine starts in Init. A handler that returns true moves it to the transition's
            // target state, and false leaves it where it is; all start and monitor handlers below
            // follow this rule.
            fsm = new StateMachine<RouteManager>(Name, (int)RtState.Init, 50);//能执行哪些动作

            // MSG.Init leaves Init for Idle without homing anything.
            Transition(RtState.Init, (int)MSG.Init, null, RtState.Idle);

            // HOME is accepted from Init, Idle and Error. fStartInit returns false if the routine
            // ends at once, so the state does not change in that case.
            Transition(RtState.Init, (int)MSG.HOME, fStartInit, RtState.Initializing);
            Transition(RtState.Idle, (int)MSG.HOME, fStartInit, RtState.Initializing);
            Transition(RtState.Error, (int)MSG.HOME, fStartInit, RtState.Initializing);

            // Each timer tick polls the init routine. DONE and FAIL both return true, so a failed
            // init still ends in Idle here, and ABORT returns to Init without a handler.
            Transition(RtState.Initializing, (int)Aitex.Core.RT.Fsm.FSM_MSG.TIMER, fInit, RtState.Idle);
            Transition(RtState.Initializing, (int)MSG.ERROR, fError, RtState.Error);
            Transition(RtState.Initializing, (int)MSG.ABORT, null, RtState.Init);

            // Entering Idle runs fIdle, which clears every task result.
            EnterExitTransition(RtState.Idle, fIdle, Aitex.Core.RT.Fsm.FSM_MSG.NONE);

            // RESET is registered for every state, but fStartReset returns true only in Error, so
            // it leaves only Error for Idle. In other states it still clears errors and resets
            // load ports.
            AnyStateTransition(MSG.RESET, fStartReset, RtState.Idle);
            // ERROR and the FSM ALARM message move any state to Error after fError marks every
            // tracked task FAIL.
            AnyStateTransition(MSG.ERROR, fError, RtState.Error);
            AnyStateTransition((int)Aitex.Core.RT.Fsm.FSM_MSG.ALARM, fError, (int)RtState.Error);

            // Maintenance returns to Idle only through SetManualMode; RESET does not leave it,
            // because fStartReset only succeeds in Error.
            Transition(RtState.Maintenance, MSG.SetManualMode, null, RtState.Idle);

            // Maintenance can be entered from any state, including while a transfer or cycle is
            // running.
            AnyStateTransition(MSG.SetMaintenanceMode, fSetMaintenanceMode, RtState.Maintenance);

            // Mode changes are only accepted in Idle and leave the machine in Idle.
            Transition(RtState.Idle, MSG.SetAutoMode, fSetAutoMode, RtState.Idle);
            Transition(RtState.Idle, MSG.SetManualMode, fSetManualMode, RtState.Idle);

            // Load-port commands are accepted only in Idle. They are forwarded to the port's own
            // entity and the machine stays Idle, so their progress is not tracked in this table.
            Transition(RtState.Idle, MSG.LOAD, fLoad, RtState.Idle);
            Transition(RtState.Idle, MSG.ReadAndLoad, fReadAndLoad, RtState.Idle);
            Transition(RtState.Idle, MSG.UNLOAD, fUnload, RtState.Idle);
            Transition(RtState.Idle, MSG.ReadID, fReadID, RtState.Idle);
            Transition(RtState.Idle, MSG.WriteID, fWriteID, RtState.Idle);
            // SetSpeed moves to SettingSpeed, and the timer transition returns to Idle once the
            // speed routine reports DONE or FAIL.
            Transition(RtState.Idle, MSG.SetSpeed, fStartSetSpeed, RtState.SettingSpeed);
            Transition(RtState.SettingSpeed, (int)Aitex.Core.RT.Fsm.FSM_MSG.TIMER, fSetSpeed, RtState.Idle);

            // Mapping can start from Init as well as Idle. A cassette change on the mapped port
            // sends it to Error.
            Transition(RtState.Idle, MSG.MapWafer, FsmStartMapWafer, RtState.Mapping);
            Transition(RtState.Init, MSG.MapWafer, FsmStartMapWafer, RtState.Mapping);
            Transition(RtState.Mapping, (int)Aitex.Core.RT.Fsm.FSM_MSG.TIMER, FsmMonitorWaferMapping, RtState.Idle);
            //interrupt wafer mapping transferring
            Transition(RtState.Mapping, (int)MSG.ChangeCassette, FsmChangeCassette, RtState.Error);
            // MoveWafer and ReturnWafer both use Transferring and the same fTransfer monitor; only
            // the start handler differs.
            Transition(RtState.Idle, MSG.MoveWafer, fStartTransfer, RtState.Transferring);
            Transition(RtState.Transferring, (int)Aitex.Core.RT.Fsm.FSM_MSG.TIMER, fTransfer, RtState.Idle);
            Transition(RtState.Transferring, (int)MSG.ABORT, fAbortTransfer, RtState.Idle);
            // The exit handler runs on every way out of Transferring: completion, ABORT, a
            // cassette change or an error.
            EnterExitTransition(RtState.Transferring, null, Aitex.Core.RT.Fsm.FSM_MSG.NONE, fExitTransfer);
            Transition(RtState.Idle, MSG.ReturnWafer, fStartReturn, RtState.Transferring);
            Transition(RtState.Transferring, (int)Aitex.Core.RT.Fsm.FSM_MSG.TIMER, fTransfer, RtState.Idle);

            // FsmChangeCassette returns true only for a port involved in the current work, so a
            // change on an unrelated port leaves the state as it is.
            Transition(RtState.Transferring, (int)MSG.ChangeCassette, FsmChangeCassette, RtState.Error);

            // A cycle runs until its monitor reports DONE. Stop keeps the state at Cycle while
            // fCycleStop stops the cycle manager, and ABORT goes straight to Idle.
            Transition(RtState.Idle, MSG.StartCycle, fStartCycle, RtState.Cycle);
            Transition(RtState.Cycle, (int)Aitex.Core.RT.Fsm.FSM_MSG.TIMER, fCycle, RtState.Idle);
            Transition(RtState.Cycle, MSG.Stop, fCycleStop, RtState.Cycle);
            // The enter handler logs the start, and the exit handler stops the cycle and may
            // restore blade enables on every way out of Cycle.
            EnterExitTransition(RtState.Cycle, FsmEnterCycle, Aitex.Core.RT.Fsm.FSM_MSG.NONE, FsmExitCycle);
            Transition(RtState.Cycle, MSG.ABORT, fAbortRunProcess, RtState.Idle);
            Transition(RtState.Cycle, (int)MSG.ChangeCassette, FsmChangeCassette, RtState.Error);
            // A robot completion polls the cycle again immediately instead of waiting for the next
            // tick. Its target is Cycle, so moving to Idle is left to the TIMER transition.
            Transition(RtState.Cycle, MSG.RobotActionDone, fCycle, RtState.Cycle);

            // Pick and Place have a start, timer monitor, ABORT and cassette-change transition.
            // The extended variants below have no cassette-change entry.
            Transition(RtState.Idle, MSG.Pick, FsmStartRobotPick, RtState.Pick);
            Transition(RtState.Pick, (int)Aitex.Core.RT.Fsm.FSM_MSG.TIMER, FsmMonitorPick, RtState.Idle);
            Transition(RtState.Pick, MSG.ABORT, FsmAbortTask, RtState.Idle);
            Transition(RtState.Pick, (int)MSG.ChangeCassette, FsmChangeCassette, RtState.Error);

            Transition(RtState.Idle, MSG.Place, FsmStartRobotPlace, RtState.Place);
            Transition(RtState.Place, (int)Aitex.Core.RT.Fsm.FSM_MSG.TIMER, FsmMonitorPlace, RtState.Idle);
            Transition(RtState.Place, MSG.ABORT, FsmAbortTask, RtState.Idle);
            Transition(RtState.Place, (int)MSG.ChangeCassette, FsmChangeCassette, RtState.Error);

            Transition(RtState.Idle, MSG.MPNTPick, FsmStartRobotMpntPick, RtState.PickExtend);
            Transition(RtState.PickExtend, (int)Aitex.Core.RT.Fsm.FSM_MSG.TIMER, FsmMonitorMpntPick, RtState.Idle);
            Transition(RtState.PickExtend, MSG.ABORT, FsmAbortTask, RtState.Idle);
            Transition(RtState.Idle, MSG.MPNTPlace, FsmStartRobotMpntPlace, RtState.PlaceExtend);
            Transition(RtState.PlaceExtend, (int)Aitex.Core.RT.Fsm.FSM_MSG.TIMER, FsmMonitorMpntPlace, RtState.Idle);
            Transition(RtState.PlaceExtend, MSG.ABORT, FsmAbortTask, RtState.Idle);
        }
        //初始化加载页面上各个设备是否启动
        private void InitModuleInstallment()
        {
            // A missing configuration item counts as disabled (true). The values are cached once
            // here, while the IsEnable data items below publish their negation.
            IsBufferDisable = SC.ContainsItem("System.BufferDisable") ? SC.GetValue<bool>("System.BufferDisable") : true;

            IsBuffer1Disable = SC.ContainsItem("System.Buffer1Disable") ? SC.GetValue<bool>("System.Buffer1Disable") : true;

            IsBuffer2Disable = SC.ContainsItem("System.Buffer2Disable") ? SC.GetValue<bool>("System.Buffer2Disable") : true;

            IsAligner1Disable = SC.ContainsItem("System.Aligner1Disable") ? SC.GetValue<bool>("System.Aligner1Disable") : true;

            IsAligner2Disable = SC.ContainsItem("System.Aligner2Disable") ? SC.GetValue<bool>("System.Aligner2Disable") : true;

            IsPMADisable = SC.ContainsItem("System.PMADisable") ? SC.GetValue<bool>("System.PMADisable") : true;

            IsPMBDisable = SC.ContainsItem("System.PMBDisable") ? SC.GetValue<bool>("System.PMBDisable") : true;

            IsCoolingBuffer1Disable = SC.ContainsItem("System.CoolingBuffer1Disable") ? SC.GetValue<bool>("System.CoolingBuffer1Disable") : true;

            IsCoolingBuffer2Disable = SC.ContainsItem("System.CoolingBuffer2Disable") ? SC.GetValue<bool>("System.CoolingBuffer2Disable") : true;

            IsLP1Disable = SC.ContainsItem("LoadPort.LP1.Disable") ? SC.GetValue<bool>("LoadPort.LP1.Disable") : true;

            IsLP2Disable = SC.ContainsItem("LoadPort.LP2.Disable") ? SC.GetValue<bool>("LoadPort.LP2.Disable") : true;
        }
        //订阅数据变量
        private void SubscribeDataVariable()
        {
            // Each lambda is evaluated when the item is polled, not now. SystemIdle is true in
            // both Idle and Init, while System.IsIdle is true only in Idle.
            DATA.Subscribe(ModuleName.System.ToString(), "RTStatus", () => fsm.State);
            DATA.Subscribe(ModuleName.System.ToString(), "SystemIdle", () => IsIdle || IsInit);
            DATA.Subscribe(ModuleName.System.ToString(), "SystemRunning", () => IsRunning);
            DATA.Subscribe(ModuleName.System.ToString(), "SystemAlarm", () => IsError);

            // Null-safe: before any mover is set, the item reads false.
            DATA.Subscribe(ModuleName.System.ToString(), "IsProcessPaused", () => _mover != null && _mover.IsPaused);
            DATA.Subscribe(ModuleName.System.ToString(), "FFUOk", () => IsFFUOk);

            DATA.Subscribe($"{ModuleName.System}.{"AlarmEvent"}", EV.GetAlarmEvent);

            DATA.Subscribe($"System.IsAlarm", () => IsError);
            DATA.Subscribe($"System.IsManualMode", () => !IsAutoMode);
            DATA.Subscribe($"System.IsAutoMode", () => IsAutoMode);
            DATA.Subscribe($"System.IsMaintenanceMode", () => IsMaintenanceMode);
            DATA.Subscribe($"System.IsRunning", () => IsRunning);
            DATA.Subscribe($"System.IsIdle", () => IsIdle);
            DATA.Subscribe($"System.IsNoRunning", () => !IsRunning);
            // These read configuration live on each poll, whereas CoolingBuffer1.IsEnable and
            // similar items use the value cached by InitModuleInstallment and do not follow later
            // configuration changes.
            DATA.Subscribe($"System.CoolingBuffer1Disable", () => SC.GetValue<bool>("System.CoolingBuffer1Disable"));
            DATA.Subscribe($"System.CoolingBuffer2Disable", () => SC.GetValue<bool>("System.CoolingBuffer2Disable"));
            DATA.Subscribe($"System.Aligner1Disable", () => SC.GetValue<bool>("System.Aligner1Disable"));
            DATA.Subscribe($"System.Aligner2Disable", () => SC.GetValue<bool>("System.Aligner2Disable"));

            // Thickness strings are read live from configuration. The SetWaferThick and
            // SetWaferThin operations write the same CarrierInfo keys, so a change there shows up
            // here on the next poll.
            DATA.Subscribe($"LP1.WaferThickness", () => SC.GetStringValue("CarrierInfo.LP1ThicknessType"));
            DATA.Subscribe($"LP2.WaferThickness", () => SC.GetStringValue("CarrierInfo.LP2ThicknessType"));

            DATA.Subscribe($"Cooling1.WaferThickness", () => SC.GetStringValue("CarrierInfo.CoolingBuffer1ThicknessType"));
            DATA.Subscribe($"Cooling2.WaferThickness", () => SC.GetStringValue("CarrierInfo.CoolingBuffer2ThicknessType"));

            DATA.Subscribe($"LL1.WaferThickness", () => SC.GetStringValue("CarrierInfo.LL1ThicknessType"));
            DATA.Subscribe($"LL2.WaferThickness", () => SC.GetStringValue("CarrierInfo.LL2ThicknessType"));
            DATA.Subscribe($"Buffer1.WaferThickness", () => SC.GetStringValue("CarrierInfo.Buffer1ThicknessType"));
            DATA.Subscribe($"Buffer2.WaferThickness", () => SC.GetStringValue("CarrierInfo.Buffer2ThicknessType"));
            DATA.Subscribe($"Aligner1.WaferThickness", () => SC.GetStringValue("CarrierInfo.Aligner1ThicknessType"));
            DATA.Subscribe($"Aligner2.WaferThickness", () => SC.GetStringValue("CarrierInfo.Aligner2ThicknessType"));
            DATA.Subscribe($"Upper.WaferThickness", () => SC.GetStringValue("CarrierInfo.UpperThicknessType"));
            DATA.Subscribe($"Lower.WaferThickness", () => SC.GetStringValue("CarrierInfo.LowerThicknessType"));



            DATA.Subscribe($"System.IsEnableBufferMap", () => SC.GetValue<bool>("System.IsEnableBufferMap"));
            DATA.Subscribe($"System.IsEnableIdentifyThickness", () => SC.GetValue<bool>("System.IsEnableIdentifyThickness"));
            DATA.Subscribe($"System.IsEnableMultiWaferSize", () => SC.GetValue<bool>("System.IsEnableMultiWaferSize"));
            DATA.Subscribe($"System.IsEnableMultiWaferSizeShow", () => SC.GetValue<bool>("System.IsEnableMultiWaferSizeShow"));
            DATA.Subscribe($"System.IsSlotShowOpposite", () => SC.GetValue<bool>("System.IsSlotShowOpposite"));

            DATA.Subscribe($"System.ClearEventLogEnable", () => ClearEventLogEnable);

            // Attaches the robot completion callback at this point, so robot notifications reach
            // this machine from construction onward.
            RobotBaseDevice robot = DEVICE.GetDevice<RobotBaseDevice>(ModuleName.Robot.ToString());
            robot.ActionDone += Robot_ActionDone;

            DATA.Subscribe($"LP1.IsEnable", () => !IsLP1Disable);
            DATA.Subscribe($"LP2.IsEnable", () => !IsLP2Disable);
            DATA.Subscribe($"Aligner1.IsEnable", () => !IsAligner1Disable);
            DATA.Subscribe($"Aligner2.IsEnable", () => !IsAligner2Disable);
            DATA.Subscribe($"Buffer.IsEnable", () => !IsBufferDisable);
            DATA.Subscribe($"Buffer1.IsEnable", () => !IsBuffer1Disable);
            DATA.Subscribe($"Buffer2.IsEnable", () => !IsBuffer2Disable);
            DATA.Subscribe($"CoolingBuffer1.IsEnable", () => !IsCoolingBuffer1Disable);
            DATA.Subscribe($"CoolingBuffer2.IsEnable", () => !IsCoolingBuffer2Disable);

            DATA.Subscribe($"PMA.IsEnable", () => !IsPMADisable);
            DATA.Subscribe($"PMB.IsEnable", () => !IsPMBDisable);
        }

        /// <summary>
        /// Acts only in Cycle, where it logs and posts LoadPortActionDone through CheckToPostMsg;
        /// in other states it does nothing.
        /// </summary>
        private void Lp_ActionDone(bool obj)
        {
            if (fsm.State == (int)RtState.Cycle)
            {
                EV.PostInfoLog(ModuleName.System.ToString(), "Notified LoadPort action done");
                CheckToPostMsg(MSG.LoadPortActionDone);
            }
        }

        /// <summary>
        /// In Cycle, a completion polls the cycle early through RobotActionDone. A failed action
        /// (false) during Pick or Place posts ERROR; the extended pick and place states are not
        /// covered.
        /// </summary>
        private void Robot_ActionDone(bool obj)
        {
            if (fsm.State == (int)RtState.Cycle)
            {
                EV.PostInfoLog(ModuleName.System.ToString(), "Notified robot action done");
                CheckToPostMsg(MSG.RobotActionDone);
            }

            if (!obj && (fsm.State == (int)RtState.Pick || fsm.State == (int)RtState.Place))
            {
                CheckToPostMsg(MSG.ERROR);
            }
        }
        /// <summary>
        /// 加载页面操作指令-设备编程控制
        /// </summary>
        private void SubscribeOperation()
        {
            // Each operation name maps to a handler whose bool result goes back to the caller.
            // Most handlers use CheckToPostMsg, which refuses and posts a message when the current
            // state has no transition for the MSG.
            OP.Subscribe("CreatWafer", InvokeCreateWafer);//强制创建晶圆属性，创建后才能同步。

            OP.Subscribe("DeleteWafer", InvokeDeleteWafer);

            OP.Subscribe(OperationName.ResetRouteManager, InvokeResetRouteManager);

            OP.Subscribe("HomeUnit", InvokeHomeUnit);

            OP.Subscribe("LoadFoup", InvokeLoadFoup);

            OP.Subscribe("UnloadFoup", InvokeUnloadFoup);

            OP.Subscribe("ReadFoupID", InvokeReadFoupID);

            OP.Subscribe("WriteFoupID", InvokeWriteFoupID);

            OP.Subscribe("MoveWafer", InvokeMoveWafer);

            OP.Subscribe("ReturnWafer", InvokeReturnWafer);

            OP.Subscribe("MultiMoveWafer", InvokeMultiMoveWafer);//新增

            OP.Subscribe("Stop", InvokeStop);

            OP.Subscribe("Benchmark", InvokeBenchmark);
            OP.Subscribe("System.StartCycle", InvokeCycle);

            OP.Subscribe("SetAutoMode", InvokeSetAutoMode);

            OP.Subscribe("SetManualMode", InvokeSetManualMode);

            OP.Subscribe("HomeAll", InvokeHomeAll);

            OP.Subscribe("AbortHomeAll", InvokeAbortHomeAll);

            OP.Subscribe("SelectRecipe", InvokeSelectRecipe);

            // With two or more arguments the first two are passed on, otherwise only the first; an
            // empty argument array throws on args[0].
            OP.Subscribe("StartRecipe", (cmd, args) =>
            {
                if (args.Length > 1)
                {
                    return CheckToPostMsg(MSG.StartRecipe, args[0], args[1]);
                }
                 return CheckToPostMsg(MSG.StartRecipe, args[0]);
            });

            OP.Subscribe("PauseRecipe", InvokePauseRecipe);

            OP.Subscribe("ResumeRecipe", InvokeResumeRecipe);

            OP.Subscribe("StopRecipe", InvokeStopRecipe);

            OP.Subscribe("MapWafer", InvokeMapWafer);

            OP.Subscribe(ModuleName.System.ToString() + ".Reset", InvokeSystemReset);

            // "Lower" sets robot slot 0 and "Upper" robot slot 1. A buffer module has every valid
            // slot resized and its size saved in configuration, for example
            // System.Buffer1WaferSize = 3. Any other module has only slot 0 changed and nothing
            // saved.
            OP.Subscribe("System.SetWaferSize3", (cmd, args) =>//强制设置待机页面模块尺寸，各个模块单独设置尺寸
            {
                string module = (string)args[0];
                if (module == "Lower")
                {
                    Singleton<WaferManager>.Instance.UpdateWaferSize(ModuleName.Robot, 0, WaferSize.Wafer3Inch);
                    return true;
                }
                if (module == "Upper")
                {
                    Singleton<WaferManager>.Instance.UpdateWaferSize(ModuleName.Robot, 1, WaferSize.Wafer3Inch);
                    return true;
                }
                if (ModuleHelper.IsBuffer(ModuleHelper.Converter(module)))
                {
                    BufferStation buffer = DEVICE.GetDevice<BufferStation>(module);
                    if (buffer != null)
                    {
                        for (int i = 0; i < buffer.ValidSlotsNumber; i++)
                        {
                            Singleton<WaferManager>.Instance.UpdateWaferSize(ModuleHelper.Converter(module), i, WaferSize.Wafer3Inch);
                        }

                    }
                    SC.SetItemValue($"System.{module}WaferSize", 3);
                    return true;
                }
                Singleton<WaferManager>.Instance.UpdateWaferSize(ModuleHelper.Converter(module), 0, WaferSize.Wafer3Inch);
                return true;
            });

            // Same steps as SetWaferSize3, with 4-inch wafers and 4 saved for buffers.
            OP.Subscribe("System.SetWaferSize4", (cmd, args) =>
            {
                string module = (string)args[0];
                if (module == "Lower")
                {
                    Singleton<WaferManager>.Instance.UpdateWaferSize(ModuleName.Robot, 0, WaferSize.Wafer4Inch);
                    return true;
                }
                if (module == "Upper")
                {
                    Singleton<WaferManager>.Instance.UpdateWaferSize(ModuleName.Robot, 1, WaferSize.Wafer4Inch);
                    return true;
                }
                if (ModuleHelper.IsBuffer(ModuleHelper.Converter(module)))
                {
                    BufferStation buffer = DEVICE.GetDevice<BufferStation>(module);
                    if (buffer != null)
                    {
                        for (int i = 0; i < buffer.ValidSlotsNumber; i++)
                        {
                            Singleton<WaferManager>.Instance.UpdateWaferSize(ModuleHelper.Converter(module), i, WaferSize.Wafer4Inch);
                        }

                    }
                    SC.SetItemValue($"System.{module}WaferSize", 4);
                    return true;
                }
                Singleton<WaferManager>.Instance.UpdateWaferSize(ModuleHelper.Converter(module), 0, WaferSize.Wafer4Inch);
                return true;
            });

            // Same steps as SetWaferSize3, with 6-inch wafers and 6 saved for buffers.
            OP.Subscribe("System.SetWaferSize6", (cmd, args) =>
            {
                string module = (string)args[0];
                if (module == "Lower")
                {
                    Singleton<WaferManager>.Instance.UpdateWaferSize(ModuleName.Robot, 0, WaferSize.Wafer6Inch);
                    return true;
                }
                if (module == "Upper")
                {
                    Singleton<WaferManager>.Instance.UpdateWaferSize(ModuleName.Robot, 1, WaferSize.Wafer6Inch);
                    return true;
                }
                if (ModuleHelper.IsBuffer(ModuleHelper.Converter(module)))
                {
                    BufferStation buffer = DEVICE.GetDevice<BufferStation>(module);
                    if (buffer != null)
                    {
                        for (int i = 0; i < buffer.ValidSlotsNumber; i++)
                        {
                            Singleton<WaferManager>.Instance.UpdateWaferSize(ModuleHelper.Converter(module), i, WaferSize.Wafer6Inch);
                        }

                    }
                    SC.SetItemValue($"System.{module}WaferSize", 6);
                    return true;
                }
                Singleton<WaferManager>.Instance.UpdateWaferSize(ModuleHelper.Converter(module), 0, WaferSize.Wafer6Inch);
                return true;
            });
            // Same steps as SetWaferSize3, with 8-inch wafers and 8 saved for buffers.
            OP.Subscribe("System.SetWaferSize8", (cmd, args) =>
            {
                string module = (string)args[0];
                if (module == "Lower")
                {
                    Singleton<WaferManager>.Instance.UpdateWaferSize(ModuleName.Robot, 0, WaferSize.Wafer8Inch);
                    return true;
                }
                if (module == "Upper")
                {
                    Singleton<WaferManager>.Instance.UpdateWaferSize(ModuleName.Robot, 1, WaferSize.Wafer8Inch);
                    return true;
                }
                if (ModuleHelper.IsBuffer(ModuleHelper.Converter(module)))
                {
                    BufferStation buffer = DEVICE.GetDevice<BufferStation>(module);
                    if (buffer != null)
                    {
                        for (int i = 0; i < buffer.ValidSlotsNumber; i++)
                        {
                            Singleton<WaferManager>.Instance.UpdateWaferSize(ModuleHelper.Converter(module), i, WaferSize.Wafer8Inch);
                        }

                    }
                    SC.SetItemValue($"System.{module}WaferSize", 8);
                    return true;
                }
                Singleton<WaferManager>.Instance.UpdateWaferSize(ModuleHelper.Converter(module), 0, WaferSize.Wafer8Inch);
                return true;
            });

            // The module name becomes part of the key: "LP1" writes CarrierInfo.LP1ThicknessType,
            // which the LP1.WaferThickness data item reads.
            OP.Subscribe("System.SetWaferThick", (cmd, args) =>
            {
                string module = (string)args[0];
                SC.SetItemValueFromString($"CarrierInfo.{module}ThicknessType", WaferThickness.THICK.ToString());//设置为THICK
                return true;
            });

            OP.Subscribe("System.SetWaferThin", (cmd, args) =>//强制设置模块晶圆厚度
            {
                string module = (string)args[0];
                SC.SetItemValueFromString($"CarrierInfo.{module}ThicknessType", WaferThickness.THIN.ToString());//设置为THIN
                return true;
            });
            // Writes LoadPort.{module}.SlotsNumber; the module name must match the load-port
            // configuration section, for example "LP1".
            OP.Subscribe("System.SetSlot13", (cmd, args) =>//强制设置13Slot
            {
                string module = (string)args[0];
                SC.SetItemValue($"LoadPort.{module}.SlotsNumber", 13);
                return true;
            });

            OP.Subscribe("System.SetSlot25", (cmd, args) =>//强制设置25Slot
            {
                string module = (string)args[0];
                SC.SetItemValue($"LoadPort.{module}.SlotsNumber", 25);
                return true;
            });
            // Only clears the flag; nothing else is reset here.
            OP.Subscribe($"System.ClearEventLogEnable", (cmd, args) =>
            {
                ClearEventLogEnable = false;
                return true;
            });
        }
        /// <summary>
        /// “Map”指令操作
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        /// <returns></returns>
        private bool InvokeMapWafer(string arg1, object[] arg2)
        {
            // Passes the module name as a string; FsmStartMapWafer hands the whole parameter array
            // to the mapping routine.
            return CheckToPostMsg(MSG.MapWafer, arg2[0].ToString());
        }
        /// <summary>
        /// “StopRecipe”指令操作
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        /// <returns></returns>
        private bool InvokeStopRecipe(string arg1, object[] arg2)
        {
            return CheckToPostMsg(MSG.StopRecipe);
        }
        /// <summary>
        /// Accepts the command and reports success without posting any message; PauseRecipe and
        /// SelectRecipe below do the same.
        /// </summary>
        private bool InvokeResumeRecipe(string arg1, object[] arg2)
        {
            return true;
        }

        private bool InvokePauseRecipe(string arg1, object[] arg2)
        {
            return true;
        }

        private bool InvokeSelectRecipe(string arg1, object[] arg2)
        {
            return true;
        }

        private bool InvokeAbortHomeAll(string arg1, object[] arg2)
        {
            // In Initializing, ABORT returns to Init without a handler; in states without an ABORT
            // transition the request is refused.
            return CheckToPostMsg(MSG.ABORT);
        }

        private bool InvokeHomeAll(string arg1, object[] arg2)
        {
            return CheckToPostMsg(MSG.HOME);
        }

        private bool InvokeSetManualMode(string arg1, object[] arg2)
        {
            return CheckToPostMsg(MSG.SetManualMode);
        }
        private bool InvokeSetAutoMode(string arg1, object[] arg2)
        {
            // Robot, load-port and arm checks must pass before SetAutoMode is even posted; each
            // failure posts its own message.
            if (!CheckEnableAuto())
            {
                return false;
            }
            return CheckToPostMsg(MSG.SetAutoMode);
        }

        private bool InvokeCycle(string arg1, object[] arg2)
        {
            // Refuses while either arm holds a wafer. The three arguments become source,
            // destination and slot list in fStartCycle. The auto-mode check in CheckMsg is not
            // applied on this path.
            if (!checkCycle(out string reason))
            {
                EV.PostWarningLog(ModuleName.System.ToString(), "Can not start cycle, " + reason);
                return false;
            }
            return CheckToPostMsg(MSG.StartCycle, arg2[0], arg2[1], arg2[2]);
        }

        private bool InvokeBenchmark(string arg1, object[] arg2)
        {
            if (!checkCycle(out string reason))
            {
                EV.PostWarningLog(ModuleName.System.ToString(), "Can not start cycle, " + reason);
                return false;
            }
            // The extra "Benchmark" argument is passed with the message, but fStartCycle reads
            // only the first three parameters.
            return CheckToPostMsg(MSG.StartCycle, arg2[0], arg2[1], arg2[2], "Benchmark");
        }

        private bool InvokeStop(string arg1, object[] arg2)
        {
            return CheckToPostMsg(MSG.Stop);
        }
        private bool InvokeMultiMoveWafer(string arg1, object[] arg2)
        {
            // Clears Running before validating. CheckMultiMove checks the given slots for Blade1
            // and the next slots up for Blade2.
            Running = false;
            string reason = "";
            // indexer需要检查两个slot信物。原则上支持单片，也支持双片传盘。
            bool bMove = CheckMultiMove(out reason, arg2);
            if (bMove)
            {
                MoveType type = (MoveType)arg2[0];
                MoveOption option = (MoveOption)arg2[1];
                Hand hand = (Hand)arg2[2];
                ModuleName source = (ModuleName)arg2[3];
                int sourceSlot = (int)arg2[4];
                ModuleName dest = (ModuleName)arg2[5];
                int destSlot = (int)arg2[6];

                // For a single move the second set copies the first, so the posted message always
                // has eleven parameters.
                ModuleName source2 = (ModuleName)arg2[3];
                int sourceSlot2 = (int)arg2[4];
                ModuleName dest2 = (ModuleName)arg2[5];
                int destSlot2 = (int)arg2[6];


                if (type != MoveType.SingleMove)
                {
                    //interrupt wafer transferring
                    source2 = (ModuleName)arg2[7];
                    sourceSlot2 = (int)arg2[8];
                    dest2 = (ModuleName)arg2[9];
                    destSlot2 = (int)arg2[10];
                }

                // Posts MoveWafer directly, the same message id used by single moves, so both
                // start through fStartTransfer.
                _taskState[arg1] = Result.RUN;

                PostMsg(MSG.MoveWafer, type, option, hand, source, sourceSlot, dest, destSlot, source2, sourceSlot2, dest2, destSlot2);

            }
            else
            {
                _taskState[arg1] = Result.FAIL;

                return false;
            }

            return true;
        }
        private bool InvokeReturnWafer(string arg1, object[] arg2)
        {
            return CheckToPostMsg(MSG.ReturnWafer);
        }
        /// <summary>
        /// 加载页面指令MoveWafer操作
        /// </summary>
        /// <param name="arg1">传入的值为Fromat,SourceSlot,CaseNo（task名称）</param>
        /// <param name="args"></param>
        /// <returns></returns>
        public bool InvokeMoveWafer(string arg1, object[] args)
        {
            // Argument layout is type, option, hand, source, source slot, destination, destination
            // slot, followed for non-single moves by a second source, slot, destination and slot
            // (eleven entries). checkMove posts its own warning when it refuses.
            Running = false;

            string reason = "";
            bool moveCk = checkMove(out reason, args);//检查传入的指令是否合法
            if (moveCk)
            {
                MoveType type = (MoveType)args[0];
                MoveOption option = (MoveOption)args[1];
                Hand hand = (Hand)args[2];
                ModuleName source = (ModuleName)args[3];
                int sourceSlot = (int)args[4];
                ModuleName dest = (ModuleName)args[5];
                int destSlot = (int)args[6];

                // For a single move the second set copies the first, so fStartTransfer always
                // receives eleven parameters.
                ModuleName source2 = (ModuleName)args[3];
                int sourceSlot2 = (int)args[4];
                ModuleName dest2 = (ModuleName)args[5];
                int destSlot2 = (int)args[6];


                if (type != MoveType.SingleMove)
                {
                    //interrupt wafer transferring
                    source2 = (ModuleName)args[7];
                    sourceSlot2 = (int)args[8];
                    dest2 = (ModuleName)args[9];
                    destSlot2 = (int)args[10];
                }

                // The state is checked here before posting, so a refused move records FAIL under
                // this task name and explains the state in a message.
                if (fsm.FindTransition(fsm.State, (int)MSG.MoveWafer))
                {
                    _taskState[arg1] = Result.RUN;

                    PostMsg(MSG.MoveWafer, type, option, hand, source, sourceSlot, dest, destSlot, source2, sourceSlot2, dest2, destSlot2);
                }
                else
                {
                    _taskState[arg1] = Result.FAIL;
                    EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultMessage, $"{Name} is in {(RtState)fsm.State} state，can not do {MSG.MoveWafer}");
                }
            }
            else
            {
                _taskState[arg1] = Result.FAIL;
            }

            // Always returns true, even when the check fails. The failure is reported only through
            // the FAIL entry for this task name and the warning that checkMove or the state check
            // posts.
            return true;
        }

        private bool InvokeWriteFoupID(string arg1, object[] arg2)
        {
            return true;
        }

        private bool InvokeReadFoupID(string arg1, object[] arg2)
        {
            // fReadID casts the first argument to ModuleName, so the caller must pass a ModuleName
            // value, not a string.
            return CheckToPostMsg(MSG.ReadID, arg2[0]);
        }

        /// <summary>
        /// 执行UNLOAD的操作
        /// </summary>
        /// <param name="arg1">传入值，LP1/LP2</param>
        /// <param name="arg2"></param>
        /// <returns></returns>
        private bool InvokeUnloadFoup(string arg1, object[] arg2)
        {
            // fUnload casts arg2[0] to ModuleName, so a string port name would fail there.
            return CheckToPostMsg(MSG.UNLOAD, arg2[0]);
        }
        /// <summary>
        /// 执行LOAD的操作
        /// </summary>
        /// <param name="arg1">传入值，如LP1（某个Port）</param>
        /// <param name="arg2"></param>
        /// <returns></returns>
        private bool InvokeLoadFoup(string arg1, object[] arg2)
        {
            // Like unload, the port argument must already be a ModuleName.
            return CheckToPostMsg(MSG.LOAD, arg2[0]);

        }

        /// <summary>
        ///例如INIT。
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        /// <returns></returns>
        private bool InvokeHomeUnit(string arg1, object[] arg2)
        {
            // The argument must name the load port module to home.
            return Post(ModuleHelper.Converter(arg2[0].ToString()), LoadPortEntity.MSG.HOME);
        }

        /// <summary>
        /// A numeric value outside 1–3 gets a warning but is still posted: "5" warns and then posts
        /// 5. A non-numeric value is refused with a warning and returns false. The string is parsed
        /// a second time for the posted value.
        /// </summary>
        private bool InvokeSetSpeed(string arg1, object[] args)
        {
            int speed = 3;

            if (int.TryParse((string)args[0], out speed))
            {
                if (speed > 3 || speed < 1)
                {
                    EV.PostWarningLog(ModuleName.Robot.ToString(), "Error Parameter,speed should be range in 1, 3");
                }
                PostMsg(MSG.SetSpeed, int.Parse((string)args[0]));

                return true;
            }

            EV.PostWarningLog(ModuleName.Robot.ToString(), $"invalid parameters. {args[0]}");

            return false;
        }

        private bool InvokeResetRouteManager(string arg1, object[] arg2)
        {
            // Posts RESET without a state check, since RESET is registered for every state.
            PostMsg(MSG.RESET);

            return true;
        }
        /// <summary>
        /// 删除Wafer
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool InvokeDeleteWafer(string arg1, object[] args)
        {
            // The slot is zero-based and messages show slot + 1, so slot 0 appears as 1. An empty
            // slot only logs and still returns true; an invalid position returns false.
            ModuleName module = (ModuleName)args[0];

            int slot = (int)args[1];

            if (Singleton<WaferManager>.Instance.IsWaferSlotLocationValid(module, slot))
            {
                if (Singleton<WaferManager>.Instance.CheckHasWafer(module, slot))
                {
                    Singleton<WaferManager>.Instance.DeleteWafer(module, slot);

                    EV.PostMessage(ModuleName.System.ToString(), EventEnum.DeleteWafer, module.ToString(), slot + 1);
                }
                else
                {
                    EV.PostInfoLog(ModuleName.System.ToString(), $"No wafer at {module.ToString()} {slot + 1}, delete not valid");
                }
            }
            else
            {
                EV.PostWarningLog(ModuleName.System.ToString(), $"Invalid position，{module.ToString()}，{slot.ToString()}");

                return false;
            }

            return true;
        }
        /// <summary>
        ///  需要参数模块ID slot
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool InvokeCreateWafer(string arg1, object[] args)
        {
            // A load-port wafer takes the port device's current wafer size, while any other module
            // gets an 8-inch wafer. An occupied slot only logs and still returns true.
            ModuleName module = (ModuleName)args[0];

            int slot = (int)args[1];

            WaferStatus status = (WaferStatus)args[2];

            if (Singleton<WaferManager>.Instance.IsWaferSlotLocationValid(module, slot))
            {
                if (Singleton<WaferManager>.Instance.CheckHasWafer(module, slot))
                {
                    EV.PostInfoLog(ModuleName.System.ToString(), $"{module} slot {slot} already has wafer.create wafer is not valid");
                }
                else
                {
                    if (ModuleHelper.IsLoadPort(module))
                    {
                        LoadPortBaseDevice lp = DEVICE.GetDevice<LoadPortBaseDevice>(module.ToString());
                        if (Singleton<WaferManager>.Instance.CreateWafer(module, slot, status, lp.GetCurrentWaferSize()) != null)
                        {
                            EV.PostMessage(ModuleName.System.ToString(), EventEnum.CreateWafer, module.ToString(), slot + 1, status.ToString());
                        }
                    }
                    else if (Singleton<WaferManager>.Instance.CreateWafer(module, slot, status, WaferSize.Wafer8Inch) != null)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.CreateWafer, module.ToString(), slot + 1, status.ToString());
                    }
                }
            }
            else
            {
                EV.PostWarningLog(ModuleName.System.ToString(), $"Invalid position，{module.ToString()}，{slot.ToString()}");

                return false;
            }

            return true;
        }
        /// <summary>
        /// Only the first LoadPortQuantity entities are initialised; with a quantity of 2, only
        /// LoadPort1 and LoadPort2 are. Every routine that the transition handlers use is created
        /// here, after the constructor, and the method returns true.
        /// </summary>
        protected override bool Init()
        {
            //初始化LP
            for (int i = 0; i < LoadPortQuantity; i++)
            {
                _loadportEntities[i].Initialize();
            }
            //初始化Cycle
            _cycle.Initialize();
            //初始化速度
            setspeedRoutine = new SetSpeedRoutine(ModuleName.System.ToString(), "Set Speed");
            setspeedRoutine.Initalize();
            //初始化Init流程
            initRoutine = _isInterferencePrevent ? new InitRoutine2Step(ModuleName.System.ToString(), "Init") : new InitRoutine(ModuleName.System.ToString(), "Init");
            initRoutine.Initalize();

            _waferMapRoutine = new WaferMappingRoutine();
            _waferMapRoutine.Initalize();
            //初始路径
            _staticTransfer.Initialize();
            //初始化动作管理
            _dualMover.Initialize();
            _singleMover.Initialize();
            //加载端口初始化
            _loadFoupRoutine = new LoadFoupRoutine(ModuleName.LoadPort1.ToString(), "Load");
            _loadFoupRoutine.Initalize();
            _pickRoutine = new PickRoutine(ModuleName.System.ToString(), "Pick");
            _pickRoutine.Initalize();
            _placeRoutine = new PlaceRoutine(ModuleName.System.ToString(), "Place");
            _placeRoutine.Initalize();
            _pickExtendRoutine = new PickExtendRoutine(ModuleName.System.ToString(), "PickExtend");
            _pickExtendRoutine.Initalize();
            _placeExtendRoutine = new PlaceExtendRoutine(ModuleName.System.ToString(), "PlaceExtend");
            _placeExtendRoutine.Initalize();
            return true;
        }

        protected override void Term()
        {
        }

        /// <summary>
        /// Stays in Idle; only the flag and an event change.
        /// </summary>
        private bool fSetAutoMode(object[] objs)
        {
            IsAutoMode = true;

            EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultNormal, "AutoMode");

            return true;
        }

        private bool fSetManualMode(object[] objs)
        {
            IsAutoMode = false;

            EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultNormal, "ManualMode");

            return true;
        }

        /// <summary>
        /// Returns true so the any-state transition always enters Maintenance, leaving auto mode
        /// off.
        /// </summary>
        private bool fSetMaintenanceMode(object[] param)
        {
            IsAutoMode = false;

            EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultNormal, "Maintenance");

            return true;
        }

        /// <summary>
        /// Returns true only while the routine is still running after Start. A result of DONE or
        /// FAIL keeps the previous state, so HOME does not enter Initializing if the routine
        /// finishes or fails at once.
        /// </summary>
        private bool fStartInit(object[] objs)
        {
            Result ret = initRoutine.Start(objs);

            if (ret == Result.DONE)
            {
                return false;
            }

            if (ret == Result.FAIL)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both DONE and FAIL return true, so any finished init, good or failed, moves to Idle;
        /// anything else keeps polling on the next tick.
        /// </summary>
        private bool fInit(object[] objs)
        {
            Result ret = initRoutine.Monitor();

            if (ret == Result.DONE)
            {
                return true;
            }
            if (ret == Result.FAIL)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Marks every existing task FAIL, so a caller polling GetTaskState sees FAIL until the
        /// next entry into Idle clears the table.
        /// </summary>
        private bool fError(object[] objs)
        {
            for (int i = 0; i < _taskState.Count; i++)
            {
                _taskState[_taskState.ElementAt(i).Key] = Result.FAIL;
            }

            return true;
        }

        /// <summary>
        /// Clearing on every entry into Idle is what makes finished tasks read DONE through
        /// GetTaskState.
        /// </summary>
        private bool fIdle(object[] objs)
        {
            _taskState.Clear();

            return true;
        }

        /// <summary>
        /// objs[0] must be a boxed int; InvokeSetSpeed posts int.Parse of its argument. DONE or
        /// FAIL from Start keeps Idle, as in fStartInit.
        /// </summary>
        private bool fStartSetSpeed(object[] objs)
        {
            Result ret = setspeedRoutine.Start(objs);
            setspeedRoutine.Speed = (int)objs[0];
            if (ret == Result.DONE)
            {
                return false;
            }
            if (ret == Result.FAIL)
            {
                return false;

            }

            return true;
        }

        /// <summary>
        /// Both DONE and FAIL return to Idle, so a failed speed change is not held in SettingSpeed.
        /// </summary>
        private bool fSetSpeed(object[] objs)
        {
            Result ret = setspeedRoutine.Monitor();

            if (ret == Result.DONE)
            {
                return true;
            }
            if (ret == Result.FAIL)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Running is set whether or not the transfer started; a false result keeps the machine in
        /// Idle.
        /// </summary>
        private bool fStartTransfer(object[] objs)
        {
            bool started = _staticTransfer.Start(objs);
            Running = true;
            return started;
        }

        /// <summary>
        /// When posted from InvokeReturnWafer, the message carries no parameters, so objs is empty
        /// here.
        /// </summary>
        private bool fStartReturn(object[] objs)
        {
            return _staticTransfer.Return(objs);
        }
        /// <summary>
        /// 一个状态机过程，因为move发送了几个指令，有个顺序，需要每次update过来判断走到了哪一步。
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        private bool fTransfer(object[] objs)
        {
            // Returns true when the static transfer reports completion, which moves the machine to
            // Idle.
            return _staticTransfer.Monitor(objs);
        }

        private bool fExitTransfer(object[] objs)
        {
            // Clears transfer state and removes only the "MoveWafer" task entry; entries under
            // other names stay until the next entry into Idle.
            _staticTransfer.Clear();

            _taskState.Remove("MoveWafer");

            return true;
        }
        private void ProcessFinished()
        {
        }
        /// <summary>
        ///返回_dualMover或_singleMover
        /// </summary>
        /// <param name="bAligner">是否经过Aligner</param>
        /// <returns></returns>
        private IMoveManager GetMoveManager(bool bAligner)
        {
            // Returns null when Blade1 is disabled. Aligner moves always use the single mover on
            // Blade1. With both blades enabled and Robot.DualBlade1TransferEnable set, the dual
            // mover is chosen, otherwise the single mover on Blade1; for example, Blade2 disabled
            // gives the single mover.
            if (!_robot.Blade1Enable)
            {
                EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultMessage, "Robot arm1 is disable, can't execute transfer");
                return null;
            }
            if (bAligner)
            {
                _singleMover.Blade = Hand.Blade1;
                return _singleMover;
            }
            if (_robot.Blade1Enable && _robot.Blade2Enable && SC.GetValue<bool>("Robot.DualBlade1TransferEnable"))
                return _dualMover;
            _singleMover.Blade = Hand.Blade1;
            return _singleMover;
        }

        /// <summary>
        /// Returns true so ABORT ends in Idle; the exit handler then clears the transfer.
        /// </summary>
        private bool fAbortTransfer(object[] objs)
        {
            return true;
        }

        /// <summary>
        /// 开始机器手PICK的操作
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private bool FsmStartRobotPick(object[] param)
        {
            // Exactly three parameters are required: station name string, zero-based slot int and
            // Hand, in the order Invoke passes them. Any other count keeps Idle.
            Result ret = Result.DONE;

            if (param.Length == 3)
            {
                _pickRoutine.Source = ModuleHelper.Converter((string)param[0]);
                _pickRoutine.Slot = (int)param[1];//例如slot 1，为0.其他同理
                _pickRoutine.Blade = (Hand)param[2];
                ret = _pickRoutine.Start();
            }
            else
            {
                return false;
            }

            // Only RUN enters Pick: a routine that finishes or fails inside Start keeps Idle.
            if (ret == Result.FAIL || ret == Result.DONE) return false;

            return ret == Result.RUN;
        }
        /// <summary>
        /// Same as the plain pick, with a fourth MpntTaskEnum parameter, so exactly four parameters
        /// are required.
        /// </summary>
        private bool FsmStartRobotMpntPick(object[] param)
        {

            Result ret = Result.DONE;

            if (param.Length == 4)
            {
                _pickExtendRoutine.Source = ModuleHelper.Converter((string)param[0]);
                _pickExtendRoutine.Slot = (int)param[1];
                _pickExtendRoutine.Blade = (Hand)param[2];
                _pickExtendRoutine.TaskEnum = (MpntTaskEnum)param[3];
                ret = _pickExtendRoutine.Start();
            }
            else
            {
                return false;
            }

            if (ret == Result.FAIL || ret == Result.DONE) return false;

            return ret == Result.RUN;
        }

        /// <summary>
        /// Three parameters: station name, zero-based slot and Hand; only a RUN result enters
        /// Place.
        /// </summary>
        private bool FsmStartRobotPlace(object[] param)
        {
            Result ret = Result.DONE;
            if (param.Length == 3)
            {
                _placeRoutine.Station = ModuleHelper.Converter((string)param[0]);
                _placeRoutine.Slot = (int)param[1];
                _placeRoutine.Blade = (Hand)param[2];
                ret = _placeRoutine.Start();
            }
            else
            {
                return false;
            }

            if (ret == Result.FAIL || ret == Result.DONE) return false;

            return ret == Result.RUN;
        }

        /// <summary>
        /// Four parameters, the last a MpntTaskEnum; only a RUN result enters PlaceExtend.
        /// </summary>
        private bool FsmStartRobotMpntPlace(object[] param)
        {
            Result ret = Result.DONE;
            if (param.Length == 4)
            {
                _placeExtendRoutine.Station = ModuleHelper.Converter((string)param[0]);
                _placeExtendRoutine.Slot = (int)param[1];
                _placeExtendRoutine.Blade = (Hand)param[2];
                _placeExtendRoutine.TaskEnum = (MpntTaskEnum)param[3];
                ret = _placeExtendRoutine.Start();
            }
            else
            {
                return false;
            }

            if (ret == Result.FAIL || ret == Result.DONE) return false;

            return ret == Result.RUN;
        }

        /// <summary>
        /// Compares the changed module's name with the stations of the active work. On a match,
        /// transfer state is cleared, the robot is stopped, a warning is posted and the machine
        /// moves to Error. Otherwise it stays put: a cycle between LoadPort1 and LoadPort2 ignores
        /// a change on LoadPort3.
        /// </summary>
        private bool FsmChangeCassette(object[] param)
        {
            string module = param[0].ToString();

            switch (fsm.State)
            {
                case (int)RtState.Cycle:
                    //用户更换了Cassette
                    if (module == _cycle.OriginStation.ToString() ||
                        module == _cycle.ToStation.ToString())
                    {
                        _transferManager.Clear();
                        IsTransferMode = false;
                        _robot.Stop();
                        EV.PostWarningLog(ModuleName.System.ToString(), "Cassette changed during cycle");
                        return true;
                    }
                    break;

                case (int)RtState.Transferring:
                    if (module == _staticTransfer.TargetStation.ToString() ||
                        module == _staticTransfer.SourceStation.ToString())
                    {
                        _transferManager.Clear();
                        _staticTransfer.Clear();
                        IsTransferMode = false;
                        _robot.Stop();
                        EV.PostWarningLog(ModuleName.System.ToString(), "Cassette changed during transfer");
                        return true;
                    }
                    break;

                // Mapping and Transferring also clear the static transfer; cycle, pick and place
                // clear only the transfer manager.
                case (int)RtState.Mapping:
                    if (module == _waferMapRoutine.Source.ToString())
                    {
                        _transferManager.Clear();
                        _staticTransfer.Clear();
                        IsTransferMode = false;
                        _robot.Stop();
                        EV.PostWarningLog(ModuleName.System.ToString(), "Cassette changed during wafer mapping");
                        return true;
                    }
                    break;

                case (int)RtState.Pick:
                    if (module == _pickRoutine.Source.ToString())
                    {
                        _transferManager.Clear();
                        IsTransferMode = false;
                        _robot.Stop();
                        EV.PostWarningLog(ModuleName.System.ToString(), "Cassette changed during transfer");
                        return true;
                    }
                    break;

                case (int)RtState.Place:
                    if (module == _placeRoutine.Station.ToString())
                    {
                        _transferManager.Clear();
                        IsTransferMode = false;
                        _robot.Stop();
                        EV.PostWarningLog(ModuleName.System.ToString(), "Cassette changed during transfer");
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Returns true so ABORT moves Pick, Place and the extended states to Idle; it does nothing
        /// else.
        /// </summary>
        private bool FsmAbortTask(object[] param)
        {
            return true;
        }

        /// <summary>
        /// On FAIL an ERROR message is posted and the state is kept, so the next message moves to
        /// Error through the any-state transition. DONE returns to Idle, and RUN keeps polling.
        /// </summary>
        private bool FsmMonitorPick(object[] param)
        {
            Result ret = _pickRoutine.Monitor();

            if (ret == Result.FAIL)
            {
                PostMsg(MSG.ERROR);
                return false;
            }

            return ret == Result.DONE;
        }

        /// <summary>
        /// Same rule as FsmMonitorPick for the extended pick routine.
        /// </summary>
        private bool FsmMonitorMpntPick(object[] param)
        {
            Result ret = _pickExtendRoutine.Monitor();

            if (ret == Result.FAIL)
            {
                PostMsg(MSG.ERROR);
                return false;
            }

            return ret == Result.DONE;
        }

        /// <summary>
        /// Same rule as FsmMonitorPick for the place routine.
        /// </summary>
        private bool FsmMonitorPlace(object[] param)
        {
            Result ret = _placeRoutine.Monitor();

            if (ret == Result.FAIL)
            {
                PostMsg(MSG.ERROR);
                return false;
            }

            return ret == Result.DONE;
        }

        /// <summary>
        /// Same rule as FsmMonitorPick for the extended place routine.
        /// </summary>
        private bool FsmMonitorMpntPlace(object[] param)
        {
            Result ret = _placeExtendRoutine.Monitor();

            if (ret == Result.FAIL)
            {
                PostMsg(MSG.ERROR);
                return false;
            }

            return ret == Result.DONE;
        }
        #region Start ~  Monitor  不叫 Running，是一个个调用，但是Real Time 不会堵塞其他的正在运行中的

        //报警清除，刷新模块状态
        private bool fStartReset(object[] objs)
        {
            // Clears EfemEntity's error list, then sends RESET only to LoadPort1 and LoadPort2
            // devices that exist and are in Error. It returns true only when this machine is in
            // Error, so only that state moves to Idle.
            Singleton<EfemEntity>.Instance.EventError?.Clear();

            if (DEVICE.GetDevice<LoadPortBaseDevice>(ModuleName.LoadPort1.ToString()) != null)
                if (DEVICE.GetDevice<LoadPortBaseDevice>(ModuleName.LoadPort1.ToString()).State == DeviceState.Error)
                    DEVICE.GetDevice<LoadPortBaseDevice>(ModuleName.LoadPort1.ToString()).CheckToPostMessage((int)LoadPortEntity.MSG.RESET);
            if (DEVICE.GetDevice<LoadPortBaseDevice>(ModuleName.LoadPort2.ToString()) != null)
                if (DEVICE.GetDevice<LoadPortBaseDevice>(ModuleName.LoadPort2.ToString()).State == DeviceState.Error)
                    DEVICE.GetDevice<LoadPortBaseDevice>(ModuleName.LoadPort2.ToString()).CheckToPostMessage((int)LoadPortEntity.MSG.RESET);

            if (fsm.State == (int)RtState.Error) return true;  //状态机转换成功

            return false;
        }

        /// <summary>
        /// objs[0] and objs[1] are module-name strings, for example "LoadPort1" and "LoadPort2",
        /// and objs[2] is a string[] of slots. Without a third parameter ret stays FAIL and the
        /// wafer-on-route warning is posted.
        /// </summary>
        private bool fStartCycle(object[] objs)
        {
            if (objs.Length < 2)
            {
                EV.PostWarningLog(ModuleName.System.ToString(), "Cycle parameter is not valid, should be 2 LP modules");

                return false;
            }
            if (!Enum.TryParse((string)objs[0], out ModuleName source) || !Enum.TryParse((string)objs[1], out ModuleName dest))
            {
                EV.PostWarningLog(ModuleName.System.ToString(), "Cycle parameter error, please check source and destination.");
                return false;
            }

            Result ret = Result.FAIL;

            if (objs.Length >= 3)
            {
                string[] passingSlots = (string[])objs[2];

                ret = _cycle.Start(source, dest, (string[])objs[2]);
            }
            if (ret == Result.FAIL)
            {
                EV.PostWarningLog(ModuleName.System.ToString(), "There is wafer on the passing route");
                return false;
            }

            // Only RUN enters Cycle; a cycle that completes inside Start keeps Idle.
            return ret == Result.RUN;
        }

        /// <summary>
        /// DONE moves to Idle. FAIL posts ERROR and stays, so the Error transition follows, and
        /// anything else keeps the cycle running.
        /// </summary>
        private bool fCycle(object[] objs)
        {
            Result ret = _cycle.Monitor();

            if (ret == Result.DONE)
            {
                return true;
            }

            if (ret == Result.FAIL)
            {
                PostMsg(MSG.ERROR);

                return false;
            }

            return false;
        }

        /// <summary>
        /// With Process.CycleSwapHand enabled, if the cycle's move option holds any of the nine
        /// blade or aligner flags, both blades are re-enabled in configuration. A flag test such as
        /// (x &amp; F) == F is true only when all of F's bits are set.
        /// </summary>
        private bool fAbortRunProcess(object[] objs)
        {
            if (fsm.State == (int)RtState.Cycle)
            {
                bool IsEnable = false;
                if (SC.ContainsItem("Process.CycleSwapHand"))
                {
                    IsEnable = SC.GetValue<bool>("Process.CycleSwapHand");
                }
                if (IsEnable)
                {
                    if ((_moveOption & MoveOption.UpperForBlade2Only) == MoveOption.UpperForBlade2Only ||
                                (_moveOption & MoveOption.LowerForBlade2Only) == MoveOption.LowerForBlade2Only ||
                                (_moveOption & MoveOption.PMBForBlade2Only) == MoveOption.PMBForBlade2Only ||
                                (_moveOption & MoveOption.PMAForBlade2Only) == MoveOption.PMAForBlade2Only ||
                                (_moveOption & MoveOption.PMAForBlade1Only) == MoveOption.PMAForBlade1Only ||
                                (_moveOption & MoveOption.PMBForBlade1Only) == MoveOption.PMBForBlade1Only ||
                                (_moveOption & MoveOption.LowerForBlade1Only) == MoveOption.LowerForBlade1Only ||
                                (_moveOption & MoveOption.UpperForBlade1Only) == MoveOption.UpperForBlade1Only ||
                                ((_moveOption & MoveOption.AlignerBeforePMA) == MoveOption.AlignerBeforePMA))
                    {
                        SC.SetItemValue("Robot.Blade1Enable", true);
                        SC.SetItemValue("Robot.Blade2Enable", true);
                    }
                }
                _moveOption = MoveOption.None;
            }

            // Runs in any state that reaches this handler, not just Cycle.
            _transferManager.Clear();
            IsTransferMode = false;

            return true;
        }

        /// <summary>
        /// The same blade-restore rule as fAbortRunProcess, but the state stays Cycle.
        /// </summary>
        private bool fCycleStop(object[] objs)
        {
            _cycle.Stop();

            bool IsEnable = false;
            if (SC.ContainsItem("Process.CycleSwapHand"))
            {
                IsEnable = SC.GetValue<bool>("Process.CycleSwapHand");
            }
            if (IsEnable)
            {
                if ((_moveOption & MoveOption.UpperForBlade2Only) == MoveOption.UpperForBlade2Only ||
                                (_moveOption & MoveOption.LowerForBlade2Only) == MoveOption.LowerForBlade2Only ||
                                (_moveOption & MoveOption.PMBForBlade2Only) == MoveOption.PMBForBlade2Only ||
                                (_moveOption & MoveOption.PMAForBlade2Only) == MoveOption.PMAForBlade2Only ||
                                (_moveOption & MoveOption.PMAForBlade1Only) == MoveOption.PMAForBlade1Only ||
                                (_moveOption & MoveOption.PMBForBlade1Only) == MoveOption.PMBForBlade1Only ||
                                (_moveOption & MoveOption.LowerForBlade1Only) == MoveOption.LowerForBlade1Only ||
                                (_moveOption & MoveOption.UpperForBlade1Only) == MoveOption.UpperForBlade1Only ||
                                ((_moveOption & MoveOption.AlignerBeforePMA) == MoveOption.AlignerBeforePMA))
                {
                    SC.SetItemValue("Robot.Blade1Enable", true);
                    SC.SetItemValue("Robot.Blade2Enable", true);
                }
            }
            _moveOption = MoveOption.None;

            return true;
        }

        /// <summary>
        /// Runs on every exit from Cycle, so after an abort or stop the blade restore is applied
        /// again with the option already reset to None.
        /// </summary>
        private bool FsmExitCycle(object[] param)
        {
            _cycle.Stop();

            EV.PostInfoLog(ModuleName.System.ToString(), "Stop Cycle");

            bool IsEnable = false;

            if (SC.ContainsItem("Process.CycleSwapHand"))
            {
                IsEnable = SC.GetValue<bool>("Process.CycleSwapHand");
            }
            if (IsEnable)
            {
                if ((_moveOption & MoveOption.UpperForBlade2Only) == MoveOption.UpperForBlade2Only ||
                                (_moveOption & MoveOption.LowerForBlade2Only) == MoveOption.LowerForBlade2Only ||
                                (_moveOption & MoveOption.PMBForBlade2Only) == MoveOption.PMBForBlade2Only ||
                                (_moveOption & MoveOption.PMAForBlade2Only) == MoveOption.PMAForBlade2Only ||
                                (_moveOption & MoveOption.PMAForBlade1Only) == MoveOption.PMAForBlade1Only ||
                                (_moveOption & MoveOption.PMBForBlade1Only) == MoveOption.PMBForBlade1Only ||
                                (_moveOption & MoveOption.LowerForBlade1Only) == MoveOption.LowerForBlade1Only ||
                                (_moveOption & MoveOption.UpperForBlade1Only) == MoveOption.UpperForBlade1Only ||
                                ((_moveOption & MoveOption.AlignerBeforePMA) == MoveOption.AlignerBeforePMA))
                {
                    SC.SetItemValue("Robot.Blade1Enable", true);
                    SC.SetItemValue("Robot.Blade2Enable", true);
                }
            }
            _moveOption = MoveOption.None;

            return true;
        }

        private bool FsmEnterCycle(object[] param)
        {
            EV.PostInfoLog(ModuleName.System.ToString(), "Start Cycle");

            return true;
        }

        /// <summary>
        /// Forwards HOME for the load port given as a ModuleName.
        /// </summary>
        private bool fHome(object[] objs)
        {
            ModuleName loadport = (ModuleName)objs[0];

            Post(loadport, LoadPortEntity.MSG.HOME);

            return true;
        }

        /// <summary>
        /// The port must be passed as a ModuleName; the command goes to that port's entity and the
        /// machine stays in Idle.
        /// </summary>
        private bool fLoad(object[] objs)
        {
            ModuleName loadport = (ModuleName)objs[0];

            Post(loadport, LoadPortEntity.MSG.Load);

            return true;
        }

        /// <summary>
        /// Like fLoad, but forwards ReadAndLoad to the port's entity.
        /// </summary>
        private bool fReadAndLoad(object[] objs)
        {
            ModuleName loadport = (ModuleName)objs[0];

            Post(loadport, LoadPortEntity.MSG.ReadAndLoad);

            return true;
        }

        /// <summary>
        /// Like fLoad, but forwards Unload to the port's entity.
        /// </summary>
        private bool fUnload(object[] objs)
        {
            ModuleName loadport = (ModuleName)objs[0];

            Post(loadport, LoadPortEntity.MSG.Unload);

            return true;
        }

        /// <summary>
        /// Like fLoad, but forwards ReadRFID to the port's entity.
        /// </summary>
        private bool fReadID(object[] objs)
        {
            ModuleName loadport = (ModuleName)objs[0];

            Post(loadport, LoadPortEntity.MSG.ReadRFID);

            return true;
        }

        /// <summary>
        /// Like fLoad, but forwards WriteRFID to the port's entity.
        /// </summary>
        private bool fWriteID(object[] objs)
        {
            ModuleName loadport = (ModuleName)objs[0];

            Post(loadport, LoadPortEntity.MSG.WriteRFID);

            return true;
        }

        /// <summary>
        /// Takes the first number in the module name as the port: "LoadPort10" gives 10, index 9,
        /// and "LoadPort3" gives 3, index 2. Ports above LoadPortQuantity are dropped without
        /// notice and true is still returned. A name with no digit 1–9 gives no match, so int.Parse
        /// throws.
        /// </summary>
        private bool Post(ModuleName chamber, LoadPortEntity.MSG msg, params object[] objs)
        {
            string pattern = "[1-9]\\d*";
            Regex regex = new Regex(pattern);
            int portId = int.Parse(regex.Match(chamber.ToString()).ToString());
            if (portId <= LoadPortQuantity)
                _loadportEntities[portId - 1].PostMsg(msg, objs);
            return true;
        }
        #endregion

        #region Check Msg
        /// <summary>
        /// Sets Running for the duration of the check and clears it when refusing. The auto-mode
        /// refusal text shows the number, not the name: StartCycle appears as "can not do 13". With
        /// eventOutReason false, the reason is only returned.
        /// </summary>
        public bool CheckMsg(int msg, out string reason, bool eventOutReason, params object[] args)
        {
            Running = true;
            if (!fsm.FindTransition(fsm.State, msg))
            {
                reason = $"{Name} is in {(RtState)fsm.State} state，can not do {(MSG)msg}";
                if (eventOutReason)
                {
                    EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultMessage, reason);
                }

                Running = false;

                return false;
            }

            if (msg == (int)MSG.StartRecipe || msg == (int)MSG.StartCycle)
            {
                if (!IsAutoMode)
                {
                    reason = $"can not do {msg}, isn't auto mode.";
                    if (eventOutReason)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultMessage, reason);
                    }

                    Running = false;

                    return false;
                }
            }

            reason = "";

            return true;
        }
        //PostMag 引用了Entity的方法
        public bool CheckToPostMsg(MSG msg)
        {
            //判断RouteManager是否准许执行此方法
            if (!fsm.FindTransition(fsm.State, (int)msg))
            {
                // Each CheckToPostMsg overload does the same transition lookup and differs only in
                // how many parameters it posts.
                EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultMessage, $"{Name} is in {(RtState)fsm.State} state，can not do {msg}");

                return false;
            }

            PostMsg(msg);

            return true;
        }

        public bool CheckToPostMsg(MSG msg, object param1)
        {
            if (!fsm.FindTransition(fsm.State, (int)msg))
            {
                EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultMessage, $"{Name} is in {(RtState)fsm.State} state，can not do {msg}");

                return false;
            }

            PostMsg(msg, param1);

            return true;
        }

        public bool CheckToPostMsg(MSG msg, object param1, object param2)
        {
            if (!fsm.FindTransition(fsm.State, (int)msg))
            {
                EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultMessage, $"{Name} is in {(RtState)fsm.State} state，can not do {msg}");

                return false;
            }

            PostMsg(msg, param1, param2);

            return true;
        }

        public bool CheckToPostMsg(MSG msg, object param1, object param2, object param3)
        {
            if (!fsm.FindTransition(fsm.State, (int)msg))
            {
                EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultMessage, $"{Name} is in {(RtState)fsm.State} state，can not do {msg}");

                return false;
            }

            PostMsg(msg, param1, param2, param3);

            return true;
        }

        public bool CheckToPostMsg(MSG msg, object param1, object param2, object param3, object param4)
        {
            if (!fsm.FindTransition(fsm.State, (int)msg))
            {
                EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultMessage, $"{Name} is in {(RtState)fsm.State} state，can not do {msg}");

                return false;
            }

            PostMsg(msg, param1, param2, param3, param4);

            return true;
        }

        /// <summary>
        /// Checks in order: load ports ready, both slots valid, a Normal wafer at the source, an
        /// empty destination, and the chosen blade empty when neither end is the robot. When the
        /// move passes the aligner, Aligner1 must be empty unless it is an end of the move. Slots
        /// appear zero-based with two digits, so slot 4 shows as 04.
        /// </summary>
        private bool check(ModuleName source, int slot, ModuleName dest, int dslot, Hand blade, MoveOption option, out string reason)
        {
            reason = string.Empty;

            if (!checkFoup(source, out reason))
            {
                return false;
            }

            if (!checkFoup(dest, out reason))
            {
                return false;
            }

            if (!Singleton<WaferManager>.Instance.IsWaferSlotLocationValid(source, slot))
            {
                reason = $"Invalid source parameter, {source.ToString()}:{slot:D2}";
                return false;
            }

            if (!Singleton<WaferManager>.Instance.IsWaferSlotLocationValid(dest, dslot))
            {
                reason = $"Invalid destination parameter, {dest.ToString()}:{dslot:D2}";
                return false;
            }

            //接下来需要检查source直接有无挡盘
            if (!Singleton<WaferManager>.Instance.CheckWafer(source, slot, WaferStatus.Normal))
            {
                // In online mode, a missing wafer at a load-lock source is created as a Normal
                // product wafer instead of refusing, so this check can change wafer data.
                if (ModuleHelper.IsLoadLock(source) && Singleton<EfemEntity>.Instance.IsOnlineMode)
                {
                    // vacuum buffer
                    Singleton<WaferManager>.Instance.CreateWafer(source, slot, WaferStatus.Normal, WaferType.Prod);
                }
                else
                {
                    reason = $"Source no normal wafer, {source.ToString()}:{slot:D2}";

                    return false;
                }
            }

            if (!Singleton<WaferManager>.Instance.CheckWafer(dest, dslot, WaferStatus.NoWafer))
            {
                reason = $"destination has wafer, {dest.ToString()}:{dslot:D2}";

                return false;
            }

            if (source != ModuleName.Robot && dest != ModuleName.Robot)
            {
                if (!Singleton<WaferManager>.Instance.CheckWafer(ModuleName.Robot, (int)blade, WaferStatus.NoWafer))
                {
                    reason = $"robot has wafer on arm";
                    return false;
                }
            }

            // Any one of three aligner options makes the move pass the aligner.
            bool bAligner = (option & MoveOption.AlignerBeforePMX) == MoveOption.AlignerBeforePMX ||
                (option & MoveOption.AlignerBeforeVacuumBuffer) == MoveOption.AlignerBeforeVacuumBuffer ||
                (option & MoveOption.AlignerOnly) == MoveOption.AlignerOnly;
            if (bAligner)
            {
                if (source != ModuleName.Aligner1 && dest != ModuleName.Aligner1)
                {
                    if (!Singleton<WaferManager>.Instance.CheckWafer(ModuleName.Aligner1, 0, WaferStatus.NoWafer))
                    {
                        reason = $"aligner has wafer on";
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A shorter check for the second wafer of a non-single move: load ports, slot validity,
        /// source wafer and empty destination only, with no blade or aligner check.
        /// </summary>
        private bool check(ModuleName source, int slot, ModuleName dest, int dslot, out string reason)
        {
            reason = string.Empty;

            if (!checkFoup(source, out reason))
            {
                return false;
            }

            if (!checkFoup(dest, out reason))
            {
                return false;
            }

            if (!Singleton<WaferManager>.Instance.IsWaferSlotLocationValid(source, slot))
            {
                reason = $"非法的参数。{source.ToString()}:{slot:D2}";
                return false;
            }

            if (!Singleton<WaferManager>.Instance.IsWaferSlotLocationValid(dest, dslot))
            {
                reason = $"非法的参数。{dest.ToString()}:{dslot:D2}";
                return false;
            }

            if (!Singleton<WaferManager>.Instance.CheckWafer(source, slot, WaferStatus.Normal))
            {
                reason = $"源位置没有wafer。{source.ToString()}:{slot:D2}";
                return false;
            }

            if (!Singleton<WaferManager>.Instance.CheckWafer(dest, dslot, WaferStatus.NoWafer))
            {
                reason = $"目标位置有wafer。{dest.ToString()}:{dslot:D2}";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks both robot slots in wafer data, then the arm sensors if they exist. A false
        /// sensor reading counts as a wafer present, matching the messages.
        /// </summary>
        private bool checkCycle(out string reason, params object[] args)
        {
            reason = string.Empty;

            if (Singleton<WaferManager>.Instance.CheckWafer(ModuleName.Robot, 0, WaferStatus.NoWafer) == false)
            {
                reason = $"Upper arm has wafer";

                return false;
            }

            if (Singleton<WaferManager>.Instance.CheckWafer(ModuleName.Robot, 1, WaferStatus.NoWafer) == false)
            {
                reason = $"Lower arm has wafer";

                return false;
            }

            if (DeviceModel.SensorRBupperArmhavewafer != null && !DeviceModel.SensorRBupperArmhavewafer.Value)
            {
                reason = $"Upper arm has wafer";

                return false;
            }
            if (DeviceModel.SensorRBlowerArmhavewafer != null && !DeviceModel.SensorRBlowerArmhavewafer.Value)
            {
                reason = $"Lower arm has wafer";

                return false;
            }

            return true;
        }
        /// <summary>
        /// Requires the robot in Idle, at least one idle load port and both arms empty in wafer
        /// data. Outside simulator mode, a false arm sensor reading also blocks the change.
        /// </summary>
        private bool CheckEnableAuto()
        {
            //判断机器手是否处于NotREady状态
            string reason = string.Empty;

            if ((DeviceState)DATA.Poll(ModuleName.Robot.ToString(), "RobotState") != DeviceState.Idle)
            {
                EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultMessage, "can not change auto mode, Robot isn't ready.");

                return false;
            }

            if (!Singleton<DeviceManager>.Instance.IsAnyLPIdle())
            {
                EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultMessage, "can not change auto mode, no loadport is ready.");

                return false;
            }


            if (!Singleton<WaferManager>.Instance.CheckWafer(ModuleName.Robot, 0, WaferStatus.NoWafer))
            {
                EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultMessage, "Upper arm has wafer");

                return false;
            }

            if (!Singleton<WaferManager>.Instance.CheckWafer(ModuleName.Robot, 1, WaferStatus.NoWafer))
            {
                EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultMessage, "Lower arm has wafer");

                return false;
            }

            if (!SC.GetValue<bool>("System.IsSimulatorMode"))
            {
                if (!DeviceModel.SensorRBupperArmhavewafer.Value)
                {
                    EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultMessage, "Upper arm has wafer");
                    return false;
                }
                if (!DeviceModel.SensorRBlowerArmhavewafer.Value)
                {
                    EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultMessage, "Lower arm has wafer");
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Unpacks the same eleven-entry layout as InvokeMoveWafer, then checks the blade rule, the
        /// first move with blade and aligner rules, and for non-single moves the second move. Each
        /// refusal posts a warning.
        /// </summary>
        private bool checkMove(out string reason, params object[] args)
        {
            MoveType type = (MoveType)args[0];
            MoveOption option = (MoveOption)args[1];
            Hand hand = (Hand)args[2];
            ModuleName source = (ModuleName)args[3];
            int sourceSlot = (int)args[4];
            ModuleName dest = (ModuleName)args[5];
            int destSlot = (int)args[6];

            ModuleName source2 = (ModuleName)args[3];
            int sourceSlot2 = (int)args[4];
            ModuleName dest2 = (ModuleName)args[5];
            int destSlot2 = (int)args[6];
            if (type != MoveType.SingleMove)
            {
                source2 = (ModuleName)args[7];
                sourceSlot2 = (int)args[8];
                dest2 = (ModuleName)args[9];
                destSlot2 = (int)args[10];
            }

            // Hand.Both is refused for any move type other than SingleMove.
            if (!check(type, hand, out reason))
            {
                EV.PostWarningLog(ModuleName.System.ToString(), "Can not move wafer, " + reason);
                return false;
            }
            if (!check(source, sourceSlot, dest, destSlot, hand, option, out reason))
            {
                EV.PostWarningLog(ModuleName.System.ToString(), "Can not move wafer, " + reason);
                return false;
            }

            if (type != MoveType.SingleMove)
            {
                if (!check(source2, sourceSlot2, dest2, destSlot2, out reason))
                {
                    EV.PostWarningLog(ModuleName.System.ToString(), "Can not move wafer, " + reason);
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// The first move is checked twice: as given for Blade1 and one slot higher for Blade2. A
        /// source slot of 4 to destination slot 10 also requires slot 5 to hold a wafer and slot 11
        /// to be empty.
        /// </summary>
        private bool CheckMultiMove(out string reason, params object[] args)
        {
            MoveType type = (MoveType)args[0];
            MoveOption option = (MoveOption)args[1];
            Hand hand = (Hand)args[2];
            ModuleName source = (ModuleName)args[3];
            int sourceSlot = (int)args[4];
            ModuleName dest = (ModuleName)args[5];
            int destSlot = (int)args[6];

            ModuleName source2 = (ModuleName)args[3];
            int sourceSlot2 = (int)args[4];
            ModuleName dest2 = (ModuleName)args[5];
            int destSlot2 = (int)args[6];
            if (type != MoveType.SingleMove)
            {
                source2 = (ModuleName)args[7];
                sourceSlot2 = (int)args[8];
                dest2 = (ModuleName)args[9];
                destSlot2 = (int)args[10];
            }

            if (!check(type, hand, out reason))
            {
                EV.PostWarningLog(ModuleName.System.ToString(), "Can not move wafer, " + reason);
                return false;
            }
            if (!check(source, sourceSlot, dest, destSlot, Hand.Blade1, option, out reason))
            {
                EV.PostWarningLog(ModuleName.System.ToString(), "Can not move wafer, " + reason);
                return false;

            }
            if (!check(source, sourceSlot + 1, dest, destSlot + 1, Hand.Blade2, option, out reason))
            {
                EV.PostWarningLog(ModuleName.System.ToString(), "Can not move wafer, " + reason);
                return false;
            }
            if (type != MoveType.SingleMove)
            {
                if (!check(source2, sourceSlot2, dest2, destSlot2, out reason))
                {
                    EV.PostWarningLog(ModuleName.System.ToString(), "Can not move wafer, " + reason);

                    return false;
                }
            }
            return true;
        }
        private bool check(MoveType type, Hand blade, out string reason)
        {
            reason = string.Empty;

            if (type != MoveType.SingleMove && blade == Hand.Both)
            {
                reason = $"非法的参数。单片传盘时,不能指定Both blade";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Only load ports are checked; the device's own reason is prefixed with the port name.
        /// </summary>
        private bool checkFoup(ModuleName chamber, out string reason)
        {
            reason = string.Empty;

            if (ModuleHelper.IsLoadPort(chamber))
            {
                LoadPortBaseDevice lp = DEVICE.GetDevice<LoadPortBaseDevice>(chamber.ToString());

                if (!lp.IsEnableTransferWafer(out reason))
                {
                    reason = $"{chamber.ToString()} isn't Ready, {reason}";

                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same rules as CheckMsg, but without touching Running or posting any event.
        /// </summary>
        public bool Check(int msg, out string reason, params object[] args)
        {
            if (!fsm.FindTransition(fsm.State, msg))
            {
                reason = $"{Name} is in {(RtState)fsm.State} state，can not do {(MSG)msg}";
                return false;
            }

            if (msg == (int)MSG.StartRecipe || msg == (int)MSG.StartCycle)
            {
                if (!IsAutoMode)
                {
                    reason = $"can not do {msg}, isn't auto mode.";
                    return false;
                }
            }

            reason = "";

            return true;
        }

        /// <summary>
        /// Clears Running. Only a routine still running after Start enters Mapping.
        /// </summary>
        private bool FsmStartMapWafer(object[] param)
        {
            Running = false;
            Result ret = _waferMapRoutine.Start(param);

            if (ret == Result.DONE || ret == Result.FAIL)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Both DONE and FAIL return to Idle; a failed mapping does not move to Error here.
        /// </summary>
        private bool FsmMonitorWaferMapping(object[] param)
        {

            Result ret = _waferMapRoutine.Monitor();

            if (ret == Result.DONE)
            {
                return true;
            }
            if (ret == Result.FAIL)//mapping异常绑定buffer
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// The buffer list holds five false entries, so each Buffer slot 0–4 that is empty gets a
        /// Normal product wafer. For the robot, slot 0 follows the lower-arm sensor and slot 1 the
        /// upper-arm sensor: a false reading creates a wafer where none is recorded, and a true
        /// reading deletes one.
        /// </summary>
        public void MapBuffer()
        {
            List<bool> buffers = new List<bool>() { false, false, false, false, false };
            int s = 0;
            foreach (bool data in buffers)
            {
                if (data == false)
                {
                    if (Singleton<WaferManager>.Instance.CheckNoWafer(ModuleName.Buffer, s))
                    {
                        Singleton<WaferManager>.Instance.CreateWafer(ModuleName.Buffer, s, WaferStatus.Normal, WaferType.Prod);
                    }
                }
                else
                {
                    if (Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.Buffer, s))
                    {
                        Singleton<WaferManager>.Instance.DeleteWafer(ModuleName.Buffer, s);
                    }
                }
                s++;
            }
            //robot检测
            List<bool> robots = new List<bool>() { DeviceModel.SensorRBlowerArmhavewafer.Value, DeviceModel.SensorRBupperArmhavewafer.Value };
            s = 0;
            foreach (bool data in robots)
            {
                if (data == false)
                {
                    if (Singleton<WaferManager>.Instance.CheckNoWafer(ModuleName.Robot, s))//DataMap
                    {
                        Singleton<WaferManager>.Instance.CreateWafer(ModuleName.Robot, s, WaferStatus.Normal, WaferType.Prod);
                    }
                }
                else
                {
                    if (Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.Robot, s))
                    {
                        Singleton<WaferManager>.Instance.DeleteWafer(ModuleName.Robot, s);
                    }
                }
                s++;
            }
        }
        #endregion
        /// <summary>
        /// WALL调用EFEM实际的函数
        /// </summary>
        /// <param name="function"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public int Invoke(string function, params object[] args)
        {
            // Posts the requested robot or reset message and returns its id whether or not the
            // post was accepted; "Pick" returns 27. Callers can pass that id to CheckAcked. An
            // unknown name returns FSM_MSG.NONE.
            switch (function)
            {
                case "Place":
                    CheckToPostMsg(MSG.Place, args[0], args[1], args[2]);
                    return (int)MSG.Place;
                case "Pick":
                    CheckToPostMsg(MSG.Pick, args[0], args[1], args[2]);
                    return (int)MSG.Pick;
                case "MPNTPick":
                    CheckToPostMsg(MSG.MPNTPick, args[0], args[1], args[2], args[3]);
                    return (int)MSG.MPNTPick;
                case "MPNTPlace":
                    CheckToPostMsg(MSG.MPNTPlace, args[0], args[1], args[2], args[3]);
                    return (int)MSG.MPNTPlace;
                case "Reset":
                    CheckToPostMsg(MSG.RESET);
                    return (int)MSG.RESET;
                default:
                    return (int)FSM_MSG.NONE;
            }
        }

        public bool CheckAcked(int msg)
        {
            // Asks the state machine whether the given message id has been executed.
            return fsm.CheckExecuted(msg);
        }

        private bool InvokeSystemReset(string cmd, object[] args)
        {
            // Clears alarms, then resets the device and EfemEntity modules, and only then posts
            // RESET to this machine. That RESET is accepted in any state but leaves only Error.
            EV.ClearAlarmEvent();
            //清除TM(LP)  Robot 报警
            Singleton<DeviceEntity>.Instance.PostMsg(3);
            //清除加载页面报警

            Singleton<EfemEntity>.Instance.PostMsg(EfemEntity.MSG.Reset);
            //报警界面，此处为清除后解除任务执行阻塞
            return CheckToPostMsg(MSG.RESET);
        }
    }
}
