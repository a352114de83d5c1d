/*
 * Models a load lock's atmospheric-side (ATM) and vacuum-side (VTM) doors for wafer transfer. One
 * constructor wires door command outputs and feedback inputs, and the other wires two triggers.
 * The door accessors, the idle flag, the edge triggers and the configuration flags are static, so
 * every instance and the static door commands share them. Door state comes from feedback, or from
 * the commanded outputs in simulator mode. Monitor feeds that state into two edge triggers to
 * raise status events, and IsEnableTransferWafer uses it or the door sensor to gate transfers.
 */
namespace EFEM.RT.Devices
{
    using Aitex.Core.RT.DataCenter;
    using Aitex.Core.RT.Device;
    using Aitex.Core.RT.Device.Unit;
    using Aitex.Core.RT.Event;
    using Aitex.Core.RT.IOCore;
    using Aitex.Core.RT.SCCore;
    using Aitex.Core.Util;
    using MECF.Framework.Common.Equipment;
    using MECF.Framework.Common.SubstrateTrackings;

    /// <summary>
    /// Unknown is returned whenever an accessor is null or the two paired signals are both set or
    /// both clear.
    /// </summary>
    public enum LoadLockDoorState
    {
        Unknown,
        Opened,
        Closed
    }

    public class LoadLockDevice : BaseDevice, IDevice
    {
        public int YOffset { get; set; }
        private IoSensor _sensorDoorOpen;
        private IoSensor _sensorArmExtendEnable;
        private IoTrigger _triggerSafetytoPM;
        private IoTrigger _triggerRBNotExtendPM;
        private static DOAccessor _openAtmDoorSignal;
        private static DOAccessor _closeAtmDoorSignal;
        private static DIAccessor _openAtmDoorFeedback;
        private static DIAccessor _closeAtmDoorFeedback;
        private static DOAccessor _openVtmDoorSignal;
        private static DOAccessor _closeVtmDoorSignal;
        private static DIAccessor _openVtmDoorFeedback;
        private static DIAccessor _closeVtmDoorFeedback;
        /// <summary>
        /// Monitor drives each trigger's CLK with whether its door reads Closed and acts when the
        /// trigger's R or T output is set.
        /// </summary>
        private static RD_TRIG atmDoorTrig = new RD_TRIG();
        private static RD_TRIG vtmDoorTrig = new RD_TRIG();
        private static LoadLockDoorState atmDoorState = LoadLockDoorState.Unknown;
        private static LoadLockDoorState vtmDoorState = LoadLockDoorState.Unknown;
        /// <summary>
        /// Both flags are read from configuration once, when the type is first initialized, and
        /// this class never rereads them, so later changes to these settings have no effect here.
        /// </summary>
        private static bool isSimulator = SC.GetValue<bool>("System.IsSimulatorMode");
        private static bool isDoorAlwaysOpen = SC.GetValue<bool>("System.IsLoadLockDoorAlwaysOpen");

        /// <summary>
        /// Set true by the door-signal constructor and false by the trigger constructor.
        /// IsEnableTransferWafer uses it to choose between the ATM door state and the door sensor.
        /// </summary>
        private bool _isDoorControledByStation;

        /// <summary>
        /// Static, so a command on any instance changes it for all. Each command sets it false on
        /// entry and true again before returning, and Initialize also sets it true.
        /// </summary>
        private static bool isIdle;
        /// <summary>
        /// True only when the door-open sensor reads false and the arm-extend-enable sensor reads
        /// true.
        /// </summary>
        public bool IsDoorOpen => !_sensorDoorOpen.Value && _sensorArmExtendEnable.Value;

        /// <summary>
        /// Each of these four properties needs exactly one feedback of its pair to be set. If both
        /// are set or both are clear, the open and the closed property are both false.
        /// </summary>
        public static bool IsDoorOpenedByStation => _openAtmDoorFeedback.Value && !_closeAtmDoorFeedback.Value;

        public static bool IsDoorClosedByStation => _closeAtmDoorFeedback.Value && !_openAtmDoorFeedback.Value;

