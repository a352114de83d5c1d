/*
 * Collects the EFEM module's configuration key names and section paths as string constants, so
 * callers can refer to settings by a compile-time name instead of repeating literals. ScName holds
 * the individual keys, grouped into regions by device or feature, and every key's string value is
 * spelled exactly like its field name. ScPath holds section paths: the bare root "EFEM" and seven
 * dotted children, each of which begins with "EFEM.". Neither class has state or methods, so there
 * is no call order to respect. Because the members are const, their values are copied into each
 * compiling caller at build time, so changing one means rebuilding every assembly that uses it.
 */
using Aitex.Core.Common;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;

namespace EFEMSC
{
    /// <summary>
    /// 常量定义
    /// </summary>
    public class ScName
    {
        #region 系统配置
        /// <summary>
        /// This is the only key in the system region; as with every ScName entry, its value matches
        /// its identifier, so a text search for either finds the same setting.
        /// </summary>
        public const string WaitLoadTimeOut = "WaitLoadTimeOut";
        #endregion

        #region 超时设置
        /// <summary>
        /// These six time limit keys cover loadport and RFID actions; the constants fix no unit or
        /// range, so those depend on whatever reads the values.
        /// </summary>
        public const string TimeLimitLoadportHome = "TimeLimitLoadportHome";
        public const string TimeLimitLoadportLoad = "TimeLimitLoadportLoad";
        public const string TimeLimitLoadportUnload = "TimeLimitLoadportUnload";
        public const string TimeLimitLoadportClamp = "TimeLimitLoadportClamp";
        public const string TimeLimitReadRFID = "TimeLimitReadRFID";
        public const string TimeLimitWriteRFID = "TimeLimitWriteRFID";
        #endregion

        #region LoadPort参数
        /// <summary>
        /// The six switches below carry no port number, so each is one setting shared by all ports
        /// rather than one per port; several of them, going by their trailing comments, make one
        /// step start automatically after another.
        /// </summary>
        public const string EnableAutoLockWhenCassetteArrived = "EnableAutoLockWhenCassetteArrived";                      //=true: 当Cassette放置到Loadport时，无需按键自动加锁
        public const string EnableAutoDockAfterIdRead = "EnableAutoDockAfterIdRead";                                      //=true: ID读取成功后，自动执行Docking
        public const string EnableAutoCarrierIdReadAfterLatch = "EnableAutoCarrierIdReadAfterLatch";                      //=true: 启动读卡功能
        public const string EnableAutoMappingAfterDock = "EnableAutoMappingAfterDock";                                    //=true: Docking成功后自动对当前Cassette执行MAPPING
        public const string EnableAutoUndockAfterUndocking = "EnableAutoUndockAfterUndocking";                            //=true: 客户端发送Undock之后，自动解锁Stage
        public const string EnablePauseWhenVerifyIDFailed = "EnablePauseWhenVerifyIDFailed";                              //=true: 当Loadport对应的RFID或者OCR验证Carrier ID失败时，直接Pause系统
        /// <summary>
        /// Per-port keys follow the pattern LoadPort{n}&lt;Suffix&gt; with n running from 1 to 10,
        /// so port 3's carrier mode is "LoadPort3CarrierMode"; a name built from a port number must
        /// keep n within 1..10, since this class defines no key for 0 or 11.
        /// </summary>
        public const string LoadPort1CarrierMode = "LoadPort1CarrierMode";
        public const string LoadPort2CarrierMode = "LoadPort2CarrierMode";
        public const string LoadPort3CarrierMode = "LoadPort3CarrierMode";
        public const string LoadPort4CarrierMode = "LoadPort4CarrierMode";
        public const string LoadPort5CarrierMode = "LoadPort5CarrierMode";
		public const string LoadPort6CarrierMode = "LoadPort6CarrierMode";
        public const string LoadPort7CarrierMode = "LoadPort7CarrierMode";
        public const string LoadPort8CarrierMode = "LoadPort8CarrierMode";
        public const string LoadPort9CarrierMode = "LoadPort9CarrierMode";
        public const string LoadPort10CarrierMode = "LoadPort10CarrierMode";

