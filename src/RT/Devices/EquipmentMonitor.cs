/*
 * Polls the EFEM's facility and safety inputs on each Monitor call and turns their changes into
 * warning events, RouteManager mode and error messages, status events and output writes. Edge
 * detection uses RD_TRIG and R_TRIG objects kept as fields, so Monitor must be called repeatedly
 * and their state carries from one call to the next. Device-definition flags are read once at
 * construction, configuration values are read on every call, and all I/O goes through the static
 * DeviceModel fields, which must be assigned before the first Monitor call.
 */
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using EFEM.RT.Modules;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;

namespace EFEM.RT.Devices
{
    public class EquipmentMonitor : BaseDevice, IDevice
    {
        /// <summary>
        /// Values stored in the three *Handler settings: 0 skips a check, 1 raises its alarm from
        /// the sensor as read, and 2 from its inverse. Any other number matches no case in Monitor
        /// and behaves like 0.
        /// </summary>
        public enum HandlerState
        {
            ByPass = 0,
            ON,
            OFF
        }

        /// <summary>
        /// Read from configuration on every access, so a changed System.IONCDAPressureSWHandler
        /// takes effect on the next Monitor call without a restart.
        /// </summary>
        public int IONCDAPressureSWHandler
         {
            get
            {
                return SC.GetValue<int>("System.IONCDAPressureSWHandler");
            }
        }

        public int IONAlarmSIGNALHandler
        {
            get
            {
                return SC.GetValue<int>("System.IONAlarmSIGNALHandler");
            }
        }

        public int WaterFlowSWHandler
        {
            get
            {
                return SC.GetValue<int>("System.WaterFlowSWHandler");
            }
        }

        #region member
        /// <summary>
        /// Of the RD_TRIG fields, only _trigMaintenance, _trigWaterLeakNormalTOPM and
        /// _trigCDAPressureOKTOPM receive CLK in this class; the others are only read, through
        /// properties and in the online status check.
        /// </summary>
        private readonly RD_TRIG _trigMaintenance = new RD_TRIG();
        private readonly RD_TRIG _airForRobotTrig = new RD_TRIG();
        private readonly RD_TRIG _airForLoadPortTrig = new RD_TRIG();
        private readonly RD_TRIG _vacuumErrorTrig = new RD_TRIG();
        private readonly RD_TRIG _ffu1ErrorTrig = new RD_TRIG();
        private readonly RD_TRIG _ffu2ErrorTrig = new RD_TRIG();
        private readonly RD_TRIG _ionizorErrorTrig = new RD_TRIG();
        private readonly RD_TRIG _flowWarningTrig = new RD_TRIG();
        private readonly RD_TRIG _leakWarningTrig = new RD_TRIG();
        /// <summary>
        /// Exposed through SignalTowerTrig; this class never sets its CLK, and Monitor responds to
        /// a raised Q by setting RST.
        /// </summary>
        private readonly R_TRIG signalTowerTrig = new R_TRIG();
        private readonly RD_TRIG _cassetleChangeLP1Trig = new RD_TRIG();
        private readonly RD_TRIG _cassetleChangeLP2Trig = new RD_TRIG();
        private readonly RD_TRIG _trigIONAlarmSIGNAL = new RD_TRIG();
        private readonly RD_TRIG _trigCassetteDoor = new RD_TRIG();
        private readonly RD_TRIG _trigRobotWafer = new RD_TRIG();
        /// <summary>
        /// Device-definition flags are read once at construction; the null test makes a missing
        /// entry give false, so only an explicit true gives true.
        /// </summary>
        private readonly bool _dOLEDLight = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("DOLEDLight") == null ? false : Singleton<DeviceDefineManager>.Instance.GetValue<bool>("DOLEDLight") == true;

        private readonly bool _noMaintenanceSignal = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("NoMaintenanceSignal") == null ? false : Singleton<DeviceDefineManager>.Instance.GetValue<bool>("NoMaintenanceSignal") == true;
        private readonly bool _noNoDoorOpenSignal = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("NoDoorOpenSignal") == null ? false : Singleton<DeviceDefineManager>.Instance.GetValue<bool>("NoDoorOpenSignal") == true;
        /// <summary>
        /// MaintenanceSignal and EfemDoorOpenSignal choose the polarity of the two maintenance
        /// inputs: true uses the sensor value as read, false inverts it.
        /// </summary>
        private readonly bool _MaintenanceMode = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("MaintenanceSignal") == null ? false : Singleton<DeviceDefineManager>.Instance.GetValue<bool>("MaintenanceSignal") == true;
        private readonly bool _EfemDoorOpen = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("EfemDoorOpenSignal") == null ? false : Singleton<DeviceDefineManager>.Instance.GetValue<bool>("EfemDoorOpenSignal") == true;

