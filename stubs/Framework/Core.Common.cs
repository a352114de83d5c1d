// Stand-in for the external equipment framework (Aitex.Core.Common): wafer records and their enums.
using MECF.Framework.Common.SubstrateTrackings;

namespace Aitex.Core.Common
{
    public enum ProcessStatus { FAILED, PROCESSED }

    public enum SubsystemType { ADAPTER }

    /// <summary>The record of one wafer, or of an empty slot (IsEmpty).</summary>
    public class WaferInfo
    {
        public int DestinationSlot { get; set; }
        public int DestinationStation { get; set; }
        public bool IsEmpty => Status == WaferStatus.Empty;
        public int NextStation { get; set; }
        public int NextStationSlot { get; set; }
        public int OriginStation { get; set; }
        internal int OriginSlot { get; set; }
        public int Slot { get; set; }
        public int Station { get; set; }
        public WaferStatus Status { get; set; } = WaferStatus.Empty;
        public EnumE90Status SubstE90Status { get; set; }
        internal string WaferID { get; set; }
        internal WaferSize Size { get; set; } = WaferSize.Unknown;
        internal WaferType Type { get; set; }
        internal string ProcessState { get; set; }
        internal double Notch { get; set; }
        internal string LaserMarker { get; set; }
        internal string T7Code { get; set; }
    }

    public enum WaferSize { Flat, Unknown, Wafer10, Wafer12, Wafer3, Wafer300mmNotch, Wafer3Inch, Wafer4, Wafer4Inch, Wafer5, Wafer6, Wafer6Inch, Wafer8, Wafer8Inch, WS3, WS4, WS6, WS8, WS_0, WS_0Inch, WS_12Inch, WS_2Inch, WS_3Inch, WS_4Inch, WS_6Inch, WS_6inchThreeDigital, WS_8Inch }

    public enum WaferStatus { Bypass, Crossed, Double, DoubleInserted, Empty, Exist, HasWafer, InProcess, None, Normal, NoWafer, Process, Processed, Reserved, Undefined, Unknown }

    public enum WaferThickness { THICK, THIN }

    public enum WaferType { Normal, Prod, WAFER }
}
