// Stand-in for the external equipment framework (MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase): the members the EFEM RT code calls.
// The base runs the port's state machine. A public command starts through its fStart… hook, the
// matching fMonitor… hook is polled from Monitor() (the device loop, every 100 ms) until it returns
// true, then fComplete… runs and the port is ready again. Messages posted with CheckToPostMessage
// (HomeOver, MapOver, UnloadOver, ResetOver, FinishFunc, Error…) are queued and handled at the next
// Monitor(), so a driver thread never waits on the state machine. A hook the subclass does not
// override plays the port itself: the command takes a short time and leaves the port in the state
// it implies (clamped, docked, door open, mapped …); a base fComplete… hook moves the port only
// after the base's own fStart… hook played the command. The carrier (placed, present, slot map, carrier
// ID) is then read from the device-state file, keys "<port>.Placed", "<port>.Present",
// "<port>.SlotMap", "<port>.CarrierId", "<port>.WaferSize".
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using Aitex.Core.Common;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using Aitex.Sorter.Common;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.CarrierIDReaderBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;

namespace MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase
{
    /// <summary>
    /// Init: ready but not homed yet. Idle: homed and ready. Every other value is one command in
    /// progress, or Error.
    /// </summary>
    public enum FSM_State { Init, Idle, Homing, Executing, Loading, Unloading, Reading, Writing, Resetting, Error }

    public class IFsmLike
    {
        public FSM_State State { get; internal set; }
    }

    public class LoadPortBaseDevice : BaseDevice
    {
        private const int MotionTime = 1000;
        private const int ReadTime = 500;

        private readonly object _fsmLocker = new object();
        private readonly object _queueLocker = new object();
        private readonly Queue<KeyValuePair<object, object[]>> _messages = new Queue<KeyValuePair<object, object[]>>();
        private readonly Stopwatch _actionTimer = new Stopwatch();
        private readonly Stopwatch _simTimer = new Stopwatch();
        private readonly Dictionary<IndicatorType, IndicatorState> _indicators = new Dictionary<IndicatorType, IndicatorState>();
        private readonly int _slotCount;

        private string _command;
        private object[] _param;
        private string _simAction;
        private int _simDuration;
        private CIDReaderBaseDevice _activeReader;
        private string _writeId;
        private bool _placementKnown;
        private bool _presenceKnown;

        protected bool _isDocked;
        protected bool _isMapped;
        protected bool _isPlaced;
        protected bool _isPresent;
        protected IFsmLike fsm;

        public LoadPortBaseDevice(string module, string name, RobotBaseDevice robot, object arg4 /*always null*/, int slotCount)
            : base(module, name, name, name)
        {
            MapRobot = robot;
            _slotCount = slotCount;
            fsm = new IFsmLike { State = FSM_State.Init };
            LPModuleName = Enum.TryParse(name, out ModuleName moduleName) ? moduleName : ModuleName.LoadPort;
            foreach (IndicatorType type in Enum.GetValues(typeof(IndicatorType)))
                _indicators[type] = IndicatorState.Off;

            IsMapWaferByLoadPort = true;
            LoadPortType = "LoadPort";
            CurrentState = LoadPortStateEnum.Unknown;
            State = DeviceState.Idle;
            ClampState = FoupClampState.Unlocked;
            DockState = FoupDockState.UnDock;
            DoorState = FoupDoorState.Close;
            CarrierId = string.Empty;
            LPLotID = string.Empty;
            SpecCarrierType = string.Empty;

            Singleton<WaferManager>.Instance.SubscribeLocation(LPModuleName, slotCount);
            RefreshCarrier();
            // The port's commands as operations "<port>.<command>" (DeviceOperation from the UI).
            OP.Subscribe($"{Name}.Home", (op, args) => Home(out _));
            OP.Subscribe($"{Name}.Load", (op, args) => Load(out _));
            OP.Subscribe($"{Name}.Unload", (op, args) => Unload(out _));
            OP.Subscribe($"{Name}.Reset", (op, args) => LoadportReset(out _));
        }