        private readonly RD_TRIG _trigWaterLeakNormalTOPM = new RD_TRIG();
        private readonly RD_TRIG _trigCDAPressureOKTOPM = new RD_TRIG();
        /// <summary>
        /// Refreshed from the System signal-status data whenever signalTowerTrig.Q is seen.
        /// </summary>
        private uint data2;
        /// <summary>
        /// Handler-alarm triggers, one per sensor and polarity, all cleared together by Reset.
        /// </summary>
        private readonly R_TRIG _trigIONCDAPressureON = new R_TRIG();
        private readonly R_TRIG _trigIONAlarmSIGNALON = new R_TRIG();
        private readonly R_TRIG _trigWaterFlowSWON = new R_TRIG();
        private readonly R_TRIG _trigIONCDAPressureOFF = new R_TRIG();
        private readonly R_TRIG _trigIONAlarmSIGNALOFF = new R_TRIG();
        private readonly R_TRIG _trigWaterFlowSWOFF = new R_TRIG();
        private int _fFUSettingKnob;
        private bool _StopIonizerWork;
        private readonly int[] _speedTable = new int[] { 0, 200, 300, 400, 500, 550, 600, 650, 700, 750, 800 };
        #endregion

        #region property
        public RD_TRIG TrigMaintenance
        {
            get { return _trigMaintenance; }
        }

        public RD_TRIG AirForRobotTrig
        {
            get { return _airForRobotTrig; }
        }

        public RD_TRIG AirForLoadPortTrig
        {
            get { return _airForLoadPortTrig; }
        }

        public RD_TRIG VacuumErrorTrig
        {
            get { return _vacuumErrorTrig; }
        }

        /// <summary>
        /// Returns the FFU1 trigger while its R or T is set, otherwise FFU2, so callers see one FFU
        /// at a time and FFU1 takes precedence when both change together.
        /// </summary>
        public RD_TRIG FfuErrorTrig
        {
            get
            {
                if (_ffu1ErrorTrig.R || _ffu1ErrorTrig.T)
                {
                    return _ffu1ErrorTrig;
                }
                return _ffu2ErrorTrig;
            }
        }

        public RD_TRIG IonizorErrorTrig
        {
            get { return _ionizorErrorTrig; }
        }

        public RD_TRIG SensorFlowWarning
        {
            get { return _flowWarningTrig; }
        }

        public RD_TRIG LeakWarningTrig
        {
            get { return _leakWarningTrig; }
        }

        public R_TRIG SignalTowerTrig
        {
            get { return signalTowerTrig; }
        }

        readonly R_TRIG _trigStopIonizerAtFirst = new R_TRIG();

        /// <summary>
        /// The getter reads System.StopIonizerWorkingEnable and returns false when that key is
        /// absent.
        /// </summary>
        public bool StopIonizerWork
        {
            get
            {
                if (SC.ContainsItem("System.StopIonizerWorkingEnable"))
                    return SC.GetValue<bool>("System.StopIonizerWorkingEnable");
                return false;
            }
            set
            {
                _StopIonizerWork = value;
            }
        }

        #endregion

        public EquipmentMonitor()
            : base("System", "EquipmentMonitor", "EquipmentMonitor", "EquipmentMonitor")
        {
        }

        /// <summary>
        /// Always returns true; Subscriptions is empty, so Monitor needs nothing from this call.
        /// </summary>
        public bool Initialize()
        {
            Subscriptions();
            return true;
        }

