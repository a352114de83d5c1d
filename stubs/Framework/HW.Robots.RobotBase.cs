// Stand-in for the external equipment framework (MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase): the members the EFEM RT code calls.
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

namespace MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase
{
    public class RobotBaseDevice : BaseDevice
    {
        public RobotBaseDevice(string module, string name, string scRoot) { }
        public event Action<bool> ActionDone;
        public bool Blade1Enable { get; set; }
        public ModuleName Blade1Target { get; set; }
        public bool Blade2Enable { get; set; }
        public int Blade2Slots { get; set; }
        public ModuleName Blade2Target { get; set; }
        public WaferSize GetModuleSize(ModuleName module) { throw new NotImplementedException(); }
        public List<object> GetPath(ModuleName from, ModuleName to) { throw new NotImplementedException(); }
        public bool GoTo(Hand blade, ModuleName target, int slot, RobotPostionEnum position) { throw new NotImplementedException(); }
        public bool GoTo(Hand blade, string target, int slot, RobotPostionEnum position, int x, int y, int z, int w, bool b1, bool b2) { throw new NotImplementedException(); }
        public bool GoTo(Hand blade, string target, int slot, RobotPostionEnum position) { throw new NotImplementedException(); }
        public bool GoTo(Hand blade, string target, int slot) { throw new NotImplementedException(); }
        public bool Goto(ModuleName target, int slot, int offsetY, Hand blade, RobotPostionEnum position) { throw new NotImplementedException(); }
        public bool GotoSafeLocate(Hand blade, out string reason) { throw new NotImplementedException(); }
        public bool Grip(Hand blade) { throw new NotImplementedException(); }
        public bool Home(object[] args) { throw new NotImplementedException(); }
        public bool Init(object[] args) { throw new NotImplementedException(); }
        public bool IsBusy { get; set; }
        public bool IsCoordinateValue { get; }
        public bool IsError { get; set; }
        public bool IsIdle { get; }
        public virtual bool IsReady() { throw new NotImplementedException(); }
        public bool IsWaferPresenceOnBlade1 { get; }
        public bool IsWaferPresenceOnBlade2 { get; }
        public int LpHomeSlot { get; set; }
        public event Action<ModuleName, string> OnSlotMapRead;
        public bool Pick(Hand blade, string target, int slot) { throw new NotImplementedException(); }
        public bool PickEx(Hand blade, string target, int slot, int x, int y, int z) { throw new NotImplementedException(); }
        public bool Place(Hand blade, string target, int slot, bool flag) { throw new NotImplementedException(); }
        public bool Place(Hand blade, string target, int slot) { throw new NotImplementedException(); }
        public bool PlaceEx(Hand blade, string target, int slot, int x, int y, int z) { throw new NotImplementedException(); }
        public bool QueryWaferMap(ModuleName target, out string reason) { throw new NotImplementedException(); }
        public bool ReadParameter(string parameter, params object[] args) { throw new NotImplementedException(); }
        public bool Release(Hand blade) { throw new NotImplementedException(); }
        public int RobotCommandTimeout { get; }
        public bool RobotReset() { throw new NotImplementedException(); }
        public RobotStateEnum RobotState { get; }
        public bool SetCoordinates(double x1, double y1, double x2, double y2, out string reason) { throw new NotImplementedException(); }
        public bool SetSizeOnScheduler(WaferSize size, Hand blade, string target, string scheduler, out string reason) { throw new NotImplementedException(); }
        public bool SetSpeed(string speedType, int speed) { throw new NotImplementedException(); }
        public bool Stop() { throw new NotImplementedException(); }
        public bool Swap(Hand blade, string target, int slot) { throw new NotImplementedException(); }
        public bool SwapEx(Hand blade, string target, int slot, int x, int y, int z, int w) { throw new NotImplementedException(); }
        public bool WaferGoto(ModuleName target, int slot, Hand blade, List<PathStep> path, out string reason) { throw new NotImplementedException(); }
        public bool WaferMapping(ModuleName target, out string reason) { throw new NotImplementedException(); }
        public WaferSize WaferSize { get; set; }
    }
}