        #region state

        public ModuleName LPModuleName { get; }
        public RobotBaseDevice MapRobot { get; set; }
        public CIDReaderBaseDevice[] CIDReaders { get; set; }
        public string CarrierId { get; set; }
        public string LPLotID { get; set; }
        public string LoadPortType { get; set; }
        public bool IsMapWaferByLoadPort { get; set; }
        public LoadPortStateEnum CurrentState { get; set; }
        public DeviceState State { get; set; }
        public FoupClampState ClampState { get; set; }
        public FoupDockState DockState { get; set; }
        public virtual FoupDoorState DoorState { get; set; }
        public bool IsBusy { get; set; }
        public bool IsError { get; set; }
        public bool MapError { get; set; }
        public virtual bool IsHomed { get; set; }
        public int InfoPadCarrierIndex { get; set; }
        public int InfoPadSensorIndex { get; set; }
        public string SpecCarrierType { get; private set; }
        public bool IsVerifyPreDefineWaferCount { get; private set; }
        public int PreDefineWaferCount { get; private set; }

        public virtual bool IsIdle => fsm.State == FSM_State.Idle;
        public virtual bool IsReady() => fsm.State == FSM_State.Idle || fsm.State == FSM_State.Init;

        public bool IsPlacement => _isPlaced;
        public bool IsPresent => _isPresent;

        public virtual bool IsMapped
        {
            get => _isMapped;
            set => _isMapped = value;
        }

        /// <summary>
        /// The carrier is open to the tool: docked with the door open.
        /// </summary>
        public virtual bool IsLoaded => DockState == FoupDockState.Dock && DoorState == FoupDoorState.Open;

        public virtual bool IsWaferProtrude => false;

        public virtual LoadportCassetteState CassetteState
        {
            get
            {
                if (!_isPlaced)
                    return LoadportCassetteState.NonPresent;
                return _isMapped ? LoadportCassetteState.MAP_CPLD : LoadportCassetteState.Placed;
            }
        }

        public virtual string SpecCarrierInformation =>
            _isPresent ? $"CarrierID:{CarrierId}\r\nSlots:{ValidSlotsNumber}\r\n" + (IsMapped ? "Mapped" : "Not Mapped") : "";

        /// <summary>
        /// The slot count set for this port in the configuration ("LoadPort.&lt;port&gt;.SlotsNumber"),
        /// else the slot count the port was built with.
        /// </summary>
        public virtual int ValidSlotsNumber
        {
            get
            {
                string item = "LoadPort." + Name + ".SlotsNumber";
                return SC.ContainsItem(item) ? SC.GetValue<int>(item) : _slotCount;
            }
        }

        public int ValidStartSlotIndex => 0;
        public int ValidEndSlotIndex => _slotCount - 1;

        /// <summary>
        /// Seconds a command may take before the port goes to error; the load time limit of the
        /// configuration, 60 s without it.
        /// </summary>
        public int TimelimitAction => SC.ContainsItem("LoadPort.TimeLimitLoadportLoad") ? SC.GetValue<int>("LoadPort.TimeLimitLoadportLoad") : 60;

        /// <summary>
        /// One character per slot from the wafer records: 0 empty, 1 wafer, 2 crossed, 3 double.
        /// </summary>
        public string SlotMap
        {
            get
            {
                var wafers = Singleton<WaferManager>.Instance.GetWafers(LPModuleName);
                var map = new StringBuilder();
                for (int i = 0; i < ValidSlotsNumber && i < wafers.Length; i++)
                {
                    var wafer = wafers[i];
                    if (wafer == null || wafer.IsEmpty)
                        map.Append('0');
                    else if (wafer.Status == WaferStatus.Crossed)
                        map.Append('2');
                    else if (wafer.Status == WaferStatus.Double || wafer.Status == WaferStatus.DoubleInserted)
                        map.Append('3');
                    else
                        map.Append('1');
                }
                return map.ToString();
            }
        }

