// Stand-in for the external equipment framework (Automation.BDaq): the members the EFEM RT code calls.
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

namespace Automation.BDaq
{
    public class DeviceInformation
    {
        public DeviceInformation(int deviceNumber) { }
        public DeviceInformation(string description) { }
        public string Description { get; set; }
    }

    public enum ErrorCode { Success }

    public class InstantDiCtrl
    {
        public InstantDiCtrl() { }
        public void Cleanup() { throw new NotImplementedException(); }
        public void Dispose() { throw new NotImplementedException(); }
        public bool Initialized { get; }
        public int PortCount { get; }
        public ErrorCode ReadBit(int port, int bit, out byte data) { throw new NotImplementedException(); }
        public DeviceInformation SelectedDevice { get; set; }
    }

    public class InstantDoCtrl
    {
        public InstantDoCtrl() { }
        public void Cleanup() { throw new NotImplementedException(); }
        public void Dispose() { throw new NotImplementedException(); }
        public bool Initialized { get; }
        public int PortCount { get; }
        public DeviceInformation SelectedDevice { get; set; }
        public ErrorCode Write(int startPort, int portCount, byte[] data) { throw new NotImplementedException(); }
        public ErrorCode WriteBit(int port, int bit, byte data) { throw new NotImplementedException(); }
    }
}