        public static bool IsOuterDoorOpenedByStation => _openVtmDoorFeedback.Value && !_closeVtmDoorFeedback.Value;

        public static bool IsOuterDoorClosedByStation => _closeVtmDoorFeedback.Value && !_openVtmDoorFeedback.Value;

        public static bool IsIdle => isIdle;

        public static RD_TRIG AtmDoorTrig => atmDoorTrig;

        public static RD_TRIG VtmDoorTrig => vtmDoorTrig;

        /// <summary>
        /// The always-open setting takes precedence. Next, simulator mode judges the door by the
        /// commanded outputs. Otherwise the feedback inputs decide. For example, open feedback true
        /// with close feedback also true gives Unknown.
        /// </summary>
        public static LoadLockDoorState LoadLockAtmDoorState
        {
            get
            {
                if (isDoorAlwaysOpen)
                {
                    return LoadLockDoorState.Opened;
                }
                else if (isSimulator)
                {
                    if (_openAtmDoorSignal != null && _openAtmDoorSignal.Value && _closeAtmDoorSignal != null && !_closeAtmDoorSignal.Value)
                    {
                        return LoadLockDoorState.Opened;
                    }
                    else if (_closeAtmDoorSignal != null && _closeAtmDoorSignal.Value && _openAtmDoorSignal != null && !_openAtmDoorSignal.Value)
                    {
                        return LoadLockDoorState.Closed;
                    }

                    return LoadLockDoorState.Unknown;
                }
                else
                {
                    if (_openAtmDoorFeedback != null && _openAtmDoorFeedback.Value
                        && _closeAtmDoorFeedback != null && !_closeAtmDoorFeedback.Value)
                        return LoadLockDoorState.Opened;
                    else if (_closeAtmDoorFeedback != null && _closeAtmDoorFeedback.Value
                        && _openAtmDoorFeedback != null && !_openAtmDoorFeedback.Value)
                        return LoadLockDoorState.Closed;
                    return LoadLockDoorState.Unknown;
                }
            }
        }
        /// <summary>
        /// Same precedence and rules as LoadLockAtmDoorState, applied to the vacuum-side outputs
        /// and feedback inputs.
        /// </summary>
        public static LoadLockDoorState LoadLockVtmDoorState
        {
            get
            {
                if (isDoorAlwaysOpen)
                {
                    return LoadLockDoorState.Opened;
                }
                else if (isSimulator)
                {
                    if (_openVtmDoorSignal != null && _openVtmDoorSignal.Value && _closeVtmDoorSignal != null && !_closeVtmDoorSignal.Value)
                    {
                        return LoadLockDoorState.Opened;
                    }
                    else if (_closeVtmDoorSignal != null && _closeVtmDoorSignal.Value && _openVtmDoorSignal != null && !_openVtmDoorSignal.Value)
                    {
                        return LoadLockDoorState.Closed;
                    }

                    return LoadLockDoorState.Unknown;
                }
                else
                {
                    if (_openVtmDoorFeedback != null && _openVtmDoorFeedback.Value
                        && _closeVtmDoorFeedback != null && !_closeVtmDoorFeedback.Value)
                        return LoadLockDoorState.Opened;
                    else if (_closeVtmDoorFeedback != null && _closeVtmDoorFeedback.Value
                        && _openVtmDoorFeedback != null && !_openVtmDoorFeedback.Value)
                        return LoadLockDoorState.Closed;
                    return LoadLockDoorState.Unknown;
                }
            }
        }
        /// <summary>
        /// Overwrites the shared static door accessors, so a later instance built this way replaces
        /// the I/O used by every instance and by the static door commands. Also registers the slot
        /// location with WaferManager.
        /// </summary>
        public LoadLockDevice(string module, string name, int slotNumber, IoSensor sensorDoorOpen, IoSensor sensorArmExtendEnable, DOAccessor openAtmDoorSignal, DOAccessor closeAtmDoorSignal,
            DIAccessor openAtmDoorFeedback, DIAccessor closeAtmDoorFeedback, DOAccessor openVtmDoorSignal, DOAccessor closeVtmDoorSignal,
            DIAccessor openVtmDoorFeedback, DIAccessor closeVtmDoorFeedback)
        {
            this.Module = module;
            this.Name = name;
            _sensorDoorOpen = sensorDoorOpen;
            _sensorArmExtendEnable = sensorArmExtendEnable;
            _openAtmDoorSignal = openAtmDoorSignal;
            _closeAtmDoorSignal = closeAtmDoorSignal;
            _openAtmDoorFeedback = openAtmDoorFeedback;
            _closeAtmDoorFeedback = closeAtmDoorFeedback;
            _openVtmDoorSignal = openVtmDoorSignal;
            _closeVtmDoorSignal = closeVtmDoorSignal;
            _openVtmDoorFeedback = openVtmDoorFeedback;
            _closeVtmDoorFeedback = closeVtmDoorFeedback;
            Singleton<WaferManager>.Instance.SubscribeLocation(name, slotNumber);

            this._isDoorControledByStation = true;
        }