        public virtual WaferSize GetCurrentWaferSize()
        {
            string size = DeviceStateFile.Get(Name + ".WaferSize");
            return size != null && Enum.TryParse(size, out WaferSize result) ? result : WaferSize.WS8;
        }

        public IndicatorState IndicatiorPresence => _indicators[IndicatorType.Presence];
        public IndicatorState IndicatiorPlacement => _indicators[IndicatorType.Placement];
        public IndicatorState IndicatiorLoad => _indicators[IndicatorType.Load];
        public IndicatorState IndicatiorUnload => _indicators[IndicatorType.Unload];
        public IndicatorState IndicatorAlarm => _indicators[IndicatorType.Alarm];
        public IndicatorState IndicatiorOpAccess => _indicators[IndicatorType.Access];
        /// <summary>
        /// The port is worked by hand; hand-off by the AMHS belongs to the E84 device.
        /// </summary>
        public IndicatorState IndicatiorManualMode => IndicatorState.On;
        public IndicatorState IndicatiorClampUnclamp => ClampState == FoupClampState.Clamp ? IndicatorState.On : IndicatorState.Off;
        public IndicatorState IndicatiorDockUndock => DockState == FoupDockState.Dock ? IndicatorState.On : IndicatorState.Off;

        #endregion

        #region public commands

        public bool Home(out string reason) => Start(FSM_State.Homing, "Home", fStartInit, new object[] { "Home" }, true, out reason);
        public bool Load(out string reason) => Start(FSM_State.Loading, "Load", fStartLoad, new object[] { "Load" }, false, out reason);
        public bool Unload(out string reason) => Start(FSM_State.Unloading, "Unload", fStartUnload, new object[] { "Unload" }, false, out reason);
        public bool LoadportReset(out string reason) => Start(FSM_State.Resetting, "Reset", fStartReset, new object[] { "Reset" }, true, out reason);
        public bool ClearError(out string reason) => LoadportReset(out reason);

        public bool Clamp(out string reason) => Execute(out reason, "Clamp");
        public bool Unclamp(out string reason) => Execute(out reason, "Unclamp");
        public bool Dock(out string reason) => Execute(out reason, "Dock");
        public bool Undock(out string reason) => Execute(out reason, "Undock");
        public bool OpenDoor(out string reason) => Execute(out reason, "OpenDoor");
        public bool CloseDoor(out string reason) => Execute(out reason, "CloseDoor");
        public bool QueryState(out string reason) => Execute(out reason, "QueryState");
        public bool QueryWaferMap(out string reason) => Execute(out reason, "MapWafer");
        public virtual bool MapWafer(out string reason) => Execute(out reason, "MapWafer");

        public bool SetIndicator(IndicatorType light, IndicatorState state)
        {
            if (!Execute(out string reason, "SetIndicator", light, state))
                return false;
            _indicators[light] = state;
            return true;
        }

        public bool ReadCarrierID() => StartRead(0, out _, 0, 0, 16);
        public bool ReadCarrierID(int offset, int length) => StartRead(0, out _, 0, offset, length);
        public bool ReadCarrierID(string fileName) => StartRead(0, out _, 0, fileName);
        public bool ReadCarrierIDByIndex(object[] param) => StartRead(Convert.ToInt32(param[0]), out _, param);

        public bool WriteCarrierID(string carrierId, int offset, int length, string lotId, out string reason)
        {
            if (!StartWrite(0, carrierId, out reason, 0, carrierId, offset, length, lotId))
                return false;
            if (!string.IsNullOrEmpty(lotId))
                LPLotID = lotId;
            return true;
        }

        public bool WriteCarrierID(string carrierId, int offset, int length) => StartWrite(0, carrierId, out _, 0, carrierId, offset, length);
        public bool WriteCarrierIDByIndex(string carrierId, int offset, int length, int index) => StartWrite(index, carrierId, out _, index, carrierId, offset, length);

        /// <summary>
        /// A carrier ID reader (or the operator) hands over what it read.
        /// </summary>
        public void OnCarrierIdRead(string carrierId)
        {
            CarrierId = carrierId ?? string.Empty;
            LOG.Info($"[{Name}] carrier ID read: {CarrierId}");
        }

