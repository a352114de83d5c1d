/*
 * Models an open cassette stage as a load port with three cassette positions. Each position has a
 * presence input and a protrusion input, and an input that reads false counts as active.
 * CstSizeKind chooses which carrier indexes and wafer sizes the three positions stand for, and the
 * EnableCarrier settings decide which positions are counted. A periodic monitor started in the
 * constructor turns the sensor state into present/placed edges, raises the protrusion alarm,
 * drives the robot safety output and reacts to the door input. The base load, unload, init and
 * reset steps complete almost at once here, gated by the IsEnable checks and the protrusion
 * reading.
 */
using System;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using MECF.Framework.Common.Communications;
using EFEM.RT.Module;
using EFEM.RT;
using Aitex.Sorter.Common;
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Common;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.Common.ToolLayout;
using System.Diagnostics;

namespace EFEM.RT.Devices.LoadPorts.JetOpenCst
{
    /// <summary>
    /// Gets its nine inputs and one output by position in the constructor. Both the protrusion
    /// check and the door check in OnTimerMonitor write _doRobotSafetyToLp.
    /// </summary>
    public class OpenStageJet : MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase.LoadPortBaseDevice, IConnection
    {
        #region define I/O
        /// <summary>
        /// Presence inputs for positions 1 to 3. CstIndex counts a position as occupied when its
        /// input reads false.
        /// </summary>
        private IoSensor _diCst1Present;
        private IoSensor _diCst2Present;
        private IoSensor _diCst3Present;

        /// <summary>
        /// Protrusion inputs paired with the presence inputs above. IsWaferProtrudeBySensor reports
        /// a protrusion when both inputs of an enabled pair read false.
        /// </summary>
        private IoSensor _diCst1Protrude1;
        private IoSensor _diCst2Protrude1;
        private IoSensor _diCst3Protrude1;

        private IoSensor _diDoorClosed;
        /// <summary>
        /// The protrusion alarm is only evaluated while _diRobotNotToLP reads true and
        /// _diRobotTeaching reads false.
        /// </summary>
        private IoSensor _diRobotNotToLP;
        private IoSensor _diRobotTeaching;

        /// <summary>
        /// Set false when the protrusion alarm or the door-open edge fires, and set true again when
        /// they clear outside the INITIALIZED state.
        /// </summary>
        private IoTrigger _doRobotSafetyToLp;
        #endregion

        private PeriodicJob _thread;

        /// <summary>
        /// Rises when the monitor sees a placed cassette and falls when it sees none. These edges
        /// call SetPresent/SetPlaced once per change instead of on every poll.
        /// </summary>
        private RD_TRIG _trigPresentAbsent = new RD_TRIG();
        private RD_TRIG _trigPlacement = new RD_TRIG();  //for placement
        private R_TRIG _trigWaferProtrude = new R_TRIG();
        private R_TRIG _trigCoverClosed = new R_TRIG();
        private RD_TRIG _trigDoorOpen = new RD_TRIG();
        private R_TRIG _trigDoorClose = new R_TRIG();

        public EnumLoadPortType PortType { get; set; }  //for placement
        public bool Initalized { get; set; }
        public bool Error { get; set; }
        /// <summary>
        /// Holds the size last written by CstIndex and is used by DisplaySize when no configured
        /// size exists. Removing the cassette does not clear it.
        /// </summary>
        public WaferSize _ShowSize = WaferSize.WS_0Inch;

        public override FoupDoorState DoorState
        {
            get
            {
                // Always reports open, whatever value the constructor assigns.
                return FoupDoorState.FoupDoorOpen;
            }
        }

        public bool EnableCarrier3
        {
            // Read from configuration on every access, so a changed setting takes effect at the
            // next sensor poll.
            get { return  SC.GetValue<bool>(string.Format("CarrierInfo.Carrier{0}.EnableCarrier", 3)); ; }
        }
        public bool EnableCarrier4
        {
            get { return SC.GetValue<bool>(string.Format("CarrierInfo.Carrier{0}.EnableCarrier", 4)); ; }
        }
        public bool EnableCarrier6
        {
            get { return SC.GetValue<bool>(string.Format("CarrierInfo.Carrier{0}.EnableCarrier", 6)); ; }
        }
        public bool EnableCarrier8
        {
            get { return SC.GetValue<bool>(string.Format("CarrierInfo.Carrier{0}.EnableCarrier", 8)); ; }
        }

