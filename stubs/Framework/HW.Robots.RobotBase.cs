// Stand-in for the external equipment framework (MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase): the members the EFEM RT code calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aitex.Core.Common;
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using Aitex.Sorter.Common;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.Robots;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.BufferStations;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;

namespace MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase
{
    /// <summary>
    /// The arm. No robot can be had here, so this class plays it. A command is accepted when the robot
    /// can run it (a motion needs the robot idle and out of error; Stop interrupts a motion; Reset, Home
    /// and Init also clear an error), makes the robot busy, and ends after its motion time in Monitor,
    /// which the device loop calls every 100 ms: the robot is idle again and ActionDone reports the
    /// result. The wafer records of the Robot module are what the blades hold (slot 0 the first blade,
    /// slot 1 the second; see Hand): a finished pick moves the station's records onto the blades, a
    /// place moves them back (so does backing out of a loading position, see Move), and blade
    /// presence reads them. A pick from an empty slot, or a place onto an occupied one, ends in
    /// error, as the real arm's vacuum check would.
    /// </summary>
    public class RobotBaseDevice : BaseDevice
    {
        private enum CommandKind { Motion, Interrupt, Recovery }

        private const int MotionTime = 500;
        private const int CommandTime = 200;
        private const int DoneStateTime = 1000;

        private readonly object _locker = new object();
        private readonly string _scRoot;
        private readonly Dictionary<ModuleName, string> _slotMaps = new Dictionary<ModuleName, string>();

        private bool _isBusy;
        private bool _isError;
        private RobotStateEnum _readyState = RobotStateEnum.Idle;
        private DateTime _doneStateEnd;

        private int _commandId;
        private string _command;
        private Func<string> _complete;
        private RobotStateEnum _completeState;
        private DateTime _commandEnd;

        public RobotBaseDevice(string module, string name, string scRoot) : base(module, name, name, name)
        {
            _scRoot = scRoot;
            Blade1Target = ModuleName.Robot;
            Blade2Target = ModuleName.Robot;
            WaferSize = WaferSize.Unknown;
            Singleton<WaferManager>.Instance.SubscribeLocation(ModuleName.Robot, 1 + Blade2Slots);
        }

        public event Action<bool> ActionDone;
        public event Action<ModuleName, string> OnSlotMapRead;

        #region settings

        public bool Blade1Enable => GetSc($"{_scRoot}.Blade1Enable", true);
        public bool Blade2Enable => GetSc($"{_scRoot}.Blade2Enable", true);

        /// <summary>Wafers the second blade carries (Robot slots 1..Blade2Slots).</summary>
        public int Blade2Slots => GetSc($"{_scRoot}.Blade2Slots", 1);

        /// <summary>Seconds a routine waits for one robot command.</summary>
        public int RobotCommandTimeout => GetSc($"{_scRoot}.TimeLimitRobotCommand", 60);

        /// <summary>The arm takes coordinates from SetCoordinates only where the project enables it; it has no key, so no.</summary>
        public bool IsCoordinateValue => false;

        public ModuleName Blade1Target { get; set; }
        public ModuleName Blade2Target { get; set; }
        public WaferSize WaferSize { get; set; }
        public int LpHomeSlot { get; set; }

        #endregion

        #region state

        public bool IsBusy
        {
            get { lock (_locker) return _isBusy; }
            set
            {
                lock (_locker)
                {
                    _isBusy = value;
                    if (!value)
                        EndCommand();
                }
            }
        }

        public bool IsError
        {
            get { lock (_locker) return _isError; }
            set
            {
                lock (_locker)
                {
                    _isError = value;
                    if (value)
                    {
                        _isBusy = false;
                        EndCommand();
                    }
                }
            }
        }

        public RobotStateEnum RobotState
        {
            get
            {
                lock (_locker)
                {
                    if (_isError)
                        return RobotStateEnum.Error;
                    return _isBusy ? RobotStateEnum.Busy : _readyState;
                }
            }
        }

        public bool IsIdle => IsReady();