        /// <summary>
        /// Each character is one slot from slot 0: '0' deletes the wafer record, '1' creates a
        /// normal wafer, '2' a crossed and '3' a double one; '2', '3' and unknown characters set
        /// MapError. The port then counts as mapped.
        /// </summary>
        public virtual void OnSlotMapRead(string slotMap)
        {
            var manager = Singleton<WaferManager>.Instance;
            bool mapError = false;
            WaferSize size = GetCurrentWaferSize();
            for (int slot = 0; slot < slotMap.Length && slot < _slotCount; slot++)
            {
                switch (slotMap[slot])
                {
                    case '0':
                        manager.DeleteWafer(LPModuleName, slot);
                        break;
                    case '1':
                        manager.CreateWafer(LPModuleName, slot, WaferStatus.Normal, size);
                        break;
                    case '2':
                        manager.CreateWafer(LPModuleName, slot, WaferStatus.Crossed, size);
                        mapError = true;
                        break;
                    case '3':
                        manager.CreateWafer(LPModuleName, slot, WaferStatus.Double, size);
                        mapError = true;
                        break;
                    default:
                        LOG.Warning($"[{Name}] slot {slot + 1}: unknown map code '{slotMap[slot]}'");
                        mapError = true;
                        break;
                }
            }
            MapError = mapError;
            _isMapped = true;
            LOG.Info($"[{Name}] slot map {slotMap}");
            CheckToPostMessage(LoadPortMsg.MapOver);
        }

        /// <summary>
        /// Queued and handled at the next Monitor().
        /// </summary>
        public bool CheckToPostMessage(LoadPortMsg msg, params object[] args)
        {
            lock (_queueLocker)
                _messages.Enqueue(new KeyValuePair<object, object[]>(msg, args));
            return true;
        }

        /// <summary>
        /// A numeric message comes from the module entity that owns the port; the one it posts is
        /// its reset, so the port runs its reset sequence.
        /// </summary>
        public bool CheckToPostMessage(int msg, params object[] args)
        {
            lock (_queueLocker)
                _messages.Enqueue(new KeyValuePair<object, object[]>(msg, args));
            return true;
        }

        public virtual void InformProcessStart()
        {
            LOG.Info($"[{Name}] process start");
        }

        public virtual void InformProcessComplete()
        {
            LOG.Info($"[{Name}] process complete");
            _indicators[IndicatorType.Unload] = IndicatorState.On;
        }

        #endregion

        #region state machine

        public override void Monitor()
        {
            RefreshCarrier();
            _isDocked = DockState == FoupDockState.Dock;
            lock (_fsmLocker)
            {
                while (true)
                {
                    KeyValuePair<object, object[]> item;
                    lock (_queueLocker)
                    {
                        if (_messages.Count == 0)
                            break;
                        item = _messages.Dequeue();
                    }
                    if (item.Key is LoadPortMsg msg)
                        HandleMessage(msg, item.Value);
                    else
                        HandleReset((int)item.Key);
                }

                switch (fsm.State)
                {
                    case FSM_State.Homing:
                        if (fMonitorInit(_param))
                            CompleteInit();
                        break;
                    case FSM_State.Executing:
                        if (fMonitorExecuting(_param))
                            Done();
                        break;
                    case FSM_State.Loading:
                        if (fMonitorLoad(_param))
                            CompleteLoad();
                        break;
                    case FSM_State.Unloading:
                        if (fMonitorUnload(_param))
                            CompleteUnload();
                        break;
                    case FSM_State.Resetting:
                        if (fMonitorReset(_param))
                            CompleteReset();
                        break;
                    case FSM_State.Reading:
                        if (MonitorRead())
                            Done();
                        break;
                    case FSM_State.Writing:
                        if (MonitorWrite())
                            Done();
                        break;
                }

                if (IsCommandState(fsm.State) && _actionTimer.Elapsed.TotalSeconds > TimelimitAction)
                    EnterError($"{_command} timeout, more than {TimelimitAction} seconds");
            }
        }

