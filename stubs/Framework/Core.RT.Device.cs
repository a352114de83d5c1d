// Stand-in for the external equipment framework (Aitex.Core.RT.Device): the members the EFEM RT code calls.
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

namespace Aitex.Core.RT.Device
{
    public class BaseDevice : IDevice
    {
        public virtual bool Initialize() { return true; }
        public virtual void Monitor() { }
        public virtual void Terminate() { }
        public virtual void Reset() { }
        public BaseDevice() { }
        public BaseDevice(string module, string name, string display, string deviceId) { }
        public string DeviceID { get; set; }
        public string Display { get; set; }
        public string Module { get; set; }
        public string Name { get; set; }
        protected DIAccessor ParseDiNode(string name, XmlElement node, string ioModule = "") { throw new NotImplementedException(); }
        protected DOAccessor ParseDoNode(string name, XmlElement node, string ioModule = "") { throw new NotImplementedException(); }
    }

    public static class DEVICE
    {
        public static void Do(string operation, int timeout, bool isAsync, params object[] args) { throw new NotImplementedException(); }
        public static T GetDevice<T>(string name) where T : class { throw new NotImplementedException(); }
    }

    public class DeviceDefineManager : Singleton<DeviceDefineManager>
    {
        public string GetValue(string name) { throw new NotImplementedException(); }
        public T? GetValue<T>(string name) where T : struct { throw new NotImplementedException(); }
        public void Initialize(string deviceDefineFile) { throw new NotImplementedException(); }
    }

    public class DeviceEntityT<T> : Entity
    {
        public DeviceEntityT() { }
        public enum MSG { DEVICERESET, Error_Reset, RESET }
    }

    public class DeviceManagerBase
    {
        protected DeviceManagerBase() { }
        protected void AddCustomDevice(IDevice device, string name, Type type) { throw new NotImplementedException(); }
        protected object DeviceModelNodes { get; }
        protected object GetDevice(string name) { throw new NotImplementedException(); }
        public bool Initialize(string modelFile, string type, ModuleName mod) { throw new NotImplementedException(); }
        public void Terminate() { throw new NotImplementedException(); }
        public virtual bool Initialize() { throw new NotImplementedException(); }
    }

    public interface IDevice
    {
        string Name { get; }
        bool Initialize();
        void Monitor();
        void Reset();
        void Terminate();
    }
}