		/// <summary>
		/// These keys use the same ten-port numbering as the carrier mode keys, here for each
		/// port's carrier label.
		/// </summary>
		public const string LoadPort1CarrierLabel = "LoadPort1CarrierLabel";
        public const string LoadPort2CarrierLabel = "LoadPort2CarrierLabel";
        public const string LoadPort3CarrierLabel = "LoadPort3CarrierLabel";
        public const string LoadPort4CarrierLabel = "LoadPort4CarrierLabel";
        public const string LoadPort5CarrierLabel = "LoadPort5CarrierLabel";
		public const string LoadPort6CarrierLabel = "LoadPort6CarrierLabel";
        public const string LoadPort7CarrierLabel = "LoadPort7CarrierLabel";
        public const string LoadPort8CarrierLabel = "LoadPort8CarrierLabel";
        public const string LoadPort9CarrierLabel = "LoadPort9CarrierLabel";
        public const string LoadPort10CarrierLabel = "LoadPort10CarrierLabel";

        /// <summary>
        /// The carrier ID reader keys come in three sets of ten (port name, address and page), so
        /// each port's reader is described by three keys that share the same number n.
        /// </summary>
        public const string LoadPort1CarrierIdReaderPortName = "LoadPort1CarrierIdReaderPortName";
        public const string LoadPort2CarrierIdReaderPortName = "LoadPort2CarrierIdReaderPortName";
        public const string LoadPort3CarrierIdReaderPortName = "LoadPort3CarrierIdReaderPortName";
        public const string LoadPort4CarrierIdReaderPortName = "LoadPort4CarrierIdReaderPortName";
        public const string LoadPort5CarrierIdReaderPortName = "LoadPort5CarrierIdReaderPortName";
        public const string LoadPort6CarrierIdReaderPortName = "LoadPort6CarrierIdReaderPortName";
        public const string LoadPort7CarrierIdReaderPortName = "LoadPort7CarrierIdReaderPortName";
        public const string LoadPort8CarrierIdReaderPortName = "LoadPort8CarrierIdReaderPortName";
        public const string LoadPort9CarrierIdReaderPortName = "LoadPort9CarrierIdReaderPortName";
        public const string LoadPort10CarrierIdReaderPortName = "LoadPort10CarrierIdReaderPortName";
       
        public const string LoadPort1CarrierIdReaderAddress = "LoadPort1CarrierIdReaderAddress";
        public const string LoadPort2CarrierIdReaderAddress = "LoadPort2CarrierIdReaderAddress";
        public const string LoadPort3CarrierIdReaderAddress = "LoadPort3CarrierIdReaderAddress";
        public const string LoadPort4CarrierIdReaderAddress = "LoadPort4CarrierIdReaderAddress";
        public const string LoadPort5CarrierIdReaderAddress = "LoadPort5CarrierIdReaderAddress";
        public const string LoadPort6CarrierIdReaderAddress = "LoadPort6CarrierIdReaderAddress";
        public const string LoadPort7CarrierIdReaderAddress = "LoadPort7CarrierIdReaderAddress";
        public const string LoadPort8CarrierIdReaderAddress = "LoadPort8CarrierIdReaderAddress";
        public const string LoadPort9CarrierIdReaderAddress = "LoadPort9CarrierIdReaderAddress";
        public const string LoadPort10CarrierIdReaderAddress = "LoadPort10CarrierIdReaderAddress";

        public const string LoadPort1CarrierIdReaderPage = "LoadPort1CarrierIdReaderPage";
        public const string LoadPort2CarrierIdReaderPage = "LoadPort2CarrierIdReaderPage";
        public const string LoadPort3CarrierIdReaderPage = "LoadPort3CarrierIdReaderPage";
        public const string LoadPort4CarrierIdReaderPage = "LoadPort4CarrierIdReaderPage";
        public const string LoadPort5CarrierIdReaderPage = "LoadPort5CarrierIdReaderPage";
        public const string LoadPort6CarrierIdReaderPage = "LoadPort6CarrierIdReaderPage";
        public const string LoadPort7CarrierIdReaderPage = "LoadPort7CarrierIdReaderPage";
        public const string LoadPort8CarrierIdReaderPage = "LoadPort8CarrierIdReaderPage";
        public const string LoadPort9CarrierIdReaderPage = "LoadPort9CarrierIdReaderPage";
        public const string LoadPort10CarrierIdReaderPage = "LoadPort10CarrierIdReaderPage";