        /// <summary>
        /// A device reset clears an error through the port's reset sequence.
        /// </summary>
        public override void Reset()
        {
            if (IsError || fsm.State == FSM_State.Error)
                LoadportReset(out _);
        }

        protected void OnError(string error)
        {
            EV.PostAlarmLog(Name, $"{Name} {error}");
            CheckToPostMessage(LoadPortMsg.Error, error);
        }

        protected void OnLoaded()
        {
            LOG.Info($"[{Name}] carrier loaded");
        }

        protected void OnUnloaded()
        {
            LOG.Info($"[{Name}] carrier unloaded");
            _isMapped = false;
        }

        /// <summary>
        /// A change lights or clears the placement lamp; the host may set it otherwise afterwards.
        /// </summary>
        protected void SetPlaced(bool isPlaced)
        {
            if (_isPlaced == isPlaced && _placementKnown)
                return;
            _placementKnown = true;
            _isPlaced = isPlaced;
            _indicators[IndicatorType.Placement] = isPlaced ? IndicatorState.On : IndicatorState.Off;
            LOG.Info($"[{Name}] carrier {(isPlaced ? "placed" : "removed")}");
        }

        /// <summary>
        /// A carrier taken away takes its map and ID with it.
        /// </summary>
        protected void SetPresent(bool isPresent)
        {
            if (_isPresent == isPresent && _presenceKnown)
                return;
            _presenceKnown = true;
            _isPresent = isPresent;
            _indicators[IndicatorType.Presence] = isPresent ? IndicatorState.On : IndicatorState.Off;
            if (!isPresent)
            {
                _isMapped = false;
                CarrierId = string.Empty;
                LPLotID = string.Empty;
            }
        }

        private static bool IsCommandState(FSM_State state) => state != FSM_State.Init && state != FSM_State.Idle && state != FSM_State.Error;

        private bool Execute(out string reason, string command, params object[] args)
        {
            var param = new object[args.Length + 1];
            param[0] = command;
            args.CopyTo(param, 1);
            return Start(FSM_State.Executing, command, fStartExecute, param, false, out reason);
        }

        /// <summary>
        /// A command is taken only when the port is ready; home and reset are also taken in error.
        /// </summary>
        private bool Start(FSM_State busyState, string command, Func<object[], bool> start, object[] param, bool allowInError, out string reason)
        {
            lock (_fsmLocker)
            {
                var state = fsm.State;
                if (!(state == FSM_State.Idle || state == FSM_State.Init || (allowInError && state == FSM_State.Error)))
                {
                    reason = $"{Name} is {state}, can not {command}";
                    LOG.Warning($"[{Name}] {reason}");
                    return false;
                }

                _command = command;
                _param = param;
                _simAction = null;
                _activeReader = null;
                var lastState = CurrentState;
                if (busyState == FSM_State.Loading)
                    CurrentState = LoadPortStateEnum.mapping;
                IsBusy = true;
                if (!start(param))
                {
                    IsBusy = false;
                    CurrentState = lastState;
                    _simAction = null;
                    reason = $"{Name} can not {command}";
                    LOG.Warning($"[{Name}] {reason}");
                    return false;
                }

                fsm.State = busyState;
                _actionTimer.Restart();
                LOG.Info($"[{Name}] {command} started");
                reason = string.Empty;
                return true;
            }
        }

        private bool StartRead(int index, out string reason, params object[] param)
        {
            lock (_fsmLocker)
            {
                if (!Start(FSM_State.Reading, "ReadCarrierID", fStartRead, param, false, out reason))
                    return false;
                var reader = GetReader(index);
                if (reader != null)
                {
                    if (!reader.Read(out reason))
                    {
                        Done();
                        return false;
                    }
                    _activeReader = reader;
                }
                return true;
            }
        }