        public virtual bool IsReady()
        {
            lock (_locker)
                return !_isBusy && !_isError;
        }

        public bool IsWaferPresenceOnBlade1 => Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.Robot, 0);
        public bool IsWaferPresenceOnBlade2 => Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.Robot, 1);

        public override bool Initialize()
        {
            DATA.Subscribe($"{Name}.RobotState", () => _isError ? DeviceState.Error : (IsReady() ? DeviceState.Idle : DeviceState.Busy));
            return true;
        }

        public override void Monitor()
        {
            int id;
            string command;
            Func<string> complete;
            RobotStateEnum completeState;
            lock (_locker)
            {
                if (_readyState == RobotStateEnum.Done && DateTime.Now >= _doneStateEnd)
                    _readyState = RobotStateEnum.Idle;
                if (!_isBusy || _command == null || DateTime.Now < _commandEnd)
                    return;
                id = _commandId;
                command = _command;
                complete = _complete;
                completeState = _completeState;
            }

            string error = complete?.Invoke();

            lock (_locker)
            {
                if (id != _commandId)
                    return;
                _isBusy = false;
                EndCommand();
                Blade1Target = ModuleName.Robot;
                Blade2Target = ModuleName.Robot;
                if (error != null)
                {
                    _isError = true;
                }
                else
                {
                    _readyState = completeState;
                    _doneStateEnd = DateTime.Now.AddMilliseconds(DoneStateTime);
                }
            }

            if (error != null)
                EV.PostAlarmLog(Name, $"{Name} {command} failed: {error}");
            else
                LOG.Write($"{Name} {command} done");
            ActionDone?.Invoke(error == null);
        }

        public override void Reset()
        {
            RobotReset();
        }

        #endregion

        #region control

        public bool Init(object[] args) => Start("Init", CommandKind.Recovery, MotionTime, null, out _);

        public bool Home(object[] args) => Start("Home", CommandKind.Recovery, MotionTime, null, out _);

        public bool RobotReset() => Start("Reset", CommandKind.Recovery, CommandTime, null, out _);

        public bool Stop() => Start("Stop", CommandKind.Interrupt, CommandTime, null, out _);

        public bool Grip(Hand blade) => Start($"Grip {blade}", CommandKind.Motion, CommandTime, null, out _);

        public bool Release(Hand blade) => Start($"Release {blade}", CommandKind.Motion, CommandTime, null, out _);

        public bool SetSpeed(string speedType, int speed) => Start($"SetSpeed {speedType}={speed}", CommandKind.Motion, CommandTime, null, out _);

        /// <summary>Reads a controller parameter, such as CheckWaferIsPresence or SignalStatus; the blade sensors follow the wafer records, so there is nothing to update.</summary>
        public bool ReadParameter(string parameter, params object[] args)
        {
            return Start($"ReadParameter {parameter} {string.Join(",", args ?? new object[0])}", CommandKind.Motion, CommandTime, null, out _);
        }

        /// <summary>Takes the wafer size the scheduler uses at a station; a setting, not a motion, so the next command can follow at once.</summary>
        public bool SetSizeOnScheduler(WaferSize size, Hand blade, string target, string scheduler, out string reason)
        {
            reason = string.Empty;
            WaferSize = size;
            LOG.Write($"{Name} scheduler {scheduler}: {target} {blade} size {size}");
            return true;
        }

        public bool SetCoordinates(double x1, double y1, double x2, double y2, out string reason)
        {
            reason = string.Empty;
            LOG.Write($"{Name} coordinates ({x1},{y1}) ({x2},{y2})");
            return true;
        }

        #endregion

        #region moves

        public bool GoTo(Hand blade, ModuleName target, int slot, RobotPostionEnum position) => Move("GoTo", blade, target, slot, position);

        public bool GoTo(Hand blade, string target, int slot, RobotPostionEnum position, int x, int y, int z, int w, bool b1, bool b2)
            => Move("GoTo", blade, target.Converter(), slot, position);

        public bool GoTo(Hand blade, string target, int slot, RobotPostionEnum position) => Move("GoTo", blade, target.Converter(), slot, position);

        public bool GoTo(Hand blade, string target, int slot) => Move("GoTo", blade, target.Converter(), slot, RobotPostionEnum.ReadyPosition);

        public bool Goto(ModuleName target, int slot, int offsetY, Hand blade, RobotPostionEnum position) => Move("Goto", blade, target, slot, position);

        public bool WaferGoto(ModuleName target, int slot, Hand blade, List<PathStep> path, out string reason)
        {
            LOG.Write($"{Name} path {string.Join(" > ", path.Select(p => p.Step))}, home slot {LpHomeSlot}");
            return Start($"WaferGoto {target} slot {slot + 1} by {blade}", CommandKind.Motion, MotionTime, null, out reason, blade, target);
        }

        public bool GotoSafeLocate(Hand blade, out string reason) => Start($"GotoSafeLocate {blade}", CommandKind.Motion, MotionTime, null, out reason);

        public List<object> GetPath(ModuleName from, ModuleName to) => new List<object> { from, to };

        /// <summary>The size of the wafers a station holds: its wafer, else its carrier or station size, else the arm's size.</summary>
        public WaferSize GetModuleSize(ModuleName module)
        {
            WaferManager wm = Singleton<WaferManager>.Instance;
            if (wm.CheckHasWafer(module, 0))
                return wm.GetWaferSize(module, 0);
            if (module.IsLoadPort() && DEVICE.GetDevice<LoadPortBaseDevice>(module.ToString()) is LoadPortBaseDevice lp)
                return lp.GetCurrentWaferSize();
            if (module.IsBuffer() && DEVICE.GetDevice<BufferStation>(module.ToString()) is BufferStation bf)
                return bf.Size;
            return WaferSize;
        }

        public bool Pick(Hand blade, string target, int slot) => Transfer("Pick", blade, target, slot, () => PickWafers(blade, target.Converter(), slot));

        public bool PickEx(Hand blade, string target, int slot, int x, int y, int z)
            => Transfer($"PickEx ({x},{y},{z})", blade, target, slot, () => PickWafers(blade, target.Converter(), slot));

        public bool Place(Hand blade, string target, int slot, bool flag) => Transfer("Place", blade, target, slot, () => PlaceWafers(blade, target.Converter(), slot));

        public bool Place(Hand blade, string target, int slot) => Transfer("Place", blade, target, slot, () => PlaceWafers(blade, target.Converter(), slot));

        public bool PlaceEx(Hand blade, string target, int slot, int x, int y, int z)
            => Transfer($"PlaceEx ({x},{y},{z})", blade, target, slot, () => PlaceWafers(blade, target.Converter(), slot));

        /// <summary>Exchanges at one station slot: blade picks the station's wafer, the other blade places its own there.</summary>
        public bool Swap(Hand blade, string target, int slot) => Transfer("Swap", blade, target, slot, () => SwapWafers(blade, target.Converter(), slot));

        public bool SwapEx(Hand blade, string target, int slot, int x, int y, int z, int w)
            => Transfer($"SwapEx ({x},{y},{z},{w})", blade, target, slot, () => SwapWafers(blade, target.Converter(), slot));

        #endregion

        #region mapping

        /// <summary>Scans the station; at the end OnSlotMapRead reports what it holds.</summary>
        public bool WaferMapping(ModuleName target, out string reason)
        {
            return Start($"WaferMapping {target}", CommandKind.Motion, MotionTime, () =>
            {
                string slotMap = ScanSlots(target);
                lock (_locker)
                    _slotMaps[target] = slotMap;
                LOG.Write($"{Name} mapped {target}: {slotMap}");
                OnSlotMapRead?.Invoke(target, slotMap);
                return null;
            }, out reason, Hand.Both, target);
        }

        /// <summary>Reports the last scan of the station again (scanning it if it never was); the robot then reads Done.</summary>
        public bool QueryWaferMap(ModuleName target, out string reason)
        {
            return Start($"QueryWaferMap {target}", CommandKind.Motion, CommandTime, () =>
            {
                string slotMap;
                lock (_locker)
                    _slotMaps.TryGetValue(target, out slotMap);
                if (slotMap == null)
                    slotMap = ScanSlots(target);
                OnSlotMapRead?.Invoke(target, slotMap);
                return null;
            }, out reason, RobotStateEnum.Done);
        }

        /// <summary>
        /// One character per slot, slot 0 first: '1' where the station's wafer records hold a wafer,
        /// '0' where not. A carrier the system has never mapped has no records yet; it holds what
        /// the device-state file says ("LP1.SlotMap=1100…"), or a wafer in every slot.
        /// </summary>
        private string ScanSlots(ModuleName module)
        {
            WaferManager wm = Singleton<WaferManager>.Instance;
            LoadPortBaseDevice lp = module.IsLoadPort() ? DEVICE.GetDevice<LoadPortBaseDevice>(module.ToString()) : null;
            BufferStation bf = module.IsBuffer() ? DEVICE.GetDevice<BufferStation>(module.ToString()) : null;
            int count = lp != null ? lp.ValidSlotsNumber : bf != null ? bf.ValidSlotsNumber : (wm.GetWafers(module)?.Length ?? 0);

            var slotMap = new StringBuilder();
            for (int i = 0; i < count; i++)
                slotMap.Append(wm.CheckHasWafer(module, i) ? '1' : '0');

            if (lp != null && !lp.IsMapped && !slotMap.ToString().Contains('1'))
            {
                string carrier = DeviceStateFile.Get($"{lp.Name}.SlotMap") ?? new string('1', count);
                return carrier.PadRight(count, '0').Substring(0, count);
            }
            return slotMap.ToString();
        }

        #endregion

        #region wafers

        /// <summary>Robot slots a hand uses: the first blade slot 0, the second blade slots 1..Blade2Slots, both blades all of them.</summary>
        private int[] BladeSlots(Hand blade)
        {
            switch (blade)
            {
                case Hand.Blade1:
                    return new[] { 0 };
                case Hand.Blade2:
                    return Enumerable.Range(1, Blade2Slots).ToArray();
                default:
                    return Enumerable.Range(0, 1 + Blade2Slots).ToArray();
            }
        }

        private string PickWafers(Hand blade, ModuleName station, int slot)
        {
            WaferManager wm = Singleton<WaferManager>.Instance;
            int[] bladeSlots = BladeSlots(blade);
            for (int i = 0; i < bladeSlots.Length; i++)
            {
                if (!wm.CheckHasWafer(station, slot + i))
                    return $"no wafer at {station} slot {slot + i + 1}";
                if (wm.CheckHasWafer(ModuleName.Robot, bladeSlots[i]))
                    return $"blade {bladeSlots[i] + 1} already holds a wafer";
            }
            for (int i = 0; i < bladeSlots.Length; i++)
                MoveWafer(station, slot + i, ModuleName.Robot, bladeSlots[i]);
            return null;
        }

        private string PlaceWafers(Hand blade, ModuleName station, int slot)
        {
            WaferManager wm = Singleton<WaferManager>.Instance;
            int[] bladeSlots = BladeSlots(blade);
            for (int i = 0; i < bladeSlots.Length; i++)
            {
                if (!wm.CheckHasWafer(ModuleName.Robot, bladeSlots[i]))
                    return $"no wafer on blade {bladeSlots[i] + 1}";
                if (wm.CheckHasWafer(station, slot + i))
                    return $"{station} slot {slot + i + 1} already holds a wafer";
            }
            for (int i = 0; i < bladeSlots.Length; i++)
                MoveWafer(ModuleName.Robot, bladeSlots[i], station, slot + i);
            return null;
        }

        private string SwapWafers(Hand blade, ModuleName station, int slot)
        {
            WaferManager wm = Singleton<WaferManager>.Instance;
            int pickSlot = blade == Hand.Blade1 ? 0 : 1;
            int placeSlot = 1 - pickSlot;
            if (!wm.CheckHasWafer(station, slot))
                return $"no wafer at {station} slot {slot + 1}";
            if (wm.CheckHasWafer(ModuleName.Robot, pickSlot))
                return $"blade {pickSlot + 1} already holds a wafer";
            if (!wm.CheckHasWafer(ModuleName.Robot, placeSlot))
                return $"no wafer on blade {placeSlot + 1}";
            MoveWafer(station, slot, ModuleName.Robot, pickSlot);
            MoveWafer(ModuleName.Robot, placeSlot, station, slot);
            return null;
        }

        /// <summary>The wafer record goes with the wafer.</summary>
        private void MoveWafer(ModuleName from, int fromSlot, ModuleName to, int toSlot)
        {
            Singleton<WaferManager>.Instance.WaferMoved(from, fromSlot, to, toSlot);
        }

        #endregion

        #region commands

        /// <summary>
        /// A move. Backing out of a station's loading position ends a hand-over done in steps (the
        /// load-lock MPNT steps): to WaitPosition the blade comes back with the station's wafer, to
        /// BackwardLoadingPositon it leaves its released wafer there.
        /// </summary>
        private bool Move(string command, Hand blade, ModuleName target, int slot, RobotPostionEnum position)
        {
            Func<string> complete = null;
            if (position == RobotPostionEnum.WaitPosition)
                complete = () => PickWafers(blade, target, slot);
            else if (position == RobotPostionEnum.BackwardLoadingPositon)
                complete = () => PlaceWafers(blade, target, slot);
            return Start($"{command} {target} slot {slot + 1} {position} by {blade}", CommandKind.Motion, MotionTime, complete, out _, blade, target);
        }

        private bool Transfer(string command, Hand blade, string target, int slot, Func<string> complete)
        {
            ModuleName station = target.Converter();
            if (!Singleton<WaferManager>.Instance.IsWaferSlotLocationValid(station, slot))
            {
                LOG.Write($"{Name} {command} refused: {target} has no slot {slot + 1}");
                return false;
            }
            return Start($"{command} {target} slot {slot + 1} by {blade}", CommandKind.Motion, MotionTime, complete, out _, blade, station);
        }

        private bool Start(string command, CommandKind kind, int time, Func<string> complete, out string reason, Hand blade, ModuleName target)
        {
            if (!Start(command, kind, time, complete, out reason))
                return false;
            lock (_locker)
            {
                if (blade != Hand.Blade2)
                    Blade1Target = target;
                if (blade != Hand.Blade1)
                    Blade2Target = target;
            }
            return true;
        }

        private bool Start(string command, CommandKind kind, int time, Func<string> complete, out string reason, RobotStateEnum completeState = RobotStateEnum.Idle)
        {
            lock (_locker)
            {
                reason = string.Empty;
                if (kind == CommandKind.Motion && _isError)
                    reason = $"{Name} is in error";
                else if (kind == CommandKind.Motion && _isBusy)
                    reason = $"{Name} is busy" + (_command != null ? $" with {_command}" : string.Empty);
                if (reason != string.Empty)
                {
                    LOG.Write($"{Name} {command} refused: {reason}");
                    return false;
                }

                if (_isBusy && _command != null)
                    LOG.Write($"{Name} {_command} stopped by {command}");
                if (kind == CommandKind.Recovery)
                    _isError = false;
                _isBusy = true;
                _readyState = RobotStateEnum.Idle;
                _commandId++;
                _command = command;
                _complete = complete;
                _completeState = completeState;
                _commandEnd = DateTime.Now.AddMilliseconds(time);
            }
            LOG.Write($"{Name} {command}");
            return true;
        }

        private void EndCommand()
        {
            _commandId++;
            _command = null;
            _complete = null;
        }

        private static T GetSc<T>(string key, T defaultValue)
        {
            return SC.ContainsItem(key) ? SC.GetValue<T>(key) : defaultValue;
        }

        #endregion
    }
}