        /// <summary>
        /// This is the loadport's own port name, separate from the carrier ID reader port name keys
        /// above; swapping the two suffixes would point a port at the wrong setting.
        /// </summary>
        public const string LoadPort1PortName = "LoadPort1PortName";
        public const string LoadPort2PortName = "LoadPort2PortName";
        public const string LoadPort3PortName = "LoadPort3PortName";
        public const string LoadPort4PortName = "LoadPort4PortName";
        public const string LoadPort5PortName = "LoadPort5PortName";
		public const string LoadPort6PortName = "LoadPort6PortName";
        public const string LoadPort7PortName = "LoadPort7PortName";
        public const string LoadPort8PortName = "LoadPort8PortName";
        public const string LoadPort9PortName = "LoadPort9PortName";
        public const string LoadPort10PortName = "LoadPort10PortName";

        /// <summary>
        /// This is the last per-port set; seven suffixes times ten ports give seventy numbered keys
        /// in this region.
        /// </summary>
        public const string LoadPort1CassetteType = "LoadPort1CassetteType";
        public const string LoadPort2CassetteType = "LoadPort2CassetteType";
        public const string LoadPort3CassetteType = "LoadPort3CassetteType";
        public const string LoadPort4CassetteType = "LoadPort4CassetteType";
        public const string LoadPort5CassetteType = "LoadPort5CassetteType";
		public const string LoadPort6CassetteType = "LoadPort6CassetteType";
        public const string LoadPort7CassetteType = "LoadPort7CassetteType";
        public const string LoadPort8CassetteType = "LoadPort8CassetteType";
        public const string LoadPort9CassetteType = "LoadPort9CassetteType";
        public const string LoadPort10CassetteType = "LoadPort10CassetteType";
        #endregion

        #region SAFIR参数
        /// <summary>
        /// These are the motion keys of the SAFIR region: three speeds, two timeouts and offset
        /// limits, where each axis X, Y and Z has a Max key and a Min key forming a pair.
        /// </summary>
        public const string AccSpeed = "AccSpeed";
        public const string JogSpeed = "JogSpeed";
        public const string AutoSpeed = "AutoSpeed";
        public const string MoveTimeout = "MoveTimeout";
        public const string HomeTimeout = "HomeTimeout";
        public const string OffsetXMax = "OffsetXMax";
        public const string OffsetXMin = "OffsetXMin";
        public const string OffsetYMax = "OffsetYMax";
        public const string OffsetYMin = "OffsetYMin";
        public const string OffsetZMax = "OffsetZMax";
        public const string OffsetZMin = "OffsetZMin";
        /// <summary>
        /// Twenty numbered keys run from Type1 to Type20; numbering starts at 1, so a name built as
        /// "Type" + n is defined only for n from 1 to 20.
        /// </summary>
        public const string Type1 = "Type1";
        public const string Type2 = "Type2";
        public const string Type3 = "Type3";
        public const string Type4 = "Type4";
        public const string Type5 = "Type5";
        public const string Type6 = "Type6";
        public const string Type7 = "Type7";
        public const string Type8 = "Type8";
        public const string Type9 = "Type9";
        public const string Type10 = "Type10";
        public const string Type11 = "Type11";
        public const string Type12 = "Type12";
        public const string Type13 = "Type13";
        public const string Type14 = "Type14";
        public const string Type15 = "Type15";
        public const string Type16 = "Type16";
        public const string Type17 = "Type17";
        public const string Type18 = "Type18";
        public const string Type19 = "Type19";
        public const string Type20 = "Type20";
        #endregion

        #region Robot参数
        //Blade使用控制
        public const string Blade1Enable = "Blade1Enable";
        public const string Blade2Enable = "Blade2Enable";

        public const string RobotSpeed = "RobotSpeed";      //速度单位mm/s，建议设置10
        /// <summary>
        /// Robot time limits are split by action (generic command, home, pick, place and exchange),
        /// so each kind of motion has its own key.
        /// </summary>
        public const string TimeLimitRobotCommand = "TimeLimitRobotCommand";
        public const string TimeLimitRobotHome = "TimeLimitRobotHome";
        public const string TimeLimitForPickWafer = "TimeLimitForPickWafer";
        public const string TimeLimitForPlaceWafer = "TimeLimitForPlaceWafer";
        public const string TimeLimitForExchangeWafer = "TimeLimitForExchangeWafer";
        /// <summary>
        /// The robot and the aligner each have their own CommunicationToken key, so the two
        /// devices' values are stored under different names.
        /// </summary>
        public const string RobotCommunicationToken = "RobotCommunicationToken";
        public const string DualBlade1TransferEnable = "DualBlade1TransferEnable"; //Blade-1双工位（1和2）独立或联动传片
        #endregion