        private bool StartWrite(int index, string carrierId, out string reason, params object[] param)
        {
            lock (_fsmLocker)
            {
                if (!Start(FSM_State.Writing, "WriteCarrierID", fStartWrite, param, false, out reason))
                    return false;
                _writeId = carrierId;
                var reader = GetReader(index);
                if (reader != null)
                {
                    if (!reader.Write(carrierId, out reason))
                    {
                        Done();
                        return false;
                    }
                    _activeReader = reader;
                }
                return true;
            }
        }

        private CIDReaderBaseDevice GetReader(int index)
        {
            return CIDReaders != null && index >= 0 && index < CIDReaders.Length ? CIDReaders[index] : null;
        }

        /// <summary>
        /// A read through a reader ends when the reader is done; the port's own read when its time
        /// is over. A read the subclass started itself has nothing to wait for.
        /// </summary>
        private bool MonitorRead()
        {
            if (_activeReader != null)
                return !_activeReader.IsBusy;
            if (_simAction == null)
                return true;
            if (!SimDone())
                return false;
            string id = DeviceStateFile.Get(Name + ".CarrierId");
            if (string.IsNullOrWhiteSpace(id))
                LOG.Warning($"[{Name}] no carrier ID could be read");
            LPLotID = id ?? string.Empty;
            OnCarrierIdRead(id);
            return true;
        }

        private bool MonitorWrite()
        {
            if (_activeReader != null && _activeReader.IsBusy)
                return false;
            if (_activeReader == null && _simAction != null && !SimDone())
                return false;
            if (_activeReader == null && _simAction != null)
                LPLotID = _writeId;
            CarrierId = _writeId;
            LOG.Info($"[{Name}] carrier ID written: {_writeId}");
            return true;
        }

        private void HandleMessage(LoadPortMsg msg, object[] args)
        {
            switch (msg)
            {
                case LoadPortMsg.Error:
                case LoadPortMsg.ErrorOccur:
                    EnterError(args != null && args.Length > 0 ? args[0]?.ToString() : msg.ToString());
                    break;
                case LoadPortMsg.HomeOver:
                    if (fsm.State == FSM_State.Homing)
                        CompleteInit();
                    break;
                case LoadPortMsg.MapOver:
                    if (fsm.State == FSM_State.Loading)
                        CompleteLoad();
                    else if (fsm.State == FSM_State.Executing)
                        Done();
                    break;
                case LoadPortMsg.UnloadOver:
                    if (fsm.State == FSM_State.Unloading)
                        CompleteUnload();
                    break;
                case LoadPortMsg.ResetOver:
                    if (fsm.State == FSM_State.Resetting)
                        CompleteReset();
                    break;
                case LoadPortMsg.FinishFunc:
                    string what = args != null && args.Length > 0 ? args[0]?.ToString() : string.Empty;
                    if (what == "Clamp over")
                        ClampState = FoupClampState.Clamp;
                    else if (what == "Unclamp over")
                        ClampState = FoupClampState.Unlocked;
                    LOG.Info($"[{Name}] {what}");
                    if (fsm.State == FSM_State.Executing)
                        Done();
                    break;
            }
        }

        private void HandleReset(int msg)
        {
            LOG.Info($"[{Name}] reset requested ({msg})");
            LoadportReset(out _);
        }

        private void CompleteInit()
        {
            fCompleteInit(_param);
            IsHomed = true;
            IsError = false;
            CurrentState = LoadPortStateEnum.INITIALIZED;
            Done();
        }

        private void CompleteLoad()
        {
            fCompleteLoad(_param);
            CurrentState = IsHomed ? LoadPortStateEnum.INITIALIZED : LoadPortStateEnum.Unknown;
            Done();
        }

        private void CompleteUnload()
        {
            fCompleteUnload(_param);
            Done();
        }

        private void CompleteReset()
        {
            IsError = false;
            MapError = false;
            CurrentState = IsHomed ? LoadPortStateEnum.INITIALIZED : LoadPortStateEnum.Unknown;
            Done();
        }