        public int CstSizeKind
        {
            // Only 0 and 1 are handled by CstIndex and IsWaferProtrudeBySensor. With any other
            // value no position is counted, so a cassette never reads as placed.
            get { return SC.GetValue<int>($"System.CstSizeKind"); }
        }
        #region property of Carrier

        public override string SpecCarrierInformation
        {
            get
            {
                // Multi-line text for display. The pre-count line is included only when
                // IsVerifyPreDefineWaferCount is set.
                if (_isPresent)
                    return "Index:" + InfoPadCarrierIndex.ToString() + $"\r\nInfoPad:{InfoPadSensorIndex}" + "\r\nType:" + SpecCarrierType + 
                        $"\r\nSize:{DisplaySize}" +  (IsVerifyPreDefineWaferCount ? "\r\nPre-Count:" + PreDefineWaferCount.ToString() : "")
                        +                                "\r\n" + (IsMapped ? "Mapped" : "Not Mapped");
                else
                    return "";

            }
        }

        public override bool IsWaferProtrude
        {
            get
            {
                // Same guard chain as the protrusion check in OnTimerMonitor, so this property
                // reports a protrusion exactly when the monitor would evaluate the alarm.
                if (CurrentState == LoadPortStateEnum.INITIALIZED) return false;
                if (_diRobotTeaching is null) return false;
                if (_diRobotTeaching.Value) return false;
                if (!_diRobotNotToLP.Value) return false;
                return IsWaferProtrudeBySensor;
            }
        }