        #region Aligner参数
        /// <summary>
        /// The aligner time limits follow the robot's pattern of one home limit plus one per-action
        /// limit.
        /// </summary>
        public const string TimeLimitAlignerHome = "TimeLimitAlignerHome";
        public const string TimeLimitForAlignWafer = "TimeLimitForAlignWafer";
        public const string AlignerCommunicationToken = "AlignerCommunicationToken";
        public const string AlignerReadAngle = "AlignerReadAngle";                 //临时参数，读取0或1
        public const string AlignerDefaultAngle = "AlignerDefaultAngle";            //默认对准角度 +：正向，-：逆向
        #endregion

        #region  OCR参数
        public const string TimeLimitForWID = "TimeLimitForWID";
        #endregion

        #region Laser Marker参数
        public const string EnableReadLaserMarker1 = "EnableReadLaserMarker1";
        public const string EnableReadLaserMarker2 = "EnableReadLaserMarker2";
        /// <summary>
        /// Reader job keys come in Main/Slave pairs per laser marker number, matching the numbering
        /// of EnableReadLaserMarker1 and EnableReadLaserMarker2 above.
        /// </summary>
        public const string ReaderJob1Main = "ReaderJob1Main";
        public const string ReaderJob1Slave = "ReaderJob1Slave";
        public const string ReaderJob2Main = "ReaderJob2Main";
        public const string ReaderJob2Slave = "ReaderJob2Slave";
        #endregion

        #region WaferID验证
        /// <summary>
        /// This is the wafer-level counterpart of EnablePauseWhenVerifyIDFailed in the loadport
        /// region, which covers carrier IDs.
        /// </summary>
        public const string EnablePauseOnWaferIdVerifyFailed = "EnablePauseOnWaferIdVerifyFailed";
        #endregion

        #region OCR#1/#2 设置
        /// <summary>
        /// Address1 and Address2 are numbered to match OCR readers #1 and #2 in the region title,
        /// with DefaultReader kept alongside them.
        /// </summary>
        public const string Address1 = "Address1";
        public const string Address2 = "Address2";
        public const string DefaultReader = "DefaultReader";
        #endregion

        #region Optical sensors
        //Z 0mm
        public const string TP1 = "TP1";
        //Z 1mm
        public const string TP2 = "TP2";
        //Z 9.5mm
        public const string TP3 = "TP3";
        //Z 10.5mm
        public const string TP4 = "TP4";
        //Z 19.2mm
        public const string TP5 = "TP5";
        #endregion

        #region SECSGEM通讯参数配置
        /// <summary>
        /// These are the network endpoint keys for the host link: one local and one remote pair,
        /// each made of an IP address and a port number.
        /// </summary>
        public const string ConnectionMode = "ConnectionMode";
        public const string LocalIpAddress = "LocalIpAddress";
        public const string LocalPortNumber = "LocalPortNumber";
        public const string RemoteIpAddress = "RemoteIpAddress";
        public const string RemotePortNumber = "RemotePortNumber";
        /// <summary>
        /// T3, T5, T6, T7 and T8 are timer names of the SECS HSMS protocol that the region title
        /// refers to, with one key per timer.
        /// </summary>
        public const string T3Timeout = "T3Timeout";
        public const string T5Timeout = "T5Timeout";
        public const string T6Timeout = "T6Timeout";
        public const string T7Timeout = "T7Timeout";
        public const string T8Timeout = "T8Timeout";
        #endregion

        #region SECSGEM保存设置
        public const string EnableSpooling = "EnableSpooling";
		#endregion
		
		#region FA配置参数
		/// <summary>
		/// The FA keys cover the link test interval, the default communication, control and control
		/// sub-state, and the device id.
		/// </summary>
		public const string FaLinkTestInterval = "FaLinkTestInterval";
        public const string FaDefaultCommunicationState = "FaDefaultCommunicationState";
        public const string FaDefaultControlState = "FaDefaultControlState";
        public const string FaDefaultControlSubState = "FaDefaultControlSubState";
        public const string DeviceId = "DeviceId";
        #endregion