        /// <summary>
        /// Leaves the static door accessors untouched. The two trigger fields used by SafeytoPm and
        /// NotExtendtoPm are assigned only here.
        /// </summary>
        public LoadLockDevice(string module, string name, int slotNumber,IoSensor sensorDoorOpen, 
            IoSensor sensorArmExtendEnable, IoTrigger triggerSafetytoPM, IoTrigger triggerRBNotExtendPM)
        {
            this.Module = module;
            this.Name = name;
            _sensorDoorOpen = sensorDoorOpen;
            _sensorArmExtendEnable = sensorArmExtendEnable;
            _triggerRBNotExtendPM = triggerRBNotExtendPM;
            _triggerSafetytoPM = triggerSafetytoPM;
            Singleton<WaferManager>.Instance.SubscribeLocation(name, slotNumber);

            this._isDoorControledByStation = false;
        }

        /// <summary>
        /// Publishes {Name}.WaferSize as a data item that is computed on each read. It asks
        /// WaferManager after converting Name to a module name.
        /// </summary>
        public bool Initialize()
        {
            isIdle = true;
            DATA.Subscribe($"{Name}.WaferSize", () => Singleton<WaferManager>.Instance.GetWaferSize(ModuleHelper.Converter(Name)));
            return true;
        }

        /// <summary>
        /// Every call feeds each trigger whether its door currently reads Closed. When either
        /// trigger shows R or T, a load lock status event is sent, but only if the
        /// LLDoorControlByStation setting is true and the EFEM entity is online. With the
        /// always-open setting both states read Opened, so CLK stays false.
        /// </summary>
        public void Monitor()
        {
            atmDoorTrig.CLK = LoadLockAtmDoorState == LoadLockDoorState.Closed;
            vtmDoorTrig.CLK = LoadLockVtmDoorState == LoadLockDoorState.Closed;

            if (atmDoorTrig.R || atmDoorTrig.T || vtmDoorTrig.R || vtmDoorTrig.T)
            {
                if (Singleton<Aitex.Core.RT.Device.DeviceDefineManager>.Instance.GetValue<bool>("LLDoorControlByStation") == true)
                {
                    if (Singleton<EfemEntity>.Instance.IsOnlineMode)
                    {
                        Singleton<EfemEntity>.Instance.SendSigStatEvent(ModuleName.LoadLock);
                    }
                }
            }
        }

        public void Terminate()
        {

        }

        public void Reset()
        {

        }

        /// <summary>
        /// Checks the commanded outputs, not the feedback. If open is already set and close is
        /// clear, it only fills reason. Otherwise it clears the close output before setting the
        /// open one, so both are never requested together between the two writes. It always returns
        /// true and does not wait for the door to move; the result shows later in
        /// LoadLockAtmDoorState.
        /// </summary>
        public static bool OpenAtmDoor(out string reason)
        {
            isIdle = false;
            reason = (string.Empty);
            EV.PostInfoLog("LoadLock", "Open Atm Door");
            if (_openAtmDoorSignal.Value && !_closeAtmDoorSignal.Value)
            {
                reason = "Atm door opened, can't open again";
                isIdle = true;
                return true;
            }

            _closeAtmDoorSignal.SetValue(false, out _);
            _openAtmDoorSignal.SetValue(true, out _);
            isIdle = true;
            return true;
        }