        private void Done()
        {
            LOG.Info($"[{Name}] {_command} done");
            fsm.State = IsHomed ? FSM_State.Idle : FSM_State.Init;
            State = DeviceState.Idle;
            IsBusy = false;
            _simAction = null;
            _activeReader = null;
            _actionTimer.Stop();
        }

        private void EnterError(string reason)
        {
            LOG.Error($"[{Name}] error: {reason}");
            fsm.State = FSM_State.Error;
            State = DeviceState.Error;
            CurrentState = LoadPortStateEnum.Error;
            IsError = true;
            IsBusy = false;
            _simAction = null;
            _activeReader = null;
            _actionTimer.Stop();
        }

        /// <summary>
        /// Placement and presence follow the device-state file when it has keys for this port.
        /// </summary>
        private void RefreshCarrier()
        {
            if (DeviceStateFile.Get(Name + ".Placed") != null)
                SetPlaced(DeviceStateFile.GetBool(Name + ".Placed"));
            if (DeviceStateFile.Get(Name + ".Present") != null)
                SetPresent(DeviceStateFile.GetBool(Name + ".Present"));
        }

        #endregion

        #region the port played by the base

        private void StartSim(string action, int duration)
        {
            _simAction = action;
            _simDuration = duration;
            _simTimer.Restart();
        }

        private bool SimDone() => _simAction != null && _simTimer.ElapsedMilliseconds >= _simDuration;

        /// <summary>
        /// True when the base played this action; a port that runs it through its own fStart… hook
        /// (OpenStageJet's load, unload and home) keeps the state it has.
        /// </summary>
        private bool Played(string action) => _simAction == action;

        private bool CarrierOnPort => _isPlaced && _isPresent;

        private void MapFromStateFile()
        {
            string map = DeviceStateFile.Get(Name + ".SlotMap");
            if (map == null)
            {
                LOG.Warning($"[{Name}] no slot map in the device state, the carrier reads empty");
                map = new string('0', _slotCount);
            }
            OnSlotMapRead(map);
        }

        protected virtual bool fStartInit(object[] param)
        {
            StartSim("Home", MotionTime);
            return true;
        }

        protected virtual bool fMonitorInit(object[] param) => SimDone();

        protected virtual bool fCompleteInit(object[] param)
        {
            if (!Played("Home"))
                return true;
            DoorState = FoupDoorState.Close;
            DockState = FoupDockState.UnDock;
            ClampState = FoupClampState.Unlocked;
            _isMapped = false;
            return true;
        }

        protected virtual bool fStartReset(object[] param)
        {
            StartSim("Reset", 0);
            return true;
        }

        protected virtual bool fMonitorReset(object[] param) => SimDone();

        protected virtual bool fStartLoad(object[] param)
        {
            if (!IsEnableLoad(out string reason))
            {
                LOG.Warning($"[{Name}] can not load: {reason}");
                return false;
            }
            StartSim("Load", MotionTime * 2);
            return true;
        }

        protected virtual bool fMonitorLoad(object[] param) => SimDone();

        protected virtual bool fCompleteLoad(object[] param)
        {
            if (!Played("Load"))
                return true;
            ClampState = FoupClampState.Clamp;
            DockState = FoupDockState.Dock;
            DoorState = FoupDoorState.Open;
            MapFromStateFile();
            return true;
        }

        protected virtual bool fStartUnload(object[] param)
        {
            if (!IsEnableUnload(out string reason))
            {
                LOG.Warning($"[{Name}] can not unload: {reason}");
                return false;
            }
            StartSim("Unload", MotionTime * 2);
            return true;
        }

        protected virtual bool fMonitorUnload(object[] param) => SimDone();

        protected virtual bool fCompleteUnload(object[] param)
        {
            if (!Played("Unload"))
                return true;
            DoorState = FoupDoorState.Close;
            DockState = FoupDockState.UnDock;
            ClampState = FoupClampState.Unlocked;
            _isMapped = false;
            Singleton<WaferManager>.Instance.DeleteWafer(LPModuleName, 0, _slotCount);
            return true;
        }