        public WaferSize DisplaySize
        {
            get
            {
                // Prefers the configured wafer size of the carrier index the monitor last copied
                // in. Without that setting it falls back to the sensor-derived _ShowSize.
                if (SC.ContainsItem($"CarrierInfo.Carrier{InfoPadCarrierIndex}.CarrierWaferSize"))
                {
                    int size = SC.GetValue<int>($"CarrierInfo.Carrier{InfoPadCarrierIndex}.CarrierWaferSize");
                    // Example: code 3 gives 8 inch. Codes 0 and 1 give no size, 7 and 8 both give
                    // 2 inch, 12 gives 3 inch, and unlisted codes give no size.
                    switch (size)
                    {
                        case 0:  //without pod size
                            return WaferSize.WS_0Inch;
                        case 1: //without pod size
                            return WaferSize.WS_0Inch;
                        case 2: return WaferSize.WS_6Inch;
                        case 3: return WaferSize.WS_8Inch;
                        case 4: return WaferSize.WS_12Inch;
                        case 5: return WaferSize.WS_6inchThreeDigital;
                        case 6: return WaferSize.WS_4Inch;
                        case 7:
                        case 8:
                            return WaferSize.WS_2Inch;
                        case 12:
                            return WaferSize.WS_3Inch;
                        default:
                            return WaferSize.WS_0Inch;

                    }
                }
                else
                {
                    return _ShowSize;
                }
            }
        }
        public bool IsWaferProtrudeBySensor
        {
            get
            {
                if (CstSizeKind == 0)
                {
                    // && binds tighter than ||, so each EnableCarrier flag guards only its own
                    // sensor pair. With kind 0, enabled carrier 6 and both position-2 inputs
                    // false, the result is true even if carrier 4 is disabled.
                    if (EnableCarrier4 && (!_diCst1Present.Value && !_diCst1Protrude1.Value) || 
                        EnableCarrier6 && (!_diCst2Present.Value && !_diCst2Protrude1.Value) || 
                        EnableCarrier8 && (!_diCst3Present.Value && !_diCst3Protrude1.Value))
                    {
                        return true;
                    }
                }
                else if (CstSizeKind == 1)
                {
                    // Kind 1 shifts the carriers: position 1 is carrier 3, position 2 is carrier 4
                    // and position 3 is carrier 6.
                    if (EnableCarrier3 && (!_diCst1Present.Value && !_diCst1Protrude1.Value) || 
                        EnableCarrier4 && (!_diCst2Present.Value && !_diCst2Protrude1.Value) || 
                        EnableCarrier6 && (!_diCst3Present.Value && !_diCst3Protrude1.Value))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override LoadportCassetteState CassetteState
        {
            get
            {
                CstIndex(out int sensorOnCount, out int Index);
                // Exactly one occupied position is required. Example: kind 0 with carriers 4 and 6
                // enabled and both presence inputs false gives count 2, so the state is
                // NonPresent. The index list allows every value CstIndex can produce.
                if (sensorOnCount == 1 && (Index == 1 || Index == 2 || Index == 3  || Index == 4 || Index == 6 || Index == 8 || Index == 16))
                {
                    // Side effect of reading this property. OnTimerMonitor then copies
                    // InfoPadSensorIndex into InfoPadCarrierIndex, which DisplaySize and
                    // SpecCarrierInformation use.
                    InfoPadSensorIndex = Index;
                    return LoadportCassetteState.Placed; 
                }
                else
                {
                    return LoadportCassetteState.NonPresent;
                }
            }
        }

        public void CstIndex(out int sensorOnCount, out int Index)
        {
            // Both outputs start at zero, so a disabled or empty stage returns count 0 and index
            // 0.
            Index = 0;
            sensorOnCount = 0;
            if (CstSizeKind == 0)
            {
                if (EnableCarrier4)
                {
                    if (!_diCst1Present.Value)
                    {
                        sensorOnCount++;
                        // Each later match overwrites Index and _ShowSize. With several positions
                        // occupied, the last enabled one checked wins, while sensorOnCount still
                        // shows how many matched.
                        Index = 4;
                        _ShowSize = WaferSize.WS_12Inch;
                    }
                }
                if (EnableCarrier6)
                {
                    if (!_diCst2Present.Value)
                    {
                        sensorOnCount++;
                        Index = 6;
                        _ShowSize = WaferSize.WS_4Inch;
                    }
                }
                if (EnableCarrier8)
                {
                    if (!_diCst3Present.Value)
                    {
                        sensorOnCount++;
                        Index = 8;
                        _ShowSize = WaferSize.WS_2Inch;
                    }
                }
            }
            else if (CstSizeKind == 1)
            {
                if (EnableCarrier3)
                {
                    if (!_diCst1Present.Value)
                    {
                        sensorOnCount++;
                        Index = 3;
                        _ShowSize = WaferSize.WS_8Inch;
                    }
                }
                if (EnableCarrier4)
                {
                    if (!_diCst2Present.Value)
                    {
                        sensorOnCount++;
                        Index = 4;
                        _ShowSize = WaferSize.WS_12Inch;
                    }
                }
                if (EnableCarrier6)
                {
                    if (!_diCst3Present.Value)
                    {
                        sensorOnCount++;
                        Index = 6;
                        _ShowSize = WaferSize.WS_4Inch;
                    }
                }
            }
        }

        public override WaferSize GetCurrentWaferSize()
        {

            // Example: kind 0 with only position 1 occupied gives count 1 and Index 4, which the
            // switch maps to 12 inch. Two occupied positions give no size.
            CstIndex(out int sensorOnCount, out int Index);
            if (sensorOnCount == 1 && (Index == 1 || Index == 2 || Index == 3 || Index == 4 || Index == 6 || Index == 8 || Index == 16))
            {  
                switch (Index)
                {
                    case 0:  //without pod size
                        return WaferSize.WS_0Inch;
                    case 1: //without pod size
                        return WaferSize.WS_0Inch;
                    case 2: return WaferSize.WS_6Inch;
                    case 3: return WaferSize.WS_8Inch;
                    case 4: return WaferSize.WS_12Inch;
                    case 5: return WaferSize.WS_6inchThreeDigital;
                    case 6: return WaferSize.WS_4Inch;
                    case 7:
                    case 8:
                        return WaferSize.WS_2Inch;
                    case 12:
                        return WaferSize.WS_3Inch;
                    default:
                        return WaferSize.WS_0Inch;
                }
            }
            else
                return WaferSize.WS_0Inch;
        }

        #endregion

        public string Address => "";
        public bool IsConnected => true;
        bool _isLoaded = false;
        string _carrierInformation = "";

        protected Stopwatch _timerActionMonitor = new Stopwatch();
        public RD_TRIG _trigProtrudeAlarm = new RD_TRIG();

        public OpenStageJet(string module,
                              string name,
                              IoSensor[] dis,
                              IoTrigger[] indicators,
                              MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase.RobotBaseDevice mapRobot)
                : base(module, name, mapRobot, null, 25)
        {
            // dis must hold at least nine entries in the order assigned below, and indicators at
            // least one. Shorter arrays throw IndexOutOfRangeException here.
            if (dis == null)
                throw new ArgumentException("DI cannot be null", "diPresent");
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("name cannot be null or empty", "name");

            _diCst1Present = dis[0];
            _diCst1Protrude1 = dis[1];
            _diCst2Present = dis[2];
            _diCst2Protrude1 = dis[3];
            _diCst3Present = dis[4];
            _diCst3Protrude1 = dis[5];
            _diDoorClosed = dis[6];
            _diRobotNotToLP = dis[7];
            _diRobotTeaching = dis[8];

            _doRobotSafetyToLp = indicators[0];

            IsMapWaferByLoadPort = false;
            PortType = EnumLoadPortType.BufferStage; //for placement
            LoadPortType = "OpenStage";
            Initalized = true;
            IsBusy = false;
            Error = false;
            _isLoaded = true;
            DockState = FoupDockState.Undocked;
            DoorState = FoupDoorState.FoupDoorOpen;
            // If the sensors show no cassette when the device is built, present/placed are cleared
            // right away instead of waiting for a trigger edge.
            LoadportReset(out _);
            if (CassetteState == LoadportCassetteState.NonPresent)
            {
                SetPresent(false);
                SetPlaced(false);
            }
            // Starts polling OnTimerMonitor with a period of 10, under a name built from Module
            // and Name.
            _thread = new PeriodicJob(10, OnTimerMonitor, Module + Name + "Monitor", true, true);
        }

        private bool OnTimerMonitor()
        {
            // Copies the index found by the last CassetteState read. Reading CassetteState just
            // below refreshes it for the next poll.
            InfoPadCarrierIndex = InfoPadSensorIndex;
            if (CassetteState == LoadportCassetteState.NonPresent)
            {
                _trigPresentAbsent.CLK = false;
                _isLoaded = false;
            }

            if (CassetteState == LoadportCassetteState.Placed)
            {
                _isLoaded = true;
                _trigPresentAbsent.CLK = true;
            }

            // The flags are acted on only at the rising or falling edge, so SetPresent/SetPlaced
            // run once per placement or removal.
            if (_trigPresentAbsent.R)
            {
                SetPresent(true);
                SetPlaced(true);
            }

            if (_trigPresentAbsent.T)
            {
                SetPresent(false); 
                SetPlaced(false);
            }

            // protrude check
            if (!(this.CurrentState == LoadPortStateEnum.INITIALIZED))
            {
                // Protrusion is checked only outside INITIALIZED, while the teaching input is
                // present and off and the robot-not-to-LP input is on. These are the same
                // conditions IsWaferProtrude uses.
                if (_diRobotTeaching != null)
                {
                    if (!_diRobotTeaching.Value)
                    {
                        if (_diRobotNotToLP.Value)
                        {
                            // On the rising edge the alarm is posted once, the safety output is
                            // dropped and ErrorOccur is sent. When the protrusion clears, the
                            // falling edge restores the output.
                            _trigProtrudeAlarm.CLK = IsWaferProtrudeBySensor;
                            if (_trigProtrudeAlarm.R)
                            {
                                EV.PostAlarmLog(Name, $"{Name} occur wafer protrude error.");
                                _doRobotSafetyToLp.SetTrigger(false, out _);
                                CheckToPostMessage(LoadPortMsg.ErrorOccur);
                            }
                            if (_trigProtrudeAlarm.T)
                            {
                                _doRobotSafetyToLp.SetTrigger(true, out _);
                            }
                        }
                    }
                }
            }
            // The door counts as open when _diDoorClosed reads false. In INITIALIZED state an
            // opening only posts a warning and an error message, and in any other state it drops
            // the robot safety output.
            _trigDoorOpen.CLK = !_diDoorClosed.Value;
            if(_trigDoorOpen.R)
            {
                if (CurrentState == LoadPortStateEnum.INITIALIZED)
                {
                    EV.PostWarningLog(Name, $"{Name} Door Closed Signal is off.");
                    CheckToPostMessage(LoadPortMsg.ErrorOccur);
                }
                else
                    _doRobotSafetyToLp.SetTrigger(false, out _);
            }
            //Door closed signal for output signal to robot teaching signal inhibit robot 
            if(_trigDoorOpen.T)
            {
                // When the door closes again, the safety output is restored only outside
                // INITIALIZED, which matches where the opening dropped it.
                if (!(CurrentState == LoadPortStateEnum.INITIALIZED))
                    _doRobotSafetyToLp.SetTrigger(true, out _);
            }
            return true;
        }

        public override bool IsLoaded
        {
            get => _isLoaded;
        }

        /// <summary>
        /// Only the base IsReady decides, with no sensor check.
        /// </summary>
        public override bool IsEnableUnload(out string reason)
        {
            if (!IsReady())
            {
                reason = "Not Ready";
                return false;
            }

            reason = "";
            return true;
        }

        protected override bool fStartExecute(object[] param)
        {
            try
            {
                // A missing or null param[0] throws and is caught below as "Parameter invalid".
                switch (param[0].ToString())
                {
                    case "MapWafer":
                        if (!IsMapWaferByLoadPort)
                        {
                            string reason = "";
                            if (!IsEnableMapWafer(out reason))
                            {
                                EV.PostAlarmLog("LoadPort", $"{LPModuleName} is not ready to map wafer:{reason}");
                                return false;
                            }

                            // Mapping goes to the robot, because this stage does not map wafers
                            // itself. If there is no robot, or WaferMapping returns false, the
                            // execute fails.
                            if (MapRobot != null && MapRobot.WaferMapping(LPModuleName, out _))
                            {
                                return true;
                            }

                            return false;
                        }
                        // With IsMapWaferByLoadPort set, or for any other command, the busy flag
                        // is cleared and false is returned.
                        IsBusy = false;
                        break;
                    default:
                        IsBusy = false;
                        break;
                }
                //else if action invalid
                return false;
            }
            catch (Exception e)
            {
                LOG.Write(e);
                EV.PostAlarmLog(Name, "Parameter invalid");
                return false;
            }
        }

        public override void Monitor()
        {
            base.Monitor();
        }

        public override void InformProcessComplete()
        {
            base.InformProcessComplete();
        }

        public override void InformProcessStart()
        {
            base.InformProcessStart();
        }

        public override void Reset()
        {
            base.Reset();
            // Clearing both edge detectors lets a door-open or protrusion condition that is still
            // present raise its edge again after the reset.
            _trigDoorOpen.RST = true;
            _trigProtrudeAlarm.RST = true;
        }

        protected override bool fMonitorReset(object[] param)
        {
            // Reset completes on the first monitor call.
            IsBusy = false;
            return true;
        }

        public override bool IsEnableMapWafer(out string reason)
        {
            // Checks run in a fixed order and only the first failing reason is returned.
            if (CurrentState == LoadPortStateEnum.ERROR)
            {
                reason = "In Error State";
                return false;
            }

            if (CassetteState != LoadportCassetteState.Placed)
            {
                reason = "no FOUP placed";
                return false;
            }

            if (!_diDoorClosed.Value)
            {

                reason = "Cst Door Open";
                return false;
            }
            if (IsWaferProtrudeBySensor)
            {
                reason = "WaferProtrude";
                return false;
            }
            if (!_isLoaded)
            {
                reason = "Cassette is not loaded";
                return false;
            }
            reason = "";
            return true;
        }

        public override bool IsEnableLoad(out string reason)
        {
            if (CurrentState == LoadPortStateEnum.ERROR)
            {
                reason = "In Error State";
                return false;
            }

            if (CassetteState != LoadportCassetteState.Placed)
            {
                reason = "no FOUP placed";
                return false;
            }
            reason = "";
            return true;
        }

        public override bool IsEnableTransferWafer(out string reason)
        {
            if (CurrentState == LoadPortStateEnum.ERROR)
            {
                reason = "In Error State";
                return false;
            }

            if (CassetteState != LoadportCassetteState.Placed)
            {
                reason = "no FOUP placed";
                return false;
            }
            if (!_isLoaded)
            {
                reason = "Cassette is not loaded";
                return false;
            }
            if (!_isMapped)
            { 
                reason = "FOUP not mapped";
                return false;
            }

            if (!_diDoorClosed.Value)
            {

                reason = "Cst Door Open";
                return false;
            }
            if (IsWaferProtrudeBySensor)
            {
                reason = "WaferProtrude";
                return false;
            }
            // Every non-empty slot is checked, so a single crossed or double wafer blocks
            // transfer.
            var wafers = Singleton<WaferManager>.Instance.GetWafers(LPModuleName);
            foreach (var info in wafers)
            {
                if (info.IsEmpty)
                    continue;

                if (info.Status == WaferStatus.Crossed)
                {
                    reason = "Crossed wafer";
                    return false;
                }

                if (info.Status == WaferStatus.Double)
                {
                    reason = "Double wafer";
                    return false;
                }
            }
            reason = "";

            return true;
        }

        protected override bool fStartUnload(object[] para)
        {
            // Unload starts only when the base placed flag is set. The timer started here is
            // checked in fMonitorUnload.
            if (!_isPlaced)
            {
                return false;
            }
                
            _timerActionMonitor.Restart();
            return true;
        }
        protected override bool fMonitorUnload(object[] param)
        {
            IsBusy = false;
           
            // The timeout only raises UnloadTimeout. Unload still completes on this same call, so
            // the first monitor poll finishes it.
            if (_timerActionMonitor.IsRunning && _timerActionMonitor.Elapsed > TimeSpan.FromSeconds(TimelimitAction))
            {
                _timerActionMonitor.Stop();
                OnError("UnloadTimeout");
            }
            OnUnloaded();
            _isLoaded = false;
            return true;
        }

        public override bool MapWafer(out string reason)
        {
            // Marks the cassette loaded before mapping, so IsEnableMapWafer's loaded check passes
            // if the base calls it.
            _isLoaded = true;
            return base.MapWafer(out reason);
        }

        public bool Disconnect()
        {
            return true;
        }

        protected override bool fStartWrite(object[] param)
        {
            return true;
        }
        protected override bool fStartRead(object[] param)
        {
            return true;
        }
        protected override bool fStartLoad(object[] param)
        {
            IsBusy = false;
            // The timer is restarted here and stopped in fMonitorLoad, which completes the load on
            // its first call.
            _timerActionMonitor.Restart();
            return true;
        }
        protected override bool fMonitorLoad(object[] param)
        {

            IsBusy = false;

            if (_timerActionMonitor.IsRunning && _timerActionMonitor.Elapsed > TimeSpan.FromSeconds(TimelimitAction))
            {
                _timerActionMonitor.Stop();
                OnError("LoadTimeout");
            }

            // Stopped again even when the timeout branch already stopped it. OnLoaded runs whether
            // or not LoadTimeout was raised.
            _timerActionMonitor.Stop();
            OnLoaded();
            _isLoaded = true;
            return true;
        }

        protected override bool fStartInit(object[] param)
        {
            // Init is refused while a protrusion is sensed, and IsBusy is cleared so the port does
            // not stay busy.
            if (IsWaferProtrudeBySensor)
            {
                IsBusy = false;
                return false;
            }
            MapError = false;
            return true;
        }

        protected override bool fMonitorInit(object[] param)
        {
            // No motion is needed, so homing is reported complete at once.
            IsHomed = true;
            IsBusy = false;
            return true;
        }

        protected override bool fStartReset(object[] param)
        {
            // Reset is refused under the same protrusion condition as init.
            if (IsWaferProtrudeBySensor)
            {
                IsBusy = false;
                return false;
            }
            return true;
        }
    }
}
