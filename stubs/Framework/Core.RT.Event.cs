// Stand-in for the external equipment framework (Aitex.Core.RT.Event): the members the EFEM RT code calls.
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

namespace Aitex.Core.RT.Event
{
    public static class EV
    {
        public static void ClearAlarmEvent() { throw new NotImplementedException(); }
        public static List<EventItem> GetAlarmEvent() { throw new NotImplementedException(); }
        public static void PostAlarmLog(string module, string message, int id = 0) { throw new NotImplementedException(); }
        public static void PostAlarmLog(string module, string message, SubsystemType subsystem) { throw new NotImplementedException(); }
        public static void PostInfoLog(string module, string message) { throw new NotImplementedException(); }
        public static void PostMessage<T>(string module, T eventEnum, params object[] args) where T : struct { throw new NotImplementedException(); }
        public static void PostWarningLog(string module, string message) { throw new NotImplementedException(); }
    }

    public enum EventCodeEnum { PICK_ALGINER_NG, PICK_INTERLOCK_BREAK, PICK_WAFER_DISAPPEAR, PICK_WAFER_NG }

    public enum EventEnum { ChamberHomingEnd, ChamberHomingFailed, ChamberHomingStart, CreateWafer, DefaultAlarm, DefaultHomeComplete, DefaultInformation, DefaultInit, DefaultMessage, DefaultNormal, DefaultNotify, DefaultNotifyLog, DefaultOPMove, DefaultRoutineFailAlarm, DefaultWarning, DeleteWafer, EV_ONLY_ALARM, FoupAlign, FoupAlignComplete, GeneralInfo, HomeDONE, HomeFailed, HomeStart, InterLock, InterlockFailed, LoadFoupEnd, LoadFoupFailed, LoadFoupStart, NotExistTargetPlace, PickComplete, PickingWafer, PlaceFailed, PlaceStart, Read1stSNFail, RobotAbortForBelowUpSlot, RobotAbortForCheckMapping, RobotAbortForInterlock, RobotAbortForTargetWafer, RobotBladeNoWafer, RobotFailEvent, RobotPickBegin, RobotPickEnd, RobotPlaceFailWithMessage, RobotPlaceWaferFail, RobotPlaceWaferInvalid, RouteAlignBeginEvent, RouteAlignCompletedEvent, StillExistsAfterPlace, SwapBladeHasWafer, SwapBladeNotEmptyAfterSwap, SwapBladeNoWafer, SwapBladeNoWaferAfterSwap, SwapInterlockFailed, SwapTargetNoWafer, UnloadFoupEnd, UnloadFoupFailed, UnloadFoupStart, UserAlarmMessage, UserAlarmReset, WaferAbsentInSource, WaferAbsentOnBlade, WaferAlreadyTeachedTargetPlace, WaferPresentOnBlade, WarnningStateChange }

    public class EventItem
    {
        public string Description { get; set; }
        public Dictionary<string, string> DVID { get; set; }
        public string EventEnum { get; set; }
        public EventLevel Level { get; set; }
        public string Source { get; set; }
    }

    public enum EventLevel { Alarm }

    public class EventManager : Singleton<EventManager>
    {
        public event Action<EventItem> FireEvent;
        public void Initialize(string eventDefineFile) { throw new NotImplementedException(); }
        public event Action<EventItem> OnAlarmEvent;
        public event Action<EventItem> OnEvent;
        public void Terminate() { throw new NotImplementedException(); }
    }
}
