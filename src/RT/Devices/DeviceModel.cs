/*
 * Holds the EFEM's digital I/O points as public static fields so any code can reach them through
 * the class name: one signal tower, input sensors read through Value, and output triggers written
 * with SetTrigger. Nothing in this class assigns them, so each field is null until it is set
 * elsewhere. EquipmentMonitor.Monitor null-checks only TrigIonizerInterrupt,
 * SensorIONCDAPressureSW, SensorWaterFlowSW, TrigEnableToOperateLP1 and TrigEnableToOperateLP2,
 * and reads the others it uses directly, so those must be assigned before it runs.
 */
using Aitex.Core.RT.Device.Unit;

namespace EFEM.RT.Devices
{
    /// <summary>
    /// Has no instance members, so every field is shared process-wide and a reassignment anywhere
    /// changes what all readers see.
    /// </summary>
    public class DeviceModel
    {
        #region Signal tower
        public static IoSignalTower SignalTower;
        #endregion

        #region IoSensor
        /// <summary>
        /// Inputs read by EquipmentMonitor: SensorMaintenanceMode and SensorEFEMSideDoorClosed feed
        /// the maintenance trigger, SensorEFEMPowerON gates the water-leak and CDA outputs, and
        /// SensorIONAlarmSIGNAL, SensorIONCDAPressureSW and SensorWaterFlowSW feed the
        /// handler-selected alarms.
        /// </summary>
        public static IoSensor SensorWaterLeakSW;
        public static IoSensor SensorWaterFlowSW;
        public static IoSensor SensorGratingSensorIN1;
        public static IoSensor SensorEFEMCSTDoorClosed;
        public static IoSensor SensorFFUalarm;
        public static IoSensor SensorCDAPressureSW;
        public static IoSensor SensorVACPressureSW;
        public static IoSensor SensorIONCDAPressureSW;
        public static IoSensor SensorIONAlarmSIGNAL;
        public static IoSensor SensorEFEMSideDoorClosed;
        public static IoSensor SensorPMASystemInterlock;
        public static IoSensor SensorPMBSystemInterlock;
        public static IoSensor SensorMaintenanceMode;
        public static IoSensor SensorEFEMPowerON;
        public static IoSensor SensorRobotTPusing;
        public static IoSensor SensorRobotEMStoEFEM;
        public static IoSensor SensorRobotEnabletoEFEM;
        public static IoSensor SensorRobotRemotetoEFEM;
        public static IoSensor SensorRBReady;
        public static IoSensor SensorRobotError;
        public static IoSensor SensorRBNotExtendPMA;
        public static IoSensor SensorRBNotExtendPMB;

        public static IoSensor SensorRBNotExtendSIMF1;
        public static IoSensor SensorRBNotExtendSIMF2;
        public static IoSensor SensorRBupperArmhavewafer;
        public static IoSensor SensorRBlowerArmhavewafer;

        public static IoSensor SensorSMIF1PODOPEN;
        public static IoSensor SensorSMIF1PODPRESENT;
        public static IoSensor SensorSMIF1READY;
        public static IoSensor SensorSMIF1MAPPINGSENSORLASER;

        public static IoSensor SensorSMIF2PODOPEN;
        public static IoSensor SensorSMIF2PODPRESENT;
        public static IoSensor SensorSMIF2READY;
        public static IoSensor SensorSMIF2MAPPINGSENSORLASER;