        /// <summary>
        /// Mirrors OpenAtmDoor. It returns early when close is set and open is clear. Otherwise it
        /// clears the open output first and then sets close, and it always returns true.
        /// </summary>
        public static bool CloseAtmDoor(out string reason)
        {
            isIdle = false;
            reason = (string.Empty);
            EV.PostInfoLog("LoadLock", "Close Atm Door");
            if (_closeAtmDoorSignal.Value && !_openAtmDoorSignal.Value)
            {
                reason = "Atm door closed, can't open again";
                isIdle = true;
                return true;
            }

            _openAtmDoorSignal.SetValue(false, out _);
            _closeAtmDoorSignal.SetValue(true, out _);
            isIdle = true;
            return true;
        }

        /// <summary>
        /// Same sequence as OpenAtmDoor, applied to the vacuum-side outputs.
        /// </summary>
        public static bool OpenVtmDoor(out string reason)
        {
            isIdle = false;
            reason = (string.Empty);
            EV.PostInfoLog("LoadLock", "Open Vtm Door");
            if (_openVtmDoorSignal.Value && !_closeVtmDoorSignal.Value)
            {
                reason = "Vtm door opened, can't open again";
                isIdle = true;
                return true;
            }

            _closeVtmDoorSignal.SetValue(false, out _);
            _openVtmDoorSignal.SetValue(true, out _);
            isIdle = true;
            return true;
        }

        /// <summary>
        /// Same sequence as CloseAtmDoor, applied to the vacuum-side outputs.
        /// </summary>
        public static bool CloseVtmDoor(out string reason)
        {
            isIdle = false;
            reason = (string.Empty);
            EV.PostInfoLog("LoadLock", "Close Vtm Door");
            if (_closeVtmDoorSignal.Value && !_openVtmDoorSignal.Value)
            {
                reason = "Vtm door closed, can't open again";
                isIdle = true;
                return true;
            }

            _openVtmDoorSignal.SetValue(false, out _);
            _closeVtmDoorSignal.SetValue(true, out _);
            isIdle = true;
            return true;
        }

        /// <summary>
        /// Logs the value and writes it to the safety trigger. That field is assigned only by the
        /// seven-argument constructor.
        /// </summary>
        public void SafeytoPm(bool value)
        {
            isIdle = false;
            EV.PostInfoLog("LoadLock", $"set SafeytoPm{value}");
            _triggerSafetytoPM.SetTrigger(value, out _);
            isIdle = true;
        }

        /// <summary>
        /// Logs the value and writes it to the not-extend trigger, which is also assigned only by
        /// the seven-argument constructor.
        /// </summary>
        public void NotExtendtoPm(bool value)
        {
            isIdle = false;
            EV.PostInfoLog("LoadLock", $"set NotExtendtoPm {value}");
            _triggerRBNotExtendPM.SetTrigger(value, out _);
            isIdle = true;
        }

        /// <summary>
        /// For station-controlled doors, a transfer is allowed only when the ATM door reads Opened,
        /// and reason stays empty when it does not. Otherwise, unless the door is configured always
        /// open, a present door sensor that reads false blocks the transfer and gives a reason. A
        /// null sensor or a true reading allows the transfer.
        /// </summary>
        public bool IsEnableTransferWafer(out string reason)
        {
            reason = string.Empty;

            if (_isDoorControledByStation)
            {
                return LoadLockAtmDoorState == LoadLockDoorState.Opened ? true : false;
            }

            if (!isDoorAlwaysOpen)
            {
                if (_sensorDoorOpen != null && !_sensorDoorOpen.Value)
                {
                    reason = $"{Name} is not ready for transfer";
                    return false;
                }
            }

            reason = "";
            return true;
        }
    }
}