        #region 其他配置参数
        public const string IsSimulatorMode = "IsSimulatorMode";
        public const string ConfigDO32AsBuzzer = "ConfigDO32AsBuzzer";
        public const string ShowWaferID = "ShowWaferID";
        public const string TotalWaferCount = "TotalWaferCount";
        public const string WaferDisplayMode = "WaferDisplayMode";              //SIDE, FLIP
        public const string EnableUpender = "EnableUpender";
        public const string EnableAligner = "EnableAligner";
        public const string EnableOcrReader2 = "EnableOcrReader2";
        public const string EnableOcrReader1 = "EnableOcrReader1";
        /// <summary>
        /// RFID reader enable keys use the suffix LP{n} instead of the LoadPort{n} prefix form, so
        /// code building them from a port number needs this other pattern; port 4 gives
        /// "EnableRFIDReaderLP4".
        /// </summary>
        public const string EnableRFIDReaderLP1 = "EnableRFIDReaderLP1";
        public const string EnableRFIDReaderLP2 = "EnableRFIDReaderLP2";
        public const string EnableRFIDReaderLP3 = "EnableRFIDReaderLP3";
        public const string EnableRFIDReaderLP4 = "EnableRFIDReaderLP4";
        public const string EnableRFIDReaderLP5 = "EnableRFIDReaderLP5";
        public const string EnableRFIDReaderLP6 = "EnableRFIDReaderLP6";
        public const string EnableRFIDReaderLP7 = "EnableRFIDReaderLP7";
        public const string EnableRFIDReaderLP8 = "EnableRFIDReaderLP8";
        public const string EnableRFIDReaderLP9 = "EnableRFIDReaderLP9";
        public const string EnableRFIDReaderLP10 = "EnableRFIDReaderLP10";
        #endregion

        /// <summary>
        /// These serial port retry keys sit outside any region, and the constants do not fix the
        /// unit of the delay.
        /// </summary>
        public const string ComPortRetryCount = "ComPortRetryCount";
        public const string ComPortRetryDelayTime = "ComPortRetryDelayTime";


        #region Cycle Test
        /// <summary>
        /// The cycle test keys cover an enable switch, a count, per-step options for auto unload,
        /// align and each laser marker, and an immediate-stop option.
        /// </summary>
        public const string CycleEnable = "CycleEnable";
        public const string CycleCount = "CycleCount";
        public const string CycleEnableAutoUnload = "CycleEnableAutoUnload";
        public const string CycleEnableAlign = "CycleEnableAlign";
        public const string CycleEnableLaserMarker1 = "CycleEnableLaserMarker1";
        public const string CycleEnableLaserMarker2 = "CycleEnableLaserMarker2";
        public const string TransferStopImmediately = "TransferStopImmediately";
        #endregion

        public const string EnableAutoUndockAfterProcessComplete = "EnableAutoUndockAfterProcessComplete";     //Process计数=Cst片数，自动发送Undock FA请求

        /// <summary>
        /// These three keys share the Option prefix and the Monitor suffix; their values match
        /// these spellings letter for letter, so any lookup written by hand must copy them exactly.
        /// </summary>
        public const string OptionLoadportMonitor = "OptionLoadportMonitor";
        public const string OptionMainternaceMonitor = "OptionMainternaceMonitor";
        public const string OptionSignalTowerMonitor = "OptionSignalTowerMonitor";

        /// <summary>
        /// CycleSource and CycleDestination share the Cycle prefix with the cycle test region but
        /// are declared outside it.
        /// </summary>
        public const string CycleSource = "CycleSource";
        public const string CycleDestination = "CycleDestination";

        /// <summary>
        /// Up and down timeouts get one key per direction.
        /// </summary>
        public const string UpTimeout = "UpTimeout";
        public const string DownTimeout = "DownTimeout";
    }

    /// <summary>
    /// 路径定义
    /// </summary>
    public class ScPath
    {
        /// <summary>
        /// This is the root path; every other ScPath value is this string followed by a dot and one
        /// section word, so "EFEM" + "." + "Robot" gives the value of EFEM_Robot.
        /// </summary>
        public const string EFEM = "EFEM";

        /// <summary>
        /// Field names put an underscore where the value has a dot, since a dot cannot appear in a
        /// C# identifier, so EFEM_LoadPort holds "EFEM.LoadPort".
        /// </summary>
        public const string EFEM_LoadPort = "EFEM.LoadPort";

        public const string EFEM_Robot = "EFEM.Robot";

        public const string EFEM_Aligner = "EFEM.Aligner";

        public const string EFEM_OcrReader = "EFEM.OcrReader";

        public const string EFEM_Host = "EFEM.Host";

        public const string EFEM_System = "EFEM.System";

        /// <summary>
        /// This is the last of seven child paths; all of them sit one level below the root, and
        /// none nests under another child.
        /// </summary>
        public const string EFEM_Process = "EFEM.Process";
    }
}