        /// <summary>
        /// SensorCstDoorClosed is read on the first Monitor pass, together with the LP1 cassette
        /// type setting, to decide whether TrigSafetytoSMIF1 is switched on.
        /// </summary>
        public static IoSensor SensorCstDoorClosed;
        public static IoSensor Sensor4InchCstPresence;
        public static IoSensor Sensor4InchCstProtrusion1;
        public static IoSensor Sensor4InchCstProtrusion2;
        public static IoSensor Sensor6InchCstPresence;
        public static IoSensor Sensor6InchCstProtrusion1;
        public static IoSensor Sensor6InchCstProtrusion2;
        public static IoSensor Sensor8InchCstPresence;
        public static IoSensor Sensor8InchCstProtrusion1;
        public static IoSensor Sensor8InchCstProtrusion2;
        /// <summary>
        /// One wafer-on input per cooling stage slot, six slots numbered 1 to 6; EquipmentMonitor
        /// reads none of them.
        /// </summary>
        public static IoSensor SensorCoolingStageSLOT1WaferON;
        public static IoSensor SensorCoolingStageSLOT2WaferON;
        public static IoSensor SensorCoolingStageSLOT3WaferON;
        public static IoSensor SensorCoolingStageSLOT4WaferON;
        public static IoSensor SensorCoolingStageSLOT5WaferON;
        public static IoSensor SensorCoolingStageSLOT6WaferON;
        public static IoSensor SensorPreAlignerWaferOn;
        public static IoSensor SensorPAorFLPDoorClosed;
        public static IoSensor SensorPAEnableToRobot;
        public static IoSensor SensorRobotTeachingModeToEFEM;
        public static IoSensor SensorRBNotExtendPreAligner;
        public static IoSensor SensorRBNotExtendFlipper;
        public static IoSensor SensorLP1OperationStatus;
        public static IoSensor SensorLP1FoupOpen;
        public static IoSensor SensorLP1FoupPlacement;
        public static IoSensor SensorLP1Ready;
        public static IoSensor SensorLP1Presence;
        public static IoSensor SensorLP2OperationStatus;
        public static IoSensor SensorLP2FoupOpen;
        public static IoSensor SensorLP2FoupPlacement;
        public static IoSensor SensorLP2Ready;
        public static IoSensor SensorLP2Presence;
        #endregion

        #region IoTriger
        /// <summary>
        /// Outputs are driven with SetTrigger(bool, out string), and the monitor discards the
        /// string; their Value is compared first so that an output already in the wanted state is
        /// not written again.
        /// </summary>
        public static IoTrigger TrigEFEMSideDoorClosed;
        public static IoTrigger TrigRBNotExtendPMA;
        public static IoTrigger TrigRBNotExtendPMB;
        public static IoTrigger TrigPauseResumetoRobot;
        public static IoTrigger TrigEnableToRobot;
        public static IoTrigger TrigEMSToRobot;
        public static IoTrigger TrigSafetytoPMA;
        public static IoTrigger TrigSafetytoPMB;
        public static IoTrigger TrigSafetytoSMIF1;
        public static IoTrigger TrigSafetytoSMIF2;
        /// <summary>
        /// Written on any Monitor pass where its Value differs from StopIonizerWork; while its
        /// Value is false, the ionizer alarm input is also evaluated.
        /// </summary>
        public static IoTrigger TrigIonizerInterrupt;
        public static IoTrigger TrigRBbusytoSIMF1;
        /// <summary>
        /// TrigWaterLeakOkToPM and TrigCDAPressureOkToPM are driven only when System.EFEMNUM equals
        /// "005"; otherwise the monitor leaves them untouched.
        /// </summary>
        public static IoTrigger TrigWaterLeakOkToPM;
        public static IoTrigger TrigCDAPressureOkToPM;
        public static IoTrigger TrigRBbusytoSIMF2;
        public static IoTrigger TrigFlipperTurnOverMotor0or180;
        public static IoTrigger TrigFlipperTurnOverStepMotionStart;
        public static IoTrigger TrigFlipperTurnOverJOGP;
        public static IoTrigger TrigFlipperTurnOverJOGN;
        public static IoTrigger TrigFlipperTurnOverSetOrigin;
        public static IoTrigger TrigFlipperTurnOverALMRST;
        public static IoTrigger TrigFlipperClampMotorCloseorOpen;
        public static IoTrigger TrigFlipperClampStepMotionSTART;
        public static IoTrigger TrigFlipperClampJOGP;
        public static IoTrigger TrigFlipperClampJOGN;
        /// <summary>
        /// Kept in step with the LoadPort.LP1.Disable and LoadPort.LP2.Disable settings: on while
        /// the port is not disabled, off when it is disabled or when the setting is absent.
        /// </summary>
        public static IoTrigger TrigEnableToOperateLP1;
        public static IoTrigger TrigEnableToOperateLP2;

        #endregion
    }
}
