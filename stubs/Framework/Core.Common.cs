// Stand-in for the external equipment framework (Aitex.Core.Common): the members the EFEM RT code calls.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Xml;
using System.Windows.Controls;
using Aitex.Core.Account;
using Aitex.Core.Common;
using Aitex.Core.RT.ConfigCenter;
using Aitex.Core.RT.DBCore;
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.DataCollection;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Fsm;
using Aitex.Core.RT.IOCore;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.SCCore;
using Aitex.Core.UI.MVVM;
using Aitex.Core.Util;
using Aitex.Core.WCF;
using Aitex.Common.Util;
using Aitex.Sorter.Common;
using Aitex.Sorter.RT.Module;
using MECF.Framework.Common.CommonData;
using MECF.Framework.Common.Communications;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.IOCore;
using MECF.Framework.Common.Robots;
using MECF.Framework.Common.SCCore;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.Core.Applications;
using MECF.Framework.RT.Core.Backend;
using MECF.Framework.RT.Core.IoProviders;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.BufferStations;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.CarrierIDReaderBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.OmronBarcode;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.OmronRFID;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.FFUs.AAF;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.OcrReaders;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robot;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using Automation.BDaq;

namespace Aitex.Core.Common
{
    public enum ProcessStatus { FAILED, PROCESSED }

    public enum SubsystemType { ADAPTER }

    public class WaferInfo
    {
        public int DestinationSlot { get; set; }
        public int DestinationStation { get; set; }
        public bool IsEmpty { get; }
        public int NextStation { get; set; }
        public int NextStationSlot { get; set; }
        public int OriginStation { get; set; }
        public int Slot { get; set; }
        public int Station { get; set; }
        public WaferStatus Status { get; set; }
        public EnumE90Status SubstE90Status { get; set; }
    }

    public enum WaferSize { Flat, Unknown, Wafer10, Wafer12, Wafer3, Wafer300mmNotch, Wafer3Inch, Wafer4, Wafer4Inch, Wafer5, Wafer6, Wafer6Inch, Wafer8, Wafer8Inch, WS3, WS4, WS6, WS8, WS_0, WS_0Inch, WS_12Inch, WS_2Inch, WS_3Inch, WS_4Inch, WS_6Inch, WS_6inchThreeDigital, WS_8Inch }

    public enum WaferStatus { Bypass, Crossed, Double, DoubleInserted, Empty, Exist, HasWafer, InProcess, None, Normal, NoWafer, Process, Processed, Reserved, Undefined, Unknown }

    public enum WaferThickness { THICK, THIN }

    public enum WaferType { Normal, Prod, WAFER }
}
