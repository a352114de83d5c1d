// Stand-in for the external equipment framework (MECF.Framework.Common.SubstrateTrackings): the members the EFEM RT code calls.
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

namespace MECF.Framework.Common.SubstrateTrackings
{
    public class CarrierManager : Singleton<CarrierManager>
    {
        public void RegisterCarrierWafer(string carrierName, int slot, WaferInfo wafer) { throw new NotImplementedException(); }
        public void UnregisterCarrierWafer(string carrierName, int slot) { throw new NotImplementedException(); }
    }

    public enum EnumE90Status { NeedProcess, Processed }

    public enum EnumWaferProcessStatus { DIFFERENT_CRID, INPROCESS, NotProcess, Processed, Start }

    public enum SubstrateType {  }

    public class WaferManager : Singleton<WaferManager>
    {
        public bool CheckHasWafer(ModuleName module, int slot) { throw new NotImplementedException(); }
        public bool CheckNoWafer(ModuleName module, int slot) { throw new NotImplementedException(); }
        public bool CheckNoWafer(string module, int slot) { throw new NotImplementedException(); }
        public bool CheckWafer(ModuleName module, int slot, WaferStatus status) { throw new NotImplementedException(); }
        public WaferInfo CreateWafer(ModuleName module, int slot, WaferStatus status, WaferSize size) { throw new NotImplementedException(); }
        public WaferInfo CreateWafer(ModuleName module, int slot, WaferStatus status, WaferType type, string waferId) { throw new NotImplementedException(); }
        public WaferInfo CreateWafer(ModuleName module, int slot, WaferStatus status, WaferType type) { throw new NotImplementedException(); }
        public WaferInfo CreateWafer(ModuleName module, int slot, WaferStatus status) { throw new NotImplementedException(); }
        public void DeleteWafer(ModuleName module, int slotFrom, int count = 1) { throw new NotImplementedException(); }
        public WaferInfo GetWafer(ModuleName module, int slot) { throw new NotImplementedException(); }
        public WaferInfo[] GetWafer(string waferId) { throw new NotImplementedException(); }
        public string GetWaferID(ModuleName module, int slot) { throw new NotImplementedException(); }
        public WaferInfo[] GetWafers(ModuleName module) { throw new NotImplementedException(); }
        public WaferSize GetWaferSize(ModuleName module, int slot) { throw new NotImplementedException(); }
        public WaferSize GetWaferSize(ModuleName module) { throw new NotImplementedException(); }
        public void Initialize() { throw new NotImplementedException(); }
        public bool IsWaferSlotLocationValid(ModuleName module, int slot) { throw new NotImplementedException(); }
        public void SubscribeLocation(ModuleName module, int slotCount) { throw new NotImplementedException(); }
        public void SubscribeLocation(string module, int slotCount) { throw new NotImplementedException(); }
        public void UpdateWaferLaser(ModuleName module, int slot, string laserMarker) { throw new NotImplementedException(); }
        public void UpdateWaferNotch(ModuleName module, int slot, double notch) { throw new NotImplementedException(); }
        public void UpdateWaferProcessStatus(ModuleName module, int slot, EnumWaferProcessStatus status) { throw new NotImplementedException(); }
        public void UpdateWaferProcessStatus(ModuleName module, int slot, ProcessStatus status) { throw new NotImplementedException(); }
        public void UpdateWaferSize(ModuleName module, int slot, WaferSize size) { throw new NotImplementedException(); }
        public void UpdateWaferT7Code(ModuleName module, int slot, string t7Code) { throw new NotImplementedException(); }
    }
}
