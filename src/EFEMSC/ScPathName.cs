/*
 * Defines string constants that name configuration items. Each value is a dotted key whose first
 * part groups it as LoadPort, Robot, Aligner, OcrReader, Host, System, Process, Server or
 * Coolbuffer. Every constant name is its key with each dot turned into an underscore, so either
 * form can be worked out from the other. Settings kept once per load port come as ten keys
 * numbered 1 to 10. The class holds no state and no methods. Callers can pass these constants
 * instead of literal text, so a misspelt constant name is caught by the compiler, while a misspelt
 * literal key would not be.
 */
namespace EFEMSC
{
    /// <summary>
    /// These are const fields, so C# copies each value into every assembly that uses it at compile
    /// time. After editing a key string, rebuild every project that refers to it, or older builds
    /// keep using the old text. Renaming only a constant leaves the key string, and so what is
    /// looked up, unchanged.
    /// </summary>
    public class ScPathName
    {
        /// <summary>
        /// Load port time limits plus the wait-for-load timeout, all shared by every port. The key
        /// names carry no unit, so the unit is whatever the code reading them assumes.
        /// </summary>
        public const string LoadPort_WaitLoadTimeOut = "LoadPort.WaitLoadTimeOut";
        public const string LoadPort_TimeLimitLoadportHome = "LoadPort.TimeLimitLoadportHome";
        public const string LoadPort_TimeLimitLoadportLoad = "LoadPort.TimeLimitLoadportLoad";
        public const string LoadPort_TimeLimitLoadportUnload = "LoadPort.TimeLimitLoadportUnload";
        public const string LoadPort_TimeLimitLoadportClamp = "LoadPort.TimeLimitLoadportClamp";
        public const string LoadPort_TimeLimitReadRFID = "LoadPort.TimeLimitReadRFID";
        public const string LoadPort_TimeLimitWriteRFID = "LoadPort.TimeLimitWriteRFID";
        /// <summary>
        /// Load port switches that apply to all ports at once. They have no port number in the key,
        /// unlike the numbered groups that follow.
        /// </summary>
        public const string LoadPort_EnableAutoLockWhenCassetteArrived = "LoadPort.EnableAutoLockWhenCassetteArrived";
        public const string LoadPort_EnableAutoDockAfterIdRead = "LoadPort.EnableAutoDockAfterIdRead";
        public const string LoadPort_EnableAutoCarrierIdReadAfterLatch = "LoadPort.EnableAutoCarrierIdReadAfterLatch";
        public const string LoadPort_EnableAutoMappingAfterDock = "LoadPort.EnableAutoMappingAfterDock";
        public const string LoadPort_EnableAutoUndockAfterUndocking = "LoadPort.EnableAutoUndockAfterUndocking";
        public const string LoadPort_EnablePauseWhenVerifyIDFailed = "LoadPort.EnablePauseWhenVerifyIDFailed";
        /// <summary>
        /// First per-port group: one key for each port from 1 to 10, with the number placed between
        /// "LoadPort" and the setting name. For example, port 7 gives
        /// "LoadPort.LoadPort7CarrierMode". A port above 10 has no key in this group or in any of
        /// the numbered groups below.
        /// </summary>
        public const string LoadPort_LoadPort1CarrierMode = "LoadPort.LoadPort1CarrierMode";
        public const string LoadPort_LoadPort2CarrierMode = "LoadPort.LoadPort2CarrierMode";
        public const string LoadPort_LoadPort3CarrierMode = "LoadPort.LoadPort3CarrierMode";
        public const string LoadPort_LoadPort4CarrierMode = "LoadPort.LoadPort4CarrierMode";
        public const string LoadPort_LoadPort5CarrierMode = "LoadPort.LoadPort5CarrierMode";
        public const string LoadPort_LoadPort6CarrierMode = "LoadPort.LoadPort6CarrierMode";
        public const string LoadPort_LoadPort7CarrierMode = "LoadPort.LoadPort7CarrierMode";
        public const string LoadPort_LoadPort8CarrierMode = "LoadPort.LoadPort8CarrierMode";
        public const string LoadPort_LoadPort9CarrierMode = "LoadPort.LoadPort9CarrierMode";
        public const string LoadPort_LoadPort10CarrierMode = "LoadPort.LoadPort10CarrierMode";
        /// <summary>
        /// Per-port carrier labels, same pattern. For example, port 3 gives
        /// "LoadPort.LoadPort3CarrierLabel".
        /// </summary>
        public const string LoadPort_LoadPort1CarrierLabel = "LoadPort.LoadPort1CarrierLabel";
        public const string LoadPort_LoadPort2CarrierLabel = "LoadPort.LoadPort2CarrierLabel";
        public const string LoadPort_LoadPort3CarrierLabel = "LoadPort.LoadPort3CarrierLabel";
        public const string LoadPort_LoadPort4CarrierLabel = "LoadPort.LoadPort4CarrierLabel";
        public const string LoadPort_LoadPort5CarrierLabel = "LoadPort.LoadPort5CarrierLabel";
        public const string LoadPort_LoadPort6CarrierLabel = "LoadPort.LoadPort6CarrierLabel";
        public const string LoadPort_LoadPort7CarrierLabel = "LoadPort.LoadPort7CarrierLabel";
        public const string LoadPort_LoadPort8CarrierLabel = "LoadPort.LoadPort8CarrierLabel";
        public const string LoadPort_LoadPort9CarrierLabel = "LoadPort.LoadPort9CarrierLabel";
        public const string LoadPort_LoadPort10CarrierLabel = "LoadPort.LoadPort10CarrierLabel";
        /// <summary>
        /// Per-port carrier ID reader port names. These keys are separate from the load port's own
        /// port-name keys further down, so the reader and the port can hold different values.
        /// </summary>
        public const string LoadPort_LoadPort1CarrierIdReaderPortName = "LoadPort.LoadPort1CarrierIdReaderPortName";
        public const string LoadPort_LoadPort2CarrierIdReaderPortName = "LoadPort.LoadPort2CarrierIdReaderPortName";
        public const string LoadPort_LoadPort3CarrierIdReaderPortName = "LoadPort.LoadPort3CarrierIdReaderPortName";
        public const string LoadPort_LoadPort4CarrierIdReaderPortName = "LoadPort.LoadPort4CarrierIdReaderPortName";
        public const string LoadPort_LoadPort5CarrierIdReaderPortName = "LoadPort.LoadPort5CarrierIdReaderPortName";
        public const string LoadPort_LoadPort6CarrierIdReaderPortName = "LoadPort.LoadPort6CarrierIdReaderPortName";
        public const string LoadPort_LoadPort7CarrierIdReaderPortName = "LoadPort.LoadPort7CarrierIdReaderPortName";
        public const string LoadPort_LoadPort8CarrierIdReaderPortName = "LoadPort.LoadPort8CarrierIdReaderPortName";
        public const string LoadPort_LoadPort9CarrierIdReaderPortName = "LoadPort.LoadPort9CarrierIdReaderPortName";
        public const string LoadPort_LoadPort10CarrierIdReaderPortName = "LoadPort.LoadPort10CarrierIdReaderPortName";
        /// <summary>
        /// Three robot keys sit between two load port groups. Their position has no effect, since
        /// each constant is used by its name and string.
        /// </summary>
        public const string Robot_Address = "Robot.Address";
        public const string Robot_SlotCount = "Robot.SlotCount";
        public const string Robot_Blade2Slots = "Robot.Blade2Slots";
        /// <summary>
        /// Per-port port names, 1 to 10. For example, port 10 gives "LoadPort.LoadPort10PortName",
        /// with the two-digit number kept whole inside the key.
        /// </summary>
        public const string LoadPort_LoadPort1PortName = "LoadPort.LoadPort1PortName";
        public const string LoadPort_LoadPort2PortName = "LoadPort.LoadPort2PortName";
        public const string LoadPort_LoadPort3PortName = "LoadPort.LoadPort3PortName";
        public const string LoadPort_LoadPort4PortName = "LoadPort.LoadPort4PortName";
        public const string LoadPort_LoadPort5PortName = "LoadPort.LoadPort5PortName";
        public const string LoadPort_LoadPort6PortName = "LoadPort.LoadPort6PortName";
        public const string LoadPort_LoadPort7PortName = "LoadPort.LoadPort7PortName";
        public const string LoadPort_LoadPort8PortName = "LoadPort.LoadPort8PortName";
        public const string LoadPort_LoadPort9PortName = "LoadPort.LoadPort9PortName";
        public const string LoadPort_LoadPort10PortName = "LoadPort.LoadPort10PortName";
        /// <summary>
        /// Per-port cassette types, 1 to 10, following the same LoadPortN naming as the groups
        /// above.
        /// </summary>
        public const string LoadPort_LoadPort1CassetteType = "LoadPort.LoadPort1CassetteType";
        public const string LoadPort_LoadPort2CassetteType = "LoadPort.LoadPort2CassetteType";
        public const string LoadPort_LoadPort3CassetteType = "LoadPort.LoadPort3CassetteType";
        public const string LoadPort_LoadPort4CassetteType = "LoadPort.LoadPort4CassetteType";
        public const string LoadPort_LoadPort5CassetteType = "LoadPort.LoadPort5CassetteType";
        public const string LoadPort_LoadPort6CassetteType = "LoadPort.LoadPort6CassetteType";
        public const string LoadPort_LoadPort7CassetteType = "LoadPort.LoadPort7CassetteType";
        public const string LoadPort_LoadPort8CassetteType = "LoadPort.LoadPort8CassetteType";
        public const string LoadPort_LoadPort9CassetteType = "LoadPort.LoadPort9CassetteType";
        public const string LoadPort_LoadPort10CassetteType = "LoadPort.LoadPort10CassetteType";
        /// <summary>
        /// Per-port reader addresses. Together with the reader port-name and page groups, each
        /// port's reader uses three keys. For example, port 2 uses
        /// "LoadPort.LoadPort2CarrierIdReaderPortName", "LoadPort.LoadPort2CarrierIdReaderAddress"
        /// and "LoadPort.LoadPort2CarrierIdReaderPage".
        /// </summary>
        public const string LoadPort_LoadPort1CarrierIdReaderAddress = "LoadPort.LoadPort1CarrierIdReaderAddress";
        public const string LoadPort_LoadPort2CarrierIdReaderAddress = "LoadPort.LoadPort2CarrierIdReaderAddress";
        public const string LoadPort_LoadPort3CarrierIdReaderAddress = "LoadPort.LoadPort3CarrierIdReaderAddress";
        public const string LoadPort_LoadPort4CarrierIdReaderAddress = "LoadPort.LoadPort4CarrierIdReaderAddress";
        public const string LoadPort_LoadPort5CarrierIdReaderAddress = "LoadPort.LoadPort5CarrierIdReaderAddress";
        public const string LoadPort_LoadPort6CarrierIdReaderAddress = "LoadPort.LoadPort6CarrierIdReaderAddress";
        public const string LoadPort_LoadPort7CarrierIdReaderAddress = "LoadPort.LoadPort7CarrierIdReaderAddress";
        public const string LoadPort_LoadPort8CarrierIdReaderAddress = "LoadPort.LoadPort8CarrierIdReaderAddress";
        public const string LoadPort_LoadPort9CarrierIdReaderAddress = "LoadPort.LoadPort9CarrierIdReaderAddress";
        public const string LoadPort_LoadPort10CarrierIdReaderAddress = "LoadPort.LoadPort10CarrierIdReaderAddress";
        /// <summary>
        /// Per-port reader page keys, 1 to 10. The RFID reader enable switch for each port is kept
        /// elsewhere, under System.
        /// </summary>
        public const string LoadPort_LoadPort1CarrierIdReaderPage = "LoadPort.LoadPort1CarrierIdReaderPage";
        public const string LoadPort_LoadPort2CarrierIdReaderPage = "LoadPort.LoadPort2CarrierIdReaderPage";
        public const string LoadPort_LoadPort3CarrierIdReaderPage = "LoadPort.LoadPort3CarrierIdReaderPage";
        public const string LoadPort_LoadPort4CarrierIdReaderPage = "LoadPort.LoadPort4CarrierIdReaderPage";
        public const string LoadPort_LoadPort5CarrierIdReaderPage = "LoadPort.LoadPort5CarrierIdReaderPage";
        public const string LoadPort_LoadPort6CarrierIdReaderPage = "LoadPort.LoadPort6CarrierIdReaderPage";
        public const string LoadPort_LoadPort7CarrierIdReaderPage = "LoadPort.LoadPort7CarrierIdReaderPage";
        public const string LoadPort_LoadPort8CarrierIdReaderPage = "LoadPort.LoadPort8CarrierIdReaderPage";
        public const string LoadPort_LoadPort9CarrierIdReaderPage = "LoadPort.LoadPort9CarrierIdReaderPage";
        public const string LoadPort_LoadPort10CarrierIdReaderPage = "LoadPort.LoadPort10CarrierIdReaderPage";
        /// <summary>
        /// These keys have three parts, Robot.MotionAxis.&lt;item&gt;, so their constant names
        /// carry a second underscore, e.g. Robot_MotionAxis_JogSpeed for
        /// "Robot.MotionAxis.JogSpeed".
        /// </summary>
        public const string Robot_MotionAxis_AccSpeed = "Robot.MotionAxis.AccSpeed";
        public const string Robot_MotionAxis_JogSpeed = "Robot.MotionAxis.JogSpeed";
        public const string Robot_MotionAxis_AutoSpeed = "Robot.MotionAxis.AutoSpeed";
        public const string Robot_MotionAxis_MoveTimeout = "Robot.MotionAxis.MoveTimeout";
        public const string Robot_MotionAxis_HomeTimeout = "Robot.MotionAxis.HomeTimeout";
        /// <summary>
        /// Offset bounds come as Min/Max pairs for X, Y and Z, six keys in all. Any range test
        /// against them needs both keys of a pair.
        /// </summary>
        public const string Robot_Offset_OffsetXMax = "Robot.Offset.OffsetXMax";
        public const string Robot_Offset_OffsetXMin = "Robot.Offset.OffsetXMin";
        public const string Robot_Offset_OffsetYMax = "Robot.Offset.OffsetYMax";
        public const string Robot_Offset_OffsetYMin = "Robot.Offset.OffsetYMin";
        public const string Robot_Offset_OffsetZMax = "Robot.Offset.OffsetZMax";
        public const string Robot_Offset_OffsetZMin = "Robot.Offset.OffsetZMin";
        /// <summary>
        /// Twenty numbered offset type keys, Type1 to Type20. Unlike the load port groups, the
        /// number comes at the end, e.g. "Robot.Offset.Type12".
        /// </summary>
        public const string Robot_Offset_Type1 = "Robot.Offset.Type1";
        public const string Robot_Offset_Type2 = "Robot.Offset.Type2";
        public const string Robot_Offset_Type3 = "Robot.Offset.Type3";
        public const string Robot_Offset_Type4 = "Robot.Offset.Type4";
        public const string Robot_Offset_Type5 = "Robot.Offset.Type5";
        public const string Robot_Offset_Type6 = "Robot.Offset.Type6";
        public const string Robot_Offset_Type7 = "Robot.Offset.Type7";
        public const string Robot_Offset_Type8 = "Robot.Offset.Type8";
        public const string Robot_Offset_Type9 = "Robot.Offset.Type9";
        public const string Robot_Offset_Type10 = "Robot.Offset.Type10";
        public const string Robot_Offset_Type11 = "Robot.Offset.Type11";
        public const string Robot_Offset_Type12 = "Robot.Offset.Type12";
        public const string Robot_Offset_Type13 = "Robot.Offset.Type13";
        public const string Robot_Offset_Type14 = "Robot.Offset.Type14";
        public const string Robot_Offset_Type15 = "Robot.Offset.Type15";
        public const string Robot_Offset_Type16 = "Robot.Offset.Type16";
        public const string Robot_Offset_Type17 = "Robot.Offset.Type17";
        public const string Robot_Offset_Type18 = "Robot.Offset.Type18";
        public const string Robot_Offset_Type19 = "Robot.Offset.Type19";
        public const string Robot_Offset_Type20 = "Robot.Offset.Type20";
        /// <summary>
        /// One enable key per blade, two in all. The blade 2 slot key is kept apart from these,
        /// near the top with the robot address.
        /// </summary>
        public const string Robot_Blade1Enable = "Robot.Blade1Enable";
        public const string Robot_Blade2Enable = "Robot.Blade2Enable";
        public const string Robot_RobotSpeed = "Robot.RobotSpeed";
        /// <summary>
        /// Robot time limits: one for any command, plus one each for home, pick, place and
        /// exchange.
        /// </summary>
        public const string Robot_TimeLimitRobotCommand = "Robot.TimeLimitRobotCommand";
        public const string Robot_TimeLimitRobotHome = "Robot.TimeLimitRobotHome";
        public const string Robot_TimeLimitForPickWafer = "Robot.TimeLimitForPickWafer";
        public const string Robot_TimeLimitForPlaceWafer = "Robot.TimeLimitForPlaceWafer";
        public const string Robot_TimeLimitForExchangeWafer = "Robot.TimeLimitForExchangeWafer";
        /// <summary>
        /// The robot has its own communication token key, separate from the aligner's.
        /// </summary>
        public const string Robot_RobotCommunicationToken = "Robot.RobotCommunicationToken";
        public const string Robot_DualBlade1TransferEnable = "Robot.DualBlade1TransferEnable";
        /// <summary>
        /// Aligner keys carry no number, so there is one set of them. The OCR reader keys below are
        /// numbered 1 and 2 instead.
        /// </summary>
        public const string Aligner_TimeLimitAlignerHome = "Aligner.TimeLimitAlignerHome";
        public const string Aligner_TimeLimitForAlignWafer = "Aligner.TimeLimitForAlignWafer";
        public const string Aligner_AlignerCommunicationToken = "Aligner.AlignerCommunicationToken";
        /// <summary>
        /// Read angle and default angle are two separate keys under Aligner.
        /// </summary>
        public const string Aligner_AlignerReadAngle = "Aligner.AlignerReadAngle";
        public const string Aligner_AlignerDefaultAngle = "Aligner.AlignerDefaultAngle";
        public const string Aligner_Address = "Aligner.Address";
        /// <summary>
        /// One OCR time limit shared by both readers, then one enable key per laser marker,
        /// numbered 1 and 2.
        /// </summary>
        public const string OcrReader_TimeLimitForWID = "OcrReader.TimeLimitForWID";
        public const string OcrReader_EnableReadLaserMarker1 = "OcrReader.EnableReadLaserMarker1";
        public const string OcrReader_EnableReadLaserMarker2 = "OcrReader.EnableReadLaserMarker2";
        /// <summary>
        /// Reader jobs come as a Main and a Slave key for job 1 and for job 2, four keys in all.
        /// </summary>
        public const string OcrReader_ReaderJob1Main = "OcrReader.ReaderJob1Main";
        public const string OcrReader_ReaderJob1Slave = "OcrReader.ReaderJob1Slave";
        public const string OcrReader_ReaderJob2Main = "OcrReader.ReaderJob2Main";
        public const string OcrReader_ReaderJob2Slave = "OcrReader.ReaderJob2Slave";
        public const string OcrReader_EnablePauseOnWaferIdVerifyFailed = "OcrReader.EnablePauseOnWaferIdVerifyFailed";
        /// <summary>
        /// One address key per OCR reader, numbered 1 and 2 at the end of the key.
        /// </summary>
        public const string OcrReader_Address1 = "OcrReader.Address1";
        public const string OcrReader_Address2 = "OcrReader.Address2";
        /// <summary>
        /// Host link settings: a connection mode plus local and remote IP address and port number
        /// pairs.
        /// </summary>
        public const string Host_ConnectionMode = "Host.ConnectionMode";
        public const string Host_LocalIpAddress = "Host.LocalIpAddress";
        public const string Host_LocalPortNumber = "Host.LocalPortNumber";
        public const string Host_RemoteIpAddress = "Host.RemoteIpAddress";
        public const string Host_RemotePortNumber = "Host.RemotePortNumber";
        /// <summary>
        /// Host timeouts keyed by timer number: T3, T5, T6, T7 and T8, one key each.
        /// </summary>
        public const string Host_T3Timeout = "Host.T3Timeout";
        public const string Host_T5Timeout = "Host.T5Timeout";
        public const string Host_T6Timeout = "Host.T6Timeout";
        public const string Host_T7Timeout = "Host.T7Timeout";
        public const string Host_T8Timeout = "Host.T8Timeout";
        public const string Host_EnableSpooling = "Host.EnableSpooling";
        public const string Host_FaLinkTestInterval = "Host.FaLinkTestInterval";
        /// <summary>
        /// Three default-state keys for the host link: communication state, control state and
        /// control sub-state.
        /// </summary>
        public const string Host_FaDefaultCommunicationState = "Host.FaDefaultCommunicationState";
        public const string Host_FaDefaultControlState = "Host.FaDefaultControlState";
        public const string Host_FaDefaultControlSubState = "Host.FaDefaultControlSubState";
        public const string Host_DeviceId = "Host.DeviceId";
        /// <summary>
        /// System keys mix a simulator switch, display options, module enables and COM port retry
        /// settings. The per-device "System.&lt;device&gt;Disable" keys that DisablePolicy builds
        /// at run time are not among these constants.
        /// </summary>
        public const string System_IsSimulatorMode = "System.IsSimulatorMode";
        public const string System_ConfigDO32AsBuzzer = "System.ConfigDO32AsBuzzer";
        public const string System_ShowWaferID = "System.ShowWaferID";
        public const string System_TotalWaferCount = "System.TotalWaferCount";
        public const string System_WaferDisplayMode = "System.WaferDisplayMode";
        public const string System_EnableUpender = "System.EnableUpender";
        public const string System_EnableAligner = "System.EnableAligner";
        /// <summary>
        /// Reader 2 is listed before reader 1. As with every key, only the string matters, not the
        /// order.
        /// </summary>
        public const string System_EnableOcrReader2 = "System.EnableOcrReader2";
        public const string System_EnableOcrReader1 = "System.EnableOcrReader1";
        /// <summary>
        /// RFID reader enables, one per load port 1 to 10. The number follows "LP" at the end,
        /// unlike the LoadPortN groups, e.g. port 4 gives "System.EnableRFIDReaderLP4".
        /// </summary>
        public const string System_EnableRFIDReaderLP1 = "System.EnableRFIDReaderLP1";
        public const string System_EnableRFIDReaderLP2 = "System.EnableRFIDReaderLP2";
        public const string System_EnableRFIDReaderLP3 = "System.EnableRFIDReaderLP3";
        public const string System_EnableRFIDReaderLP4 = "System.EnableRFIDReaderLP4";
        public const string System_EnableRFIDReaderLP5 = "System.EnableRFIDReaderLP5";
        public const string System_EnableRFIDReaderLP6 = "System.EnableRFIDReaderLP6";
        public const string System_EnableRFIDReaderLP7 = "System.EnableRFIDReaderLP7";
        public const string System_EnableRFIDReaderLP8 = "System.EnableRFIDReaderLP8";
        public const string System_EnableRFIDReaderLP9 = "System.EnableRFIDReaderLP9";
        public const string System_EnableRFIDReaderLP10 = "System.EnableRFIDReaderLP10";
        /// <summary>
        /// A pair of COM port retry keys: a retry count and a delay time.
        /// </summary>
        public const string System_ComPortRetryCount = "System.ComPortRetryCount";
        public const string System_ComPortRetryDelayTime = "System.ComPortRetryDelayTime";
        /// <summary>
        /// Cycle-run settings: an enable, a count, and per-step switches for auto unload, align and
        /// each laser marker.
        /// </summary>
        public const string Process_CycleEnable = "Process.CycleEnable";
        public const string Process_CycleCount = "Process.CycleCount";
        public const string Process_CycleEnableAutoUnload = "Process.CycleEnableAutoUnload";
        public const string Process_CycleEnableAlign = "Process.CycleEnableAlign";
        public const string Process_CycleEnableLaserMarker1 = "Process.CycleEnableLaserMarker1";
        public const string Process_CycleEnableLaserMarker2 = "Process.CycleEnableLaserMarker2";
        /// <summary>
        /// Transfer stop and auto-undock-after-process switches, also under the Process group.
        /// </summary>
        public const string Process_TransferStopImmediately = "Process.TransferStopImmediately";
        public const string Process_EnableAutoUndockAfterProcessComplete = "Process.EnableAutoUndockAfterProcessComplete";
        /// <summary>
        /// Three option keys for the load port, maintenance and signal tower monitors.
        /// </summary>
        public const string Process_OptionLoadportMonitor = "Process.OptionLoadportMonitor";
        public const string Process_OptionMainternaceMonitor = "Process.OptionMainternaceMonitor";
        public const string Process_OptionSignalTowerMonitor = "Process.OptionSignalTowerMonitor";
        /// <summary>
        /// Cycle source and destination are two separate keys.
        /// </summary>
        public const string Process_CycleSource = "Process.CycleSource";
        public const string Process_CycleDestination = "Process.CycleDestination";
        /// <summary>
        /// The only key under the Server group.
        /// </summary>
        public const string Server_SendReadyInterval = "Server.SendReadyInterval";
        /// <summary>
        /// EfemPortNumber sits under System, apart from the Host local and remote port number keys.
        /// </summary>
        public const string System_EfemPortNumber = "System.EfemPortNumber";
        /// <summary>
        /// Up and down timeouts, the only keys under the Coolbuffer group.
        /// </summary>
        public const string Coolbuffer_UpTimeout = "Coolbuffer.UpTimeout";
        public const string Coolbuffer_DownTimeout = "Coolbuffer.DownTimeout";
    }
}