        /// <summary>
        /// Runs every check once per call; the online status check near the end reads the R and T
        /// flags left by the maintenance block at the start of the same call, so the two must stay
        /// in this order.
        /// </summary>
        public void Monitor()
        {
            // Skipped when either NoMaintenanceSignal or NoDoorOpenSignal is set, leaving
            // _trigMaintenance unclocked. CLK is true when either polarity-adjusted input is
            // active; for example, with both polarity flags false, a false SensorMaintenanceMode
            // or a false SensorEFEMSideDoorClosed makes CLK true.
            if (!_noMaintenanceSignal && !_noNoDoorOpenSignal)
            {
                _trigMaintenance.CLK = (_MaintenanceMode ? DeviceModel.SensorMaintenanceMode.Value : !DeviceModel.SensorMaintenanceMode.Value)
                                       || (_EfemDoorOpen ? DeviceModel.SensorEFEMSideDoorClosed.Value : !DeviceModel.SensorEFEMSideDoorClosed.Value);
            }

            // The flow warning posts on T and the leak warning on R.
            if (_flowWarningTrig.T) EV.PostMessage("System", EventEnum.WarnningStateChange, "Flow Warning");
            if (_leakWarningTrig.R) EV.PostMessage("System", EventEnum.WarnningStateChange, "Leak Warning");

            if (_airForRobotTrig.R)
                EV.PostMessage("System", EventEnum.WarnningStateChange, string.Format("Air supply for Robot pressure error"));
            if (_airForLoadPortTrig.R)
                EV.PostMessage("System", EventEnum.WarnningStateChange, string.Format("Air supply for Load Port pressure error"));
            if (_vacuumErrorTrig.R)
                EV.PostMessage("System", EventEnum.WarnningStateChange, string.Format("Vacuum supply for system pressure error"));
            // Any of the three supply errors also sends ERROR to RouteManager, only once per call
            // even when several are set together.
            if (_airForRobotTrig.R || _airForLoadPortTrig.R || _vacuumErrorTrig.R)
                Singleton<RouteManager>.Instance.PostMsg(RouteManager.MSG.ERROR);

            // R sends SetMaintenanceMode and T sends SetManualMode, so the route mode follows the
            // maintenance input in both directions.
            if (_trigMaintenance.R)
                Singleton<RouteManager>.Instance.PostMsg(RouteManager.MSG.SetMaintenanceMode);
            if (_trigMaintenance.T)
                Singleton<RouteManager>.Instance.PostMsg(RouteManager.MSG.SetManualMode);

            // Each PM output follows power-on AND its sensor and is written only on R or T of its
            // trigger. For example, with power on and the leak switch true, TrigWaterLeakOkToPM is
            // set true, and either input dropping sets it false.
            if (SC.GetStringValue("System.EFEMNUM") == "005")
            {
                _trigWaterLeakNormalTOPM.CLK = DeviceModel.SensorEFEMPowerON.Value && DeviceModel.SensorWaterLeakSW.Value;
                if (_trigWaterLeakNormalTOPM.R)
                {
                    string @do;
                    DeviceModel.TrigWaterLeakOkToPM.SetTrigger(true, out @do);
                }
                if (_trigWaterLeakNormalTOPM.T)
                {
                    string @do;
                    DeviceModel.TrigWaterLeakOkToPM.SetTrigger(false, out @do);
                }

                _trigCDAPressureOKTOPM.CLK = DeviceModel.SensorEFEMPowerON.Value && DeviceModel.SensorCDAPressureSW.Value;
                if (_trigCDAPressureOKTOPM.R)
                {
                    string @do;
                    DeviceModel.TrigCDAPressureOkToPM.SetTrigger(true, out @do);
                }
                if (_trigCDAPressureOKTOPM.T)
                {
                    string @do;
                    DeviceModel.TrigCDAPressureOkToPM.SetTrigger(false, out @do);
                }
            }
            // Falls back to 3 when System.FFUSpeedSet is absent; the value is only stored here.
            _fFUSettingKnob = SC.ContainsItem("System.FFUSpeedSet") ? SC.GetValue<int>("System.FFUSpeedSet") : 3;
            // CLK is forced true on every call, so Q depends only on the trigger's own history and
            // not on any input; with rising-edge behaviour the block runs on the first pass only.
            // It turns TrigSafetytoSMIF1 on only when LP1 CstType is 1, the cassette door sensor
            // is true and LoadPort1 reports no protruding wafer, and it never turns it off.
            _trigStopIonizerAtFirst.CLK = true;
            if (_trigStopIonizerAtFirst.Q)
            {
                if (SC.GetValue<int>("LoadPort.LP1.CstType") == 1)
                {
                    if (DeviceModel.SensorCstDoorClosed.Value && !DEVICE.GetDevice<LoadPortBaseDevice>(ModuleName.LoadPort1.ToString()).IsWaferProtrude)
                    {
                        string @do;
                        DeviceModel.TrigSafetytoSMIF1.SetTrigger(true, out @do);
                    }
                }
            }
            // SensorIONAlarmSIGNAL must then be assigned, because it is read without a null check.
            if (DeviceModel.TrigIonizerInterrupt != null)
            {
                // The alarm is evaluated only while the interrupt output is off, using its Value
                // from before this call's update below.
                if (!DeviceModel.TrigIonizerInterrupt.Value)
                {
                    switch (IONAlarmSIGNALHandler)
                    {
                        case (int)HandlerState.ON:
                            _trigIONAlarmSIGNALON.CLK = DeviceModel.SensorIONAlarmSIGNAL.Value;
                            if (_trigIONAlarmSIGNALON.Q)
                            {
                                EV.PostMessage("System", EventEnum.WarnningStateChange, "IONAlarmSIGNAL occur error");
                            }
                            break;

                        case (int)HandlerState.OFF:
                            _trigIONAlarmSIGNALON.CLK = !DeviceModel.SensorIONAlarmSIGNAL.Value;
                            if (_trigIONAlarmSIGNALON.Q)
                            {
                                EV.PostMessage("System", EventEnum.WarnningStateChange, "IONAlarmSIGNAL occur error");
                            }
                            break;
                    }
                }
                // Writes only when the output differs from StopIonizerWork, which is reread from
                // configuration on each access, so a setting change reaches the output on the next
                // call.
                if (DeviceModel.TrigIonizerInterrupt.Value != StopIonizerWork)
                {
                    string @do;
                    DeviceModel.TrigIonizerInterrupt.SetTrigger(StopIonizerWork, out @do);
                }
            }


            // In online mode, any listed change on this call sends one System status event;
            // several changes in the same call still produce a single event.
            if (Singleton<EfemEntity>.Instance.IsOnlineMode)
            {
                if (_trigMaintenance.R || _trigMaintenance.T || _airForLoadPortTrig.R || _airForLoadPortTrig.T
                     || _airForRobotTrig.R || _airForRobotTrig.T || _vacuumErrorTrig.R || _vacuumErrorTrig.T
                     || _ffu1ErrorTrig.R || _ffu1ErrorTrig.T || _ffu2ErrorTrig.R || _ffu2ErrorTrig.T || _ionizorErrorTrig.R || _ionizorErrorTrig.T
                     || _flowWarningTrig.T || _leakWarningTrig.R || _trigCassetteDoor.T || _trigRobotWafer.R || _trigRobotWafer.T)
                {
                    Singleton<EfemEntity>.Instance.SendSigStatEvent(ModuleName.System);
                }
            }

            // Each handler check is skipped when its sensor is null. With ON the trigger follows
            // the sensor, and with OFF its inverse. For example, WaterFlowSWHandler = 2 posts
            // "WaterFlowSW occur error" when the switch reads false.
            if (DeviceModel.SensorIONCDAPressureSW != null)
            {
                switch (IONCDAPressureSWHandler)
                {
                    case (int)HandlerState.ON:
                        _trigIONCDAPressureON.CLK = DeviceModel.SensorIONCDAPressureSW.Value;
                        if (_trigIONCDAPressureON.Q)
                        {
                            EV.PostMessage("System", EventEnum.WarnningStateChange,
                            "IONCDAPressureSW occur error");
                        }
                        break;

                    case (int)HandlerState.OFF:
                        _trigIONCDAPressureOFF.CLK = !DeviceModel.SensorIONCDAPressureSW.Value;
                        if (_trigIONCDAPressureOFF.Q)
                        {
                            EV.PostMessage("System", EventEnum.WarnningStateChange,
                           "IONCDAPressureSW occur error");
                        }
                        break;
                }
            }

            if (DeviceModel.SensorWaterFlowSW != null)
            {
                switch (WaterFlowSWHandler)
                {
                    case (int)HandlerState.ON:
                        _trigWaterFlowSWON.CLK = DeviceModel.SensorWaterFlowSW.Value;
                        if (_trigWaterFlowSWON.Q)
                        {
                            EV.PostMessage("System", EventEnum.WarnningStateChange,
                            "WaterFlowSW occur error");
                        }
                        break;

                    case (int)HandlerState.OFF:
                        _trigWaterFlowSWOFF.CLK = !DeviceModel.SensorWaterFlowSW.Value;
                        if (_trigWaterFlowSWOFF.Q)
                        {
                            EV.PostMessage("System", EventEnum.WarnningStateChange,
                           "WaterFlowSW occur error");
                        }
                        break;
                }
            }

            // When Q is seen, data2 is refreshed from the System signal-status data, RST is set on
            // the trigger, and in online mode a status event is sent.
            if (signalTowerTrig.Q)
            {
                data2 = Singleton<EfemEntity>.Instance.GetSigStatData2(ModuleName.System);
                signalTowerTrig.RST = true;
                if (Singleton<EfemEntity>.Instance.IsOnlineMode)
                    Singleton<EfemEntity>.Instance.SendSigStatEvent(ModuleName.System);
            }

            if (DeviceModel.TrigEnableToOperateLP1 != null)
            {
                //Read the disable status of LP
                bool lpDisableStatus = SC.ContainsItem("LoadPort.LP1.Disable") ? !SC.GetValue<bool>("LoadPort.LP1.Disable") : false;
                // Despite its name, lpDisableStatus is true when the port is enabled: it negates
                // LoadPort.LP1.Disable and is false when that key is absent, which drives the
                // output off. The output is written and logged only when its Value disagrees, so a
                // steady state causes no writes.
                if (lpDisableStatus)
                {
                    //When LP is enabled and trigger signal is down, set trigger signal to up
                    if (!DeviceModel.TrigEnableToOperateLP1.Value)
                    {
                        string @do;
                        DeviceModel.TrigEnableToOperateLP1.SetTrigger(true, out @do);
                        LOG.Write("Sensor LP1 related signal change,set DO_EnableToOperateLP1 signal on.", 2);
                    }
                }
                else
                {
                    //When LP is disable and trigger signal is up, set trigger signal to down
                    if (DeviceModel.TrigEnableToOperateLP1.Value)
                    {
                        string @do;
                        DeviceModel.TrigEnableToOperateLP1.SetTrigger(false, out @do);
                        LOG.Write("Sensor LP1 related signal change,set DO_EnableToOperateLP1 signal off.", 2);
                    }
                }
            }

            // Same rule for LP2, with its own Disable key and output.
            if (DeviceModel.TrigEnableToOperateLP2 != null)
            {
                //Read the disable status of LP
                bool lpDisableStatus = SC.ContainsItem("LoadPort.LP2.Disable") ? !SC.GetValue<bool>("LoadPort.LP2.Disable") : false;
                if (lpDisableStatus)
                {
                    //When LP is enabled and trigger signal is down, set trigger signal to up
                    if (!DeviceModel.TrigEnableToOperateLP2.Value)
                    {
                        string @do;
                        DeviceModel.TrigEnableToOperateLP2.SetTrigger(true, out @do);
                        LOG.Write("Sensor LP2 related signal change,set DO_EnableToOperateLP2 signal on.", 2);
                    }
                }
                else
                {
                    //When LP is disable and trigger signal is up, set trigger signal to down
                    if (DeviceModel.TrigEnableToOperateLP2.Value)
                    {
                        string @do;
                        DeviceModel.TrigEnableToOperateLP2.SetTrigger(false, out @do);
                        LOG.Write("Sensor LP2 related signal change,set DO_EnableToOperateLP2 signal off.", 2);
                    }
                }
            }
        }

        /// <summary>
        /// Has nothing to release.
        /// </summary>
        public void Terminate()
        {
        }

        /// <summary>
        /// Sets RST on the six handler-alarm triggers only; the maintenance, supply-error and
        /// signal-tower triggers keep their state.
        /// </summary>
        public void Reset()
        {
            _trigWaterFlowSWOFF.RST = true;
            _trigWaterFlowSWON.RST = true;
            _trigIONCDAPressureOFF.RST = true;
            _trigIONCDAPressureON.RST = true;
            _trigIONAlarmSIGNALON.RST = true;
            _trigIONAlarmSIGNALOFF.RST = true;
        }

        #region private methods

        private void Subscriptions()
        {
        }

        #endregion
    }
}