        /// <summary>
        /// Checks the interlock of one function; the effect comes when its time is over.
        /// </summary>
        protected virtual bool fStartExecute(object[] param)
        {
            string command = param[0].ToString();
            string refused = null;
            switch (command)
            {
                case "Clamp":
                case "Dock":
                    if (!CarrierOnPort) refused = "no carrier placed";
                    break;
                case "Unclamp":
                    if (DockState == FoupDockState.Dock) refused = "carrier is docked";
                    break;
                case "Undock":
                    if (DoorState == FoupDoorState.Open) refused = "door is open";
                    break;
                case "OpenDoor":
                    if (DockState != FoupDockState.Dock) refused = "carrier is not docked";
                    break;
                case "MapWafer":
                    if (!CarrierOnPort) refused = "no carrier placed";
                    else if (DockState != FoupDockState.Dock) refused = "carrier is not docked";
                    break;
                case "CloseDoor":
                case "QueryState":
                case "SetIndicator":
                    break;
                default:
                    refused = "unknown function";
                    break;
            }
            if (refused != null)
            {
                LOG.Warning($"[{Name}] can not {command}: {refused}");
                return false;
            }
            StartSim(command, command == "QueryState" || command == "SetIndicator" ? 0 : MotionTime);
            return true;
        }

        protected virtual bool fMonitorExecuting(object[] param)
        {
            if (!SimDone())
                return false;
            switch (_simAction)
            {
                case "Clamp":
                    ClampState = FoupClampState.Clamp;
                    break;
                case "Unclamp":
                    ClampState = FoupClampState.Unlocked;
                    break;
                case "Dock":
                    ClampState = FoupClampState.Clamp;
                    DockState = FoupDockState.Dock;
                            break;
                case "Undock":
                    DockState = FoupDockState.UnDock;
                            _isMapped = false;
                    break;
                case "OpenDoor":
                    DoorState = FoupDoorState.Open;
                    break;
                case "CloseDoor":
                    DoorState = FoupDoorState.Close;
                    break;
                case "MapWafer":
                    MapFromStateFile();
                    break;
                case "QueryState":
                    RefreshCarrier();
                    break;
            }
            return true;
        }

        protected virtual bool fStartRead(object[] param)
        {
            if (GetReader(Convert.ToInt32(param[0])) == null)
                StartSim("Read", ReadTime);
            return true;
        }

        protected virtual bool fStartWrite(object[] param)
        {
            if (GetReader(Convert.ToInt32(param[0])) == null)
                StartSim("Write", ReadTime);
            return true;
        }

        public virtual bool IsEnableLoad(out string reason)
        {
            if (!CarrierOnPort)
            {
                reason = "No carrier placed";
                return false;
            }
            if (DockState == FoupDockState.Dock)
            {
                reason = "Carrier is docked";
                return false;
            }
            if (!IsReady())
            {
                reason = "Not Ready";
                return false;
            }
            reason = string.Empty;
            return true;
        }

        public virtual bool IsEnableUnload(out string reason)
        {
            if (!IsReady())
            {
                reason = "Not Ready";
                return false;
            }
            if (!CarrierOnPort)
            {
                reason = "No carrier placed";
                return false;
            }
            reason = string.Empty;
            return true;
        }

        public virtual bool IsEnableMapWafer(out string reason)
        {
            if (IsError)
            {
                reason = "In Error State";
                return false;
            }
            if (!CarrierOnPort)
            {
                reason = "No carrier placed";
                return false;
            }
            if (!IsLoaded)
            {
                reason = "Carrier is not open";
                return false;
            }
            if (!IsReady())
            {
                reason = "Not Ready";
                return false;
            }
            reason = string.Empty;
            return true;
        }

        public virtual bool IsEnableTransferWafer(out string reason)
        {
            if (!IsEnableMapWafer(out reason))
                return false;
            if (!_isMapped)
            {
                reason = "Carrier is not mapped";
                return false;
            }
            reason = string.Empty;
            return true;
        }

        #endregion
    }
}
