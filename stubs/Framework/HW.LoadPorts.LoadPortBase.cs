// Stand-in for the external equipment framework (MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase): the members the EFEM RT code calls.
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

namespace MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase
{
    public enum FSM_State { Idle, Init }

    public class IFsmLike
    {
        public FSM_State State { get; }
    }

    public class LoadPortBaseDevice : BaseDevice
    {
        public LoadPortBaseDevice(string module, string name, RobotBaseDevice robot, object arg4 /*always null*/, int slotCount) { }
        protected bool _isDocked;
        protected bool _isMapped;
        protected bool _isPlaced;
        protected bool _isPresent;
        public string CarrierId { get; set; }
        public virtual LoadportCassetteState CassetteState { get; set; }
        public bool CheckToPostMessage(int msg, params object[] args) { throw new NotImplementedException(); }
        public bool CheckToPostMessage(LoadPortMsg msg, params object[] args) { throw new NotImplementedException(); }
        public CIDReaderBaseDevice[] CIDReaders { get; set; }
        public bool Clamp(out string reason) { throw new NotImplementedException(); }
        public FoupClampState ClampState { get; set; }
        public bool ClearError(out string reason) { throw new NotImplementedException(); }
        public bool CloseDoor(out string reason) { throw new NotImplementedException(); }
        public LoadPortStateEnum CurrentState { get; set; }
        public bool Dock(out string reason) { throw new NotImplementedException(); }
        public FoupDockState DockState { get; set; }
        public virtual FoupDoorState DoorState { get; set; }
        protected IFsmLike fsm;
        public virtual WaferSize GetCurrentWaferSize() { throw new NotImplementedException(); }
        public bool Home(out string reason) { throw new NotImplementedException(); }
        public IndicatorState IndicatiorClampUnclamp { get; }
        public IndicatorState IndicatiorDockUndock { get; }
        public IndicatorState IndicatiorLoad { get; }
        public IndicatorState IndicatiorManualMode { get; }
        public IndicatorState IndicatiorOpAccess { get; }
        public IndicatorState IndicatiorPlacement { get; }
        public IndicatorState IndicatiorPresence { get; }
        public IndicatorState IndicatiorUnload { get; }
        public IndicatorState IndicatorAlarm { get; }
        public int InfoPadCarrierIndex { get; set; }
        public int InfoPadSensorIndex { get; set; }
        public virtual void InformProcessComplete() { throw new NotImplementedException(); }
        public bool IsBusy { get; set; }
        public virtual bool IsEnableLoad(out string reason) { throw new NotImplementedException(); }
        public virtual bool IsEnableMapWafer(out string reason) { throw new NotImplementedException(); }
        public virtual bool IsEnableTransferWafer(out string reason) { throw new NotImplementedException(); }
        public virtual bool IsEnableUnload(out string reason) { throw new NotImplementedException(); }
        public bool IsError { get; set; }
        public virtual bool IsHomed { get; set; }
        public virtual bool IsIdle { get; }
        public virtual bool IsMapped { get; set; }
        public bool IsMapWaferByLoadPort { get; set; }
        public bool IsPlacement { get; }
        public bool IsPresent { get; }
        public virtual bool IsReady() { throw new NotImplementedException(); }
        public bool IsVerifyPreDefineWaferCount { get; }
        public virtual bool IsWaferProtrude { get; }
        public bool Load(out string reason) { throw new NotImplementedException(); }
        public bool LoadportReset(out string reason) { throw new NotImplementedException(); }
        public string LoadPortType { get; set; }
        public string LPLotID { get; set; }
        public ModuleName LPModuleName { get; }
        public bool MapError { get; set; }
        public RobotBaseDevice MapRobot { get; set; }
        public virtual bool MapWafer(out string reason) { throw new NotImplementedException(); }
        public virtual void Monitor() { throw new NotImplementedException(); }
        public void OnCarrierIdRead(string carrierId) { throw new NotImplementedException(); }
        protected void OnError(string error) { throw new NotImplementedException(); }
        protected void OnLoaded() { throw new NotImplementedException(); }
        public virtual void OnSlotMapRead(string slotMap) { throw new NotImplementedException(); }
        protected void OnUnloaded() { throw new NotImplementedException(); }
        public bool OpenDoor(out string reason) { throw new NotImplementedException(); }
        public int PreDefineWaferCount { get; }
        public bool QueryState(out string reason) { throw new NotImplementedException(); }
        public bool QueryWaferMap(out string reason) { throw new NotImplementedException(); }
        public bool ReadCarrierID() { throw new NotImplementedException(); }
        public bool ReadCarrierID(int offset, int length) { throw new NotImplementedException(); }
        public bool ReadCarrierID(string fileName) { throw new NotImplementedException(); }
        public bool ReadCarrierIDByIndex(object[] param) { throw new NotImplementedException(); }
        public virtual void Reset() { throw new NotImplementedException(); }
        public bool SetIndicator(IndicatorType light, IndicatorState state) { throw new NotImplementedException(); }
        protected void SetPlaced(bool isPlaced) { throw new NotImplementedException(); }
        protected void SetPresent(bool isPresent) { throw new NotImplementedException(); }
        public string SlotMap { get; }
        public string SpecCarrierType { get; }
        public DeviceState State { get; set; }
        public int TimelimitAction { get; }
        public bool Unclamp(out string reason) { throw new NotImplementedException(); }
        public bool Undock(out string reason) { throw new NotImplementedException(); }
        public bool Unload(out string reason) { throw new NotImplementedException(); }
        public int ValidEndSlotIndex { get; }
        public virtual int ValidSlotsNumber { get; }
        public int ValidStartSlotIndex { get; }
        public bool WriteCarrierID(string carrierId, int offset, int length, string lotId, out string reason) { throw new NotImplementedException(); }
        public bool WriteCarrierID(string carrierId, int offset, int length) { throw new NotImplementedException(); }
        public bool WriteCarrierIDByIndex(string carrierId, int offset, int length, int index) { throw new NotImplementedException(); }
        protected virtual bool fCompleteInit(object[] param) { throw new NotImplementedException(); }
        protected virtual bool fCompleteLoad(object[] param) { throw new NotImplementedException(); }
        protected virtual bool fCompleteUnload(object[] param) { throw new NotImplementedException(); }
        protected virtual bool fMonitorExecuting(object[] param) { throw new NotImplementedException(); }
        protected virtual bool fMonitorInit(object[] param) { throw new NotImplementedException(); }
        protected virtual bool fMonitorLoad(object[] param) { throw new NotImplementedException(); }
        protected virtual bool fMonitorReset(object[] param) { throw new NotImplementedException(); }
        protected virtual bool fMonitorUnload(object[] param) { throw new NotImplementedException(); }
        protected virtual bool fStartExecute(object[] param) { throw new NotImplementedException(); }
        protected virtual bool fStartInit(object[] param) { throw new NotImplementedException(); }
        protected virtual bool fStartLoad(object[] param) { throw new NotImplementedException(); }
        protected virtual bool fStartRead(object[] param) { throw new NotImplementedException(); }
        protected virtual bool fStartReset(object[] param) { throw new NotImplementedException(); }
        protected virtual bool fStartUnload(object[] param) { throw new NotImplementedException(); }
        protected virtual bool fStartWrite(object[] param) { throw new NotImplementedException(); }
        public virtual void InformProcessStart() { throw new NotImplementedException(); }
        public virtual bool IsLoaded { get; }
        public virtual string SpecCarrierInformation { get; }
    }
}
